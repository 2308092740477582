/*
 * Window that collects a licence key and runs the activation steps in order: it rejects a blank
 * key, asks the user to confirm the key, gets a captcha from CaptchaWindow, then sends both to
 * ServerGateway.ActivateLicenceAsync. The Activate button starts that flow. The window closes
 * after the success message is dismissed or when Escape is pressed. Texts are set once in the
 * constructor and again each time LocalizeHelper raises LanguageChanged.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using RPSoft.Framework.Shared;
using RPSoft.Utils;

namespace BackEnd;

public sealed partial class ActivationWindow : Window
{
    public ActivationWindow()
    {
        InitializeComponent();
        LocalizeHelper.LanguageChanged += HandleLanguageChanged;
        KeyDown += HandleKeyDown;
        UpdateTexts();
    }

    private async void ActivateFlow()
    {
        string licenseKey = LicenseKeyBox.Text;
        // Whitespace-only input counts as empty. Any other key is used exactly as typed, without
        // trimming, in the confirmation text and the server call.
        if (string.IsNullOrWhiteSpace(licenseKey))
        {
            await ResultDialog.ShowAsync(LocalizeHelper.GetText(LabelCache.Get(1127926442), LabelCache.Get(1127926505)), LocalizeHelper.GetText(LabelCache.Get(1127880103), LabelCache.Get(1127880119)), MessageButtons.Ok, this);
            return;
        }

        var confirm = await ResultDialog.ShowAsync(LocalizeHelper.GetText(LabelCache.Get(1127927048) + licenseKey + LabelCache.Get(1127904185), LabelCache.Get(1127927193) + licenseKey + LabelCache.Get(1127904185)), LocalizeHelper.GetText(LabelCache.Get(1127879334), LabelCache.Get(1127879359)), MessageButtons.OkCancel, this);
        // Any result other than Ok ends the flow with no further message.
        if (confirm != DialogResult.Ok) return;

        var captcha = await CaptchaWindow.ShowAsync(this);
        // A null or empty captcha ends the flow without a message.
        if (string.IsNullOrEmpty(captcha)) return;

        try
        {
            var result = await ServerGateway.ActivateLicenceAsync(licenseKey, captcha);

            // For any code other than RslCode.Success, result.D is appended to the failure text
            // and the window stays open, so another key can be tried.
            if (result.C != RslCode.Success)
            {
                await ResultDialog.ShowAsync(LocalizeHelper.GetText(LabelCache.Get(1127927266) + result.D, LabelCache.Get(1127926807) + result.D), null, MessageButtons.None, this);
                return;
            }

            await ResultDialog.ShowAsync(LocalizeHelper.GetText(LabelCache.Get(1127926828), LabelCache.Get(1127926953)), null, MessageButtons.None, this);
            Close();
        }
        catch (Exception ex)
        {
            // Exceptions from the server call or from the dialogs inside the try are shown with
            // their message, and the window also stays open.
            await ResultDialog.ShowAsync(LocalizeHelper.GetText(LabelCache.Get(1127882576) + ex.Message, LabelCache.Get(1127882595) + ex.Message), null, MessageButtons.None, this);
        }
    }

    /// <summary>
    /// Shows the window as a dialog of owner.
    /// </summary>
    public static async Task ShowAsync(Window owner)
    {
        await new ActivationWindow().ShowDialog(owner);
    }

    private void HandleLanguageChanged(object? sender, EventArgs e)
    {
        UpdateTexts();
    }

    private void HandleKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            Close();
        }
    }

    private void UpdateTexts()
    {
        Title = LocalizeHelper.GetText("Kích hoạt bản quyền", "Licence activation");
        TitleBar.Title = Title;
        LicenseKeyLabel.Text = LocalizeHelper.GetText("Mã bản quyền", "Licence key");
        ActivateButton.Content = LocalizeHelper.GetText("Kích hoạt", "Activate");
    }

    private void OnActivateClick(object? sender, RoutedEventArgs e)
    {
        // The flow is started without being awaited, so this handler returns at the first await
        // inside ActivateFlow.
        ActivateFlow();
    }
}
