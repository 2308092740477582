/*
 * A modal dialog that shows the current language and closes from its button or the Escape key. The
 * constructor subscribes Localize to LanguageChanged and also calls it once, so the texts are
 * right from the start. ShowAsync creates a new window for each call and completes when that
 * window is closed.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using RPSoft.Utils;

namespace BackEnd;

public sealed partial class LocalizedWindow : Window
{
    private static Action<object>? _callback;

    public LocalizedWindow()
    {
        // 初始化元件
        InitializeComponent(true);

        // 訂閱語系變更事件
        LocalizeHelper.LanguageChanged += Localize;
        // The event only fires on later changes, so this call fills the texts for the first
        // display.
        Localize();

        // 訂閱鍵盤事件
        KeyDown += OnKeyDown;
    }

    // 以對話框方式顯示視窗
    public static async Task ShowAsync(Window owner)
    {
        await new LocalizedWindow().ShowDialog(owner);
    }

    /// <summary>
    /// Shows the texts in the current language.
    /// </summary>
    private void Localize(object? sender = null, EventArgs? e = null)
    {
        Title = LocalizeHelper.GetText("Ngôn ngữ", "Language");
        // Must follow the Title assignment because it copies that value.
        TitleBar.Title = Title;
        LanguageLabel.Text = LocalizeHelper.GetText("Ngôn ngữ hiện tại:", "Current language:");
        LanguageText.Text = LocalizeHelper.GetText("Tiếng Việt", "English");
        CloseButton.Content = LocalizeHelper.GetText("Đóng", "Close");
    }

    private void OnKeyDown(object? sender, KeyEventArgs e)
    {
        // Other keys are ignored.
        if (e.Key == Key.Escape)
        {
            Close();
        }
    }

    private void CloseButton_Click(object? sender, RoutedEventArgs e)
    {
        Close();
    }
}
