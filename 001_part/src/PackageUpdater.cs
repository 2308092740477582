/*
 * Static helpers for the update package and for display. DownloadFlow streams a file from a URL
 * built on sourceUrl to a local path. ExtractFlow unpacks a zip archive into the application
 * directory and then, by default, deletes the archive. ExtractFlow reads whatever archive path it
 * is given, such as the destination of an earlier DownloadFlow. The other methods pick a brush
 * from the sign of a price change, format a date with the localizer's culture and test password
 * strength.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using RPSoft.Utils;

namespace BackEnd;

public static class PackageUpdater
{
    /// <summary>
    /// Built once when the class is first used. Color.Parse throws if the cached string is not a
    /// colour, which would make that first use fail.
    /// </summary>
    private static readonly Avalonia.Media.IBrush AccentBrush = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse(LabelCache.Get(1127875777)), 1.0);

    public static async Task DownloadFlow(string destinationPath, string sourceUrl)
    {
        // The old file is removed first, so a request that fails before copying starts leaves
        // nothing at destinationPath.
        if (File.Exists(destinationPath)) File.Delete(destinationPath);

        using var client = new HttpClient(new HttpClientHandler { Proxy = ServerGateway.GetProxy(), UseProxy = true })
        {
            Timeout = TimeSpan.FromSeconds(30)
        };

        // 增加时间戳防缓存
        string url = LabelCache.Get(1127875707) + sourceUrl;
        // One of two cached separators is picked, depending on whether the URL already contains
        // another cached string, before the formatted UTC time is appended.
        url += (url.Contains(LabelCache.Get(1127904185)) ? LabelCache.Get(1127904203) : LabelCache.Get(1127904193)) + DateTime.UtcNow.ToString(LabelCache.Get(1127897816));

        // ResponseHeadersRead returns once the headers arrive, so the body is streamed to disk in
        // 10 KB chunks rather than held in memory. EnsureSuccessStatusCode throws on a non-success
        // status before the target file is created.
        using var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
        response.EnsureSuccessStatusCode();

        await using var source = await response.Content.ReadAsStreamAsync();
        await using var target = File.Create(destinationPath);
        var buffer = new byte[10240];
        int read;
        while ((read = await source.ReadAsync(buffer, 0, buffer.Length)) > 0) await target.WriteAsync(buffer, 0, read);
    }

    public static async Task ExtractFlow(string archivePath, bool deleteAfterExtract = true)
    {
        try
        {
            await using var zip = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(File.OpenRead(archivePath));
            ICSharpCode.SharpZipLib.Zip.ZipEntry entry;
            while ((entry = zip.GetNextEntry()) != null)
            {
                // Directory entries are skipped. Folders are created from each file entry's own
                // path below.
                if (entry.IsDirectory) continue;
                var baseDir = MarketDataSync.GetAppDirectory();
                var baseFull = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
                // The trailing separator stops a sibling folder from passing the check. With base
                // /app, an entry resolving to /app2/x starts with /app but not with /app/.
                var basePrefix = Path.EndsInDirectorySeparator(baseFull) ? baseFull : baseFull + Path.DirectorySeparatorChar;
                var outputPath = Path.GetFullPath(Path.Combine(baseFull, entry.Name));
                // Paths are compared ignoring case on Windows and macOS and exactly on other
                // systems.
                var comparison = OperatingSystem.IsWindows() || OperatingSystem.IsMacOS() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
                // An entry whose resolved path leaves the base directory, such as ../x, is skipped
                // without notice.
                if (!outputPath.StartsWith(basePrefix, comparison)) continue;
                Directory.CreateDirectory(Path.GetDirectoryName(outputPath)!);
                // File.Create overwrites any existing file of the same name.
                using var output = File.Create(outputPath);
                var buffer = new byte[20480];
                int read;
                while ((read = await zip.ReadAsync(buffer, 0, buffer.Length)) > 0) await output.WriteAsync(buffer, 0, read);
            }
            // The archive is deleted only after every entry was read without an exception.
            if (deleteAfterExtract) File.Delete(archivePath);
        }
        catch (Exception ex)
        {
            // The stack trace is added to the log only when DebugHelper.Level is not None.
            Log.Write(LogType.Error, LabelCache.Get(1127875744) + ex.Message + (DebugHelper.Level != DebugLevel.None ? LabelCache.Get(1127898432) + ex.StackTrace : string.Empty));
            // The caller must not go on as if the package were in place.
            throw;
        }
    }

    /// <summary>
    /// Colours a price against its reference: green above, red below, yellow when equal.
    /// </summary>
    public static Avalonia.Media.IBrush GetPriceBrush(decimal price, decimal reference)
    {
        // Example: price 10.5 against reference 10 gives a change of 0.5, so the brush is Green.
        return GetPriceBrush(price - reference);
    }

    /// <summary>
    /// Colours by the sign of a change alone.
    /// </summary>
    public static Avalonia.Media.IBrush GetPriceBrush(decimal change)
    {
        if (change > 0) return Avalonia.Media.Brushes.Green;
        if (change < 0) return Avalonia.Media.Brushes.Red;
        return Avalonia.Media.Brushes.Goldenrod;
    }

    public static string FormatDate(DateTime date)
    {
        // Uses the culture's default date-and-time pattern.
        return date.ToString(LocalizeHelper.CultureInfo);
    }

    /// <summary>
    /// A password of 8 or more characters with at least three of: upper-case letters, lower-case
    /// letters, digits, special symbols; one of them must be a special symbol (space counts).
    /// </summary>
    public static bool IsStrongPassword(string password)
    {
        // Null, empty and shorter passwords fail at once.
        if (string.IsNullOrEmpty(password) || password.Length < 8) return false;
        const string specials = @"!@#$%^&*()+,-./:;<=>?@[\]^_`{|} ";
        bool special = password.IndexOfAny(specials.ToCharArray()) >= 0;
        if (!special) return false;
        // The required special symbol counts as the first kind, so two of upper-case, lower-case
        // and digit are also needed. 'abcdefg!' reaches 2 and fails, while 'abcdefg!1' reaches 3
        // and passes. Only ASCII letters and digits count.
        int kinds = 1;
        if (password.Any(char.IsAsciiLetterUpper)) kinds++;
        if (password.Any(char.IsAsciiLetterLower)) kinds++;
        if (password.Any(char.IsAsciiDigit)) kinds++;
        return kinds >= 3;
    }
}
