/*
 * Shows price bars for one chosen symbol, newest first, over a chosen range of days and bar type.
 * The symbol list is filled from the current quotes, sorted by symbol, and refilled on focus if it
 * is still empty. Each change of symbol, range or bar type updates a shared field and reloads the
 * history, and a load does nothing until a symbol is chosen. Results are swapped into an
 * observable collection, bound to the list, on the UI thread. Texts are localized on construction,
 * on a language change and when the search box template is applied.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using AlnoVio.Crypto.Shared;
using RPSoft.Utils;
using System.Collections.ObjectModel;

namespace BackEnd;

public partial class SymbolHistoryView : UserControl
{
    /// <summary>
    /// Null until the user picks a symbol; LoadHistoryDataAsync returns early while it is null.
    /// </summary>
    private ListingInfo? _currentSymbol;
    private DataTypeEnum _currentTimeType;
    /// <summary>
    /// Matches index 1 of the range chooser, which the constructor selects. A value of 0 means no
    /// lower date limit.
    /// </summary>
    private int _currentRangeDays = 7; // Default to 7 days
    /// <summary>
    /// End of the range: today's date at midnight, fixed when the view is created.
    /// </summary>
    private DateTime _toDate = DateTime.Now.Date;
    private ObservableCollection<ListingInfo> _allSymbols = new();
    private ObservableCollection<HistInfoViewModel> _histories = new();

    public SymbolHistoryView()
    {
        // 初始化本地化
        UpdateLocalization(true);
        LocalizeHelper.LanguageChanged += UpdateLocalization;

        InitializeComponent();
        // Selected after the items have their texts, so the choosers show them.
        UpdateLocalization(true);
        // Index 1 is 7 days and index 0 is daily bars, matching the field defaults.
        RangeComboBox.SelectedIndex = 1;
        TimeTypeComboBox.SelectedIndex = 0;
        // The collection is bound once, so later loads only clear and refill it.
        HistoryList.ItemsSource = _histories;
        LoadSymbols();

        // 使用默认设置加载历史数据
        _ = LoadHistoryDataAsync();

        // Ensure localization applies after the template is applied
        SymbolSearchBox.TemplateApplied += UpdateLocalization;

        // Lets the XAML bind to AllSymbols on this view.
        DataContext = this;
    }

    #region 属性

    public ObservableCollection<ListingInfo> AllSymbols
    {
        get => _allSymbols;
        set => _allSymbols = value;
    }

    #endregion

    #region 数据加载
    private async Task LoadHistoryDataAsync()
    {
        if (_currentSymbol == null) return;

        // 根据设置计算开始日期
        DateTime startDate = _currentRangeDays > 0
            ? _toDate.AddDays(-_currentRangeDays)
            : DateTime.MinValue;

        // Captured before the await, so the rows built afterwards use the bar type that was
        // requested even if the chooser changes in the meantime.
        DataTypeEnum dataType = _currentTimeType;

        // The start date is turned into a code for the requested bar type before it is passed to
        // the history call as the lower bound.
        int startDateCode = DataHelper.EncryptDate(startDate, _currentTimeType);
        List<HistInfo> histDataAll = await MarketDataSync.GetHistoricDataAsync(
            _currentTimeType,
            (int)_currentSymbol.CId,
            _currentSymbol.Symbol,
            startDateCode);

        // The collection is bound to the list, so it is changed on the UI thread.
        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            _histories.Clear();
            // A null result leaves the list empty.
            if (histDataAll != null)
            {
                // Newest first.
                foreach (var h in histDataAll.OrderByDescending(h => h.TradingKey))
                {
                    _histories.Add(new HistInfoViewModel(h, dataType));
                }
            }
        });
    }
    #endregion

    private void LoadSymbols()
    {
        // Takes a snapshot of the quotes present now, sorted by symbol. Quotes that arrive later
        // are added only when the list was still empty on focus.
        foreach (var quote in MarketDataSync.Quotes.Values.OrderBy(q => q.Symbol))
        {
            _allSymbols.Add(new ListingInfo(quote.Symbol, quote.StatusCode, quote.Name, quote.CId));
        }
    }

    private void UpdateLocalization(bool init)
    {
        // The first call comes before InitializeComponent, when there are no controls yet.
        if (SymbolSearchBox == null) return;

        SymbolSearchBox.Watermark = LocalizeHelper.GetText("Tìm mã", "Search symbol");
        RangeLabel.Text = LocalizeHelper.GetText("Khoảng", "Range");
        Range1Item.Content = LocalizeHelper.GetText("1 ngày", "1 day");
        Range7Item.Content = LocalizeHelper.GetText("7 ngày", "7 days");
        Range30Item.Content = LocalizeHelper.GetText("30 ngày", "30 days");
        RangeAllItem.Content = LocalizeHelper.GetText("Tất cả", "All");
        DailyItem.Content = LocalizeHelper.GetText("Ngày", "Daily");
        FiveMinuteItem.Content = LocalizeHelper.GetText("5 phút", "5 minutes");
        HeaderTime.Text = LocalizeHelper.GetText("Thời gian", "Time");
        HeaderOpen.Text = LocalizeHelper.GetText("Mở cửa", "Open");
        HeaderHigh.Text = LocalizeHelper.GetText("Cao", "High");
        HeaderLow.Text = LocalizeHelper.GetText("Thấp", "Low");
        HeaderClose.Text = LocalizeHelper.GetText("Đóng cửa", "Close");
        HeaderChange.Text = LocalizeHelper.GetText("Thay đổi", "Change");
        HeaderChangePercent.Text = "%";
        HeaderVol.Text = LocalizeHelper.GetText("Khối lượng", "Volume");
    }

    private void UpdateLocalization(object? sender, EventArgs e)
    {
        UpdateLocalization(false);
    }

    private void OnSymbolSearchBoxGotFocus(object? sender, GotFocusEventArgs e)
    {
        // The quotes may not have arrived yet when the view was built.
        if (_allSymbols.Count == 0)
        {
            LoadSymbols();
        }
    }

    private void OnSymbolSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Clearing the selection keeps the previous symbol and its rows in place.
        if (((AutoCompleteBox)sender!).SelectedItem is ListingInfo symbol)
        {
            _currentSymbol = symbol;
            _ = LoadHistoryDataAsync();
        }
    }

    private void OnRangeSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // The items are 1, 7 and 30 days, then 0 for all.
        _currentRangeDays = new[] { 1, 7, 30, 0 }[((ComboBox)sender!).SelectedIndex];
        _ = LoadHistoryDataAsync();
    }

    private void OnTimeTypeSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Daily bars, or 5-minute bars (DataTypeEnum.Monthly).
        _currentTimeType = ((ComboBox)sender!).SelectedIndex == 1 ? DataTypeEnum.Monthly : DataTypeEnum.Daily;
        _ = LoadHistoryDataAsync();
    }
}
