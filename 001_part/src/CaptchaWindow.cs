using Avalonia.Controls;
using Avalonia.Interactivity;
using RPSoft.Utils;

namespace BackEnd;

public sealed partial class CaptchaWindow : Window
{
    private bool _emailMode;
    private string? _result;

    public CaptchaWindow()
    {
        InitializeComponent(true);
        LocalizeHelper.LanguageChanged += UpdateTexts;
        UpdateTexts();
    }

    /// <summary>
    /// Shows the server's captcha and returns the typed code, or null on cancel.
    /// </summary>
    public static async Task<string?> ShowAsync(Window owner)
    {
        var window = new CaptchaWindow();
        try
        {
            window.CaptchaText.Text = await ServerGateway.GetCaptchaAsync();
        }
        catch (Exception ex)
        {
            // The window still opens, with the reason in place of the captcha; the user cancels.
            window.CaptchaText.Text = ex.Message;
        }

        await window.ShowDialog(owner);
        return window._result;
    }

    /// <summary>
    /// Asks for an email address; null or empty on cancel.
    /// </summary>
    public static async Task<string?> GetEmailAccount(Window owner)
    {
        var window = new CaptchaWindow { _emailMode = true };
        window.CaptchaText.IsVisible = false;
        window.UpdateTexts();
        await window.ShowDialog(owner);
        return window._result;
    }

    private void UpdateTexts(object? sender = null, EventArgs? e = null)
    {
        Title = _emailMode ? LocalizeHelper.GetText("Email", "Email") : LocalizeHelper.GetText("Mã xác nhận", "Captcha");
        PromptText.Text = _emailMode
            ? LocalizeHelper.GetText("Nhập địa chỉ email:", "Enter your email address:")
            : LocalizeHelper.GetText("Nhập mã hiển thị bên dưới:", "Type the code shown below:");
        OkButton.Content = LocalizeHelper.GetText("Đồng ý", "OK");
        CancelButton.Content = LocalizeHelper.GetText("Hủy", "Cancel");
    }

    private void OkButton_Click(object? sender, RoutedEventArgs e)
    {
        _result = CodeBox.Text?.Trim();
        Close();
    }

    private void CancelButton_Click(object? sender, RoutedEventArgs e)
    {
        _result = null;
        Close();
    }
}
