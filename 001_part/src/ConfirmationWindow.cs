using System;
using System.ComponentModel;
using Avalonia.Controls;
using Avalonia.Input;
using RPSoft.Utils;
using RPSoft.Framework.Shared;

namespace BackEnd;

public sealed partial class ConfirmationWindow : Window
{
    private bool _closeByUserClick = false;
    private bool _pressedLogin = false;
    private bool _haveNotLoggedIn;

    private string _serverUrl = string.Empty;
    private string _username = string.Empty;
    private string _PasswordConfirmA = string.Empty;
    private string _PasswordConfirmB = string.Empty;

    public ConfirmationWindow()
    {
        // Apply current language
        this.ReloadTexts(true);
        LocalizeHelper.LanguageChanged += this.ReloadTexts;

        // Add key event handlers
        this.KeyDown += this.OnWindowKeyDown;

        this.Closing += this.OnWindowClosing;

        InitializeLayout();
        LoadSettings();
        this.RefreshView();
    }

    /// <summary>
    /// Runs as async void, so Closing returns at the first await; e.Cancel must be set before
    /// awaiting or the window closes anyway.
    /// </summary>
    private async void OnWindowClosing(object? sender, CancelEventArgs e)
    {
        // Only intercepts when both flags are set; any other close proceeds without a prompt.
        if (_pressedLogin && _closeByUserClick)
        {
            // Prevent the default closing behavior
            e.Cancel = true;

            var answer = await ResultDialog.ShowAsync(
                LocalizeHelper.GetText(LabelCache.Get(1127879648), LabelCache.Get(1127879267)),
                LocalizeHelper.GetText(LabelCache.Get(1127879334), LabelCache.Get(1127879359)),
                MessageButtons.YesNo,
                this);
            if (answer == DialogResult.Yes)
            {
                // Cleared before Close so the re-raised Closing event passes through instead of
                // asking again.
                _pressedLogin = false;
                Close();
            }
        }
    }

    private async void Submit()
    {
        // Blank or whitespace-only input stops here, before any captcha is requested.
        if (string.IsNullOrWhiteSpace(AccountBox.Text))
        {
            await ResultDialog.ShowAsync(
                LocalizeHelper.GetText(LabelCache.Get(1127880021), LabelCache.Get(1127880072)),
                LocalizeHelper.GetText(LabelCache.Get(1127880103), LabelCache.Get(1127880119)),
                MessageButtons.OkCancel,
                this);
            return;
        }

        var captcha = await CaptchaWindow.ShowAsync(this);
        // A null or empty captcha counts as cancelled and nothing is sent.
        if (string.IsNullOrEmpty(captcha))
        {
            return;
        }

        ActRsl result;
        try
        {
            result = await ServerGateway.VerifyAsync(AccountBox.Text, captcha);
        }
        catch (Exception ex)
        {
            // A call that fails (server or network down) is a failure with the error as its detail.
            result = new ActRsl { C = RslCode.Failed, D = ex.Message };
        }
        // Any code other than Success is a failure, and its D detail is appended to the
        // message.
        if (result.C != RslCode.Success)
        {
            await ResultDialog.ShowAsync(
                LocalizeHelper.GetText(LabelCache.Get(1127880130) + result.D, LabelCache.Get(1127880177) + result.D),
                null,
                MessageButtons.Ok,
                this);
            return;
        }

        _pressedLogin = false;
        // The message is owned by this window, so it is shown before the window closes: a dialog
        // cannot open over a closed owner.
        await ResultDialog.ShowAsync(
            LocalizeHelper.GetText(LabelCache.Get(1127879687), LabelCache.Get(1127879768)),
            null,
            MessageButtons.Ok,
            this);
        CloseDialog();
    }

    private async void ChangePassword()
    {
        await ChangePasswordWindow.ShowAsync(this);
    }

    private async void PromptClose()
    {
        // When _pressedLogin is false the dialog closes without asking.
        if (_pressedLogin)
        {
            var answer = await ResultDialog.ShowAsync(
                LocalizeHelper.GetText(LabelCache.Get(1127879373), LabelCache.Get(1127879968)),
                LocalizeHelper.GetText(LabelCache.Get(1127879334), LabelCache.Get(1127879359)),
                MessageButtons.YesNo,
                this);
            if (answer != DialogResult.Yes)
            {
                return;
            }
        }

        RestoreValues();
        CloseDialog();
    }

    /// <summary>
    /// Shows the window as a dialog of owner.
    /// </summary>
    public static async Task ShowAsync(Window owner)
    {
        await new ConfirmationWindow().ShowDialog(owner);
    }

    /// <summary>
    /// Sets the window title; unless titleOnly, also the texts of the controls, which exist only
    /// once InitializeLayout has loaded them.
    /// </summary>
    private void ReloadTexts(bool titleOnly)
    {
        Title = LocalizeHelper.GetText("Xác nhận tài khoản", "Account confirmation");
        if (titleOnly)
        {
            return;
        }

        TitleBar.Title = Title;
        AccountLabel.Text = LocalizeHelper.GetText("Tài khoản", "Account");
        SubmitButton.Content = LocalizeHelper.GetText("Xác nhận", "Confirm");
        ChangePasswordButton.Content = LocalizeHelper.GetText("Đổi mật khẩu", "Change password");
        CloseButton.Content = LocalizeHelper.GetText("Đóng", "Close");
    }

    private void ReloadTexts(object? sender, EventArgs e)
    {
        ReloadTexts(false);
    }

    private void OnWindowKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            PromptClose();
        }
    }

    private void InitializeLayout()
    {
        InitializeComponent(true);
        // Pressing the submit button is the login this window's closing asks about.
        SubmitButton.Click += (_, _) =>
        {
            _pressedLogin = true;
            Submit();
        };
        ChangePasswordButton.Click += (_, _) => ChangePassword();
        CloseButton.Click += (_, _) => PromptClose();
        // Once shown, a close that does not come through CloseDialog is the user's.
        Opened += (_, _) => _closeByUserClick = true;
        ReloadTexts(false);
    }

    private void LoadSettings()
    {
        _serverUrl = DataFolderPicker.GetServerUrl();
        _username = ServerGateway.UserName;
        _haveNotLoggedIn = string.IsNullOrEmpty(_username);
    }

    private void RefreshView()
    {
        AccountBox.Text = _username;
    }

    private void RestoreValues()
    {
        RefreshView();
    }

    private void CloseDialog()
    {
        _closeByUserClick = false;
        Close();
    }
}
