/*
 * Runs the main window, which sets its texts and redoes them on each language change. When it
 * opens, StartAsync picks the member folder and asks for a login, closing the window on cancel. It
 * then loads the market data behind a splash, builds the three views and starts the local HTTP
 * server, when the port is enabled, and the update service. Closing the window fires the shared
 * shutdown signal.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using RPSoft.Utils;

namespace BackEnd;

/// <summary>
/// The main window: notifications, quotes and history, and a button for each other window.
/// </summary>
public sealed partial class NotificationWindow2 : Window
{
    public static NotificationWindow2? Current { get; private set; }

    public NotificationWindow2()
    {
        // Current holds the newest window built; it is set before InitializeComponent, so it is
        // already set while the controls load.
        Current = this;
        InitializeComponent();
        Localize();
        LocalizeHelper.LanguageChanged += (_, _) => Localize();
        Opened += async (_, _) => await StartAsync();
        // The signal's token source is never replaced, so after this window closes NeedToStop
        // stays true and every ShutdownSignal.WaitAsync returns false.
        Closed += (_, _) => ShutdownSignal.Stop();
    }

    private void Localize()
    {
        LoginButton.Content = LocalizeHelper.GetText("Đăng nhập", "Login");
        UserPasswordButton.Content = LocalizeHelper.GetText("Mật khẩu người dùng", "User password");
        AccountButton.Content = LocalizeHelper.GetText("Tài khoản", "Account");
        LicenceButton.Content = LocalizeHelper.GetText("Giấy phép", "Licence");
        SubscriptionButton.Content = LocalizeHelper.GetText("Đăng ký gói", "Subscription");
        SettingsButton.Content = LocalizeHelper.GetText("Cài đặt", "Settings");
        LanguageButton.Content = LocalizeHelper.GetText("Ngôn ngữ", "Language");
        QuotesTab.Header = LocalizeHelper.GetText("Báo giá", "Quotes");
        HistoryTab.Header = LocalizeHelper.GetText("Lịch sử", "History");
    }

    /// <summary>
    /// Member folder, login, then the data behind the splash, the views that load it, the local HTTP
    /// port and the update loop.
    /// </summary>
    private async Task StartAsync()
    {
        await DataFolderPicker.EnsureMemberInfoPath(this);
        // A cancelled login closes the window, which also fires the shutdown signal, so nothing
        // else starts.
        if (!await LoginAsync())
        {
            Close();
            return;
        }
        // The splash task is started without waiting, so the data loads behind it; it is awaited
        // only after CloseSplash.
        var splash = SplashScreen.ShowSplashAsync(this);
        try
        {
            await MarketDataSync.StartAsync();
        }
        catch (Exception ex)
        {
            // A failed load is logged and shown, and startup then still builds the views and
            // starts the server and updates.
            Log.Write(LogType.Error, "Start: " + ex.Message);
            SplashScreen.CloseSplash();
            await ResultDialog.ShowAsync(LocalizeHelper.GetText("Không tải được dữ liệu: ", "Loading the data failed: ") + ex.Message, null, MessageButtons.OK_Error, this);
        }
        SplashScreen.CloseSplash();
        await splash;
        // The views do their first load when they are built, so they are built once the user and the data are there.
        NotificationsHost.Content = new MainView();
        QuotesTab.Content = new QuoteView();
        HistoryTab.Content = new SymbolHistoryView();
        if (DataFolderPicker.IsPortEnabled())
        {
            HttpServer.Start();
        }
        UpdateService.Start();
    }

    private async Task<bool> LoginAsync()
    {
        // Only a cancel fails here; the user and password are stored without being checked.
        var (user, password, isCancel) = await new LoginWindow().ShowTempUserAsync(this);
        if (isCancel)
        {
            return false;
        }
        ServerGateway.UserName = user;
        ServerGateway.Password = password;
        return true;
    }

    private async void OnLoginClick(object? sender, RoutedEventArgs e)
    {
        if (await LoginAsync())
        {
            // Reset drops the loaded quotes and history and loads them again with new managers, so
            // the new user's data replaces the old.
            MarketDataSync.Reset();
        }
    }

    private async void OnChangeUserPasswordClick(object? sender, RoutedEventArgs e) => await new RegisterWindow().ShowDialog(this);

    private async void OnAccountClick(object? sender, RoutedEventArgs e) => await ConfirmationWindow.ShowAsync(this);

    private async void OnLicenceClick(object? sender, RoutedEventArgs e) => await ActivationWindow.ShowAsync(this);

    private async void OnSubscriptionClick(object? sender, RoutedEventArgs e) => await RecordsWindow.ShowAsync(this);

    private async void OnSettingsClick(object? sender, RoutedEventArgs e) => await InstallWindow.ShowAsync(this);

    private async void OnLocalizedClick(object? sender, RoutedEventArgs e) => await LocalizedWindow.ShowAsync(this);
}
