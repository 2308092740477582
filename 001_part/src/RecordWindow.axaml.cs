using System;
using System.Data;
using System.Threading.Tasks;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Styling;
using AlnoVio.Crypto.Shared;
using RPSoft.Framework.Shared;
using RPSoft.Utils;

namespace BackEnd;

public sealed partial class RecordWindow : Window
{
    /// <summary>
    /// The code of the record to show
    /// </summary>
    private string recordCode = string.Empty;
    /// <summary>
    /// The code read from the record
    /// </summary>
    private string itemCode = string.Empty;

    /// <summary>
    /// Opens the window for the specified record.
    /// </summary>
    /// <param name="recordCode">The record code.</param>
    /// <param name="owner">The owner.</param>
    public static async Task OpenRecordAsync(string recordCode, Window owner)
    {
        RecordWindow w = new() { recordCode = recordCode };
        // The dialog opens only when the load succeeded, so a missing record or a failed request
        // never shows an empty window.
        if (await w.LoadRecordAsync()) await w.ShowDialog(owner);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="RecordWindow" /> class.
    /// </summary>
    public RecordWindow()
    {
        // The controls are created first: UpdateTexts(true) sets their texts.
        InitializeComponent();
        UpdateTexts(true);
        LocalizeHelper.LanguageChanged += OnLanguageChangedOrClosed;
        Closed += OnLanguageChangedOrClosed;
        KeyDown += OnKeyDown;
    }

    /// <summary>
    /// Sets the texts of the window in the current language.
    /// </summary>
    /// <param name="init"><c>true</c> from the constructor, <c>false</c> on a language change.</param>
    private void UpdateTexts(bool init)
    {
        Title = LocalizeHelper.GetText("Bản ghi", "Record");
        CodeLabel.Text = LocalizeHelper.GetText("Mã", "Code");
        ItemLabel.Text = LocalizeHelper.GetText("Gói", "Item");
        NameLabel.Text = LocalizeHelper.GetText("Tên", "Name");
        StatusLabel.Text = LocalizeHelper.GetText("Trạng thái", "Status");
        QuantityLabel.Text = LocalizeHelper.GetText("Số lượng", "Quantity");
        PriceLabel.Text = LocalizeHelper.GetText("Giá", "Price");
        TotalLabel.Text = LocalizeHelper.GetText("Tổng", "Total");
        CreatedLabel.Text = LocalizeHelper.GetText("Ngày tạo", "Created");
        UpdatedLabel.Text = LocalizeHelper.GetText("Ngày cập nhật", "Updated");
        ExpiryLabel.Text = LocalizeHelper.GetText("Ngày hết hạn", "Expiry");
        NoteLabel.Text = LocalizeHelper.GetText("Ghi chú", "Note");
        ApproveButton.Content = LocalizeHelper.GetText("Kích hoạt", "Activate");
        NotificationButton.Content = LocalizeHelper.GetText("Thông báo", "Notification");
    }

    /// <summary>
    /// Handles LanguageChanged (texts are set again) and Closed (the handlers are detached).
    /// </summary>
    /// <param name="sender">The sender: this window for Closed.</param>
    /// <param name="e">The event arguments.</param>
    private void OnLanguageChangedOrClosed(object? sender, EventArgs e)
    {
        if (sender == this)
        {
            LocalizeHelper.LanguageChanged -= OnLanguageChangedOrClosed;
            Closed -= OnLanguageChangedOrClosed;
            KeyDown -= OnKeyDown;
            return;
        }
        UpdateTexts(false);
    }

    /// <summary>
    /// Closes the window on Escape.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The key event arguments.</param>
    private void OnKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape) Close();
    }

    /// <summary>
    /// Formats a cell of the record for display.
    /// </summary>
    /// <param name="value">The cell value.</param>
    /// <returns>The text: a date through PackageUpdater.FormatDate, an empty text for DBNull.</returns>
    public static string FormatCell(object value)
    {
        if (value is DateTime date) return PackageUpdater.FormatDate(date);
        if (value is DBNull) return string.Empty;
        return Convert.ToString(value, LocalizeHelper.CultureInfo) ?? string.Empty;
    }

    /// <summary>
    /// Loads the record.
    /// </summary>
    /// <returns>
    ///   <c>true</c> if success; otherwise <c>false</c>.
    /// </returns>
    private async Task<bool> LoadRecordAsync()
    {
        try
        {
            DataTable? data = await ServerGateway.GetRecordAsync(recordCode);
            // A null table and a table with no rows are both treated as "not found".
            if (data is not { Rows.Count: > 0 })
            {
                // When called from OpenRecordAsync the window is not shown yet, so IsVisible is
                // false and the message uses NotificationWindow2.Current as its owner instead.
                _ = await ResultDialog.ShowAsync(LocalizeHelper.GetText(LabelCache.Get(1127889568), LabelCache.Get(1127889625)), null, MessageButtons.Ok, IsVisible ? this : NotificationWindow2.Current);
                return false;
            }
            // Only the first row is read; any further rows are ignored.
            DataRow row = data.Rows[0];
            itemCode = row[LabelCache.Get(1127889646)]?.ToString() ?? string.Empty;
            CodeValue.Text = row[LabelCache.Get(1127890176)]?.ToString() ?? string.Empty;
            CodeDisplay.Text = itemCode;
            // Without Vietnamese, the second column is used, and the first one only when the
            // second yields null.
            NameValue.Text = LocalizeHelper.Vietnamese ? row[LabelCache.Get(1127890195)]?.ToString() ?? string.Empty : row[LabelCache.Get(1127890208)]?.ToString() ?? row[LabelCache.Get(1127890195)]?.ToString() ?? string.Empty;
            StatusValue.Text = row[LabelCache.Get(1127890226)]?.ToString() ?? string.Empty;
            // A value that does not parse leaves the field's text unchanged rather than clearing
            // it.
            if (int.TryParse(row[LabelCache.Get(1127890249)]?.ToString(), out int quantity)) QuantityValue.Text = quantity.ToString(LabelCache.Get(1127888204), LocalizeHelper.CultureInfo);
            if (decimal.TryParse(row[LabelCache.Get(1127890264)]?.ToString(), out decimal price)) PriceValue.Text = price.ToString(LabelCache.Get(1127888204), LocalizeHelper.CultureInfo);
            if (decimal.TryParse(row[LabelCache.Get(1127890282)]?.ToString(), out decimal total)) TotalValue.Text = total.ToString(LabelCache.Get(1127888204), LocalizeHelper.CultureInfo);
            CreatedValue.Text = FormatCell(row[LabelCache.Get(1127890304)]);
            UpdatedValue.Text = FormatCell(row[LabelCache.Get(1127890324)]);
            ExpiryValue.Text = FormatCell(row[LabelCache.Get(1127890345)]);
            NoteValue.Text = FormatCell(row[LabelCache.Get(1127890370)]);
            // Activation is offered only for these two item codes; any other code hides the
            // button.
            ApproveButton.IsVisible = itemCode == LabelCache.Get(1127890394) || itemCode == LabelCache.Get(1127890408);
            return true;
        }
        catch (Exception ex)
        {
            _ = await ResultDialog.ShowAsync(LocalizeHelper.GetText(LabelCache.Get(1127882576) + ex.Message, LabelCache.Get(1127882595) + ex.Message), null, MessageButtons.Ok, IsVisible ? this : NotificationWindow2.Current);
            return false;
        }
    }

    /// <summary>
    /// Asks for confirmation, then activates the record on the server.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The event arguments.</param>
    private async void ActivateRecord(object? sender, RoutedEventArgs e)
    {
        // Any answer other than Yes, including closing the dialog, cancels without contacting the
        // server.
        if (await ResultDialog.ShowAsync(LocalizeHelper.GetText(LabelCache.Get(1127889685), LabelCache.Get(1127889758)), LocalizeHelper.GetText(LabelCache.Get(1127879334), LabelCache.Get(1127879359)), MessageButtons.YesNo, this) != DialogResult.Yes) return;
        try
        {
            ActRsl result = await ServerGateway.ActivateRecordAsync(recordCode);
            // Any code other than Success counts as failure, and the server's text in D is
            // appended to the message.
            if (result.C != RslCode.Success)
            {
                _ = await ResultDialog.ShowAsync(LocalizeHelper.GetText(LabelCache.Get(1127889808) + result.D, LabelCache.Get(1127889863) + result.D), null, MessageButtons.Ok, this);
                return;
            }
            _ = await ResultDialog.ShowAsync(LocalizeHelper.GetText(LabelCache.Get(1127889891), LabelCache.Get(1127889426)), null, MessageButtons.Ok, this);
            // The window closes only after a successful activation; on failure it stays open.
            Close();
        }
        catch (Exception ex)
        {
            _ = await ResultDialog.ShowAsync(LocalizeHelper.GetText(LabelCache.Get(1127882576) + ex.Message, LabelCache.Get(1127882595) + ex.Message), null, MessageButtons.Ok, this);
        }
    }

    /// <summary>
    /// Shows the notification that belongs to the record, if there is one.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The event arguments.</param>
    private async void ProcessNotification(object? sender, RoutedEventArgs e)
    {
        try
        {
            int notificationId = await ServerGateway.GetRecordNotificationIdAsync(recordCode);
            // An id of zero or less means there is no notification, and it falls through to the
            // "not found" message.
            if (notificationId > 0)
            {
                Notification? notification = await ServerGateway.GetNotificationAsync(notificationId);
                if (notification is not null)
                {
                    await NotificationWindow.ShowNotification(this, notification);
                    // Returning here skips the "not found" message.
                    return;
                }
            }
            _ = await ResultDialog.ShowAsync(LocalizeHelper.GetText(LabelCache.Get(1127889458), LabelCache.Get(1127889539)), null, MessageButtons.Ok, this);
        }
        catch (Exception ex)
        {
            _ = await ResultDialog.ShowAsync(LocalizeHelper.GetText(LabelCache.Get(1127882576) + ex.Message, LabelCache.Get(1127882595) + ex.Message), null, MessageButtons.Ok, this);
        }
    }
}

public sealed class CodedException(int code, int subCode, string message) : Exception(message)
{
    /// <summary>
    /// The sub code
    /// </summary>
    private readonly int subCode = subCode;

    /// <summary>
    /// The code
    /// </summary>
    private readonly int code = code;
}
