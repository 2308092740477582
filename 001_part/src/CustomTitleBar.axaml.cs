using Avalonia.Controls;
using Avalonia;
using System;
using Avalonia.Media;
using Avalonia.VisualTree;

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

    public static readonly StyledProperty<bool> LogoIsVisibleProperty = AvaloniaProperty.Register<TitleBarControl, bool>(
        nameof(LogoIsVisible));

    public static readonly StyledProperty<bool> EnableChangeLanguageButtonProperty =
        AvaloniaProperty.Register<TitleBarControl, bool>(
            nameof(EnableChangeLanguageButton));

    /// <summary>
    /// The support button is the only flag that is on by default. The other Enable flags and
    /// LogoIsVisible start false.
    /// </summary>
    public static readonly StyledProperty<bool> EnableSupportButtonProperty =
        AvaloniaProperty.Register<TitleBarControl, bool>(
            nameof(EnableSupportButton), true);

    /// <summary>
    /// Наименование окна
    /// </summary>
    public static readonly StyledProperty<string> TitleProperty = AvaloniaProperty.Register<TitleBarControl, string>(
        nameof(Title), string.Empty);

    private EventHandler? _handler;

    /// <summary>
    /// Raised after the language button switched the language.
    /// </summary>
    public event EventHandler? cox;

    private Button _button = new Button();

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
    /// Class-wide handlers: a change to any listed property on any TitleBarControl re-runs
    /// UpdateButtons on that control.
    /// </summary>
    public TitleBarControl()
    {
        InitializeComponent();
        // In the designer only the XAML shows. No property handlers, pointer handling,
        // localization or app info calls run, so the previewer runs no app logic.
        if (Design.IsDesignMode)
        {
            return;
        }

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

        // Title reaches TitleText only on a change. Setting it to the empty default fires no
        // change and copies nothing.
        TitleProperty.Changed.AddClassHandler<TitleBarControl>((c, _) => { c.TitleText.Text = c.Title; });

        PointerPressed += OnPointerPressed;
        LocalizationProgram();
        Filling();
        GetAppInfo();
    }

    private async void ShowDialogWindow()
    {
        if (Design.IsDesignMode)
        {
            return;
        }

        // The root is null or not a Window when the bar is detached or hosted outside a window. In
        // that case no dialog opens.
        var window = this.GetVisualRoot() as Window;
        if (window is not null)
        {
            // The dialog is modal to the owning window, and this await completes only when the
            // dialog closes.
            await LocalizedDialogWindow.ShowWindow(window);
        }
    }
}
