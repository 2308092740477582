namespace AlnoVio.Crypto.Shared;

/// <summary>
/// The market history feed; its name tags the rate limiter's log lines.
/// </summary>
public static class MarketHistory
{
}
