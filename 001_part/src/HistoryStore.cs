using AlnoVio.Crypto.Shared;

namespace BackEnd;

internal class HistoryStore
{
}
