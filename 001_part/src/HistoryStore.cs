using AlnoVio.Crypto.Shared;
using System.Net.Http;
using System.Net.Http.Json;

namespace BackEnd;

/// <summary>
/// The records (HistInfo lists sorted by TradingKey, per symbol) of one connection index. A
/// published list is never changed: Push builds a new list and swaps it in, so readers need no lock.
/// </summary>
internal class HistoryStore
{
    protected static readonly HttpClient Client = new HttpClient();

    protected readonly DataSyncManager Manager;
    protected readonly int Index;
    readonly object sync = new object();
    Dictionary<string, List<HistInfo>> records = new Dictionary<string, List<HistInfo>>();
    bool loaded, running;

    public HistoryStore(DataSyncManager manager, int index)
    {
        Manager = manager;
        Index = index;
    }

    public bool IsRunning() => running;

    /// <summary>
    /// Loads the store's data from the address Auth gave for its index; without reload a store
    /// that is already loaded is left as it is.
    /// </summary>
    public async Task Connect(bool reload)
    {
        if (loaded && !reload) { return; }

        var address = Manager.GetAddress(Index);
        var url = address + (address.Contains('?') ? "&" : "?") + "type=" + (int)Manager.GetDataType();
        var data = await Client.GetFromJsonAsync<Dictionary<string, string>>(url) ?? new Dictionary<string, string>();

        Load(data);
        loaded = true;
    }

    protected virtual void Load(Dictionary<string, string> data)
    {
        var loadedRecords = new Dictionary<string, List<HistInfo>>();
        foreach (var item in data)
        {
            var list = HistInfo.Parse(item.Value);
            list.Sort(HistInfo.Compare);
            loadedRecords[item.Key] = list;
        }

        lock (sync)
        {
            records = loadedRecords;
        }
    }

    public void Start()
    {
        running = true;
    }

    public void Stop()
    {
        running = false;
    }

    public Task Sync()
    {
        return Connect(true);
    }

    /// <summary>
    /// Merges pushed records: each replaces the record with its key or is inserted in order. The
    /// record after a changed one is replaced by its clone, as its cached delta text no longer fits.
    /// </summary>
    public virtual void Push(Msg message)
    {
        var pushed = HistInfo.Parse(message.Data);
        if (pushed.Count == 0) { return; }

        lock (sync)
        {
            var list = records.TryGetValue(message.Topic, out var old) ? new List<HistInfo>(old) : new List<HistInfo>();
            foreach (var item in pushed)
            {
                var pos = list.BinarySearch(item, Comparer<HistInfo>.Create(HistInfo.Compare));
                if (pos >= 0)
                {
                    list[pos] = item;
                }
                else
                {
                    pos = ~pos;
                    list.Insert(pos, item);
                }

                if (pos + 1 < list.Count)
                {
                    list[pos + 1] = list[pos + 1].Clone();
                }
            }

            records[message.Topic] = list;
        }
    }

    List<HistInfo> GetList(string key)
    {
        lock (sync)
        {
            return records.TryGetValue(key, out var list) ? list : new List<HistInfo>();
        }
    }

    /// <summary>
    /// The records with from &lt;= key &lt;= to as '#'-joined text, the first absolute and each
    /// later one a delta from the record before it.
    /// </summary>
    public virtual Task<string> FetchValue(string key, long from, long to)
    {
        var list = GetList(key);
        var parts = new List<string>();
        HistInfo prev = null;
        foreach (var item in list)
        {
            if (item.TradingKey >= from && item.TradingKey <= to)
            {
                parts.Add(prev == null ? item.Encode(null) : item.Encode(prev, false));
                prev = item;
            }
        }

        return Task.FromResult(string.Join("#", parts));
    }

    public virtual Task<List<HistInfo>> GetHistory(string key, int fromId, int toId)
    {
        return Task.FromResult(GetList(key).Where(x => x.TradingKey >= fromId && x.TradingKey <= toId).ToList());
    }

    public virtual Task<long> GetLastKey(string key)
    {
        var list = GetList(key);
        return Task.FromResult(list.Count > 0 ? list[list.Count - 1].TradingKey : -1L);
    }

    public virtual Task<List<(string, long)>> GetCounts()
    {
        lock (sync)
        {
            return Task.FromResult(records.Select(x => (x.Key, (long)x.Value.Count)).ToList());
        }
    }
}
