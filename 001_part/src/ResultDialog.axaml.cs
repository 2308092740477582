/*
 * Shows a message dialog whose button set is chosen by MessageButtons and built in the active
 * language. ShowAsync sets up a new instance, builds its buttons, shows it and returns Result once
 * it closes. A button click sets Result before closing, while Escape or closing the window leaves
 * the default No. The constructor subscribes to LanguageChanged so that an open dialog relabels
 * its buttons when the language switches.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using RPSoft.Utils;

namespace BackEnd;

public sealed partial class ResultDialog : Window
{
    public ResultDialog()
    {
        InitializeComponent(true);
        LocalizeHelper.LanguageChanged += OnLanguageChanged;
        KeyDown += OnWindowKeyDown;
    }

    public DialogResult Result { get; private set; } = DialogResult.No;

    private MessageButtons _buttons;

    /// <summary>
    /// Shows the message with the buttons for <paramref name="buttons"/> and returns the choice.
    /// Modal to the owner when it is visible; otherwise shown on its own.
    /// </summary>
    public static async Task<DialogResult> ShowAsync(string message, string? title, MessageButtons buttons, Window owner)
    {
        var dialog = new ResultDialog();
        // _buttons must be set before OnLanguageChanged runs, because that method reads it to pick
        // the buttons.
        dialog._buttons = buttons;
        dialog.MessageText.Text = message;
        dialog.Title = title ?? string.Empty;
        // Called directly for the first build, since the event only fires on later language
        // switches.
        dialog.OnLanguageChanged();

        // A null owner also fails this pattern and takes the non-modal path.
        if (owner is { IsVisible: true })
        {
            await dialog.ShowDialog(owner);
        }
        else
        {
            // Lets the non-modal path be awaited like ShowDialog; TrySetResult ignores any
            // repeated Closed.
            var closed = new TaskCompletionSource();
            dialog.Closed += (_, _) => closed.TrySetResult();
            dialog.Show();
            await closed.Task;
        }

        return dialog.Result;
    }

    /// <summary>
    /// Builds the buttons in the current language.
    /// </summary>
    private void OnLanguageChanged(object? sender = null, EventArgs? e = null)
    {
        // Clearing first makes a language switch replace the buttons rather than add a second set.
        ButtonPanel.Children.Clear();
        switch (_buttons)
        {
            case MessageButtons.Ok:
            case MessageButtons.OK_Error:
                AddButton(LocalizeHelper.GetText("Đồng ý", "OK"), DialogResult.Ok);
                break;
            case MessageButtons.OkCancel:
                AddButton(LocalizeHelper.GetText("Đồng ý", "OK"), DialogResult.Ok);
                AddButton(LocalizeHelper.GetText("Hủy", "Cancel"), DialogResult.No);
                break;
            case MessageButtons.YesNo:
                AddButton(LocalizeHelper.GetText("Có", "Yes"), DialogResult.Yes);
                AddButton(LocalizeHelper.GetText("Không", "No"), DialogResult.No);
                break;
            case MessageButtons.Close:
                AddButton(LocalizeHelper.GetText("Đóng", "Close"), DialogResult.No);
                break;
            case MessageButtons.CustomOk_Question:
                AddButton(LocalizeHelper.GetText("Tự động", "Automatic"), DialogResult.DRCustomOk);
                AddButton(LocalizeHelper.GetText("Chọn thủ công", "Pick manually"), DialogResult.No);
                break;
            // MessageButtons.None shows no button; Escape or the window's close gives No.
        }
    }

    private void AddButton(string text, DialogResult result)
    {
        var button = new Button { Content = text };
        button.Click += (_, _) =>
        {
            // Result is set before Close so that ShowAsync reads the clicked choice once its await
            // ends.
            Result = result;
            Close();
        };
        ButtonPanel.Children.Add(button);
    }

    private void OnWindowKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            Close();
        }
    }
}
