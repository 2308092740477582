using System;
using System.Text.RegularExpressions;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using RPSoft.Framework.Shared;
using RPSoft.Utils;

namespace BackEnd;

public sealed partial class RegisterWindow : Window
{
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal TitleBarControl TitleBar;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal Avalonia.Controls.TextBlock AccountLabel;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal Avalonia.Controls.TextBox AccountBox;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal Avalonia.Controls.TextBlock CurrentPasswordLabel;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal Avalonia.Controls.TextBox CurrentPasswordBox;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal Avalonia.Controls.TextBlock ApplyIdLabel;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal Avalonia.Controls.TextBox ApplyIdBox;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal Avalonia.Controls.TextBlock ReasonLabel;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal Avalonia.Controls.TextBox ReasonBox;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal Avalonia.Controls.TextBlock NewPasswordLabel;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal Avalonia.Controls.TextBox NewPasswordBox;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal Avalonia.Controls.Button SubmitButton;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal Avalonia.Controls.TextBlock ConfirmLabel;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal Avalonia.Controls.TextBox ConfirmPasswordBox;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal Avalonia.Controls.Button CancelButton;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal Avalonia.Controls.TextBlock ErrorLabel;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal Avalonia.Controls.TextBlock NoticeLabel;

    public RegisterWindow()
    {
        InitializeComponent();

        LocalizeHelper.LanguageChanged += LocalizeHelper_LanguageChanged;
        KeyDown += RegisterWindow_KeyDown;
        TitleBar.LanguageSwitched += TitleBar_LanguageSwitched;
        UpdateLocalizedText();
    }

    private async void SubmitPasswordChange()
    {
        string loginId = AccountBox.Text;
        string applyId = ApplyIdBox.Text;
        string reason = ReasonBox.Text;
        var currentPassword = CurrentPasswordBox.Text;
        string newPassword = NewPasswordBox.Text;
        string confirmPassword = ConfirmPasswordBox.Text;

        if (string.IsNullOrWhiteSpace(loginId) || string.IsNullOrWhiteSpace(applyId)
                                               || string.IsNullOrWhiteSpace(reason) || string.IsNullOrWhiteSpace(currentPassword)
                                               || string.IsNullOrWhiteSpace(newPassword) || string.IsNullOrWhiteSpace(confirmPassword))
        {
            await
                ResultDialog.ShowAsync(LocalizeHelper.GetText("change_psw_warn", "修改密码，请完整填写相关内容"),
                    LocalizeHelper.GetText("notice_title", "提示"), MessageButtons.OkCancel, this);
            return;
        }
        loginId = loginId.ToLowerInvariant();
        // 验证账号
        if (!Regex.IsMatch(loginId, @"^(?=.*?[a-z])(?=.*?[0-9])[a-z0-9]{6,}$"))
        {
            await
                ResultDialog.ShowAsync(LocalizeHelper.GetText("psw_format_test3", @"用户账号由英文+数字+符号组成，最少：6位"),
                    LocalizeHelper.GetText("notice_title", "提示"), MessageButtons.OkCancel, this);
            return;
        }

        if (!PackageUpdater.IsStrongPassword(newPassword))
        {
            await
                ResultDialog.ShowAsync(LocalizeHelper.GetText("psw_warn_info3", @"密码为英数组合，8位以上且符合以下规则其中三类：大小写字母、数字、特殊符号!@#$%^&*()+,-./:;<=>?@[\]^_`{|}、汉字、英文，其中至少一个是特殊符号（空格计入特殊符号）。"),
                    LocalizeHelper.GetText("notice_title", "提示"), MessageButtons.OkCancel, this);
            return;
        }

        if (newPassword != confirmPassword)
        {
            await
                ResultDialog.ShowAsync(LocalizeHelper.GetText("entry_userpsw_notequal", "用户密码与确认密码不一致！"),
                    LocalizeHelper.GetText("notice_title", "提示"), MessageButtons.OkCancel, this);
            return;
        }

        string captcha = await CaptchaWindow.ShowAsync(this);
        if (string.IsNullOrEmpty(captcha))
        {
            return;
        }

        try
        {
            var result =
                await ServerGateway.ChangeUserPasswordAsync(loginId, applyId, currentPassword, newPassword, reason, captcha);

            if (result.C == RslCode.Success)
            {
                await
                    ResultDialog.ShowAsync(
                        LocalizeHelper.GetText(
                            "entry_userpsw_change_suc", "修改用户密码成功，请点击确定关闭本窗口！"),
                        null, MessageButtons.Ok, this);
                Close();
                return;
            }

            await
                ResultDialog.ShowAsync(
                    LocalizeHelper.GetText("entry_userpsw_change_fail" + result.D, "修改用户密码，" + result.D),
                    null, MessageButtons.Ok, this);
        }
        catch (Exception ex)
        {
            await
                ResultDialog.ShowAsync(
                    LocalizeHelper.GetText("entry_userpsw_change_fail" + ex.Message, "修改用户密码" + ex.Message),
                    null, MessageButtons.Ok, this);
        }
    }

    /// <summary>
    /// The XAML is kept out of the name generator because the fields above are declared by hand:
    /// load it and look each named control up.
    /// </summary>
    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
        TitleBar = this.FindControl<TitleBarControl>("TitleBar");
        AccountLabel = this.FindControl<TextBlock>("AccountLabel");
        AccountBox = this.FindControl<TextBox>("AccountBox");
        CurrentPasswordLabel = this.FindControl<TextBlock>("CurrentPasswordLabel");
        CurrentPasswordBox = this.FindControl<TextBox>("CurrentPasswordBox");
        ApplyIdLabel = this.FindControl<TextBlock>("ApplyIdLabel");
        ApplyIdBox = this.FindControl<TextBox>("ApplyIdBox");
        ReasonLabel = this.FindControl<TextBlock>("ReasonLabel");
        ReasonBox = this.FindControl<TextBox>("ReasonBox");
        NewPasswordLabel = this.FindControl<TextBlock>("NewPasswordLabel");
        NewPasswordBox = this.FindControl<TextBox>("NewPasswordBox");
        SubmitButton = this.FindControl<Button>("SubmitButton");
        ConfirmLabel = this.FindControl<TextBlock>("ConfirmLabel");
        ConfirmPasswordBox = this.FindControl<TextBox>("ConfirmPasswordBox");
        CancelButton = this.FindControl<Button>("CancelButton");
        ErrorLabel = this.FindControl<TextBlock>("ErrorLabel");
        NoticeLabel = this.FindControl<TextBlock>("NoticeLabel");
    }

    private void LocalizeHelper_LanguageChanged(object? sender, EventArgs e)
    {
        UpdateLocalizedText();
    }

    private void TitleBar_LanguageSwitched(object? sender, EventArgs e)
    {
        UpdateLocalizedText();
    }

    private void RegisterWindow_KeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            Close();
        }
    }

    private void UpdateLocalizedText()
    {
        Title = LocalizeHelper.GetText("Đổi mật khẩu người dùng", "Change user password");
        TitleBar.Title = Title;
        AccountLabel.Text = LocalizeHelper.GetText("Tài khoản", "Account");
        CurrentPasswordLabel.Text = LocalizeHelper.GetText("Mật khẩu hiện tại", "Current password");
        ApplyIdLabel.Text = LocalizeHelper.GetText("Mã yêu cầu", "Apply ID");
        ReasonLabel.Text = LocalizeHelper.GetText("Lý do", "Reason");
        NewPasswordLabel.Text = LocalizeHelper.GetText("Mật khẩu mới", "New password");
        ConfirmLabel.Text = LocalizeHelper.GetText("Xác nhận mật khẩu", "Confirm password");
        SubmitButton.Content = LocalizeHelper.GetText("Gửi", "Submit");
        CancelButton.Content = LocalizeHelper.GetText("Hủy", "Cancel");
    }

    private void SubmitButton_Click(object? sender, RoutedEventArgs e)
    {
        SubmitPasswordChange();
    }

    private void CancelButton_Click(object? sender, RoutedEventArgs e)
    {
        Close();
    }
}
