/*
 * Holds the program's settings in one static Settings object that is read from and written to a
 * JSON file, and exposes a getter or setter for each value. Initialize must run first to replace
 * the built-in defaults with the file's contents, and Save writes the whole object back. Most
 * setters only change memory and need a later Save to persist, while SetLogoFileName and
 * SetMemberInfoPath save at once. EnsureMemberInfoPath makes sure a usable member-data folder is
 * stored, offering to create one under the user profile and falling back to a folder picker on the
 * owner window.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using RPSoft.Utils;

namespace BackEnd;

public static partial class DataFolderPicker
{
    private static readonly bool _isWindows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
    private static bool _firstFlag = true;
    private static int _waitMs = 5000;
    private static string _firstPath = string.Empty;
    private static string _defaultText = string.Empty;
    private static bool _secondFlag = true;
    private static string _secondPath = string.Empty;
    private static bool _thirdFlag = false;
    private static string _thirdPath = string.Empty;
    private static bool _fourthFlag = true;
    private static string _fourthPath = string.Empty;

    /// <summary>
    /// The saved settings, read from settings.json beside the program.
    /// </summary>
    private sealed class Settings
    {
        public string ServerUrl { get; set; } = "http://127.0.0.1:5080";
        public int ConnectionCount { get; set; } = 2;
        public bool PortEnabled { get; set; } = true;
        public int Port { get; set; } = 5090;
        public string Folder { get; set; } = string.Empty;
        public string SecondaryFolder { get; set; } = string.Empty;
        public bool ExpertMode { get; set; } = true;
        public bool Vietnamese { get; set; }
        public string MemberInfoPath { get; set; } = string.Empty;
        public string LogoFileName { get; set; } = string.Empty;
        public string UpdatePath { get; set; } = string.Empty;
    }

    private static Settings _settings = new();

    /// <summary>
    /// Settable, so assigning it before Initialize or Save redirects both the read and the write.
    /// </summary>
    public static string SettingsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "settings.json");

    public static void Initialize()
    {
        // A missing file keeps the defaults, and a file holding JSON null deserializes to null and
        // also falls back to new Settings(). Properties absent from the file keep their
        // initializer values. Malformed JSON throws from Deserialize.
        _settings = File.Exists(SettingsPath)
            ? JsonSerializer.Deserialize<Settings>(File.ReadAllText(SettingsPath)) ?? new Settings()
            : new Settings();
    }

    public static void Save()
    {
        // Overwrites the file with every property, including ones never changed since Initialize.
        File.WriteAllText(SettingsPath, JsonSerializer.Serialize(_settings, new JsonSerializerOptions { WriteIndented = true }));
    }

    public static string GetServerUrl() => _settings.ServerUrl;
    public static int GetConnectionCount() => _settings.ConnectionCount;
    public static bool IsPortEnabled() => _settings.PortEnabled;
    public static void SetPortEnabled(bool value) => _settings.PortEnabled = value;
    public static int GetPort() => _settings.Port;
    public static void SetPort(int value) => _settings.Port = value;
    public static string GetFolder() => _settings.Folder;
    public static void SetFolder(string value) => _settings.Folder = value;
    public static string GetSecondaryFolder() => _settings.SecondaryFolder;
    public static void SetSecondaryFolder(string value) => _settings.SecondaryFolder = value;
    public static bool IsExpertMode() => _settings.ExpertMode;
    public static void SetExpertMode(bool value) => _settings.ExpertMode = value;
    public static bool IsVietnamese() => _settings.Vietnamese;
    public static void SetVietnamese(bool value) => _settings.Vietnamese = value;
    public static string GetLogoFileName() => _settings.LogoFileName;
    public static string GetUpdatePath() => _settings.UpdatePath;
    public static string GetMemberInfoPath() => _settings.MemberInfoPath;
    public static bool IsWindows() => _isWindows;

    /// <summary>
    /// This build is the desktop edition.
    /// </summary>
    public static bool IsDesktop() => true;

    /// <summary>
    /// Unlike the plain setters above, this persists immediately, so no separate Save call is
    /// needed.
    /// </summary>
    public static void SetLogoFileName(string value)
    {
        _settings.LogoFileName = value;
        Save();
    }

    public static void SetMemberInfoPath(string value)
    {
        _settings.MemberInfoPath = value;
        Save();
    }

    /// <summary>
    /// Gives UserProfile\AlnoVio\MemberData, which is the folder offered for automatic creation.
    /// </summary>
    public static string GetUserProfileDataPath() =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "AlnoVio", "MemberData");

    // 確認用戶記憶體資料夾已設定
    public static async Task<bool> EnsureMemberInfoPath(Window owner)
    {
        // 已有可用的路徑則直接返回
        if (!string.IsNullOrEmpty(GetMemberInfoPath()) && Directory.Exists(GetMemberInfoPath()))
        {
            // A stored path whose folder has since been removed does not return here and leads to
            // the prompt again.
            return true;
        }

        var path = DataFolderPicker.GetUserProfileDataPath();

        // 檢查是否有要自動產生資料夾
        var result = await ResultDialog.ShowAsync(
            LocalizeHelper.GetText("要自動建立記憶體資料的資料夾 " + path, "Create the memory data folder at " + path),
            LocalizeHelper.GetText("可以手動指定檔案路徑，或將自動建立資料夾", "You can pick the folder manually, or have it created automatically"),
            MessageButtons.CustomOk_Question,
            owner);

        // 選擇自動建立時建立資料夾，否則改為手動選擇
        if (result is DialogResult.DRCustomOk)
        {
            // 檢查是否存在，存在則代表路徑正確設定完成可以等待進入下一步
            try
            {
                // Succeeds when the folder already exists and creates any missing parents. A
                // failure such as denied access lands in the catch, which reports it and then
                // continues to the manual picker.
                Directory.CreateDirectory(path);

                DataFolderPicker.SetMemberInfoPath(path);
                return true;
            }
            catch
            {
                await ResultDialog.ShowAsync(
                LocalizeHelper.GetText("無法自動建立資料夾，請手動指定資料夾位置", "Unable to create the folder automatically, please pick it manually"),
                null,
                MessageButtons.OK_Error,
                owner);
            }
        }

        // Reached when the user declines automatic creation or creation failed.
        var provider = owner.StorageProvider;
        // Without folder-open support nothing is stored and the caller gets false.
        if (!provider.CanOpen)
        {
            return false;
        }

        // 要預設的開啟位置
        var options = new FolderPickerOpenOptions
        {
            Title = "選擇客戶端記憶體資料夾",
            AllowMultiple = false, // 只能選一個
            // 設定預設開啟目錄
            SuggestedStartLocation = await provider.TryGetFolderFromPathAsync(Path.GetDirectoryName(path) ?? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile))
        };

        // 打開資料夾選擇視窗
        var folders = await provider.OpenFolderPickerAsync(options);
        // An empty list means the picker was cancelled.
        if (folders.Count > 0)
        {
            // 取出選擇的路徑
            var folder = folders[0];
            // Only the first entry is used. LocalPath turns the folder's URI into an
            // operating-system path, and the chosen folder is stored without further checks.
            DataFolderPicker.SetMemberInfoPath(folder.Path.LocalPath);

            // 檢查是否存在，存在則代表路徑正確設定完成可以等待進入下一步
            return true;
        }

        // 未選擇資料夾
        return false;
    }
}
