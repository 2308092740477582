using RPSoft.Utils;

namespace AlnoVio.Crypto.Shared;

/// <summary>
/// Thread-safe rate limiter for Binance API requests.
/// When Binance returns HTTP 429, sets a global timeout that all threads must respect.
/// </summary>
public static class BinanceRateLimiter
{
    private static DateTime _timeoutUntilUtc = DateTime.MinValue;
    private static readonly object _lock = new object();

    /// <summary>
    /// Returns how many milliseconds remain until the rate limit timeout has passed, or 0 if none.
    /// </summary>
    public static int GetWaitTimeMs()
    {
        lock (_lock)
        {
            var now = DateTime.UtcNow;
            if (now < _timeoutUntilUtc)
            {
                // Rounded up, so any time left reports at least 1; callers treat 0 as free to send.
                return (int)Math.Ceiling((_timeoutUntilUtc - now).TotalMilliseconds);
            }
            return 0;
        }
    }

    /// <summary>
    /// Set a global timeout after receiving HTTP 429 from Binance.
    /// </summary>
    public static void SetTimeout(int retryAfterSeconds)
    {
        lock (_lock)
        {
            // Only a later deadline replaces the current one, so a shorter Retry-After never
            // shortens the wait.
            var until = DateTime.UtcNow.AddSeconds(retryAfterSeconds);
            if (until > _timeoutUntilUtc) _timeoutUntilUtc = until;
            if (DebugHelper.Level != DebugLevel.None)
            {
                Log.Write(LogType.Warning, $"{nameof(MarketHistory)}: RATE LIMIT hit! Timeout {retryAfterSeconds}s until {_timeoutUntilUtc.ToLocalTime():HH:mm:ss}");
            }
        }
    }

    /// <summary>
    /// Clear the timeout.
    /// </summary>
    public static void ClearTimeout()
    {
        lock (_lock)
        {
            // MinValue is always in the past, so GetWaitTimeMs returns 0 until SetTimeout is
            // called again.
            _timeoutUntilUtc = DateTime.MinValue;
        }
    }
}
