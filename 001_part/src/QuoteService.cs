/*
 * Manages quote-data sync by forwarding pushes and queries to a QuoteStore it owns. The
 * constructor builds a first store. ConnectAsync replaces it with a fresh store that is registered
 * as a worker, connected and started, so calls made after that go to the new store.
 */
using AlnoVio.Crypto.Shared;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BackEnd;

internal sealed class QuoteService : DataSyncManager
{
    public QuoteService() : base(DataTypeEnum.Quote)
    {
        Store = new QuoteStore(this);
    }

    private QuoteStore Store { get; set; }

    public async Task SendMessageAsync(Msg message)
    {
        if (IsCancelled())
        {
            return;
        }
        // A message waits here for the loaded signal rather than being dropped; only cancellation
        // drops it.
        await GetLoadedSignal().WaitAsync();
        Store.Push(message);
    }

    public async Task<string> FetchValueAsync(string key, long start, long end)
    {
        return await Store.FetchValue(key, start, end);
    }

    public async Task ConnectAsync()
    {
        SetConnectionCount(1);
        Store = new QuoteStore(this);
        GetWorkers().Add(Store);
        await Store.Connect(false);
        Store.Start();
    }

    public async Task<List<QuoteInfo>> FetchQuotesAsync(string symbol)
    {
        return await Store.GetQuotesAsync(symbol);
    }

    public async Task<long> FetchLastKeyAsync(string key)
    {
        // A key missing from MarketDataSync.Quotes returns -1 without asking the store.
        if (!MarketDataSync.Quotes.TryGetValue(key, out _))
        {
            return -1;
        }
        return await Store.GetLastKey(key);
    }

    public async Task<List<(string, long)>> FetchCountsAsync()
    {
        return await Store.GetCounts();
    }

    public async Task<List<HistInfo>> FetchHistoryAsync(string symbol, int from, int to)
    {
        return await Store.GetHistory(symbol, from, to);
    }

    public async Task<string> FetchNameAsync(string key)
    {
        return await Store.GetNameAsync(key);
    }
}
