/*
 * Shows a list of notifications and an unread-count label that follows the current language. The
 * constructor starts LoadAsync. LoadAsync first fetches notifications filtered by selectedSymbol
 * and days, then loads the recent table from the server. Each result is put into ItemsList on the
 * UI thread through the Dispatcher, so whichever arrives last is what shows. Clicking an item
 * opens it in a window, whether the item is a Notification or a row of the recent table.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using AlnoVio.Crypto.Shared;
using RPSoft.Utils;

namespace BackEnd;

public sealed partial class MainView : UserControl {
    private string selectedSymbol = string.Empty;
    /// <summary>
    /// This is passed together with selectedSymbol to FetchNotifications. Neither value is changed
    /// here.
    /// </summary>
    private int days = 1;
    /// <summary>
    /// Only RefreshNotifications sets this, and only when the fetch returns items.
    /// UpdateUnreadCount reads it on the UI thread.
    /// </summary>
    private int unreadCount;
    
    public MainView() {
        InitializeComponent(true);
        LocalizeHelper.LanguageChanged += OnLanguageChanged;
        
        Mics.RunAsync(LoadAsync);
        
        // Until a refresh succeeds, the label shows the count at its starting value of 0.
        UpdateUnreadCount();
    }
    
    private async Task LoadAsync() {
        await RefreshNotifications();
        // This runs after the refresh. When the table is not null, it replaces the items the
        // refresh showed, but the unread count from the refresh stays.
        await LoadNotificationsFromDb();
    }
    
    private async Task LoadNotificationsFromDb() {
        DataTable? table = await ServerGateway.GetRecentNotifs();
        
        if (table != null) {
            await Dispatcher.UIThread.InvokeAsync(() => {
                try {
                    // An exception from this assignment is swallowed, which leaves the previous
                    // items on screen.
                    ItemsList.ItemsSource = table.DefaultView;
                } catch (Exception) {
                }
            });
        }
    }
    
    private async Task RefreshNotifications() {
        var (items, count) = await ServerGateway.FetchNotifications(selectedSymbol, days);
        
        if (items != null) {
            // A null result leaves both the shown list and the count as they were.
            unreadCount = count;
            await Dispatcher.UIThread.InvokeAsync(() => {
                ItemsList.ItemsSource = items;
                UpdateUnreadCount();
            });
        }
    }
    
    private void OnLanguageChanged(object? sender, EventArgs e) {
        UpdateUnreadCount();
    }
    
    private void UpdateUnreadCount() {
        // LocalizeHelper picks the Vietnamese or English text. For example, a count of 3 gives
        // "Unread: 3" in English.
        UnreadCountText.Text = LocalizeHelper.GetText($"Chưa đọc: {unreadCount}", $"Unread: {unreadCount}");
    }
    
    /// <summary>
    /// The Notification that a row of the recent table (NtfId, Title, TypeCode, CreatedDate,
    /// IsPinToTop, IsRead) describes.
    /// </summary>
    private static Notification ToNotification(DataRowView row) {
        // Each cast is a direct unbox, so a column must hold exactly that type. A DBNull or an int
        // in NtfId throws InvalidCastException.
        return new Notification {
            NtfId = (long)row["NtfId"],
            Title = (string)row["Title"],
            TypeCode = (string)row["TypeCode"],
            CreatedDate = (DateTime)row["CreatedDate"],
            IsPinToTop = (int)row["IsPinToTop"],
            IsRead = (int)row["IsRead"]
        };
    }
    
    private async void OnNotificationClicked(object? sender, RoutedEventArgs e) {
        // The recent table's items are DataRowViews; they are read into a Notification.
        if (sender is Border border && (border.DataContext is DataRowView row ? ToNotification(row) : border.DataContext) is Notification notification) {
            // The notification opens only when this control is hosted in a Window, which is used
            // as the owner.
            if (TopLevel.GetTopLevel(this) is Window window) {
                try {
                    await NotificationWindow.ShowNotification(window, notification);
                } catch (Exception ex) {
                    await ResultDialog.ShowAsync(LocalizeHelper.GetText("Không mở được thông báo: ", "Opening the notification failed: ") + ex.Message, null, MessageButtons.OK_Error, window);
                }
            }
        }
    }
}
