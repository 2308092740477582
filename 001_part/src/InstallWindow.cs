/*
 * A settings dialog that loads saved options from DataFolderPicker into its controls, tracks
 * edits, and writes them back on Apply. The constructor wires things up in a fixed order: texts
 * are localized, values are loaded, and only then are the change handlers attached. This way the
 * loaded values count neither as edits nor as a language switch. The _hasChanges flag is shared by
 * the edit handlers, Apply and the closing guard, which cancels a close and asks before discarding
 * edits. Other buttons run an updater download, a data reset and a data shutdown, each reporting
 * through ResultDialog.
 */
using System;
using Avalonia.Controls;
using RPSoft.Utils;
using Avalonia.Interactivity;
using Avalonia.Layout;
using AlnoVio.Crypto.Shared;
using System.Threading.Tasks;
using Avalonia.Controls.Primitives;
using System.Collections.Generic;
using ValueTuple = System.ValueTuple;
using System.Diagnostics;
using System.IO;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using System.ComponentModel;
using Avalonia.Input;

namespace BackEnd;

/// <summary>
/// Окно настроек
/// </summary>
public sealed partial class InstallWindow : Window
{
    #region Fields
    /// <summary>
    /// Значение показывающее изменены ли настройки
    /// </summary>
    private bool _hasChanges = false;

    private bool _isDialog = false;
    #endregion
    #region Ctors

    /// <summary>
    /// Конструктор
    /// </summary>
    public InstallWindow()
    {
        InitializeComponent(true);
        // LocalizeHelper.LanguageChanged is a static event, so it holds a reference to this window
        // until OnClosed removes the handler.
        LocalizeHelper.LanguageChanged += OnLanguageChanged;
        Closed += OnClosed;
        KeyDown += OnKeyDown;
        Closing += OnClosing;
        Border headerPanel = this.FindControl<Border>("headerPanel");
        // Pressing on the header border starts a window drag; if no control with that name exists,
        // the window simply cannot be dragged this way.
        if (headerPanel is not null) headerPanel.PointerPressed += OnPointerPressed;
        SetLocalize();
        // Must run before the selector handler is attached on the next lines, otherwise setting
        // SelectedIndex here would save the language as if the user had picked it.
        LoadSettings();
        // An exception from Directory.CreateDirectory here propagates out of the constructor, so
        // the window is never shown.
        CheckAndCreateDirectories();
        languageSelector.SelectionChanged += OnLanguageSelectorChanged;
        OnLanguageChanged();
        SetPosition();
        // The update button stays disabled off desktop; OnUpdateBtnClick repeats the check.
        updateButton.IsEnabled = DataFolderPicker.IsDesktop();
    }
    #endregion
    #region Methods
    #region Private

    /// <summary>
    /// Событие закрытия окна
    /// </summary>
    /// <param name="sender">Этот объект</param>
    /// <param name="e">Параметры события</param>
    private async void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)//Закрытие окна
    {
        if (_hasChanges)//есть несохранённые изменения - спрашиваем подтверждение
        {
            // The close is cancelled before the await, because the event completes as soon as the
            // dialog is awaited.
            e.Cancel = true;
            if (await ResultDialog.ShowAsync(LocalizeHelper.GetText(LabelCache.Get(1127879648), LabelCache.Get(1127879267)), LocalizeHelper.GetText(LabelCache.Get(1127879334), LabelCache.Get(1127879359)), MessageButtons.YesNo, this) == DialogResult.Yes)
            {
                // Clearing the flag first lets the second Close pass through this handler without
                // asking again; otherwise the prompt would repeat forever.
                _hasChanges = false;
                Close();
            }
        }
    }

    /// <summary>
    /// Sets the texts of the window in the current language.
    /// </summary>
    private void SetLocalize()
    {
        Title = LocalizeHelper.GetText("Cài đặt", "Settings");
        headerText.Text = LocalizeHelper.GetText("Cài đặt", "Settings");
        languageLabel.Text = LocalizeHelper.GetText("Ngôn ngữ", "Language");
        portEnabledCheckBox.Content = LocalizeHelper.GetText("Bật cổng HTTP", "Enable HTTP port");
        folderLabel.Text = LocalizeHelper.GetText("Thư mục dữ liệu", "Data folder");
        secondaryFolderLabel.Text = LocalizeHelper.GetText("Thư mục dự phòng", "Backup folder");
        browseFolderButton.Content = LocalizeHelper.GetText("Chọn...", "Browse...");
        browseBackupFolderButton.Content = LocalizeHelper.GetText("Chọn...", "Browse...");
        expertModeRadio.Content = LocalizeHelper.GetText("Chế độ chuyên gia", "Expert mode");
        normalModeRadio.Content = LocalizeHelper.GetText("Chế độ thường", "Normal mode");
        applyButton.Content = LocalizeHelper.GetText("Áp dụng", "Apply");
        resetButton.Content = LocalizeHelper.GetText("Đặt lại dữ liệu", "Reset data");
        shutdownButton.Content = LocalizeHelper.GetText("Dừng dữ liệu", "Shut down data");
        updateButton.Content = LocalizeHelper.GetText("Cập nhật", "Update");
    }

    /// <summary>
    /// Shows the saved settings, then marks any later edit as an unsaved change.
    /// </summary>
    private void LoadSettings()
    {
        // Index 0 is Vietnamese and 1 is English, the same mapping OnLanguageSelectorChanged reads
        // back.
        languageSelector.SelectedIndex = LocalizeHelper.Vietnamese ? 0 : 1;
        portEnabledCheckBox.IsChecked = DataFolderPicker.IsPortEnabled();
        portTextBox.Text = DataFolderPicker.GetPort().ToString(System.Globalization.CultureInfo.InvariantCulture);
        folderTextBox.Text = DataFolderPicker.GetFolder();
        secondaryFolderTextBox.Text = DataFolderPicker.GetSecondaryFolder();
        expertModeRadio.IsChecked = DataFolderPicker.IsExpertMode();
        normalModeRadio.IsChecked = !DataFolderPicker.IsExpertMode();
        // TextChanging is raised at once; TextChanged is raised later and would count the loaded
        // values as edits.
        portEnabledCheckBox.IsCheckedChanged += OnSettingChanged;
        portTextBox.TextChanging += OnSettingChanged;
        folderTextBox.TextChanging += OnSettingChanged;
        secondaryFolderTextBox.TextChanging += OnSettingChanged;
        expertModeRadio.IsCheckedChanged += OnSettingChanged;
    }

    /// <summary>
    /// Creates the set data folders that do not exist yet.
    /// </summary>
    private static void CheckAndCreateDirectories()
    {
        // Empty folder settings are skipped, so an unset backup folder creates nothing.
        foreach (var folder in new[] { DataFolderPicker.GetFolder(), DataFolderPicker.GetSecondaryFolder() })
        {
            if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder)) Directory.CreateDirectory(folder);
        }
    }

    /// <summary>
    /// Centres the window on its owner.
    /// </summary>
    private void SetPosition()
    {
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
    }
    #endregion
    #region Public

    /// <summary>
    /// Opens the settings window over the owner.
    /// </summary>
    /// <param name="owner">The owner.</param>
    public static async Task ShowAsync(Window owner)
    {
        // ShowDialog completes only when the window closes, so callers resume after the user is
        // done.
        await new InstallWindow().ShowDialog(owner);
    }
    #endregion
    #endregion

    #region Events

    /// <summary>
    /// The default arguments let the constructor call this directly as well as through the event.
    /// </summary>
    private void OnLanguageChanged(object? sender = null, EventArgs? e = null)
    {
        SetLocalize();
    }

    private void OnClosed(object? sender, EventArgs e)
    {
        LocalizeHelper.LanguageChanged -= OnLanguageChanged;
    }

    private void OnKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape) Close();
    }

    private void OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        BeginMoveDrag(e);
    }

    private void OnSettingChanged(object? sender, RoutedEventArgs e)
    {
        // Any edit sets the flag; only Apply, or confirming the discard in OnClosing, clears it.
        _hasChanges = true;
    }

    private void OnLanguageSelectorChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Language changes are saved at once rather than on Apply, so they never set _hasChanges.
        LocalizeHelper.Vietnamese = languageSelector.SelectedIndex == 0;
        DataFolderPicker.SetVietnamese(LocalizeHelper.Vietnamese);
        DataFolderPicker.Save();
    }

    private async void OnUpdateBtnClick(object sender, RoutedEventArgs e)
    {
        if (!DataFolderPicker.IsDesktop()) return;
        // If a process with the client name is running, only a message is shown and nothing is
        // downloaded.
        if (Process.GetProcessesByName("AlnoVio_Crypto_Client").Length != 0)
        {
            _ = await ResultDialog.ShowAsync(LocalizeHelper.GetText("Будет запущен файл обновления", "Перед обновлением закройте все запущенные объекты приложения"), LocalizeHelper.GetText(LabelCache.Get(1127930203), LabelCache.Get(1127930214)), MessageButtons.Close, this);
        }
        else
        {
            var updatername = DataFolderPicker.IsWindows() ? "AlnoVio_Crypto_Updater.exe" : "AlnoVio_Crypto_Updater";
            var updaterfile = LabelCache.Get(1127898339) + updatername + LabelCache.Get(1127898358);
            // The updater archive name is built from the platform-specific executable name, with
            // the .exe suffix only on Windows, and is placed in the application directory.
            var updaterfilepath = System.IO.Path.Combine(MarketDataSync.GetAppDirectory(), updaterfile);
            try
            {
                // ConfigureAwait(true) resumes on the UI thread, which the dialogs shown later
                // need.
                await PackageUpdater.DownloadFlow(updaterfilepath, updaterfile).ConfigureAwait(true);
                // When no existing update path is set, the method ends silently after the
                // download.
                if (!string.IsNullOrEmpty(DataFolderPicker.GetUpdatePath()) && System.IO.Directory.Exists(DataFolderPicker.GetUpdatePath()))
                {
                    await PackageUpdater.ExtractFlow(updaterfilepath, false).ConfigureAwait(true);
                    try
                    {
                        // output.txt is copied from the application directory into the update
                        // path, overwriting any existing copy there.
                        System.IO.File.Copy(System.IO.Path.Combine(MarketDataSync.GetAppDirectory(), "output.txt"), System.IO.Path.Combine(DataFolderPicker.GetUpdatePath(), "output.txt"), true);
                        await MarketDataSync.FinishUpdateAsync().ConfigureAwait(true);
                        _ = await ResultDialog.ShowAsync(LocalizeHelper.GetText(LabelCache.Get(1127930251), LabelCache.Get(1127930328)), null, MessageButtons.Ok, this).ConfigureAwait(true);
                    }
                    catch (Exception ex)
                    {
                        Log.Write(LogType.Error, "Failed copy updater path:\n" + ex.Message + (DebugHelper.Level != DebugLevel.None ? "\nStackTrace:\n" + ex.StackTrace : string.Empty));
                        _ = await ResultDialog.ShowAsync(LocalizeHelper.GetText(LabelCache.Get(1127929905) + updatername + LabelCache.Get(1127930090), LabelCache.Get(1127930103) + updatername + LabelCache.Get(1127930699)), LocalizeHelper.GetText(LabelCache.Get(1127930727), LabelCache.Get(1127930738)), MessageButtons.Close, this).ConfigureAwait(true);
                        // If the copy or finishing step fails, the downloaded updater file is
                        // started directly after the error message.
                        _ = Process.Start(updaterfilepath);
                    }
                }
            }
            catch (Exception ex)
            {
                // The stack trace is logged only when DebugHelper.Level is not None.
                Log.Write(LogType.Error, "Update error:\n" + ex.Message + (DebugHelper.Level != DebugLevel.None ? "\nStackTrace:\n" + ex.StackTrace : string.Empty));
                _ = await ResultDialog.ShowAsync(LocalizeHelper.GetText(LabelCache.Get(1127930803) + ex.Message, LabelCache.Get(1127930878) + ex.Message), LocalizeHelper.GetText(LabelCache.Get(1127930203), LabelCache.Get(1127930214)), MessageButtons.Close, this).ConfigureAwait(true);
            }
        }
    }

    private async void OnResetBtnClick(object sender, RoutedEventArgs e)
    {
        if (await ResultDialog.ShowAsync(LocalizeHelper.GetText(LabelCache.Get(1127928920), LabelCache.Get(1127929085)), LocalizeHelper.GetText(LabelCache.Get(1127879334), LabelCache.Get(1127879359)), MessageButtons.YesNo, this) == DialogResult.Yes)
        {
            MarketDataSync.Reset();
            _ = await ResultDialog.ShowAsync(LocalizeHelper.GetText(LabelCache.Get(1127929678), LabelCache.Get(1127929739)), null, MessageButtons.Ok, this);
        }
    }

    private async void OnShutdownBtnClick(object sender, RoutedEventArgs e)
    {
        // The dialog returns both whether the user confirmed and which data type to shut down.
        var (confirmed, dataType) = await DataTypeDialog.ShowDialogAsync(this);
        if (confirmed)
        {
            await MarketDataSync.ShutdownAsync(dataType);
            // Close still goes through OnClosing, so any unsaved edits are prompted for first.
            Close();
        }
    }

    private async void OnApplyBtnClick(object sender, RoutedEventArgs e)
    {
        var portEnabled = portEnabledCheckBox.IsChecked.GetValueOrDefault();
        var portText = portTextBox.Text;
        var folder = folderTextBox.Text ?? string.Empty;
        var secondaryFolder = secondaryFolderTextBox.Text ?? string.Empty;
        // With neither radio state known, expert mode is assumed.
        var expertMode = expertModeRadio.IsChecked.GetValueOrDefault(true);
        var wasPortEnabled = DataFolderPicker.IsPortEnabled();
        var oldPort = DataFolderPicker.GetPort();
        // Starting from the saved port keeps it unchanged when the port is disabled. For example,
        // with the box unchecked and the text "abc", the && short-circuits and port stays at the
        // old value.
        var port = DataFolderPicker.GetPort();
        // With the port enabled, "70000" parses but exceeds 65535, and "x" fails to parse. Both
        // show the error and return before anything is saved.
        if (portEnabled && (!int.TryParse(portText, out port) || port < 1 || port > 65535))
        {
            _ = await ResultDialog.ShowAsync(LocalizeHelper.GetText(LabelCache.Get(1127929770), LabelCache.Get(1127929377)), null, MessageButtons.Ok, this);
            return;
        }
        DataFolderPicker.SetPortEnabled(portEnabled);
        DataFolderPicker.SetPort(port);
        DataFolderPicker.SetFolder(folder);
        DataFolderPicker.SetSecondaryFolder(secondaryFolder);
        DataFolderPicker.SetExpertMode(expertMode);
        DataFolderPicker.Save();
        // Cleared before the Close call below so the closing guard does not ask about edits that
        // were just saved.
        _hasChanges = false;
        // Server transitions: a port switched off to on starts the server, on to off stops it, and
        // on to on with a new port restarts it. When the port stays disabled, the port value
        // cannot differ, so nothing runs.
        if (wasPortEnabled != portEnabled || oldPort != port)
        {
            if (!wasPortEnabled && portEnabled)
            {
                HttpServer.Start();
            }
            else if (wasPortEnabled && !portEnabled)
            {
                await HttpServer.StopAsync();
            }
            else if (wasPortEnabled && portEnabled && oldPort != port)
            {
                await HttpServer.RestartAsync();
            }
        }
        _ = await ResultDialog.ShowAsync(LocalizeHelper.GetText(LabelCache.Get(1127929442), LabelCache.Get(1127929513)), null, MessageButtons.Ok, this);
        Close();
    }

    private async void OnBrowseFolderBtnClick(object sender, RoutedEventArgs e)
    {
        var folders = await StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
        {
            Title = LocalizeHelper.GetText(LabelCache.Get(1127928840), LabelCache.Get(1127928897)),
            AllowMultiple = false
        });
        // Cancelling the picker returns no folders and leaves the text as it was. A picked path
        // sets Text, which raises TextChanging and marks an edit.
        if (folders.Count > 0) folderTextBox.Text = folders[0].Path.LocalPath;
    }

    private async void OnBrowseBackupFolderBtnClick(object sender, RoutedEventArgs e)
    {
        var folders = await StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
        {
            Title = LocalizeHelper.GetText(LabelCache.Get(1127929249), LabelCache.Get(1127929314)),
            AllowMultiple = false
        });
        // Works the same as the data folder picker, but fills the backup folder box.
        if (folders.Count > 0) secondaryFolderTextBox.Text = folders[0].Path.LocalPath;
    }
    #endregion
}
