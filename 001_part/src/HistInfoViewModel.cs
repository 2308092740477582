/*
 * Wraps one HistInfo record for a table view. It turns the record's prices, counts and volumes
 * into localized strings and brushes, and also exposes the raw numbers. Prices are formatted
 * through DataHelper, and volumes pass through DataHelper.GetValueString with the fixed arguments
 * 1000 and 1. Colours compare each price with the reference price RefPx. Change and ChangePercent
 * build their text from label pieces taken from LabelCache.
 */
using System;

using Avalonia.Media;

using AlnoVio.Crypto.Shared;

using RPSoft.Utils;

namespace BackEnd;

public sealed class HistInfoViewModel
{
    /// <summary>
    /// The wrapped record, read on every property access, so nothing is cached here.
    /// </summary>
    internal readonly HistInfo History;
    /// <summary>
    /// Handed to the time formatter so the trading key is rendered for this data type.
    /// </summary>
    private readonly DataTypeEnum _dataType;

    public HistInfoViewModel(HistInfo history, DataTypeEnum dataType)
    {
        History = history;
        _dataType = dataType;
    }

    public string TradingTime => DataHelper.TradingKeyToStringDateTime(History.TradingKey, _dataType);

    public string CloseTime => string.Empty;

    public string OpenPx => DataHelper.DecimalToString(History.OpenPx, 0);

    public string HighPx => DataHelper.DecimalToString(History.HighPx, 0);

    public string LowPx => DataHelper.DecimalToString(History.LowPx, 0);

    public string ClosePx => DataHelper.DecimalToString(History.ClosePx, 0);

    public string TradeCount => DataHelper.IntegerToString(History.TradeCount);

    public string Vol => DataHelper.GetValueString(History.Vol, 1000, 1);

    public string QuoteVol => DataHelper.GetValueString(History.QuoteVol, 1000, 1);

    public string BuyVol => DataHelper.GetValueString(History.BuyVol, 1000, 1);

    public string BuyQuoteVol => DataHelper.GetValueString(History.BuyQuoteVol, 1000, 1);

    public string Change
    {
        get
        {
            // The absolute difference is formatted and the sign comes from a label prefix; for
            // example, close 105 and ref 100 give 5, which is shown after the gain label.
            decimal change = History.ClosePx - History.RefPx;
            if (change == decimal.Zero)
            {
                return LabelCache.Get(1127877634);
            }

            string text = DataHelper.DecimalToString(Math.Abs(change), 0);
            if (change > decimal.Zero)
            {
                return LabelCache.Get(1127877650) + text;
            }

            return LabelCache.Get(1127877642) + text;
        }
    }

    public string ChangePercent
    {
        get
        {
            // A zero reference price would divide by zero, so it returns the same text as a zero
            // change.
            if (History.RefPx == decimal.Zero)
            {
                return LabelCache.Get(1127877634) + LocalizeHelper.CultureInfo.NumberFormat.NumberDecimalSeparator + LabelCache.Get(1127877658);
            }

            // For example, close 110 and ref 100 give 10/100*100 = 10, shown with two decimals
            // between the gain label and a trailing label.
            decimal percent = (History.ClosePx - History.RefPx) / History.RefPx * 100m;
            if (percent == decimal.Zero)
            {
                return LabelCache.Get(1127877634) + LocalizeHelper.CultureInfo.NumberFormat.NumberDecimalSeparator + LabelCache.Get(1127877658);
            }

            string text = DataHelper.DecimalToString(Math.Abs(percent), 2);
            if (percent > decimal.Zero)
            {
                return LabelCache.Get(1127877650) + text + LabelCache.Get(1127877668);
            }

            return LabelCache.Get(1127877642) + text + LabelCache.Get(1127877668);
        }
    }

    public decimal ChangeValue => History.ClosePx - History.RefPx;

    /// <summary>
    /// Each price is coloured against RefPx, while ChangeColor uses the one-argument overload on
    /// the signed difference.
    /// </summary>
    public IBrush OpenPxColor => PackageUpdater.GetPriceBrush(History.OpenPx, History.RefPx);

    public IBrush HighPxColor => PackageUpdater.GetPriceBrush(History.HighPx, History.RefPx);

    public IBrush LowPxColor => PackageUpdater.GetPriceBrush(History.LowPx, History.RefPx);

    public IBrush ClosePxColor => PackageUpdater.GetPriceBrush(History.ClosePx, History.RefPx);

    public IBrush ChangeColor => PackageUpdater.GetPriceBrush(ChangeValue);

    /// <summary>
    /// The raw properties give the unformatted numbers behind each display string.
    /// </summary>
    public decimal TradingTimeRaw => History.TradingKey;

    public decimal OpenPxRaw => History.OpenPx;

    public decimal HighPxRaw => History.HighPx;

    public decimal LowPxRaw => History.LowPx;

    public decimal ClosePxRaw => History.ClosePx;

    public long TradeCountRaw => History.TradeCount;

    public decimal VolRaw => History.Vol;

    public decimal QuoteVolRaw => History.QuoteVol;

    public decimal BuyVolRaw => History.BuyVol;

    public decimal BuyQuoteVolRaw => History.BuyQuoteVol;
}
