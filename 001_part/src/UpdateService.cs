/*
 * Checks a remote XML feed for a newer program version and, when one is found, asks the user and
 * then downloads and runs the installer. Start launches UpdateLoopAsync once. The loop calls
 * IsUpdateAvailableAsync every fifteen minutes. That method fetches the feed through
 * FetchUpdateInfoAsync and compares versions. If the feed is newer, it shows PromptUpdateAsync on
 * the UI thread, which leads to DownloadAndInstallAsync. The isLoopRunning flag and
 * ShutdownSignal.NeedToStop decide when the loop ends.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Reflection;
using System.Xml.Linq;
using Avalonia.Threading;
using RPSoft.Utils;

namespace BackEnd;

public static partial class UpdateService
{
    /// <summary>
    /// Set by Start and cleared when the loop exits, so a later Start can begin a fresh loop.
    /// </summary>
    private static bool isLoopRunning = false;

    /// <summary>
    /// Starts the update loop in the background unless it already runs.
    /// </summary>
    public static void Start()
    {
        if (isLoopRunning) return;

        // Set before launching, so a second Start call made meanwhile returns early.
        isLoopRunning = true;
        _ = Mics.RunAsync(UpdateLoopAsync);
    }

    /// <summary>
    /// Windows: runs the installer and waits until it exits.
    /// </summary>
    private static async Task RunInstallerAndWaitAsync(string installerPath)
    {
        // With UseShellExecute the OS opens the path itself, and the Process handle is disposed
        // once waiting ends.
        using var process = Process.Start(new ProcessStartInfo
        {
            FileName = installerPath,
            UseShellExecute = true
        });

        // Process.Start can return null when no new process is started, so there may be nothing to
        // wait on.
        if (process != null) await process.WaitForExitAsync();
    }

    /// <summary>
    /// Other systems: marks the installer executable and starts it.
    /// </summary>
    [System.Runtime.Versioning.UnsupportedOSPlatform("windows")]
    private static void MarkExecutableAndStart(string installerPath)
    {
        // ORs the three execute bits into the existing mode, keeping the read and write bits
        // already set.
        File.SetUnixFileMode(installerPath, File.GetUnixFileMode(installerPath) | UnixFileMode.UserExecute | UnixFileMode.GroupExecute | UnixFileMode.OtherExecute);

        // The process is started without waiting for it to exit.
        Process.Start(new ProcessStartInfo
        {
            FileName = installerPath,
            UseShellExecute = false
        });
    }

    /// <summary>
    /// The running program's version.
    /// </summary>
    private static Version? GetCurrentVersion()
    {
        // Null when there is no entry assembly or it has no version.
        return Assembly.GetEntryAssembly()?.GetName().Version;
    }

    /// <summary>
    /// Parses a version text; null when it is not a version.
    /// </summary>
    private static Version? ParseVersion(string text)
    {
        // For example " 1.2.3 " gives 1.2.3, while "abc" or a null text gives null.
        return Version.TryParse(text?.Trim(), out var version) ? version : null;
    }

    private static async Task RunInstallerAsync(string installerPath)
    {
        // On Windows this waits for the installer to exit; elsewhere it returns as soon as the
        // installer starts.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            await RunInstallerAndWaitAsync(installerPath);
        else MarkExecutableAndStart(installerPath);
    }

    private static async Task DownloadAndInstallAsync(string downloadUrl)
    {
        var installerPath = Path.Combine(MarketDataSync.GetAppDirectory(), LabelCache.Get(1127874725));

        try
        {
            using var client = new HttpClient();
            client.Timeout = TimeSpan.FromMinutes(10);

            // ResponseHeadersRead returns once the headers arrive, so the body is streamed in
            // chunks below instead of buffered whole.
            var response = await client.GetAsync(downloadUrl, HttpCompletionOption.ResponseHeadersRead);

            try
            {
                // A non-success status throws, which sends control to the catch that logs the
                // error and shows a dialog.
                response.EnsureSuccessStatusCode();

                // 0 when the server sends no length.
                var bytesTotal = response.Content.Headers.ContentLength ?? 0;

                await Dispatcher.UIThread.InvokeAsync(delegate { NotificationWindow2.Current.TransferProgressBar.Maximum = bytesTotal; });

                var buffer = new byte[32768];
                var bytesRead = 0;
                var bytesReceived = 0;
                var stream = await response.Content.ReadAsStreamAsync();

                try
                {
                    using (var fileStream = new FileStream(installerPath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        // Shutdown is checked before each read, and the loop also ends when
                        // ReadAsync returns 0 at end of stream.
                        while (!ShutdownSignal.NeedToStop && (bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                        {
                            await fileStream.WriteAsync(buffer, 0, bytesRead);
                            bytesReceived += bytesRead;
                            // Cumulative count, e.g. 65536 after two full 32768-byte reads.
                            SplashScreen.ShowProgress(bytesReceived);
                        }
                    }
                }
                finally
                {
                    stream.Dispose();
                }

                SplashScreen.CloseSplash();
                // A download cut short by shutdown leaves a partial installer, which is not run.
                if (ShutdownSignal.NeedToStop) return;
                // Runs in order: stop first, then log out, then launch the installer.
                MarketDataSync.StopBeforeInstall(false);

                await ServerGateway.LogoutAsync();

                Process.Start(new ProcessStartInfo
                {
                    FileName = installerPath,
                    UseShellExecute = true
                });

                await Dispatcher.UIThread.InvokeAsync(delegate
                {
                    if (NotificationWindow2.Current is not null) NotificationWindow2.Current.Close();
                });
            }
            finally
            {
                response.Dispose();
            }
        }
        catch (Exception ex)
        {
            Log.Write(LogType.Error, LabelCache.Get(1127874740) + ex.Message);

            SplashScreen.CloseSplash();

            await Dispatcher.UIThread.InvokeAsync(async () =>
            {
                var message = LocalizeHelper.GetText(LabelCache.Get(1127874899), LabelCache.Get(1127875014));

                await ResultDialog.ShowAsync(message, null, MessageButtons.Ok, NotificationWindow2.Current);
            });
        }
    }

    public static async Task PromptUpdateAsync(TextHolder info)
    {
        // GetText receives two variants of the message, each with the version and notes spliced
        // between fixed pieces.
        var message = LocalizeHelper.GetText(LabelCache.Get(1127875451) + info.Version() + LabelCache.Get(1127875484) + info.Notes() + LabelCache.Get(1127875519),
            LabelCache.Get(1127875096) + info.Version() + LabelCache.Get(1127875117) + info.Notes() + LabelCache.Get(1127875138));
        var title = LocalizeHelper.GetText(LabelCache.Get(1127875175), LabelCache.Get(1127875214));

        var result = await ResultDialog.ShowAsync(message, title, MessageButtons.YesNo, NotificationWindow2.Current);

        // Only Yes starts the download; any other result just returns.
        if (result == DialogResult.Yes)
            await DownloadAndInstallAsync(info.DownloadUrl());
    }

    public static async Task<bool> IsUpdateAvailableAsync()
    {
        var info = await FetchUpdateInfoAsync();

        if (info == null)
            return false;

        var currentVersion = GetCurrentVersion();
        var latestVersion = ParseVersion(info.Version());

        if (latestVersion is not null && currentVersion is not null && latestVersion > currentVersion)
        {
            // Awaited, so this returns only after the prompt, and any download it started, has
            // finished.
            await Dispatcher.UIThread.InvokeAsync(async () => await PromptUpdateAsync(info));
            return true;
        }

        return false;
    }

    public static async Task UpdateLoopAsync()
    {
        while (isLoopRunning && !ShutdownSignal.NeedToStop)
        {
            try
            {
                // Once an update has been offered, the loop ends whether or not the user accepted.
                if (await IsUpdateAvailableAsync()) break;
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, LabelCache.Get(1127874678) + ex.Message);
            }

            // Waits 15 × 60 × 1000 = 900000 ms between checks; a false result ends the loop.
            if (!await ShutdownSignal.WaitAsync(15 * 60 * 1000)) break;
        }

        isLoopRunning = false;
    }

    private static async Task<TextHolder> FetchUpdateInfoAsync()
    {
        try
        {
            using var client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(30);

            var content = await client.GetStringAsync(LabelCache.Get(1127874796));
            // Malformed XML throws here and is handled by the catch, which returns null.
            var root = XDocument.Parse(content).Root;

            if (root == null)
                return null;

            var info = new TextHolder();
            // A missing element gives an empty string, which ParseVersion turns into null, so no
            // update is reported.
            info.Version(root.Element(LabelCache.Get(1127898312))?.Value ?? string.Empty);
            info.DownloadUrl(root.Element(LabelCache.Get(1127875364))?.Value ?? string.Empty);
            info.Notes(root.Element(LabelCache.Get(1127875381))?.Value ?? string.Empty);

            return info;
        }
        catch (Exception ex)
        {
            // Any network or parse failure is logged as a warning and yields null, which callers
            // treat as "no update".
            Log.Write(LogType.Warning, LabelCache.Get(1127875398) + ex.Message);

            return null;
        }
    }
}
