using Avalonia.Controls;
using Avalonia.Threading;
using AlnoVio.Crypto.Shared;
using RPSoft.Utils;
using System.Collections.ObjectModel;

namespace BackEnd;

public partial class SymbolHistoryView : UserControl
{
    private ListingInfo? _currentSymbol;
    private DataTypeEnum _currentTimeType;
    private int _currentTimeTypeDays = 7; // Default to 7 days
    /// <summary>
    /// Fixed at construction to today's date without the time; it does not move forward while the
    /// view stays open.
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

        // 使用默认设置加载历史数据
        _ = LoadHeatmapHistoryDataAsync();

        // Ensure localization applies after the template is applied
        SymbolSearchBox.TemplateApplied += UpdateLocalization;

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
    private async Task LoadHeatmapHistoryDataAsync()
    {
        // Nothing is selected yet when the constructor calls this, so that first call returns
        // without loading.
        if (_currentSymbol == null) return;

        // 根据设置计算开始日期
        DateTime startDate = _currentTimeTypeDays > 0
            ? _toDate.AddDays(-_currentTimeTypeDays)
            : DateTime.MinValue;

        DataTypeEnum dataType = _currentTimeType;

        // With the default 7 days, the start is one week before _toDate. Zero or fewer days gives
        // DateTime.MinValue, so there is no lower bound.
        int startDateCode = DataHelper.EncryptDate(startDate, _currentTimeType);
        List<HistInfo> histDataAll = await MarketDataSync.GetHistoricDataAsync(
            _currentTimeType,
            (int)_currentSymbol.CId,
            _currentSymbol.Symbol,
            startDateCode);

        await Dispatcher.UIThread.InvokeAsync(() =>
        {
        });
    }
    #endregion
}
