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
            foreach (var quote in ParseQuotes(item.Value))
            {
                MarketDataSync.Quotes[string.IsNullOrEmpty(quote.Symbol) ? item.Key : quote.Symbol] = quote;
            }
        }
    }

    public override void Push(Msg message)
    {
        foreach (var quote in ParseQuotes(message.Data))
        {
            MarketDataSync.Quotes[string.IsNullOrEmpty(quote.Symbol) ? message.Topic : quote.Symbol] = quote;
        }
    }

    static List<QuoteInfo> ParseQuotes(string text)
    {
        var quotes = new List<QuoteInfo>();
        foreach (var fields in QuoteInfo.Parse(text))
        {
            var quote = new QuoteInfo();
            foreach (var field in fields)
            {
                typeof(QuoteInfo).GetProperty(field.Name)?.SetValue(quote, field.Value);
            }

            quotes.Add(quote);
        }

        return quotes;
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
