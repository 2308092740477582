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
    private string selectedSymbol;
    private bool autoRefresh;
    private System.Threading.CancellationTokenSource pollingCts;

    private ObservableCollection<QuoteViewModel> displayedQuotes = new ObservableCollection<QuoteViewModel>();

    public QuoteView()
    {
        ata(true);
        LocalizeHelper.LanguageChanged += ata;
        cqv();

        // No coin is chosen yet, so this first fetch uses a null symbol.
        Mics.RunAsync(LoadQuotesAsync);
        DataContext = this;
    }

    private async void OnCoinSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (sender is ComboBox { SelectedItem: ComboBoxItem selectedItem })
        {
            selectedSymbol = selectedItem.Tag?.ToString();
            cqw();

            // Old rows are cleared first so the previous coin's prices don't stay visible while
            // the new load awaits.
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
        List<QuoteInfo> quotes = await MarketDataSync.css(selectedSymbol);

        // The list is only changed on the UI thread.
        await Dispatcher.UIThread.InvokeAsync(delegate
        {
            // Cleared even when the fetch returns null, leaving an empty list and the old status
            // text.
            displayedQuotes.Clear();
            if (quotes != null)
            {
                foreach (var item in quotes)
                {
                    displayedQuotes.Add(new QuoteViewModel(item));
                }

                if (statusText != null)
                {
                    statusText.Text = ((Func<QuoteViewModel, string>)((QuoteViewModel a) => LocalizeHelper.GetText("뫘劤다narket鑒앴", "뫘劤다narket鑒앴")))(displayedQuotes.FirstOrDefault());
                }
            }
        });
    }

    private async Task PollQuotesAsync()
    {
        // A non-null source means a polling loop was already started, so repeated calls never
        // start a second loop.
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
                // Cancelling the token makes this delay throw, so the loop exits through the catch
                // below.
                await Task.Delay(1000, token);
            }
        }
        catch
        {
            cqw();
        }
    }

    private async void OnRefreshClick(object? sender, RoutedEventArgs e)
    {
        await LoadQuotesAsync();
    }
}
