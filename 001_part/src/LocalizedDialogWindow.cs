using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Threading;
using RPSoft.Utils;
using System;
using System.Threading.Tasks;

namespace BackEnd;

public sealed partial class LocalizedDialogWindow : Window
{
    public LocalizedDialogWindow()
    {
        InitializeComponent();
        // The window localizes once now, then again on every language change.
        LocalizeHelper.LanguageChanged += LocalizeWindow;
        LocalizeWindow();
        KeyDown += DialogWindow_KeyDown;
    }

    /// <summary>
    /// Awaiting this returns only after the modal dialog closes.
    /// </summary>
    public static async Task ShowWindow(Window parent)
    {
        var w = new LocalizedDialogWindow();
        await w.ShowDialog(parent);
    }
}
