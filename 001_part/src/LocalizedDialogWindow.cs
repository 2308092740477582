/*
 * A modal support window. ShowWindow creates one and awaits ShowDialog on the given parent. The
 * window sets its texts when built and again on each LanguageChanged event, and Escape closes it.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using RPSoft.Utils;
using System;
using System.Threading.Tasks;

namespace BackEnd;

public sealed partial class LocalizedDialogWindow : Window
{
    public LocalizedDialogWindow()
    {
        InitializeComponent();
        LocalizeHelper.LanguageChanged += LocalizeWindow;
        // The optional parameters let the same method serve both as the LanguageChanged handler
        // and as this direct first call.
        LocalizeWindow();
        KeyDown += DialogWindow_KeyDown;
    }

    public static async Task ShowWindow(Window parent)
    {
        var w = new LocalizedDialogWindow();
        await w.ShowDialog(parent);
    }

    /// <summary>
    /// Sets the support texts for the current language.
    /// </summary>
    private void LocalizeWindow(object? sender = null, EventArgs? e = null)
    {
        Title = LocalizeHelper.GetText("Hỗ trợ", "Support");
        // Copies the localized title into the embedded title bar, replacing its default name and
        // version text.
        TitleBar.Title = Title;
        HeaderText.Text = LocalizeHelper.GetText("Hỗ trợ", "Support");
        MessageText.Text = LocalizeHelper.GetText("Cần giúp đỡ? Hãy liên hệ bộ phận hỗ trợ.", "Need help? Please contact support.");
        // The version comes from the assembly that contains this class, not from the entry
        // assembly the title bar uses.
        DetailText.Text = LocalizeHelper.GetText("Phiên bản: ", "Version: ") + typeof(LocalizedDialogWindow).Assembly.GetName().Version;
        FooterText.Text = LocalizeHelper.GetText("Nhấn Esc để đóng.", "Press Esc to close.");
    }

    private void DialogWindow_KeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            Close();
        }
    }
}
