/*
 * Exercises the market data back end against the running program that StandIn.MarketAsync starts:
 * history stores and quotes loaded per CId, records and quotes pushed through the publish
 * endpoint, the local HTTP server's routes and port changes, the update check and package
 * extraction, and HistoryStore and DataSyncManager used on their own. Most tests first await
 * LoadedAsync, which starts the program only once and waits until its data is in, so the tests
 * share that global state. Each test puts back what it changes, such as the port, the log path, or
 * the last bar or quote. Asynchronous effects are awaited by polling with a ten-second limit.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Net;
using System.Reflection;
using AlnoVio.Crypto.Shared;
using Avalonia.Headless.XUnit;
using BackEnd;
using RPSoft.Utils;
using Xunit;

namespace Tests;

public class MarketDataTests
{
    /// <summary>
    /// Manager of the Daily history; its stores and counts come from the program StandIn started.
    /// </summary>
    private static DataSyncManager Daily => MarketDataSync.GetManager(DataTypeEnum.Daily);
    /// <summary>
    /// Named FiveMin but bound to the Monthly manager, whose keys SharedTests shows to be epoch
    /// seconds divided by 300.
    /// </summary>
    private static DataSyncManager FiveMin => MarketDataSync.GetManager(DataTypeEnum.Monthly);

    /// <summary>
    /// Polls an async condition every 20 ms and throws TimeoutException once more than 10 000 ms
    /// have passed; unlike Ui.Until it runs no dispatcher jobs, so it is used for back-end state
    /// rather than windows.
    /// </summary>
    private static async Task Until(Func<Task<bool>> condition)
    {
        var watch = Stopwatch.StartNew();
        while (!await condition())
        {
            if (watch.ElapsedMilliseconds > 10000) throw new TimeoutException();
            await Task.Delay(20);
        }
    }

    /// <summary>
    /// MarketAsync caches its task, so only the first caller starts the program; Ui.Loaded then
    /// waits until quotes exist, no splash is open and both managers report done.
    /// </summary>
    private static async Task LoadedAsync()
    {
        await StandIn.MarketAsync();
        await Ui.Loaded();
    }

    /// <summary>
    /// Fetches the whole daily history of a symbol in one store and takes its final element with
    /// [^1], which throws if that store holds no bars for the symbol.
    /// </summary>
    private static async Task<HistInfo> LastAsync(string symbol, int cid) => (await MarketDataSync.GetHistoricDataAsync(DataTypeEnum.Daily, cid, symbol, 0))[^1];

    /// <summary>
    /// Builds a delta chain the way SharedTests does: the first bar is encoded against null, each
    /// later bar against its predecessor, and the parts are joined by '#'.
    /// </summary>
    private static string Chain(params HistInfo[] bars) => string.Join("#", bars.Select((b, i) => b.Encode(i == 0 ? null! : bars[i - 1], false)));

    /// <summary>
    /// High and low sit one above and one below the close, and the volume equals the key, so fields
    /// differ from bar to bar; Bar(12, 102m) has high 103, low 101 and volume 12.
    /// </summary>
    private static HistInfo Bar(long key, decimal close) => new() { TradingKey = key, ClosePx = close, HighPx = close + 1, LowPx = close - 1, Vol = key };

    [AvaloniaFact]
    public async Task Data_sync_loads_stores_by_CId_and_takes_published_records_and_quotes()
    {
        await LoadedAsync();
        // Two stores per manager, matching the ConnectionCount of 2 in the settings StandIn
        // writes.
        Assert.Equal(2, Daily.GetWorkers().Count);
        Assert.Equal(1, MarketDataSync.Quotes["BTCUSDT"].CId);
        Assert.Equal(2, MarketDataSync.Quotes["SOLUSDT"].CId);
        Assert.Equal(120, (await MarketDataSync.GetHistoricDataAsync(DataTypeEnum.Daily, 1, "BTCUSDT", 0)).Count);
        // BTCUSDT lives only in store 1, so asking store 2 gives an empty list rather than an
        // error.
        Assert.Empty(await MarketDataSync.GetHistoricDataAsync(DataTypeEnum.Daily, 2, "BTCUSDT", 0));
        Assert.Equal(576, (await MarketDataSync.GetHistoricDataAsync(DataTypeEnum.Monthly, 2, "SOLUSDT", 0)).Count);
        Assert.Contains(("LTCUSDT", 120L), await Daily.CollectCounts());
        Assert.Contains(("ETHUSDT", 576L), await FiveMin.CollectCounts());

        // A published record replaces the last bar of SOLUSDT (store 2), then the original is put back.
        var last = await LastAsync("SOLUSDT", 2);
        // Cloning leaves the original untouched, so the loop's second pass republishes it and
        // restores the store for later tests.
        var changed = last.Clone();
        changed.ClosePx += 7;
        foreach (var bar in new[] { changed, last })
        {
            // Type 0 is daily history and index 2 the second store; the bar has the same
            // TradingKey as the last one, so it replaces that bar rather than adding one.
            await StandIn.PublishAsync(0, 2, "SOLUSDT", bar.Encode(null!));
            // The close price is awaited, not the count, because a replacement leaves the bar
            // count unchanged.
            await Until(async () => (await LastAsync("SOLUSDT", 2)).ClosePx == bar.ClosePx);
        }

        var quote = MarketDataSync.Quotes["LTCUSDT"];
        var moved = quote.Clone();
        moved.ClosePx += 3;
        foreach (var q in new[] { moved, quote })
        {
            // With type 2 the message updates MarketDataSync.Quotes rather than history, as the
            // wait below checks.
            await StandIn.PublishAsync(2, 1, "LTCUSDT", q.Encode());
            await Until(() => Task.FromResult(MarketDataSync.Quotes["LTCUSDT"].ClosePx == q.ClosePx));
        }
        // Republishing the quote must leave its CId as it was.
        Assert.Equal(quote.CId, MarketDataSync.Quotes["LTCUSDT"].CId);
    }

    [AvaloniaFact]
    public async Task Http_server_answers_records_counts_and_quotes_and_follows_the_port()
    {
        await LoadedAsync();
        // The port is a process-wide setting, so it is saved here and put back in finally.
        var oldPort = DataFolderPicker.GetPort();
        using var client = new HttpClient();
        // Reads the port at each call, so after SetPort the URL targets the new port.
        string Url(string path) => "http://127.0.0.1:" + DataFolderPicker.GetPort() + "/" + path;
        try
        {
            DataFolderPicker.SetPort(StandIn.FreePort());
            HttpServer.Start();
            var data = await client.GetStringAsync(Url("data?type=0&symbol=BTCUSDT"));
            // The data route returns the same text FetchValue gives over the full key range.
            Assert.Equal(await Daily.FetchValue(1, "BTCUSDT", long.MinValue, long.MaxValue), data);
            Assert.Equal((await LastAsync("BTCUSDT", 1)).TradingKey, HistInfo.Parse(data)[^1].TradingKey);
            // Counts come back as '#'-separated 'symbol|count' entries; type 1 selects the Monthly
            // data.
            Assert.Contains("SOLUSDT|576", (await client.GetStringAsync(Url("counts?type=1"))).Split('#'));
            Assert.Equal(MarketDataSync.Quotes["ETHUSDT"].Encode(), await client.GetStringAsync(Url("quotes?symbol=ETHUSDT")));

            // Built before the restart, so it still names the old port.
            var before = Url("quotes");
            DataFolderPicker.SetPort(StandIn.FreePort());
            await HttpServer.RestartAsync();
            Assert.Equal(MarketDataSync.Quotes.Count, (await client.GetStringAsync(Url("quotes"))).Split('#').Length);
            // A new client has no pooled connection to the old port and must open one, which fails
            // once the old listener is stopped.
            await Assert.ThrowsAsync<HttpRequestException>(() => new HttpClient().GetStringAsync(before));
        }
        finally
        {
            await HttpServer.StopAsync();
            DataFolderPicker.SetPort(oldPort);
        }
    }

    [AvaloniaFact]
    public async Task Http_routes_refuse_bad_arguments_and_unknown_stores()
    {
        await LoadedAsync();
        var oldPort = DataFolderPicker.GetPort();
        using var client = new HttpClient();
        async Task<HttpStatusCode> Status(string path) => (await client.GetAsync("http://127.0.0.1:" + DataFolderPicker.GetPort() + "/" + path)).StatusCode;
        try
        {
            DataFolderPicker.SetPort(StandIn.FreePort());
            HttpServer.Start();
            // Bad or missing arguments give 400: type 2 is neither history type, the symbol is
            // missing, and index or from is not a number.
            Assert.Equal(HttpStatusCode.BadRequest, await Status("data?type=2&symbol=BTCUSDT"));
            Assert.Equal(HttpStatusCode.BadRequest, await Status("data?type=0"));
            Assert.Equal(HttpStatusCode.BadRequest, await Status("data?type=0&symbol=BTCUSDT&index=x"));
            Assert.Equal(HttpStatusCode.BadRequest, await Status("data?type=0&symbol=BTCUSDT&from=a"));
            Assert.Equal(HttpStatusCode.BadRequest, await Status("counts"));
            // Well-formed requests naming a store or symbol that does not exist give 404; index 3
            // lies past the two stores.
            Assert.Equal(HttpStatusCode.NotFound, await Status("data?type=0&symbol=BTCUSDT&index=3"));
            Assert.Equal(HttpStatusCode.NotFound, await Status("data?type=0&symbol=NOSUCH"));
            Assert.Equal(HttpStatusCode.NotFound, await Status("nothing"));
            // The last route answers an unknown symbol with the text -1 and success rather than
            // 404.
            Assert.Equal("-1", await client.GetStringAsync("http://127.0.0.1:" + DataFolderPicker.GetPort() + "/last?type=0&symbol=NOSUCH"));
        }
        finally
        {
            await HttpServer.StopAsync();
            DataFolderPicker.SetPort(oldPort);
        }
    }

    [AvaloniaFact]
    public async Task Update_check_fails_at_the_hidden_address_and_logs_a_warning()
    {
        // A unique temp log keeps the assertion to this test's output; the old path is restored in
        // finally.
        var oldLog = Log.FilePath;
        Log.FilePath = Path.Combine(Path.GetTempPath(), "md-log-" + Guid.NewGuid().ToString("N") + ".txt");
        try
        {
            // A failed check reports no update and logs a warning rather than throwing.
            Assert.False(await UpdateService.IsUpdateAvailableAsync());
            Assert.Contains("[Warning] 1127875398", File.ReadAllText(Log.FilePath));
        }
        finally
        {
            File.Delete(Log.FilePath);
            Log.FilePath = oldLog;
        }
    }

    [AvaloniaFact]
    public async Task Updater_package_extracts_into_the_app_folder_skips_escaping_entries_and_download_fails()
    {
        var name = "md-" + Guid.NewGuid().ToString("N");
        var zip = Path.Combine(Path.GetTempPath(), name + ".zip");
        var inside = Path.Combine(MarketDataSync.GetAppDirectory(), name + ".txt");
        // Where the '../' entry would land if extraction followed it: one level above the app
        // directory.
        var outside = Path.GetFullPath(Path.Combine(MarketDataSync.GetAppDirectory(), "..", name + ".txt"));
        var folder = Path.Combine(MarketDataSync.GetAppDirectory(), name);
        try
        {
            using (var archive = new ZipArchive(File.Create(zip), ZipArchiveMode.Create))
            {
                // A nested file, a top-level file and an entry whose name climbs out of the target
                // folder.
                foreach (var entry in new[] { name + "/sub/inner.txt", name + ".txt", "../" + name + ".txt" })
                {
                    using var writer = new StreamWriter(archive.CreateEntry(entry).Open());
                    writer.Write(entry);
                }
            }

            // With false the zip survives extraction; the default call below deletes it.
            await PackageUpdater.ExtractFlow(zip, false);
            Assert.Equal(name + ".txt", File.ReadAllText(inside));
            Assert.Equal(name + "/sub/inner.txt", File.ReadAllText(Path.Combine(folder, "sub", "inner.txt")));
            // The escaping entry is skipped rather than written outside the app folder.
            Assert.False(File.Exists(outside));
            Assert.True(File.Exists(zip));
            await PackageUpdater.ExtractFlow(zip);
            Assert.False(File.Exists(zip));

            var target = Path.Combine(Path.GetTempPath(), name + ".bin");
            // The download is expected to throw and must leave no file at the target.
            await Assert.ThrowsAnyAsync<Exception>(() => PackageUpdater.DownloadFlow(target, "AlnoVio_Crypto_Updater.zip"));
            Assert.False(File.Exists(target));
        }
        finally
        {
            // File.Delete does nothing for a missing file, so cleanup works whichever steps ran.
            File.Delete(zip);
            File.Delete(inside);
            File.Delete(outside);
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }
    }

    [AvaloniaFact]
    public async Task Pushed_records_replace_by_key_insert_in_order_and_fetch_round_trips()
    {
        // Built directly rather than taken from the running program, so its contents are only what
        // the pushes below add.
        var store = new HistoryStore(new DataSyncManager(DataTypeEnum.Daily), 1);
        store.Push(new Msg { Topic = "X", Data = Chain(Bar(10, 100m), Bar(12, 102m), Bar(14, 104m)) });
        // Later pushes must therefore refresh that cache, or the fetch below would still show
        // three bars.
        Assert.Equal(3, HistInfo.Parse(await store.FetchValue("X", long.MinValue, long.MaxValue)).Count); // caches the delta texts

        // Key 12 exists, so its close becomes 90.5; key 13 is new and goes between 12 and 14.
        store.Push(new Msg { Topic = "X", Data = Chain(Bar(12, 90.5m), Bar(13, 95m)) });
        // Key 9 is below all others and goes to the front; the empty push adds nothing.
        store.Push(new Msg { Topic = "X", Data = Chain(Bar(9, 99m)) });
        store.Push(new Msg { Topic = "X", Data = string.Empty });

        var all = HistInfo.Parse(await store.FetchValue("X", long.MinValue, long.MaxValue));
        Assert.Equal(new long[] { 9, 10, 12, 13, 14 }, all.Select(x => x.TradingKey));
        Assert.Equal(new[] { 99m, 100m, 90.5m, 95m, 104m }, all.Select(x => x.ClosePx));
        // Both ends of the range are inclusive: 10..13 returns 10, 12 and 13.
        Assert.Equal(new long[] { 10, 12, 13 }, HistInfo.Parse(await store.FetchValue("X", 10, 13)).Select(x => x.TradingKey));
        // The highest key, not the one pushed last, which was 9.
        Assert.Equal(14L, await store.GetLastKey("X"));
        Assert.Contains(("X", 5L), await store.GetCounts());
    }

    [AvaloniaFact]
    public async Task Push_with_an_index_outside_the_stores_is_dropped_and_changes_nothing()
    {
        // droppedCount is private static state read by reflection; it persists across tests, so
        // the check compares against the value taken before.
        var dropped = typeof(SharedState).GetField("droppedCount", BindingFlags.NonPublic | BindingFlags.Static)!;
        var manager = new DataSyncManager(DataTypeEnum.Daily);
        // Two connections and two hand-added stores, numbered 1 and 2.
        manager.SetConnectionCount(2);
        manager.GetWorkers().Add(new HistoryStore(manager, 1));
        manager.GetWorkers().Add(new HistoryStore(manager, 2));
        manager.GetLoadedSignal().Set();
        var message = new Msg { Topic = "X", Data = Chain(Bar(5, 1m)) };
        var before = (long)dropped.GetValue(null)!;

        // Indexes 0 and 3 fall outside 1..2, so each push counts as dropped and no store changes.
        await manager.PushMessage(0, message);
        await manager.PushMessage(3, message);
        Assert.Equal(before + 2, (long)dropped.GetValue(null)!);
        Assert.Empty(await manager.CollectCounts());

        // Index 2 reaches only the second store while the first stays empty, so indexes are
        // 1-based.
        await manager.PushMessage(2, message);
        Assert.Equal(new[] { ("X", 1L) }, await manager.CollectCounts());
        Assert.Empty(await manager.GetWorkers()[0].GetCounts());
    }
}
