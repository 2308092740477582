using System.Collections.Concurrent;
using AlnoVio.Crypto.Shared;
using RPSoft.Utils;

namespace BackEnd;

/// <summary>
/// Owns the market data: one DataSyncManager per history type and the quote service.
/// </summary>
internal static class MarketDataSync
{
    public static ConcurrentDictionary<string, QuoteInfo> Quotes { get; } = new();

    static Dictionary<DataTypeEnum, DataSyncManager> managers = CreateManagers();
    static QuoteService quoteService = new QuoteService();

    static Dictionary<DataTypeEnum, DataSyncManager> CreateManagers() => new()
    {
        [DataTypeEnum.Daily] = new DataSyncManager(DataTypeEnum.Daily),
        [DataTypeEnum.Monthly] = new DataSyncManager(DataTypeEnum.Monthly)
    };

    /// <summary>
    /// The manager of a history type (Daily or Monthly).
    /// </summary>
    public static DataSyncManager GetManager(DataTypeEnum type) => managers[type];

    public static QuoteService GetQuoteService() => quoteService;

    /// <summary>
    /// Loads the quotes first (stores are found by a quote's CId), then both history types.
    /// </summary>
    public static async Task StartAsync()
    {
        var service = quoteService;
        var current = managers.Values.ToList();
        await service.Initialize();
        await service.ConnectAsync();

        await Task.WhenAll(current.Select(StartManagerAsync));
    }

    static async Task StartManagerAsync(DataSyncManager manager)
    {
        await manager.Initialize();
        await manager.CreateItems();
        await manager.SyncAll();
    }

    public static Task<List<QuoteInfo>> GetQuotesAsync(string? symbol) => quoteService.FetchQuotesAsync(symbol);

    public static Task<List<HistInfo>> GetHistoricDataAsync(DataTypeEnum type, int cid, string symbol, int fromKey)
        => managers[type].GetHistory(cid, symbol, fromKey, int.MaxValue);

    public static string GetAppDirectory() => AppContext.BaseDirectory;

    /// <summary>
    /// With keepRunning false, stops the data sync and the local HTTP server (before the installer runs).
    /// </summary>
    public static void StopBeforeInstall(bool keepRunning)
    {
        if (keepRunning) { return; }

        _ = Mics.RunAsync(FinishUpdateAsync);
    }

    /// <summary>
    /// Stops the data sync and the local HTTP server so the updater can replace the program.
    /// </summary>
    public static async Task FinishUpdateAsync()
    {
        await ShutdownAsync(null);
        await HttpServer.StopAsync();
    }

    /// <summary>
    /// Drops the loaded data and loads it again with new managers.
    /// </summary>
    public static void Reset()
    {
        var oldManagers = managers.Values.ToList();
        var oldService = quoteService;
        managers = CreateManagers();
        quoteService = new QuoteService();
        Quotes.Clear();

        _ = Mics.RunAsync(async () =>
        {
            await oldService.StopAsync();
            foreach (var manager in oldManagers)
            {
                await manager.StopAsync();
            }

            await StartAsync();
        });
    }

    /// <summary>
    /// Stops the manager of a type (the quote service for Quote), all of them for null.
    /// </summary>
    public static async Task ShutdownAsync(DataTypeEnum? type)
    {
        if (type == null || type == DataTypeEnum.Quote)
        {
            await quoteService.StopAsync();
        }

        foreach (var manager in managers)
        {
            if (type == null || type == manager.Key)
            {
                await manager.Value.StopAsync();
            }
        }
    }
}
