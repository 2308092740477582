using System.Collections.Concurrent;
using AlnoVio.Crypto.Shared;

namespace BackEnd;

/// <summary>
/// Owns the market data: one DataSyncManager per history type and the quote service.
/// </summary>
internal static class MarketDataSync
{
    public static ConcurrentDictionary<string, QuoteInfo> Quotes { get; } = new();

    public static Task StartAsync() => throw new NotImplementedException();
    public static Task<List<QuoteInfo>> css(string? symbol) => throw new NotImplementedException();
    public static Task<List<HistInfo>> GetHistoricDataAsync(DataTypeEnum type, int cid, string symbol, int fromKey) => throw new NotImplementedException();
    public static string GetAppDirectory() => throw new NotImplementedException();
    public static void bgq(bool keepRunning) => throw new NotImplementedException();
    public static Task FinishUpdateAsync() => throw new NotImplementedException();
    public static void Reset() => throw new NotImplementedException();
    public static Task ShutdownAsync(DataTypeEnum? type) => throw new NotImplementedException();
}
