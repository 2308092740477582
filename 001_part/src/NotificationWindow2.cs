using Avalonia.Controls;

namespace BackEnd;

/// <summary>
/// The main window.
/// </summary>
public sealed partial class NotificationWindow2 : Window
{
    public static NotificationWindow2? Current { get; private set; }

    public NotificationWindow2()
    {
        Current = this;
        InitializeComponent();
    }
}
