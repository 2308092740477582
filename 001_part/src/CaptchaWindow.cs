using Avalonia.Controls;

namespace BackEnd;

public sealed partial class CaptchaWindow : Window
{
    /// <summary>
    /// Shows the server's captcha and returns the typed code, or null on cancel.
    /// </summary>
    public static Task<string?> ShowAsync(Window owner) => throw new NotImplementedException();

    /// <summary>
    /// Asks for an email address; null or empty on cancel.
    /// </summary>
    public static Task<string?> GetEmailAccount(Window owner) => throw new NotImplementedException();
}
