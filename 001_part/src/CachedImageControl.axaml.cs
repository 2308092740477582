/*
 * Keeps one logo bitmap shared by every instance and fills it in two stages. When the type loads,
 * it reads the logo file named in the settings from the cache folder. A background task then asks
 * ServerGateway for the logo URL, retrying every minute until it gets one. If the file name in the
 * URL differs from the cached one, or the cached file did not load, it downloads the file, removes
 * the old one, records the new name and swaps the shared bitmap. Each control shows whatever
 * bitmap exists when it is constructed.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using RPSoft.Framework.Shared;
using RPSoft.Utils;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Avalonia.Media.Imaging;

namespace BackEnd;

public sealed partial class CachedImageControl : UserControl
{
    /// <summary>
    /// Shared by all instances and read only in the constructor, so a later download does not
    /// change controls that already exist.
    /// </summary>
    private static Bitmap? LogoCached;
    /// <summary>
    /// True only when LogoCached was read from the file whose name is stored in the settings.
    /// </summary>
    private static bool IsUpdated;

    static CachedImageControl()
    {
        LoadCachedBitmap();
        Mics.RunAsync(async () =>
        {
            string? url = null;
            // A thrown exception is treated like an empty URL, so any failure waits one minute and
            // tries again, with no limit on attempts.
            while (string.IsNullOrEmpty(url))
            {
                try
                {
                    url = await ServerGateway.GetLogoUrlAsync();
                }
                catch
                {
                    //ignored
                }

                if (string.IsNullOrEmpty(url))
                {
                    await Task.Delay(TimeSpan.FromMinutes(1));
                }
            }

            try
            {
                // LocalPath drops any query string, so a URL whose path ends in /img/logo2.png?v=3
                // gives the file name logo2.png.
                var filename = Path.GetFileName(new Uri(url).LocalPath);
                // Skips only when the name matches and the cached file really loaded; a matching
                // name whose file is missing or unreadable is downloaded again.
                if (filename == DataFolderPicker.GetLogoFileName() && IsUpdated)
                {
                    return; // Already up to date
                }

                using var httpClient = new HttpClient();
                var bytes = await httpClient.GetByteArrayAsync(url);
                var filePath = GetAbsolutePath(filename);
                var directory = Path.GetDirectoryName(filePath);
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                await File.WriteAllBytesAsync(filePath, bytes);
                // The old file is deleted only after the new one is written, and only when the
                // names differ, so a download that overwrites the same name is never deleted.
                if (!string.IsNullOrEmpty(DataFolderPicker.GetLogoFileName()) && DataFolderPicker.GetLogoFileName() != filename)
                {
                    var oldFilePath = GetAbsolutePath(DataFolderPicker.GetLogoFileName());
                    if (File.Exists(oldFilePath))
                    {
                        try
                        {
                            File.Delete(oldFilePath);
                        }
                        catch
                        {
                            //ignored
                        }
                    }
                }

                DataFolderPicker.SetLogoFileName(filename);
                LogoCached = new Bitmap(filePath);
                IsUpdated = true;
            }
            catch
            {
                //ignored
            }
        });
    }

    /// <summary>
    /// Preview keeps its markup source when no bitmap has loaded yet.
    /// </summary>
    public CachedImageControl()
    {
        InitializeComponent();
        if (LogoCached is not null)
        {
            Preview.Source = LogoCached;
        }
    }

    /// <summary>
    /// Loads the logo file named in the settings from the cache folder, if it is there. A loaded
    /// file counts as up to date, so the same file is not downloaded again.
    /// </summary>
    private static void LoadCachedBitmap()
    {
        var filename = DataFolderPicker.GetLogoFileName();
        if (string.IsNullOrEmpty(filename))
        {
            return;
        }

        var path = GetAbsolutePath(filename);
        if (!File.Exists(path))
        {
            return;
        }

        try
        {
            // An unreadable file leaves IsUpdated false, which forces the background task to
            // download the logo again.
            LogoCached = new Bitmap(path);
            IsUpdated = true;
        }
        catch
        {
            //ignored
        }
    }

    /// <summary>
    /// The full path of a logo file in the cache folder.
    /// </summary>
    private static string GetAbsolutePath(string filename)
    {
        return Path.Combine(AppPaths.GetCachePath(), filename);
    }
}
