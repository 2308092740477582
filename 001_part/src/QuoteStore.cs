using AlnoVio.Crypto.Shared;

namespace BackEnd;

internal sealed class QuoteStore : HistoryStore
{
}
