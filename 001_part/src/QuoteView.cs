/*
 * Shows a grid of quotes from MarketDataSync, filtered by the symbol picked in the combo box, with
 * a manual refresh button and an optional auto-refresh loop. Every load replaces the contents of
 * displayedQuotes on the UI thread, and the constructor binds the grid to that collection.
 * pollingCts guards the loop: PollQuotesAsync starts one only when pollingCts is null, and
 * StopPolling cancels it and clears the field. Changing the symbol or unticking the checkbox
 * therefore ends the loop, and a later tick or selection starts a fresh one. Header and button
 * texts are set again whenever LanguageChanged fires.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using AlnoVio.Crypto.Shared;
using RPSoft.Utils;

namespace BackEnd;

public sealed partial class QuoteView : UserControl
{
    /// <summary>
    /// Null until a symbol item is chosen; picking the "all" item, whose Tag is null, sets it back
    /// to null. It is passed unchanged to GetQuotesAsync.
    /// </summary>
    private string selectedSymbol;
    private bool autoRefresh;
    /// <summary>
    /// Non-null exactly while a polling loop runs, so it also serves as the guard against starting
    /// a second loop.
    /// </summary>
    private System.Threading.CancellationTokenSource pollingCts;

    private ObservableCollection<QuoteViewModel> displayedQuotes = new ObservableCollection<QuoteViewModel>();

    public QuoteView()
    {
        InitializeComponent();
        quotesGrid.ItemsSource = displayedQuotes;
        UpdateTexts(true);
        LocalizeHelper.LanguageChanged += UpdateTexts;
        AddCoinItems();

        // The first load runs with selectedSymbol still null, the same value the "all" item
        // produces.
        Mics.RunAsync(LoadQuotesAsync);
        DataContext = this;
    }

    private async void OnCoinSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (sender is ComboBox { SelectedItem: ComboBoxItem selectedItem })
        {
            selectedSymbol = selectedItem.Tag?.ToString();
            // The old loop is stopped before the list is cleared and reloaded, so it cannot refill
            // the grid with the previous symbol. A new loop starts below only if auto refresh is
            // on.
            StopPolling();

            if (quotesGrid?.ItemsSource is ObservableCollection<QuoteViewModel> collection)
            {
                collection.Clear();
            }

            await LoadQuotesAsync();
            if (autoRefresh)
            {
                await Mics.RunAsync(PollQuotesAsync);
            }
        }
    }

    private async Task LoadQuotesAsync()
    {
        List<QuoteInfo> quotes = await MarketDataSync.GetQuotesAsync(selectedSymbol);

        // The fetch completes off the UI thread, so the collection bound to the grid is changed
        // only inside this UI-thread callback.
        await Dispatcher.UIThread.InvokeAsync(delegate
        {
            // The grid is cleared even when quotes is null, so a failed fetch leaves the grid
            // empty and the status text unchanged.
            displayedQuotes.Clear();
            if (quotes != null)
            {
                foreach (var item in quotes)
                {
                    displayedQuotes.Add(new QuoteViewModel(item));
                }

                if (statusText != null)
                {
                    statusText.Text = LocalizeHelper.GetText("뫘劤다narket鑒앴", "뫘劤다narket鑒앴");
                }
            }
        });
    }

    private async Task PollQuotesAsync()
    {
        // A loop is already running; returning here keeps at most one loop alive per token.
        if (pollingCts != null)
        {
            return;
        }

        try
        {
            pollingCts = new System.Threading.CancellationTokenSource();
            var token = pollingCts.Token;

            while (!token.IsCancellationRequested)
            {
                await LoadQuotesAsync();
                // Cancelling the token during this delay throws OperationCanceledException, which
                // leaves the loop through the catch block.
                await Task.Delay(1000, token);
            }
        }
        catch (Exception ex)
        {
            // A failed load also ends the loop; unlike a cancellation it is logged.
            if (ex is not OperationCanceledException) Log.Write(LogType.Error, "Quotes: " + ex.Message);
            StopPolling();
        }
    }

    private async void OnRefreshClick(object? sender, RoutedEventArgs e)
    {
        await LoadQuotesAsync();
    }

    private void UpdateTexts(bool init)
    {
        allCoinsItem.Content = LocalizeHelper.GetText("Tất cả", "All");
        refreshButton.Content = LocalizeHelper.GetText("Làm mới", "Refresh");
        autoRefreshCheckBox.Content = LocalizeHelper.GetText("Tự động làm mới", "Auto refresh");
        headerSymbol.Text = LocalizeHelper.GetText("Mã", "Symbol");
        headerClose.Text = LocalizeHelper.GetText("Giá", "Price");
        headerChange.Text = LocalizeHelper.GetText("Thay đổi", "Change");
        headerChangePercent.Text = "%";
        headerOpen.Text = LocalizeHelper.GetText("Mở cửa", "Open");
        headerHigh.Text = LocalizeHelper.GetText("Cao", "High");
        headerLow.Text = LocalizeHelper.GetText("Thấp", "Low");
        headerBid.Text = LocalizeHelper.GetText("Mua", "Bid");
        headerAsk.Text = LocalizeHelper.GetText("Bán", "Ask");
        headerVol.Text = LocalizeHelper.GetText("Khối lượng", "Volume");
    }

    private void UpdateTexts(object? sender, EventArgs e)
    {
        UpdateTexts(false);
    }

    /// <summary>
    /// Adds one item per known symbol after the "all" item, whose Tag is null.
    /// </summary>
    private void AddCoinItems()
    {
        // Symbols are sorted with the default string comparer and appended after the existing
        // "all" item.
        foreach (var symbol in MarketDataSync.Quotes.Keys.OrderBy(s => s))
        {
            coinComboBox.Items.Add(new ComboBoxItem { Content = symbol, Tag = symbol });
        }
    }

    /// <summary>
    /// Stops the polling loop, so that the next PollQuotesAsync call starts a new one.
    /// </summary>
    private void StopPolling()
    {
        pollingCts?.Cancel();
        pollingCts = null;
    }

    private void OnCoinDropDownOpened(object? sender, EventArgs e)
    {
        // The quotes may not have arrived yet when the view was built.
        if (coinComboBox.Items.Count == 1)
        {
            AddCoinItems();
        }
    }

    private void OnAutoRefreshChanged(object? sender, RoutedEventArgs e)
    {
        // IsChecked is a nullable bool, so the indeterminate state counts as off.
        autoRefresh = autoRefreshCheckBox.IsChecked == true;
        if (autoRefresh)
        {
            Mics.RunAsync(PollQuotesAsync);
        }
        else
        {
            StopPolling();
        }
    }
}
