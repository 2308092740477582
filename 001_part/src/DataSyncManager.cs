using RPSoft.Framework.Shared;
using System;
using System.Threading.Tasks;
using AlnoVio.Crypto.Shared;
using System.Collections.Generic;
using System.Linq;
using Nito.AsyncEx;

namespace BackEnd;

internal partial class DataSyncManager
{
    readonly DataTypeEnum DataType;
    int ConCount, pId;

    bool bDo;
    Dictionary<string, string> sAddr = new Dictionary<string, string>();
    List<HistoryStore> lC = new List<HistoryStore>();
    readonly AsyncManualResetEvent eventup = new AsyncManualResetEvent();

    public DataSyncManager(DataTypeEnum akt)
    {
        DataType = akt;
    }

    /// <summary>
    /// If any store's sync throws, WhenAll rethrows and SetDone is never reached.
    /// </summary>
    public async Task SyncAll()
    {
        var tasks = new List<Task>();
        foreach (var store in GetWorkers())
        {
            tasks.Add(store.Sync());
        }

        await Task.WhenAll(tasks);

        SetDone(true);
    }

    public async Task<string> FetchValue(int index, string key, long rangeStart, long rangeEnd)
    {
        return await GetWorkers()[index - 1].FetchValue(key, rangeStart, rangeEnd);
    }

    public async Task CreateItems()
    {
        SetConnectionCount(SharedState.GetConnectionCount());

        for (int i = 1; i <= GetConnectionCount(); ++i)
        {
            if (IsCancelled()) { return; }

            // Stores are numbered from 1 in order, so store i is at position i - 1, as all index -
            // 1 lookups assume.
            var store = new HistoryStore(this, i);
            await store.Connect(false);

            if (!IsCancelled())
            {
                store.Start();
            }

            GetWorkers().Add(store);
        }
    }

    public async Task<List<(string, long)>> CollectCounts()
    {
        var counts = new List<(string, long)>();
        // Iterates a copy, so the collection may change during the awaits.
        foreach (var store in GetWorkers().ToList())
        {
            counts.AddRange(await store.GetCounts());
        }

        return counts;
    }

    public async Task Initialize()
    {
        if (IsCancelled()) { return; }

        await ServerGateway.Init();

        // Auth reads the path id before GetPath replaces it; keep this order.
        SetAddresses(await ServerGateway.Auth(GetPathId()));
        SetPathId(await ServerGateway.GetPath(GetPathId()));

        await ConnectHub();

        // Set last: PushMessage waits on this, holding messages until the hub is connected.
        GetLoadedSignal().Set();
    }

    public async Task PushMessage(int index, Msg message)
    {
        if (IsCancelled()) { return; }

        // Out-of-range indexes count as dropped instead of throwing.
        if (index < 1 || index > GetConnectionCount())
        {
            SharedState.AddDropped(1L);
            return;
        }

        await GetLoadedSignal().WaitAsync();

        GetWorkers()[index - 1].Push(message);
    }

    public async Task<long> GetQuoteId(string key)
    {
        if (MarketDataSync.Quotes.TryGetValue(key, out var specifiedC))
        {
            return await GetWorkers()[(int)specifiedC.CId - 1].GetQuoteId(key);
        }

        return -1;
    }

    public async Task<List<HistInfo>> GetHistory(int index, string key, int fromId, int toId)
    {
        return await GetWorkers()[index - 1].GetHistory(key, fromId, toId);
    }
}
