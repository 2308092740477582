/*
 * Boots the Avalonia app by loading its XAML, then, on desktop runs only, prepares data-folder and
 * shared state, sets the language and opens the main window.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;

using RPSoft.Utils;

namespace BackEnd;

public sealed class App : Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        // Other lifetimes skip all of this setup and get no main window.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            DataFolderPicker.Initialize();
            SharedState.Initialize();
            LocalizeHelper.Vietnamese = DataFolderPicker.IsVietnamese();
            desktop.MainWindow = new NotificationWindow2();
        }

        base.OnFrameworkInitializationCompleted();
    }
}
