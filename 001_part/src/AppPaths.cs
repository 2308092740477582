using System;
using Avalonia.Data;
using Avalonia.Platform;
using Microsoft.Win32;

namespace BackEnd;

public static class AppPaths
{
    /// <summary>
    /// This path sits in the per-user roaming application data folder.
    /// </summary>
    private static readonly string CachePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AlnoVio",
        "DataПро Crypto");

    /// <summary>
    /// The cache folder (the logo is kept here).
    /// </summary>
    public static string GetCachePath() => CachePath;
}
