/*
 * Keeps process-wide static values. Initialize reads the connection count from DataFolderPicker
 * and resets the dropped tally. Until Initialize runs, GetConnectionCount returns 0.
 */
using System;
using RPSoft.Utils;

namespace BackEnd;

public static class SharedState {
    private static DisplayMode displayMode = default;
    private static int currentIndex = 0;
    private static bool isBusy = false;
    private static int refreshInterval;
    private static bool stopRefresh = false;
    
    private static string lastSymbol = string.Empty;
    private static string lastMessage = string.Empty;
    private static DateTime lastUpdate = DateTime.MinValue;
    private static int gridSize = 16;
    private static SpeedStats primaryStats = new SpeedStats();
    private static SpeedStats secondaryStats = new SpeedStats();
    private static int connectionCount;
    private static long droppedCount;

    public static void Initialize()
    {
        // The count is read once, so a later change is seen only after Initialize runs again.
        connectionCount = DataFolderPicker.GetConnectionCount();
        // Calling Initialize again restarts the dropped tally.
        droppedCount = 0;
    }

    /// <summary>
    /// How many data stores the server serves, numbered from 1.
    /// </summary>
    public static int GetConnectionCount() => connectionCount;

    /// <summary>
    /// Counts pushed messages that named no known store.
    /// </summary>
    public static void AddDropped(long count) => Interlocked.Add(ref droppedCount, count);
}
