namespace BackEnd;

/// <summary>
/// Tells background loops that the program is closing.
/// </summary>
public static class ShutdownSignal
{
    private static readonly CancellationTokenSource _stop = new();

    public static bool NeedToStop => _stop.IsCancellationRequested;

    public static void Stop() => _stop.Cancel();

    /// <summary>
    /// Waits the given time; false when the program started stopping before or during the wait.
    /// </summary>
    public static async Task<bool> WaitAsync(int milliseconds)
    {
        try
        {
            await Task.Delay(milliseconds, _stop.Token);
        }
        catch (TaskCanceledException)
        {
        }
        return !NeedToStop;
    }
}
