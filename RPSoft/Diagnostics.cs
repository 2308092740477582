namespace RPSoft.Utils;

public enum DebugLevel
{
    None = 0,
    Info = 1,
    Verbose = 2
}

public static class DebugHelper
{
    public static DebugLevel Level { get; set; } = DebugLevel.None;
}

public enum LogType
{
    Info,
    Warning,
    Error
}

/// <summary>
/// Appends timestamped lines to a log file beside the program.
/// </summary>
public static class Log
{
    private static readonly object _lock = new();

    public static string FilePath { get; set; } = Path.Combine(AppContext.BaseDirectory, "log.txt");

    public static void Write(LogType type, string message)
    {
        lock (_lock)
        {
            try
            {
                File.AppendAllText(FilePath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} [{type}] {message}{Environment.NewLine}");
            }
            catch (IOException)
            {
                // a log that cannot be written must not stop the caller
            }
        }
    }
}

/// <summary>
/// Counts bytes over time to report a transfer speed.
/// </summary>
public sealed class SpeedStats
{
}

public static class Mics
{
    /// <summary>
    /// Runs the work in the background and logs a failure instead of throwing it.
    /// </summary>
    public static Task RunAsync(Func<Task> work)
    {
        return Task.Run(async () =>
        {
            try
            {
                await work();
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, ex.Message);
            }
        });
    }
}

/// <summary>
/// A name and value pair.
/// </summary>
public sealed class NVP
{
    public string Name { get; set; } = string.Empty;
    public object? Value { get; set; }
}
