/*
 * Gives a read-only view of one QuoteInfo for UI binding. Each field appears as a display string
 * from DataHelper and as the raw value. Prices also get a brush from PackageUpdater, judged
 * against the reference price. Every getter recomputes from the stored QuoteInfo on each read, and
 * both change figures measure ClosePx against RefPx.
 */
using AlnoVio.Crypto.Shared;
using RPSoft.Utils;

using System;
using System.ComponentModel;
using Avalonia.Media;

namespace BackEnd;


public sealed class QuoteViewModel : INotifyPropertyChanged
{
    private QuoteInfo _Info;

    public QuoteViewModel(QuoteInfo info)
    {
        _Info = info;
    }
    public event PropertyChangedEventHandler? PropertyChanged;


    public string Symbol => _Info.Symbol;
    public string StatusCode => _Info.StatusCode;
    public string Name => _Info.Name;
    public string OpenPx => DataHelper.DecimalToString(_Info.OpenPx);
    public string HighPx => DataHelper.DecimalToString(_Info.HighPx);
    public string LowPx => DataHelper.DecimalToString(_Info.LowPx);
    public string ClosePx => DataHelper.DecimalToString(_Info.ClosePx);
    public string RefPx => DataHelper.DecimalToString(_Info.RefPx);
    public string BidPx => DataHelper.DecimalToString(_Info.BidPx);
    public string AskPx => DataHelper.DecimalToString(_Info.AskPx);
    public string TradeCount => DataHelper.IntegerToString(_Info.TradeCount);
    /// <summary>
    /// All five volumes pass the same GetValueString arguments, so they format alike.
    /// </summary>
    public string MatchedVol => DataHelper.GetValueString(_Info.MatchedVol, 1000, 1);
    public string Vol => DataHelper.GetValueString(_Info.Vol, 1000, 1);
    public string QuoteVol => DataHelper.GetValueString(_Info.QuoteVol, 1000, 1);
    public string BidVol => DataHelper.GetValueString(_Info.BidVol, 1000, 1);
    public string AskVol => DataHelper.GetValueString(_Info.AskVol, 1000, 1);

    public string Change
    {
        get
        {
            // Example: ClosePx 10.5 and RefPx 10 give 0.5, shown as "+" followed by
            // DecimalToString(0.5); equal prices show a lone dash.
            decimal change = _Info.ClosePx - _Info.RefPx;
            if (change == 0)
            { return "-"; }
            else
            {
                string s = DataHelper.DecimalToString(Math.Abs(change));
                return (change > 0 ? "+" : "-") + s;
            }
        }
    }

    public string ChangePercent 
    {
        get
        {
            // A zero RefPx is checked first because decimal division by zero throws. The
            // placeholder uses the culture's decimal separator, e.g. "-.-" or "-,-".
            if (_Info.RefPx == 0)
            { return "-" + LocalizeHelper.CultureInfo.NumberFormat.NumberDecimalSeparator + "-" ; }
            // Example: ClosePx 11 and RefPx 10 give (1 / 10) * 100 = 10, shown as "+", then
            // DecimalToString(10, 2), then "%". A zero change reuses the zero-RefPx placeholder.
            decimal change = (_Info.ClosePx - _Info.RefPx) / _Info.RefPx * 100;
            if (change == 0)
            { return "-" + LocalizeHelper.CultureInfo.NumberFormat.NumberDecimalSeparator + "-"; }


            {
                string s = DataHelper.DecimalToString(Math.Abs(change), 2);
                return (change > 0 ? "+" : "-") + s + "%";
            }
        }
    }

    public string SymbolRaw => _Info.Symbol;
    public string StatusRaw => _Info.StatusCode;
    public decimal OpenPxRaw => _Info.OpenPx;
    public decimal HighPxRaw => _Info.HighPx;
    public decimal LowPxRaw => _Info.LowPx;
    public decimal ClosePxRaw => _Info.ClosePx;
    public decimal RefPxRaw => _Info.RefPx;
    public decimal BidPxRaw => _Info.BidPx;
    public decimal AskPxRaw => _Info.AskPx;
    public long TradeCountRaw => _Info.TradeCount;
    public decimal MatchedVolRaw => _Info.MatchedVol;
    public decimal VolRaw => _Info.Vol;
    public decimal QuoteVolRaw => _Info.QuoteVol;
    public decimal BidVolRaw => _Info.BidVol;
    public decimal AskVolRaw => _Info.AskVol;
    /// <summary>
    /// Status "E" gives green here but a red badge below; any other code gives red text here and a
    /// gray badge.
    /// </summary>
    public IBrush StatusCodeColor => StatusCode == "E" ? Brushes.Green : Brushes.Red;

    /// <summary>
    /// The badge and text brushes are new SolidColorBrush objects on every read.
    /// </summary>
    public IBrush StatusBadgeColor =>
      StatusCode == "E"
          ? new SolidColorBrush(Colors.Red, 1)
          : new SolidColorBrush(Colors.Gray, 1);

    public IBrush StatusTextColor =>
        StatusCode == "E"
            ? new SolidColorBrush(Colors.White, 1)
            : new SolidColorBrush(Colors.DarkSlateGray, 1);

    public IBrush SymbolColor => PackageUpdater.GetPriceBrush(_Info.ClosePx, _Info.RefPx);
    public IBrush OpenPxColor => PackageUpdater.GetPriceBrush(_Info.OpenPx, _Info.RefPx);
    public IBrush HighPxColor => PackageUpdater.GetPriceBrush(_Info.HighPx, _Info.RefPx);
    public IBrush LowPxColor => PackageUpdater.GetPriceBrush(_Info.LowPx, _Info.RefPx);
    public IBrush ClosePxColor => PackageUpdater.GetPriceBrush(_Info.ClosePx, _Info.RefPx);
    public IBrush BidPxColor => PackageUpdater.GetPriceBrush(_Info.BidPx, _Info.RefPx);
    public IBrush AskPxColor => PackageUpdater.GetPriceBrush(_Info.AskPx, _Info.RefPx);
    /// <summary>
    /// ChangeColor passes only the difference, using the one-argument GetPriceBrush rather than the
    /// price-and-reference form above.
    /// </summary>
    public IBrush ChangeColor => PackageUpdater.GetPriceBrush(_Info.ClosePx - _Info.RefPx);
}
