using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using RPSoft.Utils;

namespace BackEnd;

public sealed partial class ResultDialog : Window
{
    public ResultDialog()
    {
        InitializeComponent(true);
        LocalizeHelper.LanguageChanged += OnLanguageChanged;
        KeyDown += OnWindowKeyDown;
        InitializeComponent();        
    }

    /// <summary>
    /// Starts as No, so a dialog closed without a choice reports No.
    /// </summary>
    public DialogResult Result { get; private set; } = DialogResult.No;

    public static Task<DialogResult> ShowAsync(string message, string? title, MessageButtons buttons, Window owner) => throw new NotImplementedException();
}
