using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Interactivity;
using Avalonia.Threading;
using BackEnd;

[assembly: AvaloniaTestApplication(typeof(Tests.TestApp))]

namespace Tests;

public static class TestApp
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}

/// <summary>
/// Starts the stand-in server once on a free loopback port and points the program's settings at it.
/// </summary>
public static class StandIn
{
    public const string User = "demo01";
    public const string Password = "Demo@2026";
    private static readonly Lazy<string> _url = new(Start);
    private static Process? _server;

    public static string Url => _url.Value;

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static string Start()
    {
        var url = "http://127.0.0.1:" + FreePort();
        var configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name;
        var dll = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs/Server/bin", configuration, "net10.0/Server.dll"));
        _server = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {url}") { WorkingDirectory = Path.GetDirectoryName(dll)!, RedirectStandardOutput = true });
        AppDomain.CurrentDomain.ProcessExit += (_, _) => _server.Kill(true);
        using var client = new HttpClient();
        for (var i = 0; ; i++)
        {
            try
            {
                client.GetStringAsync(url + "/api/init").GetAwaiter().GetResult();
                break;
            }
            catch (HttpRequestException) when (i < 100)
            {
                Thread.Sleep(200);
            }
        }
        var settings = Path.Combine(Path.GetTempPath(), "backend-tests-" + Guid.NewGuid().ToString("N") + ".json");
        File.WriteAllText(settings, $$"""{ "ServerUrl": "{{url}}", "ConnectionCount": 2, "PortEnabled": false, "Port": {{FreePort()}} }""");
        DataFolderPicker.SettingsPath = settings;
        DataFolderPicker.Initialize();
        SharedState.Initialize();
        ServerGateway.UserName = User;
        ServerGateway.Password = Password;
        return url;
    }

    private static Task<NotificationWindow2>? _main;

    /// <summary>
    /// Windows of each kind seen opening during the program's start.
    /// </summary>
    public static List<Window> SeenAtStart { get; } = new();

    /// <summary>
    /// Starts the program once as its user does: the main window, the login (typed with spaces and
    /// capitals), then the data behind the splash. The main window stays open for the whole run:
    /// closing it stops the program (ShutdownSignal).
    /// </summary>
    public static Task<NotificationWindow2> MarketAsync() => _main ??= StartAsync();

    private static async Task<NotificationWindow2> StartAsync()
    {
        _ = Url;
        DataFolderPicker.SetMemberInfoPath(Directory.CreateTempSubdirectory("backend-member").FullName);
        // The user has read one notification; the program itself starts with no user.
        await ServerGateway.GetNotificationContentAsync(1001);
        ServerGateway.UserName = string.Empty;
        using var seen = Window.WindowOpenedEvent.AddClassHandler<Window>((w, _) => SeenAtStart.Add(w));
        var main = new NotificationWindow2();
        main.Show();
        var login = await Ui.WaitFor<LoginWindow>();
        login.UsernameBox.Text = " Demo01 ";
        login.PasswordBox.Text = Password;
        Ui.Click(login.LoginButton);
        await Ui.Loaded();
        // The main window's views load last; other tests change the user or reload only after that.
        await Ui.Until(() => main.QuotesTab.Content is QuoteView { quotesGrid.ItemsSource: System.Collections.ICollection { Count: > 0 } }
            && main.NotificationsHost.Content is MainView { ItemsList.ItemsSource: System.Data.DataView });
        return main;
    }

    /// <summary>
    /// Runs the work with the program's settings pointed at a port where nothing listens, as when the
    /// server is down, then puts the settings back as they were.
    /// </summary>
    public static async Task ServerDownAsync(Func<Task> work)
    {
        DataFolderPicker.Save();
        var saved = File.ReadAllText(DataFolderPicker.SettingsPath);
        File.WriteAllText(DataFolderPicker.SettingsPath, saved.Replace(Url, "http://127.0.0.1:" + FreePort()));
        DataFolderPicker.Initialize();
        try
        {
            await work();
        }
        finally
        {
            File.WriteAllText(DataFolderPicker.SettingsPath, saved);
            DataFolderPicker.Initialize();
        }
    }

    /// <summary>
    /// Pushes a message through the stand-in's publish endpoint.
    /// </summary>
    public static async Task PublishAsync(int type, int index, string topic, string data)
    {
        using var client = new HttpClient();
        var body = System.Text.Json.JsonSerializer.Serialize(new { type, index, msg = new { t = topic, d = data } });
        (await client.PostAsync(Url + "/api/publish", new StringContent(body, System.Text.Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
    }
}

/// <summary>
/// Finds the windows the program opens and works their controls as a user would.
/// </summary>
public static class Ui
{
    private static readonly List<Window> _open = new();

    static Ui()
    {
        Window.WindowOpenedEvent.AddClassHandler<Window>((w, _) => _open.Add(w));
        Window.WindowClosedEvent.AddClassHandler<Window>((w, _) => _open.Remove(w));
    }

    public static Window Owner()
    {
        var owner = new Window();
        owner.Show();
        return owner;
    }

    /// <summary>
    /// Waits until a window of type T (matching the condition) is open and returns the newest.
    /// </summary>
    public static async Task<T> WaitFor<T>(Func<T, bool>? condition = null, int timeoutMs = 10000) where T : Window
    {
        var watch = Stopwatch.StartNew();
        while (true)
        {
            Dispatcher.UIThread.RunJobs();
            var found = _open.OfType<T>().LastOrDefault(w => condition?.Invoke(w) ?? true);
            if (found != null) return found;
            if (watch.ElapsedMilliseconds > timeoutMs) throw new TimeoutException("No " + typeof(T).Name + " opened");
            await Task.Delay(20);
        }
    }

    public static async Task Until(Func<bool> condition, int timeoutMs = 10000)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            if (watch.ElapsedMilliseconds > timeoutMs) throw new TimeoutException();
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(20);
        }
    }

    /// <summary>
    /// Waits until the quotes and both history types are loaded (after the start or a reset).
    /// </summary>
    public static Task Loaded() => Until(() => !MarketDataSync.Quotes.IsEmpty && !_open.OfType<SplashScreen>().Any()
        && MarketDataSync.GetManager(AlnoVio.Crypto.Shared.DataTypeEnum.Daily).IsDone()
        && MarketDataSync.GetManager(AlnoVio.Crypto.Shared.DataTypeEnum.Monthly).IsDone(), 30000);

    public static bool IsOpen(Window window) => _open.Contains(window);

    public static void Click(Button button) => button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    public static void Click(Control root, string name) => Click(root.FindControl<Button>(name) ?? throw new ArgumentException("No button " + name));

    /// <summary>
    /// Waits for a ResultDialog, returns its message and presses the button at the given position.
    /// </summary>
    public static async Task<string> Answer(int button = 0, Func<ResultDialog, bool>? condition = null)
    {
        var dialog = await WaitFor(condition);
        var text = dialog.MessageText.Text ?? string.Empty;
        if (button < 0) dialog.Close();
        else Click((Button)dialog.ButtonPanel.Children[button]);
        return text;
    }

    /// <summary>
    /// Types the code the captcha window shows (or the given wrong one) and confirms.
    /// </summary>
    public static async Task SolveCaptcha(string? code = null)
    {
        var captcha = await WaitFor<CaptchaWindow>();
        await Until(() => !string.IsNullOrEmpty(captcha.CaptchaText.Text));
        captcha.CodeBox.Text = code ?? captcha.CaptchaText.Text;
        Click(captcha.OkButton);
    }
}
