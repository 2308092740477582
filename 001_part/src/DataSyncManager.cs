/*
 * Coordinates one HistoryStore per connection for a single data type. Initialize authenticates,
 * stores the per-index addresses and path id, connects a SignalR hub and then sets the loaded
 * signal, while CreateItems builds and starts stores numbered from 1. Callers address a store by
 * that 1-based index, so each lookup subtracts one from it. PushMessage, fed by the hub, waits on
 * the loaded signal before routing a message. StopAsync sets the cancelled flag that Initialize,
 * CreateItems and PushMessage check, then stops the stores and disposes the hub.
 */
using RPSoft.Framework.Shared;
using System;
using System.Threading.Tasks;
using AlnoVio.Crypto.Shared;
using System.Collections.Generic;
using System.Linq;
using Nito.AsyncEx;
using Microsoft.AspNetCore.SignalR.Client;

namespace BackEnd;

internal partial class DataSyncManager
{
    readonly DataTypeEnum DataType;
    int connectionCount, pathId;

    bool cancelled;
    Dictionary<string, string> storeAddresses = new Dictionary<string, string>();
    List<HistoryStore> workers = new List<HistoryStore>();
    /// <summary>
    /// Set once Initialize has connected the hub and never reset here, so later waits return at
    /// once.
    /// </summary>
    readonly AsyncManualResetEvent loadedSignal = new AsyncManualResetEvent();
    bool done;
    HubConnection hub;

    public DataSyncManager(DataTypeEnum type)
    {
        DataType = type;
    }

    public async Task SyncAll()
    {
        var tasks = new List<Task>();
        foreach (var store in GetWorkers())
        {
            tasks.Add(store.Sync());
        }

        await Task.WhenAll(tasks);

        // Reached only after every store's Sync completes; if any Sync faults, WhenAll throws and
        // done keeps its value.
        SetDone(true);
    }

    public async Task<string> FetchValue(int index, string key, long rangeStart, long rangeEnd)
    {
        return await GetWorkers()[index - 1].FetchValue(key, rangeStart, rangeEnd);
    }

    public async Task CreateItems()
    {
        SetConnectionCount(SharedState.GetConnectionCount());

        // Indices run from 1 to the count inclusive, so a count of 3 puts stores 1, 2, 3 at list
        // positions 0, 1, 2.
        for (int i = 1; i <= GetConnectionCount(); ++i)
        {
            if (IsCancelled()) { return; }

            var store = new HistoryStore(this, i);
            await store.Connect(false);

            if (!IsCancelled())
            {
                store.Start();
            }

            // Added even when cancellation arrived during Connect, keeping each position equal to
            // index minus one; such a store is only left unstarted.
            GetWorkers().Add(store);
        }
    }

    public async Task<List<(string, long)>> CollectCounts()
    {
        var counts = new List<(string, long)>();
        // ToList takes a snapshot, so stores added meanwhile by CreateItems do not break the loop;
        // stores are queried one at a time.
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

        SetAddresses(await ServerGateway.Auth(GetPathId()));
        // Auth and GetPath both receive the current path id, and GetPath's result replaces it only
        // after the addresses are stored.
        SetPathId(await ServerGateway.GetPath(GetPathId()));

        await ConnectHub();

        GetLoadedSignal().Set();
    }

    public async Task PushMessage(int index, Msg message)
    {
        if (IsCancelled()) { return; }

        // An index outside 1 to the connection count is counted as one dropped message instead of
        // being routed.
        if (index < 1 || index > GetConnectionCount())
        {
            SharedState.AddDropped(1L);
            return;
        }

        // Pushes that arrive before Initialize sets the signal wait here until it does.
        await GetLoadedSignal().WaitAsync();

        GetWorkers()[index - 1].Push(message);
    }

    public async Task<long> GetLastKey(string key)
    {
        if (MarketDataSync.Quotes.TryGetValue(key, out var quote))
        {
            // The quote's CId is used as the 1-based store index; a key not found in Quotes yields
            // -1.
            return await GetWorkers()[(int)quote.CId - 1].GetLastKey(key);
        }

        return -1;
    }

    public async Task<List<HistInfo>> GetHistory(int index, string key, int fromId, int toId)
    {
        return await GetWorkers()[index - 1].GetHistory(key, fromId, toId);
    }

    public int GetPathId() => pathId;

    public void SetPathId(int value) => pathId = value;

    public void SetAddresses(Dictionary<string, string> addresses) => storeAddresses = addresses;

    public string GetAddress(int index) => GetAddress(index.ToString());

    /// <summary>
    /// The address Auth gave for a store index ("1", "2" ...) or for "hub".
    /// </summary>
    public string GetAddress(string key) => storeAddresses[key];

    public int GetConnectionCount() => connectionCount;

    public void SetConnectionCount(int value) => connectionCount = value;

    public List<HistoryStore> GetWorkers() => workers;

    public AsyncManualResetEvent GetLoadedSignal() => loadedSignal;

    public void SetDone(bool value) => done = value;

    public bool IsDone() => done;

    public bool IsCancelled() => cancelled;

    public DataTypeEnum GetDataType() => DataType;

    /// <summary>
    /// Joins the hub's group for this data type; each pushed (index, msg) goes to PushMessage.
    /// </summary>
    public async Task ConnectHub()
    {
        var address = GetAddress("hub");
        hub = new HubConnectionBuilder()
            .WithUrl(address + (address.Contains('?') ? "&" : "?") + "type=" + (int)DataType)
            .Build();
        hub.On<int, Msg>("Push", (index, msg) => PushMessage(index, msg));
        await hub.StartAsync();
    }

    /// <summary>
    /// Cancels the manager and closes its hub connection; the loaded data stays readable.
    /// </summary>
    public async Task StopAsync()
    {
        cancelled = true;
        foreach (var store in GetWorkers().ToList())
        {
            store.Stop();
        }

        // Clearing the field before disposing means a second StopAsync finds null and skips
        // disposal.
        var connection = hub;
        hub = null;
        if (connection != null)
        {
            await connection.DisposeAsync();
        }
    }
}
