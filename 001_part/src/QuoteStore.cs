using AlnoVio.Crypto.Shared;

namespace BackEnd;

/// <summary>
/// The quote store: loads the quotes (symbol -> QuoteInfo text) into MarketDataSync.Quotes and
/// replaces a quote when a new text for it is pushed.
/// </summary>
internal sealed class QuoteStore : HistoryStore
{
    public QuoteStore(DataSyncManager manager) : base(manager, 1)
    {
    }

    protected override void Load(Dictionary<string, string> data)
    {
        foreach (var item in data)
        {
            Put(item.Key, item.Value);
        }
    }

    public override void Push(Msg message)
    {
        Put(message.Topic, message.Data);
    }

    /// <summary>
    /// Parses quote text into MarketDataSync.Quotes, replacing each symbol's quote; a quote without
    /// a symbol is filed under the key.
    /// </summary>
    static void Put(string key, string text)
    {
        foreach (var fields in QuoteInfo.Parse(text))
        {
            var quote = new QuoteInfo();
            foreach (var field in fields)
            {
                typeof(QuoteInfo).GetProperty(field.Name)?.SetValue(quote, field.Value);
            }

            MarketDataSync.Quotes[string.IsNullOrEmpty(quote.Symbol) ? key : quote.Symbol] = quote;
        }
    }

    public Task<List<QuoteInfo>> GetQuotesAsync(string symbol)
    {
        if (string.IsNullOrEmpty(symbol))
        {
            return Task.FromResult(MarketDataSync.Quotes.Values.OrderBy(x => x.Symbol).ToList());
        }

        return Task.FromResult(MarketDataSync.Quotes.TryGetValue(symbol, out var quote) ? new List<QuoteInfo> { quote } : new List<QuoteInfo>());
    }

    public Task<string> GetNameAsync(string key)
    {
        return Task.FromResult(MarketDataSync.Quotes.TryGetValue(key, out var quote) ? quote.Name : string.Empty);
    }
}
