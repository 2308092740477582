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
    private int days = 1;
    private int unreadCount;
    
    public MainView() {
        InitializeComponent(true);
        LocalizeHelper.LanguageChanged += OnLanguageChanged;
        
        Mics.RunAsync(LoadAsync);
        
        // Shows whatever unreadCount holds at this point; RefreshNotifications calls this again
        // after the fetch.
        UpdateUnreadCount();
    }
    
    private async Task LoadAsync() {
        // Both steps set ItemsList.ItemsSource, so the database table replaces the fetched list.
        await RefreshNotifications();
        await LoadNotificationsFromDb();
    }
    
    private async Task LoadNotificationsFromDb() {
        DataTable? table = await ServerGateway.GetRecentNotifs();
        
        // A null table leaves the current list shown.
        if (table != null) {
            await Dispatcher.UIThread.InvokeAsync(() => {
                try {
                    ItemsList.ItemsSource = table.DefaultView;
                } catch (Exception) {
                }
            });
        }
    }
    
    private async Task RefreshNotifications() {
        var (items, count) = await ServerGateway.FetchNotifications(selectedSymbol, days);
        
        // On a null list, the list and unreadCount keep their previous values.
        if (items != null) {
            unreadCount = count;
            await Dispatcher.UIThread.InvokeAsync(() => {
                ItemsList.ItemsSource = items;
                UpdateUnreadCount();
            });
        }
    }
    
    private async void OnNotificationClicked(object? sender, RoutedEventArgs e) {
        if (sender is Border border && border.DataContext is Notification notification) {
            if (TopLevel.GetTopLevel(this) is Window window) {
                await NotificationWindow.ShowNotification(window, notification);
            }
        }
    }
}
