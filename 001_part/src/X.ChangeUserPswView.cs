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
    internal TitleBarControl LanguageChooser;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal Avalonia.Controls.TextBlock EmailLabel;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal Avalonia.Controls.TextBox EmailBox;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal Avalonia.Controls.TextBlock DisplayNameLabel;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal Avalonia.Controls.TextBox CompanyBox;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal Avalonia.Controls.TextBlock PhoneLabel;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal Avalonia.Controls.TextBox DisplayNameBox;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal Avalonia.Controls.TextBlock NicknameLabel;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal Avalonia.Controls.TextBox NicknameBox;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal Avalonia.Controls.TextBlock PasswordHintLabel;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.8.0")]
    internal Avalonia.Controls.TextBox PasswordBox;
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
        LanguageChooser.cox += LanguageChooser_Changed;
        UpdateLocalizedText();
    }

    private async void SubmitRegistration()
    {
        string strLoginId = EmailBox.Text;
        string strApplyId = DisplayNameBox.Text;
        string reason = NicknameBox.Text;
        var pwd = CompanyBox.Text;
        string newPsw = PasswordBox.Text;
        string cfmPsw = ConfirmPasswordBox.Text;

        if (string.IsNullOrWhiteSpace(strLoginId) || string.IsNullOrWhiteSpace(strApplyId)
                                                  || string.IsNullOrWhiteSpace(reason) || string.IsNullOrWhiteSpace(pwd)
                                                  || string.IsNullOrWhiteSpace(newPsw) || string.IsNullOrWhiteSpace(cfmPsw))
        {
            await
                ResultDialog.ShowAsync(LocalizeHelper.GetText("change_psw_warn", "修改密码，请完整填写相关内容"),
                    LocalizeHelper.GetText("notice_title", "提示"), MessageButtons.OkCancel, this);
            return;
        }
        strLoginId = strLoginId.ToLowerInvariant();
        // 验证账号
        if (!Regex.IsMatch(strLoginId, @"^(?=.*?[a-z])(?=.*?[0-9])[a-z0-9]{6,}$"))
        {
            await
                ResultDialog.ShowAsync(LocalizeHelper.GetText("psw_format_test3", @"用户账号由英文+数字+符号组成，最少：6位"),
                    LocalizeHelper.GetText("notice_title", "提示"), MessageButtons.OkCancel, this);
            return;
        }

        if (!PackageUpdater.ug(newPsw))
        {
            await
                ResultDialog.ShowAsync(LocalizeHelper.GetText("psw_warn_info3", @"密码为英数组合，8位以上且符合以下规则其中三类：大小写字母、数字、特殊符号!@#$%^&*()+,-./:;<=>?@[\]^_`{|}、汉字、英文，其中至少一个是特殊符号（空格计入特殊符号）。"),
                    LocalizeHelper.GetText("notice_title", "提示"), MessageButtons.OkCancel, this);
            return;
        }

        if (newPsw != cfmPsw)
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
            var xRslContent =
                await ServerGateway.auv(strLoginId, strApplyId, pwd, newPsw, reason, captcha);

            if (xRslContent.C == RslCode.Success)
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
                    LocalizeHelper.GetText("entry_userpsw_change_fail" + xRslContent.D, "修改用户密码，" + xRslContent.D),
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
        LanguageChooser = this.FindControl<TitleBarControl>("LanguageChooser");
        EmailLabel = this.FindControl<TextBlock>("EmailLabel");
        EmailBox = this.FindControl<TextBox>("EmailBox");
        DisplayNameLabel = this.FindControl<TextBlock>("DisplayNameLabel");
        CompanyBox = this.FindControl<TextBox>("CompanyBox");
        PhoneLabel = this.FindControl<TextBlock>("PhoneLabel");
        DisplayNameBox = this.FindControl<TextBox>("DisplayNameBox");
        NicknameLabel = this.FindControl<TextBlock>("NicknameLabel");
        NicknameBox = this.FindControl<TextBox>("NicknameBox");
        PasswordHintLabel = this.FindControl<TextBlock>("PasswordHintLabel");
        PasswordBox = this.FindControl<TextBox>("PasswordBox");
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

    private void LanguageChooser_Changed(object? sender, EventArgs e)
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
        LanguageChooser.Title = Title;
        EmailLabel.Text = LocalizeHelper.GetText("Tài khoản", "Account");
        DisplayNameLabel.Text = LocalizeHelper.GetText("Mật khẩu hiện tại", "Current password");
        PhoneLabel.Text = LocalizeHelper.GetText("Mã yêu cầu", "Apply ID");
        NicknameLabel.Text = LocalizeHelper.GetText("Lý do", "Reason");
        PasswordHintLabel.Text = LocalizeHelper.GetText("Mật khẩu mới", "New password");
        ConfirmLabel.Text = LocalizeHelper.GetText("Xác nhận mật khẩu", "Confirm password");
        SubmitButton.Content = LocalizeHelper.GetText("Gửi", "Submit");
        CancelButton.Content = LocalizeHelper.GetText("Hủy", "Cancel");
    }

    private void SubmitButton_Click(object? sender, RoutedEventArgs e)
    {
        SubmitRegistration();
    }

    private void CancelButton_Click(object? sender, RoutedEventArgs e)
    {
        Close();
    }
}
