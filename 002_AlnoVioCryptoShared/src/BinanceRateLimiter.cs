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
                // Cast truncates, so a remaining 0.9 ms reports 0; callers treat 0 as free to
                // send.
                return (int)(_timeoutUntilUtc - now).TotalMilliseconds;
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
            // Overwrites any earlier deadline, even a later one, so a shorter Retry-After shortens
            // the wait. A value of 0 or less ends the timeout at once.
            _timeoutUntilUtc = DateTime.UtcNow.AddSeconds(retryAfterSeconds);
            if (DebugHelper.Level != DebugLevel.Zero)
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
