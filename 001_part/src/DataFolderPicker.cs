using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using WelreTro.Utils;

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

    // 確認用戶記憶體資料夾已設定
    public static async Task<bool> EnsureMemberInfoPath(Window owner)
    {
        // 已有可用的路徑則直接返回
        if (!string.IsNullOrEmpty(GetMemberInfoPath()) && Directory.Exists(GetMemberInfoPath()))
        {
            // A saved path whose folder no longer exists does not count, so the user is asked
            // again.
            return true;
        }

        // This default is both the folder offered for creation and, through its parent, the
        // picker's start location.
        var path = DataFolderPicker.GetUserProfileDataPath();

        // 檢查是否有要自動產生資料夾
        var result = await ResultDialog.ShowCustomDialog(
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
                // This succeeds when the folder already exists; any failure falls through to the
                // manual picker.
                Directory.CreateDirectory(path);

                DataFolderPicker.SetMemberInfoPath(path);
                return true;
            }
            catch
            {
                // There is no return after this error, so execution continues into the folder
                // picker.
                await ResultDialog.ShowCustomDialog(
                LocalizeHelper.GetText("無法自動建立資料夾，請手動指定資料夾位置", "Unable to create the folder automatically, please pick it manually"),
                null,
                MessageButtons.OK_Error,
                owner);
            }
        }

        var provider = owner.StorageProvider;
        if (!provider.CanOpen)
        {
            // Without a picker on this platform, report failure and leave the path unset.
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
        var files = await provider.OpenFolderPickerAsync(options);
        // When nothing is picked, such as on cancel, the path stays unset and false is returned.
        if (files.Count > 0)
        {
            // 取出選擇的路徑
            var folder = files[0];
            DataFolderPicker.SetMemberInfoPath(folder.Path.LocalPath);

            // 檢查是否存在，存在則代表路徑正確設定完成可以等待進入下一步
            return true;
        }

        // 未選擇資料夾
        return false;
    }
}
