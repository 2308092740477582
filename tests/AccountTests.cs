using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using BackEnd;
using RPSoft.Framework.Shared;
using Xunit;

namespace Tests;

public class AccountTests
{
    /// <summary>
    /// The two change tests set the demo account to this password, and RestoreAsync can only
    /// succeed once the account holds it.
    /// </summary>
    private const string Temp = "Temp@2026";

    /// <summary>
    /// Passes only when Ui.WaitFor gives up with a TimeoutException, that is, when no window of
    /// type T appeared within 500 ms.
    /// </summary>
    private static async Task AssertNo<T>() where T : Window =>
        await Assert.ThrowsAsync<TimeoutException>(() => Ui.WaitFor<T>(timeoutMs: 500));

    /// <summary>
    /// Waits for the window to close, then awaits the task that showed it, so an exception raised
    /// by the dialog still fails the test.
    /// </summary>
    private static async Task Closed(Window window, Task show)
    {
        await Ui.Until(() => !Ui.IsOpen(window));
        await show;
    }

    /// <summary>
    /// Puts the demo password back through the gateway; succeeds only if it had been changed to Temp.
    /// </summary>
    private static async Task<ActRsl> RestoreAsync()
    {
        // ChangePasswordAsync is given no user, so the gateway's user name is set first; the
        // user-password test never sets it.
        ServerGateway.UserName = StandIn.User;
        return await ServerGateway.ChangePasswordAsync(Temp, StandIn.Password, await ServerGateway.GetCaptchaAsync());
    }

    // Account, current password, apply id, reason, new password, confirmation.
    private static void Fill(RegisterWindow w, params string[] v)
    {
        // The box order decides which value goes where; fewer than six values would throw when
        // indexing.
        TextBox[] boxes = [w.AccountBox, w.CurrentPasswordBox, w.ApplyIdBox, w.ReasonBox, w.NewPasswordBox, w.ConfirmPasswordBox];
        for (var i = 0; i < boxes.Length; i++) boxes[i].Text = v[i];
    }

    private static void Fill(ChangePasswordWindow w, string oldPassword, string newPassword, string confirmPassword)
    {
        w.OldPasswordInput.Text = oldPassword;
        w.NewPasswordInput.Text = newPassword;
        w.ConfirmPasswordInput.Text = confirmPassword;
    }

    [AvaloniaFact]
    public async Task Login_returns_the_trimmed_lower_case_user_and_remembers_it()
    {
        // The file is deleted first, so the first login window starts with nothing remembered.
        var kept = Path.Combine(AppContext.BaseDirectory, "lastuser.txt");
        File.Delete(kept);
        var owner = Ui.Owner();
        try
        {
            var login = new LoginWindow().ShowTempUserAsync(owner);
            var window = await Ui.WaitFor<LoginWindow>();
            window.UsernameBox.Text = "  Demo01 ";
            window.PasswordBox.Text = " Pw 1 ";
            window.RememberMeCheckBox.IsChecked = true;
            Ui.Click(window.LoginButton);
            // The name comes back trimmed and lower-cased, the password exactly as typed, and the
            // third item is false for a login, unlike the cancel below.
            Assert.Equal(("demo01", " Pw 1 ", false), await login);

            var again = new LoginWindow().ShowTempUserAsync(owner);
            window = await Ui.WaitFor<LoginWindow>();
            // The second window fills the name and ticks the box from what the first one kept.
            await Ui.Until(() => window.UsernameBox.Text == "demo01" && window.RememberMeCheckBox.IsChecked == true);
            window.RememberMeCheckBox.IsChecked = false;
            // Unticking the box alone, with no further click, is expected to leave no
            // lastuser.txt.
            Assert.False(File.Exists(kept));
            Ui.Click(window.CancelButton);
            Assert.Equal(("", "", true), await again);
        }
        finally
        {
            File.Delete(kept);
        }
    }

    [AvaloniaFact]
    public async Task Change_user_password_succeeds_and_closes()
    {
        // Read only for its side effect, so whatever StandIn sets up is ready before the window
        // calls the gateway.
        _ = StandIn.Url;
        var window = new RegisterWindow();
        var show = window.ShowDialog(Ui.Owner());
        Fill(window, "Demo01", StandIn.Password, "REQ-1001", "reset", Temp, Temp);
        ActRsl restored;
        try
        {
            Ui.Click(window.SubmitButton);
            await Ui.SolveCaptcha();
            Assert.Equal("修改用户密码成功，请点击确定关闭本窗口！", await Ui.Answer(0));
            await Closed(window, show);
        }
        finally
        {
            restored = await RestoreAsync();
        }
        Assert.Equal(RslCode.Success, restored.C);
    }

    [AvaloniaFact]
    public async Task Change_user_password_warns_on_each_rule_and_shows_the_servers_reason()
    {
        _ = StandIn.Url;
        var window = new RegisterWindow();
        var show = window.ShowDialog(Ui.Owner());
        string[] valid = ["demo01", "Wrong@2026", "REQ-1001", "reset", Temp, Temp];
        // Changes one field of a copy of valid, submits and returns the warning. No captcha is
        // solved because a failed check stops before it.
        async Task<string> Submit(int field, string value)
        {
            var v = (string[])valid.Clone();
            v[field] = value;
            Fill(window, v);
            Ui.Click(window.SubmitButton);
            return await Ui.Answer(0);
        }

        // A single space counts as blank in each of the six boxes.
        for (var i = 0; i < valid.Length; i++)
            Assert.Equal("修改密码，请完整填写相关内容", await Submit(i, " "));
        foreach (var account in new[] { "abcdef", "123456", "abc12", "demo_01" })
            Assert.StartsWith("用户账号由英文", await Submit(0, account));
        foreach (var newPassword in new[] { "abc", "Apply2026", "apply@#$%", "Ap@2026" })
            Assert.StartsWith("密码为英数组合", await Submit(4, newPassword));
        // "temp@2026" differs from Temp only in the case of its first letter, so the two passwords
        // are compared case-sensitively.
        Assert.Equal("用户密码与确认密码不一致！", await Submit(5, "temp@2026"));

        // All rules met, but the current password is wrong: the server's reason, window stays.
        Fill(window, valid);
        Ui.Click(window.SubmitButton);
        await Ui.SolveCaptcha();
        // The server's refusal text follows the window's prefix directly.
        Assert.Equal("修改用户密码，The old password is wrong", await Ui.Answer(0));
        Assert.True(Ui.IsOpen(window));
        // A refused change leaves the dialog open, so it is closed here and its task awaited.
        window.Close();
        await show;
    }

    [AvaloniaFact]
    public async Task Change_password_succeeds_and_closes()
    {
        _ = StandIn.Url;
        ServerGateway.UserName = StandIn.User;
        var show = ChangePasswordWindow.ShowAsync(Ui.Owner());
        var window = await Ui.WaitFor<ChangePasswordWindow>();
        Fill(window, StandIn.Password, Temp, Temp);
        ActRsl restored;
        try
        {
            Ui.Click(window.SubmitButton);
            await Ui.SolveCaptcha();
            Assert.Equal("Submitted Successfully!", await Ui.Answer(0));
            await Closed(window, show);
            // After a successful change, the gateway holds the new password as its own.
            Assert.Equal(Temp, ServerGateway.Password);
        }
        finally
        {
            restored = await RestoreAsync();
        }
        Assert.Equal(RslCode.Success, restored.C);
    }

    [AvaloniaFact]
    public async Task Change_password_warns_on_blanks_and_mismatch_and_shows_the_servers_reason()
    {
        _ = StandIn.Url;
        ServerGateway.UserName = StandIn.User;
        var show = ChangePasswordWindow.ShowAsync(Ui.Owner());
        var window = await Ui.WaitFor<ChangePasswordWindow>();
        async Task<string> Submit(string first, string second, string third)
        {
            Fill(window, first, second, third);
            Ui.Click(window.SubmitButton);
            return await Ui.Answer(0);
        }

        // Each check fails in turn before any captcha: a blank old password, a blank new password
        // and confirmation, and a mismatch in case only.
        Assert.Equal("Confirm Contact Unit", await Submit(" ", Temp, Temp));
        Assert.Equal("Please enter a name", await Submit("Old@2026", " ", " "));
        Assert.Equal("The corresponding inputs are inconsistent", await Submit("Old@2026", Temp, "temp@2026"));

        Fill(window, "Wrong@2026", Temp, Temp);
        Ui.Click(window.SubmitButton);
        await Ui.SolveCaptcha();
        // "Submission failed!" is followed directly by the server's reason.
        Assert.Equal("Submission failed!The old password is wrong", await Ui.Answer(0));
        Assert.True(Ui.IsOpen(window));
        window.Close();
        await show;
    }

    [AvaloniaFact]
    public async Task Account_confirmation_succeeds_and_closes_with_a_message()
    {
        _ = StandIn.Url;
        ServerGateway.UserName = StandIn.User;
        var show = ConfirmationWindow.ShowAsync(Ui.Owner());
        var window = await Ui.WaitFor<ConfirmationWindow>();
        // The account box is prefilled with the gateway's user name.
        Assert.Equal(StandIn.User, window.AccountBox.Text);
        Ui.Click(window.SubmitButton);
        await Ui.SolveCaptcha();
        Assert.Equal("1127879768", await Ui.Answer(0));
        await Closed(window, show);
    }

    [AvaloniaFact]
    public async Task Account_confirmation_refuses_blank_wrong_captcha_and_unknown_account_and_asks_before_closing()
    {
        _ = StandIn.Url;
        var show = ConfirmationWindow.ShowAsync(Ui.Owner());
        var window = await Ui.WaitFor<ConfirmationWindow>();

        // The change-password button opens a ChangePasswordWindow, which is closed straight away.
        Ui.Click(window.ChangePasswordButton);
        var change = await Ui.WaitFor<ChangePasswordWindow>();
        change.Close();

        // A blank account is refused without any captcha.
        window.AccountBox.Text = "  ";
        Ui.Click(window.SubmitButton);
        Assert.Equal("1127880072", await Ui.Answer(0));

        window.AccountBox.Text = "nobody1";
        Ui.Click(window.SubmitButton);
        await Ui.SolveCaptcha("WRONG");
        Assert.Equal("1127880177Wrong or expired captcha", await Ui.Answer(0));
        // The wrong answer used up the earlier captcha id, so this submit shows a new captcha.
        // That captcha passes, and nobody1 matches no user name or email.
        Ui.Click(window.SubmitButton);
        await Ui.SolveCaptcha();
        Assert.Equal("1127880177Account nobody1 does not exist", await Ui.Answer(0));
        // The server gone once the captcha is shown: the failure with its reason, the window stays.
        Ui.Click(window.SubmitButton);
        var captcha = await Ui.WaitFor<CaptchaWindow>();
        // Waiting for the captcha text means the captcha was fetched while the server was still
        // up, so the failure comes from the submit itself.
        await Ui.Until(() => !string.IsNullOrEmpty(captcha.CaptchaText.Text));
        await StandIn.ServerDownAsync(async () =>
        {
            await Ui.SolveCaptcha();
            Assert.StartsWith("1127880177Connection refused", await Ui.Answer(0));
        });
        Assert.True(Ui.IsOpen(window));

        // After a login attempt both the close button and the window's close ask first.
        Ui.Click(window.CloseButton);
        Assert.Equal("1127879968", await Ui.Answer(1));
        Assert.True(Ui.IsOpen(window));
        window.Close();
        Assert.Equal("1127879267", await Ui.Answer(1));
        Assert.True(Ui.IsOpen(window));
        window.Close();
        Assert.Equal("1127879267", await Ui.Answer(0));
        await Closed(window, show);
    }

    [AvaloniaFact]
    public async Task Licence_activation_is_refused_with_the_reason()
    {
        _ = StandIn.Url;
        var show = ActivationWindow.ShowAsync(Ui.Owner());
        var window = await Ui.WaitFor<ActivationWindow>();
        window.LicenseKeyBox.Text = "KEY-1";
        Ui.Click(window, "ActivateButton");
        Assert.Equal("1127927193KEY-11127904185", await Ui.Answer(0));
        await Ui.SolveCaptcha();
        Assert.Equal("1127926807Licence key KEY-1 cannot be activated: no licence service is available", await Ui.Answer(-1));
        Assert.True(Ui.IsOpen(window));
        window.Close();
        await show;
    }

    [AvaloniaFact]
    public async Task Licence_activation_stops_on_blank_key_declined_confirm_or_cancelled_captcha()
    {
        _ = StandIn.Url;
        var show = ActivationWindow.ShowAsync(Ui.Owner());
        var window = await Ui.WaitFor<ActivationWindow>();
        window.LicenseKeyBox.Text = " ";
        Ui.Click(window.ActivateButton);
        Assert.Equal("1127926505", await Ui.Answer(0));

        window.LicenseKeyBox.Text = "KEY-2";
        Ui.Click(window.ActivateButton);
        // After answer 1 to the confirmation no captcha window follows. After answer 0 below, one
        // does, and cancelling it shows no result dialog.
        await Ui.Answer(1);
        await AssertNo<CaptchaWindow>();

        Ui.Click(window.ActivateButton);
        await Ui.Answer(0);
        Ui.Click((await Ui.WaitFor<CaptchaWindow>()).CancelButton);
        await AssertNo<ResultDialog>();
        window.Close();
        await show;
    }
}
