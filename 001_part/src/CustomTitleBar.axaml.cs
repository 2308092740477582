/*
 * A custom window title bar whose styled Enable flags choose which buttons it shows. When any
 * flag, LogoIsVisible or ButtonForeground changes, a class handler calls UpdateButtons. That
 * method rebuilds the logo and button panels from scratch, so each rebuild rereads the flags, the
 * current language texts and the window state. The buttons and the drag handler act on whichever
 * Window is the control's visual root, and do nothing when there is none. A static LanguageChanged
 * event also triggers rebuilds. The language button toggles the language, stores it in the
 * settings and raises LanguageSwitched. The title text shows the entry assembly's name and version
 * until Title is set.
 */
using Avalonia.Controls;
using Avalonia;
using System;
using Avalonia.Media;
using Avalonia.VisualTree;
using Avalonia.Input;
using Avalonia.Interactivity;
using System.Reflection;
using RPSoft.Utils;

namespace BackEnd;

public sealed partial class TitleBarControl : UserControl
{
    /// <summary>
    /// Brush кнопки
    /// </summary>
    public static readonly StyledProperty<IBrush> ButtonForegroundProperty = AvaloniaProperty.Register<TitleBarControl, IBrush>(
        nameof(ButtonForeground), Brushes.Gray);

    /// <summary>
    /// возможно закрыть окно из этого контрола
    /// </summary>
    public static readonly StyledProperty<bool> EnableCloseButtonProperty = AvaloniaProperty.Register<TitleBarControl, bool>(
        nameof(EnableCloseButton));

    /// <summary>
    /// Возможно свернуть окно из этого контрола
    /// </summary>
    public static readonly StyledProperty<bool> EnableMinimizedButtonProperty = AvaloniaProperty.Register<TitleBarControl, bool>(
        nameof(EnableMinimizedButton));

    /// <summary>
    /// Возможно перезагрузить программу из этого контрола
    /// </summary>
    public static readonly StyledProperty<bool> EnableReloadButtonProperty = AvaloniaProperty.Register<TitleBarControl, bool>(
        nameof(EnableReloadButton));

    /// <summary>
    /// Возможно развернуть\свернуть в полный экран окно из этого контрола
    /// </summary>
    public static readonly StyledProperty<bool> EnableMaximizedButtonProperty = AvaloniaProperty.Register<TitleBarControl, bool>(
        nameof(EnableMaximizedButton));

    /// <summary>
    /// When true, each rebuild adds a new 24×24 CachedImageControl to LogoPanel.
    /// </summary>
    public static readonly StyledProperty<bool> LogoIsVisibleProperty = AvaloniaProperty.Register<TitleBarControl, bool>(
        nameof(LogoIsVisible));

    /// <summary>
    /// Defaults to false, so the language button is hidden unless a window turns it on.
    /// </summary>
    public static readonly StyledProperty<bool> EnableChangeLanguageButtonProperty =
        AvaloniaProperty.Register<TitleBarControl, bool>(
            nameof(EnableChangeLanguageButton));

    /// <summary>
    /// This is the only flag that defaults to true, so the support button shows unless a window
    /// turns it off.
    /// </summary>
    public static readonly StyledProperty<bool> EnableSupportButtonProperty =
        AvaloniaProperty.Register<TitleBarControl, bool>(
            nameof(EnableSupportButton), true);

    /// <summary>
    /// Наименование окна
    /// </summary>
    public static readonly StyledProperty<string> TitleProperty = AvaloniaProperty.Register<TitleBarControl, string>(
        nameof(Title), string.Empty);

    /// <summary>
    /// Holds the lambda subscribed to the static LocalizeHelper.LanguageChanged event.
    /// </summary>
    private EventHandler? _languageHandler;

    /// <summary>
    /// Raised after the language button switched the language.
    /// </summary>
    public event EventHandler? LanguageSwitched;

    /// <summary>
    /// This one button is reused across every rebuild, so the Click handler attached once in
    /// FillButtons stays attached. A fresh button on each rebuild would lose it.
    /// </summary>
    private Button _languageButton = new Button();

    /// <summary>
    /// Brush кнопки
    /// </summary>
    public IBrush ButtonForeground
    {
        get { return GetValue(ButtonForegroundProperty); }
        set { SetValue(ButtonForegroundProperty, value); }
    }

    public bool EnableCloseButton
    {
        get { return GetValue(EnableCloseButtonProperty); }
        set { SetValue(EnableCloseButtonProperty, value); }
    }

    public bool EnableMinimizedButton
    {
        get { return GetValue(EnableMinimizedButtonProperty); }
        set { SetValue(EnableMinimizedButtonProperty, value); }
    }

    public bool EnableReloadButton
    {
        get { return GetValue(EnableReloadButtonProperty); }
        set { SetValue(EnableReloadButtonProperty, value); }
    }

    public bool EnableMaximizedButton
    {
        get { return GetValue(EnableMaximizedButtonProperty); }
        set { SetValue(EnableMaximizedButtonProperty, value); }
    }

    public bool LogoIsVisible
    {
        get { return GetValue(LogoIsVisibleProperty); }
        set { SetValue(LogoIsVisibleProperty, value); }
    }

    public bool EnableChangeLanguageButton
    {
        get { return GetValue(EnableChangeLanguageButtonProperty); }
        set { SetValue(EnableChangeLanguageButtonProperty, value); }
    }

    public bool EnableSupportButton
    {
        get { return GetValue(EnableSupportButtonProperty); }
        set { SetValue(EnableSupportButtonProperty, value); }
    }

    /// <summary>
    /// Наименование окна
    /// </summary>
    public string Title
    {
        get { return GetValue(TitleProperty); }
        set { SetValue(TitleProperty, value); }
    }

    /// <summary>
    /// Static and shared by all title bars. Class handlers fire for every instance, so adding them
    /// again would rebuild a control once per title bar ever created.
    /// </summary>
    private static bool _classHandlersAdded;

    public TitleBarControl()
    {
        InitializeComponent();
        // In the designer this returns before any handlers, buttons or assembly info are set, so
        // the panels stay as the markup leaves them.
        if (Design.IsDesignMode)
        {
            return;
        }

        // Class-wide handlers, so only the first control adds them.
        if (!_classHandlersAdded)
        {
            _classHandlersAdded = true;
            // The handler receives the control whose property changed and rebuilds only that
            // control.
            EnableCloseButtonProperty.Changed.AddClassHandler<TitleBarControl>((c, _) =>
            {
                c.UpdateButtons();
            });


            EnableMinimizedButtonProperty.Changed.AddClassHandler<TitleBarControl>((c, _) =>
            {
                c.UpdateButtons();
            });

            EnableMaximizedButtonProperty.Changed.AddClassHandler<TitleBarControl>((c, _) =>
            {
                c.UpdateButtons();
            });

            EnableReloadButtonProperty.Changed.AddClassHandler<TitleBarControl>((c, _) =>
            {
                c.UpdateButtons();
            });

            LogoIsVisibleProperty.Changed.AddClassHandler<TitleBarControl>((c, _) =>
            {
                c.UpdateButtons();
            });

            EnableChangeLanguageButtonProperty.Changed.AddClassHandler<TitleBarControl>((c, _) =>
            {
                c.UpdateButtons();
            });

            EnableSupportButtonProperty.Changed.AddClassHandler<TitleBarControl>((c, _) =>
            {
                c.UpdateButtons();
            });

            ButtonForegroundProperty.Changed.AddClassHandler<TitleBarControl>((c, _) =>
            {
                c.UpdateButtons();
            });

            // A Title assigned from markup is applied after the constructor, so this handler
            // replaces the name and version text set by ShowAppInfo.
            TitleProperty.Changed.AddClassHandler<TitleBarControl>((c, _) => { c.TitleText.Text = c.Title; });
        }

        PointerPressed += OnPointerPressed;
        SubscribeLanguageChanged();
        // Runs after the subscription, so the first build already uses the current language and
        // the flag defaults.
        FillButtons();
        ShowAppInfo();
    }

    /// <summary>
    /// Declared async void so a click lambda can call it. It awaits the modal support dialog and
    /// shows nothing if the control is not hosted in a Window.
    /// </summary>
    private async void ShowDialogWindow()
    {
        if (Design.IsDesignMode)
        {
            return;
        }

        var window = this.GetVisualRoot() as Window;
        if (window is not null)
        {
            await LocalizedDialogWindow.ShowWindow(window);
        }
    }

    /// <summary>
    /// Rebuilds ButtonPanel from the Enable flags: language, support, reload, minimize,
    /// maximize/restore, close.
    /// </summary>
    private void UpdateButtons()
    {
        // Both panels are cleared and refilled on each call, so the order of the Add calls below
        // sets the order of the buttons in the panel.
        LogoPanel.Children.Clear();
        if (LogoIsVisible)
        {
            LogoPanel.Children.Add(new CachedImageControl { Width = 24, Height = 24 });
        }

        ButtonPanel.Children.Clear();
        if (EnableChangeLanguageButton)
        {
            // The label, colour and tooltip are set again on each rebuild, so they follow the
            // current language and ButtonForeground.
            _languageButton.Content = LocalizeHelper.GetText("VI", "EN");
            _languageButton.Foreground = ButtonForeground;
            ToolTip.SetTip(_languageButton, LocalizeHelper.GetText("Đổi ngôn ngữ", "Change language"));
            ButtonPanel.Children.Add(_languageButton);
        }

        if (EnableSupportButton)
        {
            ButtonPanel.Children.Add(CreateButton("?", LocalizeHelper.GetText("Hỗ trợ", "Support"), (_, _) => ShowDialogWindow()));
        }

        if (EnableReloadButton)
        {
            ButtonPanel.Children.Add(CreateButton("⟳", LocalizeHelper.GetText("Tải lại dữ liệu", "Reload data"), (_, _) => MarketDataSync.Reset()));
        }

        if (EnableMinimizedButton)
        {
            ButtonPanel.Children.Add(CreateButton("—", LocalizeHelper.GetText("Thu nhỏ", "Minimize"), (_, _) =>
            {
                if (this.GetVisualRoot() is Window window)
                {
                    window.WindowState = WindowState.Minimized;
                }
            }));
        }

        if (EnableMaximizedButton)
        {
            // The icon and tooltip come from the window state at rebuild time. A maximized window
            // gets ❐ with the restore tip; a missing or normal window gets □ with the maximize
            // tip.
            var maximized = (this.GetVisualRoot() as Window)?.WindowState == WindowState.Maximized;
            ButtonPanel.Children.Add(CreateButton(maximized ? "❐" : "□",
                maximized ? LocalizeHelper.GetText("Khôi phục", "Restore") : LocalizeHelper.GetText("Phóng to", "Maximize"), (_, _) =>
                {
                    if (this.GetVisualRoot() is Window window)
                    {
                        window.WindowState = window.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
                        // Rebuilds right after toggling so the icon and tooltip match the new
                        // state. Only this click triggers that rebuild from here.
                        UpdateButtons();
                    }
                }));
        }

        if (EnableCloseButton)
        {
            ButtonPanel.Children.Add(CreateButton("✕", LocalizeHelper.GetText("Đóng", "Close"), (_, _) => (this.GetVisualRoot() as Window)?.Close()));
        }
    }

    private Button CreateButton(string content, string tip, EventHandler<RoutedEventArgs> click)
    {
        // Foreground is copied when the button is created. A later ButtonForeground change still
        // reaches it because its class handler rebuilds every button.
        var button = new Button { Content = content, Foreground = ButtonForeground };
        ToolTip.SetTip(button, tip);
        button.Click += click;
        return button;
    }

    /// <summary>
    /// Dragging the bar moves its window. Presses on the buttons are handled by the buttons.
    /// </summary>
    private void OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Only the left button starts a drag; BeginMoveDrag hands the move to the platform's
        // window manager.
        if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed && this.GetVisualRoot() is Window window)
        {
            window.BeginMoveDrag(e);
        }
    }

    /// <summary>
    /// Re-sets the button texts on every language change.
    /// </summary>
    private void SubscribeLanguageChanged()
    {
        _languageHandler = (_, _) => UpdateButtons();
        LocalizeHelper.LanguageChanged += _languageHandler;
    }

    /// <summary>
    /// Fills ButtonPanel for the flags' defaults and wires the language button.
    /// </summary>
    private void FillButtons()
    {
        // Attached once per instance, which is why _languageButton is a long-lived field.
        _languageButton.Click += OnLanguageButtonClick;
        UpdateButtons();
    }

    /// <summary>
    /// Shows the program's name and version until a Title is set.
    /// </summary>
    private void ShowAppInfo()
    {
        var name = Assembly.GetEntryAssembly()?.GetName();
        TitleText.Text = name is null ? string.Empty : $"{name.Name} {name.Version}";
    }

    /// <summary>
    /// Switches the language (every open window re-localizes through LanguageChanged), saves it
    /// and raises LanguageSwitched.
    /// </summary>
    private void OnLanguageButtonClick(object? sender, RoutedEventArgs e)
    {
        LocalizeHelper.Vietnamese = !LocalizeHelper.Vietnamese;
        // The new value is written into the settings before Save, so the saved state includes it.
        DataFolderPicker.SetVietnamese(LocalizeHelper.Vietnamese);
        DataFolderPicker.Save();
        // Raised after saving, so listeners see the setting already stored.
        LanguageSwitched?.Invoke(this, EventArgs.Empty);
    }
}
