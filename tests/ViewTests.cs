/*
 * Headless UI tests that drive the real windows and views against the StandIn market and HTTP
 * backend. Each test awaits StandIn.MarketAsync or reads StandIn.Url before touching the UI, then
 * acts through the Ui helpers: clicking buttons, answering message dialogs and polling with
 * Ui.Until. Tests also share static settings (language, port, member folder, logo) through
 * DataFolderPicker and LocalizeHelper. Tests that change a shared setting restore it in a finally
 * block or by a later step, so later tests start from the same state.
 */
using System.Collections.ObjectModel;
using AlnoVio.Crypto.Shared;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Threading;
using BackEnd;
using RPSoft.Utils;
using Xunit;
using DR = BackEnd.DialogResult;
using DT = AlnoVio.Crypto.Shared.DataTypeEnum;
using MB = BackEnd.MessageButtons;

namespace Tests;

public class ViewTests
{
    /// <summary>
    /// Runs pending dispatcher jobs every 20 ms until the time is up, so Pump(300) makes about
    /// fifteen passes. Unlike Ui.Until it waits for no condition, which lets a test prove that
    /// nothing changes during the interval.
    /// </summary>
    private static async Task Pump(int ms)
    {
        for (var end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; await Task.Delay(20)) Dispatcher.UIThread.RunJobs();
    }

    /// <summary>
    /// Hosts the control as the content of a new shown window, so it gets loaded and laid out. The
    /// window becomes the view's Parent, which the title bar test relies on.
    /// </summary>
    private static T Show<T>(T view) where T : Control
    {
        new Window { Content = view }.Show();
        return view;
    }

    [AvaloniaFact]
    public async Task Start_logs_in_loads_behind_splash_and_shows_main_window()
    {
        // MarketAsync runs the whole start sequence and returns the main window. SeenAtStart
        // records the windows opened on the way, and each kind must appear exactly once.
        var main = await StandIn.MarketAsync();
        Assert.Equal(1, StandIn.SeenAtStart.OfType<LoginWindow>().Count());
        Assert.Equal(1, StandIn.SeenAtStart.OfType<SplashScreen>().Count());
        Assert.Same(main, NotificationWindow2.Current);
        Assert.Equal(StandIn.User, ServerGateway.UserName);
        Assert.Equal(SharedState.GetConnectionCount(), MarketDataSync.GetManager(DT.Daily).GetWorkers().Count);
        // The history tab's content is filled after startup rather than at once, so it is polled
        // instead of asserted.
        await Ui.Until(() => main.HistoryTab.Content is SymbolHistoryView);
        Assert.Contains(main.GetLogicalDescendants(), p => p is TitleBarControl);
        var quotes = (ObservableCollection<QuoteViewModel>)((QuoteView)main.QuotesTab.Content!).quotesGrid.ItemsSource!;
        var notes = (MainView)main.NotificationsHost.Content!;
        // The user's own list: 1001 was read as the user before the start (StandIn.StartAsync).
        await Ui.Until(() => quotes.Count == 5 && notes.ItemsList.ItemsSource is System.Data.DataView table
            && table.Cast<System.Data.DataRowView>().Any(r => (long)r["NtfId"] == 1001 && (int)r["IsRead"] == 1));
        // Order() sorts the symbols, so the check does not depend on the grid's row order.
        Assert.Equal(["BNBUSDT", "BTCUSDT", "ETHUSDT", "LTCUSDT", "SOLUSDT"], quotes.Select(q => q.Symbol).Order());
        // The settings button opens an InstallWindow, which is closed here so it cannot stay open
        // into the next test.
        Ui.Click(main.SettingsButton);
        (await Ui.WaitFor<InstallWindow>()).Close();
    }

    [AvaloniaFact]
    public async Task Title_bar_switches_language_opens_support_reloads_and_sizes()
    {
        await StandIn.MarketAsync();
        await Ui.Loaded();
        var bar = new TitleBarControl { EnableMinimizedButton = true, EnableMaximizedButton = true, EnableCloseButton = true, EnableChangeLanguageButton = true, EnableReloadButton = true };
        var window = (Window)Show(bar).Parent!;
        var other = new LocalizedDialogWindow();
        other.Show();
        // The assertions below fix the panel order: 0 language, 1 support, 2 reload, 3 minimize, 4
        // maximize, 5 close.
        Button B(int i) => (Button)bar.ButtonPanel.Children[i];
        var switched = 0;
        bar.LanguageSwitched += (_, _) => switched++;
        try
        {
            Ui.Click(B(0));
            // One click switches both language flags to Vietnamese and fires LanguageSwitched
            // once. The button then shows "VI", and the already open LocalizedDialogWindow
            // re-localizes its header.
            Assert.Equal((1, true, "VI", "Hỗ trợ"), (switched, LocalizeHelper.Vietnamese && DataFolderPicker.IsVietnamese(), (string?)B(0).Content, other.HeaderText.Text));
            Ui.Click(B(0));
            Assert.Equal((2, "EN", "Support"), (switched, (string?)B(0).Content, other.HeaderText.Text));
        }
        finally
        {
            // Resets both flags even when an assertion fails, so later tests run in English.
            LocalizeHelper.Vietnamese = false;
            DataFolderPicker.SetVietnamese(false);
        }
        other.Close();
        Ui.Click(B(1));
        (await Ui.WaitFor<LocalizedDialogWindow>(w => w != other)).Close();
        var service = MarketDataSync.GetQuoteService();
        Ui.Click(B(2));
        // Reload replaces the quote service instance, so reference inequality proves it happened.
        Assert.NotSame(service, MarketDataSync.GetQuoteService());
        // Waits for the reloaded data before the window-state buttons are used.
        await Ui.Loaded();
        Ui.Click(B(3));
        Assert.Equal(WindowState.Minimized, window.WindowState);
        Ui.Click(B(4));
        // The maximize button also switches its glyph to "❐" while maximized. A second click
        // restores Normal.
        Assert.Equal((WindowState.Maximized, "❐"), (window.WindowState, (string?)B(4).Content));
        Ui.Click(B(4));
        Assert.Equal(WindowState.Normal, window.WindowState);
        Ui.Click(B(5));
        Assert.False(Ui.IsOpen(window));
    }

    [AvaloniaFact]
    public async Task Quotes_load_filter_by_coin_refresh_and_poll()
    {
        await StandIn.MarketAsync();
        await Ui.Loaded();
        var view = Show(new QuoteView());
        var rows = (ObservableCollection<QuoteViewModel>)view.quotesGrid.ItemsSource!;
        await Ui.Until(() => rows.Count == MarketDataSync.Quotes.Count);
        // The coin box holds one entry per quote plus one extra entry, so index 2 selects a
        // particular coin. Its Tag carries the symbol.
        Assert.Equal(MarketDataSync.Quotes.Count + 1, view.coinComboBox.ItemCount);
        Assert.NotEmpty(view.statusText.Text!);
        view.coinComboBox.SelectedIndex = 2;
        var symbol = ((ComboBoxItem)view.coinComboBox.SelectedItem!).Tag;
        await Ui.Until(() => rows.Count == 1 && rows[0].Symbol == (string?)symbol);
        var first = rows[0];
        Ui.Click(view.refreshButton);
        // Refresh replaces the row object, so a reference comparison detects it even if the values
        // are equal.
        await Ui.Until(() => rows.Count == 1 && rows[0] != first);
        first = rows[0];
        view.autoRefreshCheckBox.IsChecked = true;
        await Ui.Until(() => rows.Count == 1 && rows[0] != first, 3000);
        view.autoRefreshCheckBox.IsChecked = false;
        // The first pause lets a poll already in flight land before the row is captured. The next
        // 1.5 s with the same instance shows that polling stopped.
        await Pump(300);
        first = rows[0];
        await Pump(1500);
        Assert.Same(first, rows[0]);
    }

    [AvaloniaFact]
    public async Task History_lists_chosen_symbols_bars_by_range_and_type()
    {
        await StandIn.MarketAsync();
        await Ui.Loaded();
        var view = Show(new SymbolHistoryView());
        // AllSymbols must be every quote symbol in default string order.
        Assert.Equal(MarketDataSync.Quotes.Keys.OrderBy(s => s), view.AllSymbols.Select(s => s.Symbol));
        var rows = (ObservableCollection<HistInfoViewModel>)view.HistoryList.ItemsSource!;
        view.SymbolSearchBox.SelectedItem = view.AllSymbols.First(s => s.Symbol == "BTCUSDT");
        await Ui.Until(() => rows.Count > 0);
        var keys = rows.Select(r => r.History.TradingKey).ToList();
        // Rows must be newest first, judged by TradingKey descending.
        Assert.Equal(keys.OrderByDescending(k => k), keys);
        Assert.InRange(keys.Count, 7, 9);
        // The oldest key must be no earlier than the key for seven days ago, computed with the
        // same EncryptDate used for daily keys.
        Assert.True(keys[^1] >= DataHelper.EncryptDate(DateTime.Now.Date.AddDays(-7), DT.Daily));
        var top = rows[0];
        Assert.Matches(@"^\d\d/\w{3}/\d{4}\(\w+\)$", top.TradingTime);
        Assert.Matches(@"^\d{1,3}(,\d{3})+(\.\d+)?$", top.ClosePx);
        // The Change text begins with one of two fixed prefixes, chosen by the sign of
        // ChangeValue.
        Assert.StartsWith(top.ChangeValue > 0 ? "1127877650" : "1127877642", top.Change);
        Assert.Equal(top.ChangeValue > 0 ? Brushes.Green : Brushes.Red, top.ChangeColor);
        view.RangeComboBox.SelectedIndex = 3;
        // Range index 3 widens the list to at least 120 rows. Time type index 1 then gives at
        // least 576 rows, with times shown as hours and minutes.
        await Ui.Until(() => rows.Count >= 120);
        view.TimeTypeComboBox.SelectedIndex = 1;
        await Ui.Until(() => rows.Count >= 576);
        Assert.Matches(@"^\d\d/\w{3}/\d{4} \d\d:\d\d$", rows[0].TradingTime);
    }

    private static async Task<InstallWindow> Settings(Window owner)
    {
        // ShowAsync is not awaited. The running window is fetched instead, so the test can drive
        // it while it is open.
        _ = InstallWindow.ShowAsync(owner);
        return await Ui.WaitFor<InstallWindow>();
    }

    /// <summary>
    /// Uses a new HttpClient per call. A refused connection surfaces as HttpRequestException.
    /// </summary>
    private static Task<string> Get(string url) => new HttpClient().GetStringAsync(url);

    [AvaloniaFact]
    public async Task Settings_switch_http_server_shut_down_and_reload_data()
    {
        await StandIn.MarketAsync();
        await Ui.Loaded();
        var (owner, port) = (Ui.Owner(), StandIn.FreePort());
        var w = await Settings(owner);
        // The port starts disabled, and the box shows the port from settings.
        Assert.Equal((false, DataFolderPicker.GetPort().ToString()), (w.portEnabledCheckBox.IsChecked, w.portTextBox.Text));
        w.portEnabledCheckBox.IsChecked = true;
        w.portTextBox.Text = port.ToString();
        Ui.Click(w.applyButton);
        // The awaited value is the text of the confirmation dialog, which is answered with its
        // first button.
        Assert.Equal("1127929513", await Ui.Answer(0));
        await Ui.Until(() => !Ui.IsOpen(w));
        // Applying writes the new port into the settings file and starts a server that serves
        // /quotes on it.
        Assert.Contains($"\"Port\": {port}", File.ReadAllText(DataFolderPicker.SettingsPath));
        Assert.Contains("BTCUSDT", await Get($"http://127.0.0.1:{port}/quotes"));
        w = await Settings(owner);
        w.portEnabledCheckBox.IsChecked = false;
        Ui.Click(w.applyButton);
        await Ui.Answer(0);
        Assert.False(DataFolderPicker.IsPortEnabled());
        // Once the port is disabled, nothing listens there, so the request must fail.
        await Assert.ThrowsAsync<HttpRequestException>(() => Get($"http://127.0.0.1:{port}/quotes"));

        w = await Settings(owner);
        Ui.Click(w.shutdownButton);
        // Shutdown asks for a data type first. Picking daily must cancel only the daily manager.
        Ui.Click(await Ui.WaitFor<DataTypeDialog>(), "DailyButton");
        await Ui.Until(() => !Ui.IsOpen(w));
        Assert.Equal((true, false), (MarketDataSync.GetManager(DT.Daily).IsCancelled(), MarketDataSync.GetManager(DT.Monthly).IsCancelled()));
        w = await Settings(owner);
        Ui.Click(w.resetButton);
        // Reset shows two dialogs in turn. After loading, the daily manager is running again.
        Assert.Equal("1127929085", await Ui.Answer(0));
        Assert.Equal("1127929739", await Ui.Answer(0));
        await Ui.Loaded();
        Assert.False(MarketDataSync.GetManager(DT.Daily).IsCancelled());
        w.Close();
    }

    [AvaloniaFact]
    public async Task Settings_refuse_bad_ports_fail_update_and_ask_on_close()
    {
        // The value is discarded; only the read itself is needed before the window is opened.
        _ = StandIn.Url;
        var w = await Settings(Ui.Owner());
        w.portEnabledCheckBox.IsChecked = true;
        // Covers both out-of-range ends (0 and 65536) and a non-number. Each gets the same message
        // and leaves the port disabled.
        foreach (var text in new[] { "0", "65536", "abc" })
        {
            w.portTextBox.Text = text;
            Ui.Click(w.applyButton);
            Assert.Equal("1127929377", await Ui.Answer(0));
        }
        Assert.False(DataFolderPicker.IsPortEnabled());
        Ui.Click(w.updateButton);
        Assert.StartsWith("1127930878", await Ui.Answer(0));
        w.Close();
        // The first close asks a question. Answering with the second button keeps the window open,
        // and the next close answered with the first button closes it.
        Assert.Equal("1127879267", await Ui.Answer(1));
        Assert.True(Ui.IsOpen(w));
        w.Close();
        await Ui.Answer(0);
        await Ui.Until(() => !Ui.IsOpen(w));
    }

    [AvaloniaFact]
    public async Task Member_folder_is_asked_created_and_saved()
    {
        _ = StandIn.Url;
        var (home, old, temp) = (Environment.GetEnvironmentVariable("HOME"), DataFolderPicker.GetMemberInfoPath(), Directory.CreateTempSubdirectory().FullName);
        // HOME is pointed at a temp folder, so the default member folder is created there. The
        // finally block restores HOME and the old path and deletes the folder.
        Environment.SetEnvironmentVariable("HOME", temp);
        try
        {
            DataFolderPicker.SetMemberInfoPath("");
            var owner = Ui.Owner();
            var ask = DataFolderPicker.EnsureMemberInfoPath(owner);
            // Declining returns false and leaves the path empty. Accepting shows a message
            // containing the temp path and creates HOME/AlnoVio/MemberData, which is then saved to
            // settings.
            await Ui.Answer(1);
            Assert.False(await ask);
            Assert.Empty(DataFolderPicker.GetMemberInfoPath());
            ask = DataFolderPicker.EnsureMemberInfoPath(owner);
            Assert.Contains(temp, await Ui.Answer(0));
            Assert.True(await ask);
            var folder = Path.Combine(temp, "AlnoVio", "MemberData");
            Assert.True(Directory.Exists(folder));
            Assert.Contains(folder, File.ReadAllText(DataFolderPicker.SettingsPath));
        }
        finally
        {
            Environment.SetEnvironmentVariable("HOME", home);
            DataFolderPicker.SetMemberInfoPath(old);
            Directory.Delete(temp, true);
        }
    }

    [AvaloniaFact]
    public async Task Splash_shows_download_progress_and_closes()
    {
        var show = SplashScreen.ShowSplashAsync(Ui.Owner());
        var splash = await Ui.WaitFor<SplashScreen>();
        Assert.Equal("1127924319", splash.statusText.Text);
        // 2048 × 1024 = 2,097,152 bytes, which is shown as 2,048 KB with a group separator.
        SplashScreen.ShowProgress(2048 * 1024);
        await Ui.Until(() => splash.statusText.Text == "Downloading: 2,048 KB");
        SplashScreen.CloseSplash();
        // Closing the splash also completes the task returned by ShowSplashAsync.
        await Ui.Until(() => show.IsCompleted && !Ui.IsOpen(splash));
    }

    [AvaloniaFact]
    public async Task Logo_is_downloaded_cached_and_saved()
    {
        _ = StandIn.Url;
        // Constructing the control starts the logo download. The file is cached as logo.png and
        // its name is written to settings. A control created later gets a preview from it.
        _ = new CachedImageControl();
        await Ui.Until(() => DataFolderPicker.GetLogoFileName() == "logo.png" && File.Exists(Path.Combine(AppPaths.GetCachePath(), "logo.png")));
        Assert.Contains("\"LogoFileName\": \"logo.png\"", File.ReadAllText(DataFolderPicker.SettingsPath));
        await Ui.Until(() => new CachedImageControl().Preview.Source != null);
    }

    [AvaloniaFact]
    public void Converters_and_view_models_values_formats_colours()
    {
        object? C(Avalonia.Data.Converters.IValueConverter c, object? v) => c.Convert(v, typeof(object), null, LocalizeHelper.CultureInfo);
        // Only a boxed int matches: 0L gives false for IsZero, and 1L gives false for OneToTrue.
        // OpacityConverter turns 1 into 0.5 and anything else, null included, into 1.
        Assert.Equal(new object?[] { true, false, false, false }, new object?[] { 0, 0L, 1, null }.Select(v => C(new IsZeroConverter(), v)));
        Assert.Equal(new object?[] { true, false, false, false }, new object?[] { 1, 1L, 2, "1" }.Select(v => C(new OneToTrueConverter(), v)));
        Assert.Equal(new object?[] { 0.5, 1d, 1d }, new object?[] { 1, 2, null }.Select(v => C(new OpacityConverter(), v)));

        QuoteViewModel Q(decimal close, decimal refPx) => new(new QuoteInfo { ClosePx = close, RefPx = refPx, LowPx = 99, Vol = 1500000, StatusCode = "E" });
        var up = Q(105, 100);
        // Close 105 against ref 100 gives +5 and +5%. Volume 1,500,000 shows as 1.5M. A low of 99
        // below ref is red.
        Assert.Equal(("+5", "+5%", "1.5M", "105"), (up.Change, up.ChangePercent, up.Vol, up.ClosePx));
        Assert.Equal((Brushes.Green, Brushes.Green, Brushes.Red, Brushes.Green), (up.ChangeColor, up.ClosePxColor, up.LowPxColor, up.StatusCodeColor));
        Assert.Equal(("-5", "-5%", Brushes.Red), (Q(95, 100).Change, Q(95, 100).ChangePercent, Q(95, 100).ChangeColor));
        // An equal close shows "-" and "-.-" in goldenrod. A ref of 0 also gives "-.-" instead of
        // dividing by zero.
        Assert.Equal(("-", "-.-", Brushes.Goldenrod, "-.-"), (Q(100, 100).Change, Q(100, 100).ChangePercent, Q(100, 100).ChangeColor, Q(5, 0).ChangePercent));

        HistInfoViewModel H(decimal close, decimal refPx, DT type = DT.Daily) =>
            new(new HistInfo { TradingKey = 1, ClosePx = close, RefPx = refPx, LowPx = 99, Vol = 2500 }, type);
        var bar = H(1234.567m, 1000);
        // Daily key 1 formats as 02/Jan/1970(Friday), 1234.567 rounds to 1,234.57, and 2500 shows
        // as 2.5K.
        Assert.Equal(("02/Jan/1970(Friday)", "1,234.57", "2.5K"), (bar.TradingTime, bar.ClosePx, bar.Vol));
        // The change is 234.567, and the percent is 234.567 / 1000 = 23.4567, rounded to 23.46.
        // Both are wrapped in fixed text.
        Assert.Equal(("1127877650234.567", "1127877650" + "23.46" + "1127877668"), (bar.Change, bar.ChangePercent));
        Assert.Equal((Brushes.Green, Brushes.Red), (bar.ChangeColor, bar.LowPxColor));
        Assert.Equal(("11278776425", Brushes.Red), (H(95, 100).Change, H(95, 100).ChangeColor));
        Assert.Equal(("1127877634", "1127877634.1127877658"), (H(100, 100).Change, H(100, 0).ChangePercent));
        Assert.Equal("01/Jan/1970 00:05", H(1, 1, DT.Monthly).TradingTime);

        TypeListPair<int, string> P(int key, string items) => new(key, items);
        Assert.True(P(1, "a").Equals(P(1, "a")) && P(1, "a").GetHashCode() == P(1, "a").GetHashCode());
        // Equality needs both key and items to match, and null is never equal.
        Assert.False(P(1, "a").Equals(P(2, "a")) || P(1, "a").Equals(P(1, "b")) || P(1, "a").Equals(null));
    }

    [AvaloniaFact]
    public async Task Dialogs_return_the_choice_or_the_default()
    {
        _ = StandIn.Url;
        var owner = Ui.Owner();
        // Each row gives the buttons, the index pressed and the expected result. Rows pressing -1
        // expect the default, DR.No.
        foreach (var (buttons, press, expected) in new (MB, int, DR)[] { (MB.Ok, 0, DR.Ok), (MB.OK_Error, 0, DR.Ok), (MB.OkCancel, 0, DR.Ok), (MB.OkCancel, 1, DR.No),
            (MB.YesNo, 0, DR.Yes), (MB.YesNo, 1, DR.No), (MB.Close, 0, DR.No), (MB.CustomOk_Question, 0, DR.DRCustomOk), (MB.CustomOk_Question, 1, DR.No),
            (MB.YesNo, -1, DR.No), (MB.None, -1, DR.No) })
        {
            var ask = ResultDialog.ShowAsync("m", null, buttons, owner);
            Assert.Equal("m", await Ui.Answer(press));
            Assert.Equal(expected, await ask);
        }
        // An owner window that was never shown still lets the dialog run and return its choice.
        var alone = ResultDialog.ShowAsync("n", null, MB.YesNo, new Window());
        Assert.Equal("n", await Ui.Answer(0));
        Assert.Equal(DR.Yes, await alone);

        foreach (var (button, expected) in new (string?, (bool, DT?))[] { ("DailyButton", (true, DT.Daily)), ("MonthlyButton", (true, DT.Monthly)), ("CancelButton", (false, null)), (null, (false, null)) })
        {
            var choose = DataTypeDialog.ShowDialogAsync(owner);
            var dialog = await Ui.WaitFor<DataTypeDialog>();
            // Closing the dialog without a button gives the same (false, null) result as Cancel.
            if (button == null) dialog.Close();
            else Ui.Click(dialog, button);
            Assert.Equal(expected, await choose);
        }

        var captcha = CaptchaWindow.ShowAsync(owner);
        var window = await Ui.WaitFor<CaptchaWindow>();
        await Ui.SolveCaptcha();
        // Solving returns the text that was shown. Cancelling returns null.
        Assert.Equal(window.CaptchaText.Text, await captcha);
        captcha = CaptchaWindow.ShowAsync(owner);
        Ui.Click(await Ui.WaitFor<CaptchaWindow>(w => w != window), "CancelButton");
        Assert.Null(await captcha);
    }
}
