using System;
using System.IO;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using RPSoft.Utils;

namespace BackEnd;

public sealed partial class LoginWindow : Window
{
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal Avalonia.Controls.Border OuterBorder;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal TitleBarControl TitleBar;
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
        TitleBar.LanguageSwitched += TitleBar_LanguageSwitched;
        RememberMeCheckBox.IsCheckedChanged += RememberMe_CheckedChanged;
        SetLocalizedContent();
        Border tbTitle = this.FindControl<Border>("tbTitle");
        if (tbTitle != null)
        {
            tbTitle.PointerPressed += Header_PointerPressed;
        }
    }
    /// <summary>
    /// The user name that remember-me keeps for the next login.
    /// </summary>
    private static readonly string LastUserPath = Path.Combine(AppContext.BaseDirectory, "lastuser.txt");

    /// <summary>
    /// The XAML is kept out of the name generator because the fields above are declared by hand:
    /// load it and look each named control up.
    /// </summary>
    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
        OuterBorder = this.FindControl<Border>("OuterBorder");
        TitleBar = this.FindControl<TitleBarControl>("TitleBar");
        UsernameLabel = this.FindControl<TextBlock>("UsernameLabel");
        UsernameBox = this.FindControl<TextBox>("UsernameBox");
        PasswordLabel = this.FindControl<TextBlock>("PasswordLabel");
        PasswordBox = this.FindControl<TextBox>("PasswordBox");
        LoginButton = this.FindControl<Button>("LoginButton");
        RememberMeCheckBox = this.FindControl<CheckBox>("RememberMeCheckBox");
        RememberMeLabel = this.FindControl<TextBlock>("RememberMeLabel");
        CancelButton = this.FindControl<Button>("CancelButton");
        FooterLabel = this.FindControl<TextBlock>("FooterLabel");
        HelpButton = this.FindControl<Button>("HelpButton");
        ErrorLabel = this.FindControl<TextBlock>("ErrorLabel");
        RegisterButton = this.FindControl<Button>("RegisterButton");
        StatusLabel = this.FindControl<TextBlock>("StatusLabel");
        ResetButton = this.FindControl<Button>("ResetButton");
        NoticeLabel = this.FindControl<TextBlock>("NoticeLabel");
        ExtraButton = this.FindControl<Button>("ExtraButton");
        VersionLabel = this.FindControl<TextBlock>("VersionLabel");
    }

    private void LoginWindow_Loaded(object? sender, RoutedEventArgs e)
    {
        if (File.Exists(LastUserPath))
        {
            UsernameBox.Text = File.ReadAllText(LastUserPath).Trim();
            RememberMeCheckBox.IsChecked = true;
        }
        if (string.IsNullOrEmpty(UsernameBox.Text))
        {
            UsernameBox.Focus();
        }
        else
        {
            PasswordBox.Focus();
        }
    }

    private void LoginWindow_KeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            Login();
        }
        else if (e.Key == Key.Escape)
        {
            Close(false);
        }
    }

    private void LocalizeHelper_LanguageChanged(object? sender, EventArgs e)
    {
        SetLocalizedContent();
    }

    private void TitleBar_LanguageSwitched(object? sender, EventArgs e)
    {
        SetLocalizedContent();
    }

    private void RememberMe_CheckedChanged(object? sender, RoutedEventArgs e)
    {
        // Unticking forgets the kept user name.
        if (RememberMeCheckBox.IsChecked != true && File.Exists(LastUserPath))
        {
            File.Delete(LastUserPath);
        }
    }

    private void SetLocalizedContent()
    {
        Title = LocalizeHelper.GetText("Đăng nhập", "Login");
        TitleBar.Title = Title;
        UsernameLabel.Text = LocalizeHelper.GetText("Tên đăng nhập", "User name");
        PasswordLabel.Text = LocalizeHelper.GetText("Mật khẩu", "Password");
        LoginButton.Content = LocalizeHelper.GetText("Đăng nhập", "Log in");
        RememberMeLabel.Text = LocalizeHelper.GetText("Ghi nhớ tài khoản", "Remember me");
        CancelButton.Content = LocalizeHelper.GetText("Hủy", "Cancel");
        HelpButton.Content = LocalizeHelper.GetText("Trợ giúp", "Help");
        RegisterButton.Content = LocalizeHelper.GetText("Đổi mật khẩu người dùng", "Change user password");
        VersionLabel.Text = "v" + typeof(LoginWindow).Assembly.GetName().Version;
    }

    private void Header_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        BeginMoveDrag(e);
    }

    private void Login()
    {
        if (RememberMeCheckBox.IsChecked == true)
        {
            File.WriteAllText(LastUserPath, UsernameBox.Text?.Trim().ToLower() ?? string.Empty);
        }
        Close(true);
    }

    private void LoginButton_Click(object? sender, RoutedEventArgs e)
    {
        Login();
    }

    private void CancelButton_Click(object? sender, RoutedEventArgs e)
    {
        Close(false);
    }

    private void HelpButton_Click(object? sender, RoutedEventArgs e)
    {
        ShowConnectUsAction();
    }

    private async void RegisterButton_Click(object? sender, RoutedEventArgs e)
    {
        await new RegisterWindow().ShowDialog(this);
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
            var helpPath = Path.Combine(AppContext.BaseDirectory, "settings", "help.html");
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                //文件名
                FileName = helpPath,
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
