using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Threading;
using RPSoft.Utils;

namespace BackEnd;

public sealed partial class LoginWindow : Window
{
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal Avalonia.Controls.Border OuterBorder;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal TitleBarControl LanguageSelector;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal Avalonia.Controls.TextBlock UsernameLabel;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal Avalonia.Controls.TextBox UsernameBox;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal Avalonia.Controls.TextBlock PasswordLabel;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal Avalonia.Controls.TextBox PasswordBox;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal Avalonia.Controls.Button LoginButton;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal Avalonia.Controls.CheckBox RememberMeCheckBox;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal Avalonia.Controls.TextBlock RememberMeLabel;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal Avalonia.Controls.Button CancelButton;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal Avalonia.Controls.TextBlock FooterLabel;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal Avalonia.Controls.Button HelpButton;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal Avalonia.Controls.TextBlock ErrorLabel;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal Avalonia.Controls.Button RegisterButton;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal Avalonia.Controls.TextBlock StatusLabel;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal Avalonia.Controls.Button ResetButton;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal Avalonia.Controls.TextBlock NoticeLabel;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal Avalonia.Controls.Button ExtraButton;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal Avalonia.Controls.TextBlock VersionLabel;

    public LoginWindow()
    {
        InitializeComponent();
        base.Loaded += LoginWindow_Loaded;
        base.KeyDown += LoginWindow_KeyDown;
        LocalizeHelper.LanguageChanged += LocalizeHelper_LanguageChanged;
        LanguageSelector.cox += LanguageSelector_Changed;
        RememberMeCheckBox.IsCheckedChanged += RememberMe_CheckedChanged;
        SetLocalizedContent();
        Border tbTitle = this.FindControl<Border>("tbTitle");
        if (tbTitle != null)
        {
            tbTitle.PointerPressed += Header_PointerPressed;
        }
    }
    public async Task<(string tempUser, string tempPsw, bool isCancel)> ShowTempUserAsync(Window ownWindow = null)
    {
        Window parent = ownWindow ?? NotificationWindow2.Current;
        return await Dispatcher.UIThread.InvokeAsync(async () =>
        {
            var dlg = new LoginWindow();
            var result = await dlg.ShowDialog<bool?>(parent);
            return result == true
                ? (tempUser: dlg.UsernameBox.Text?.Trim().ToLower() ?? string.Empty,
                   tempPsw: dlg.PasswordBox.Text ?? string.Empty,
                   isCancel: false)
                : (tempUser: string.Empty, tempPsw: string.Empty, isCancel: true);
        });
    }

    private async void ShowConnectUsAction()
    {
        try
        {
            var txtHelp = "\\settings\\help.html";
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                //文件名
                FileName = txtHelp,
                //操作系统去打开
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            await ResultDialog.ShowAsync("软件目录未指定文件，" + ex.Message, null, MessageButtons.Ok, this);
        }
    }
}
