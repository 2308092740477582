/*
 * Holds one bar of price, volume and trade-count data keyed by TradingKey, and turns it into
 * compact pipe-separated text and back. Encode writes either absolute values or differences from a
 * previous bar, and caches each string on the instance. Parse reads '#'-separated records and adds
 * each record's differences to the record decoded before it. So encoded records have to be read in
 * the same order they were encoded against each other.
 */
using System.Text;
using RPSoft.Utils;

namespace AlnoVio.Crypto.Shared;

public class HistInfo
{
	public HistInfo()
	{
	}

	public long TradingKey { get; set; }
	public decimal ClosePx { get; set; }
	public decimal Vol { get; set; }
	public decimal QuoteVol { get; set; }
	public decimal BuyVol { get; set; }
	public decimal BuyQuoteVol { get; set; }
	public long TradeCount { get; set; }
	public decimal HighPx { get; set; }
	public decimal LowPx { get; set; }
	public decimal OpenPx { get; set; }
	public decimal RefPx { get; set; }

	public string? EncodedFirst { get; set; }
	public string? EncodedNext { get; set; }

	/// <summary>
	/// Orders an item against a bare key, returning a positive value when the item's key is
	/// greater, so no HistInfo has to be built for the probe.
	/// </summary>
	public static int SearchBy(HistInfo itm, long key)
	{
		if (itm.TradingKey > key)
		{
			return 1;
		}
		if (itm.TradingKey < key)
		{
			return -1;
		}
		return 0;
	}

	/// <summary>
	/// Orders bars by TradingKey ascending and fits the Comparison&lt;HistInfo&gt; signature.
	/// </summary>
	public static int Compare(HistInfo val1, HistInfo val2)
	{
		if (val1.TradingKey > val2.TradingKey)
		{
			return 1;
		}
		if (val1.TradingKey < val2.TradingKey)
		{
			return -1;
		}
		return 0;
	}

	public HistInfo Clone()
	{
		// Drops the cached encodings so a copy that is changed later is encoded from its own
		// values rather than reusing the source's strings.
		var result = (HistInfo)MemberwiseClone();
		result.EncodedFirst = null;
		result.EncodedNext = null;
		return result;
	}

	/// <summary>
	/// Cached strings are not refreshed when properties change, so values must be final before the
	/// first call. With prev, the key and the five prices are written as differences, while volumes
	/// and TradeCount stay absolute. For example, prev key 100 with close 10.5 and this bar's key
	/// 101 with close 10.75 gives 1|0.25|...
	/// </summary>
	public string Encode(HistInfo prev, bool both = true)
	{
		// Locks the instance so that concurrent callers build each cached string only once.
		lock (this)
		{
			if (prev != null)
			{
				if (string.IsNullOrEmpty(EncodedNext))
				{
					// Replace runs twice because matches do not overlap: 5|0|0|0|7 becomes 5||0||7
					// after one pass and 5||||7 after two. Parse reads empty fields as zero.
					var sb = new StringBuilder(150)
						.Append(TradingKey - prev.TradingKey)
						.Append('|')
						.Append(Math.Round(ClosePx - prev.ClosePx, 8).ToString(LocalizeHelper.EnUSNumberFormatInfo))
						.Append('|')
						.Append(Vol.ToString(LocalizeHelper.EnUSNumberFormatInfo))
						.Append('|')
						.Append(QuoteVol.ToString(LocalizeHelper.EnUSNumberFormatInfo))
						.Append('|')
						.Append(BuyVol.ToString(LocalizeHelper.EnUSNumberFormatInfo))
						.Append('|')
						.Append(BuyQuoteVol.ToString(LocalizeHelper.EnUSNumberFormatInfo))
						.Append('|')
						.Append(TradeCount)
						.Append('|')
						.Append(Math.Round(HighPx - prev.HighPx, 8).ToString(LocalizeHelper.EnUSNumberFormatInfo))
						.Append('|')
						.Append(Math.Round(LowPx - prev.LowPx, 8).ToString(LocalizeHelper.EnUSNumberFormatInfo))
						.Append('|')
						.Append(Math.Round(OpenPx - prev.OpenPx, 8).ToString(LocalizeHelper.EnUSNumberFormatInfo))
						.Append('|')
						.Append(Math.Round(RefPx - prev.RefPx, 8).ToString(LocalizeHelper.EnUSNumberFormatInfo))
						.Replace("|0|", "||")
						.Replace("|0|", "||")
						.ToString();

					if (sb.StartsWith("|"))
					{
						sb = sb.Remove(0, 1);
					}

					if (sb.EndsWith("|"))
					{
						sb = sb.Remove(sb.Length - 1, 1);
					}

					// Drops trailing empty fields; Parse accepts the shorter records because it
					// reads only the fields that are present.
					sb = sb.TrimEnd(['|']);
					EncodedNext = sb;
				}
				// With both false, the absolute form is skipped. With both true, it is also built
				// and cached, but the delta string is still the one returned.
				if (!both)
				{
					return EncodedNext;
				}
			}

			if (string.IsNullOrEmpty(EncodedFirst))
			{
				var sb = new StringBuilder(150)
					.Append(TradingKey)
					.Append('|')
					.Append(ClosePx.ToString(LocalizeHelper.EnUSNumberFormatInfo))
					.Append('|')
					.Append(Vol.ToString(LocalizeHelper.EnUSNumberFormatInfo))
					.Append('|')
					.Append(QuoteVol.ToString(LocalizeHelper.EnUSNumberFormatInfo))
					.Append('|')
					.Append(BuyVol.ToString(LocalizeHelper.EnUSNumberFormatInfo))
					.Append('|')
					.Append(BuyQuoteVol.ToString(LocalizeHelper.EnUSNumberFormatInfo))
					.Append('|')
					.Append(TradeCount)
					.Append('|')
					.Append(HighPx.ToString(LocalizeHelper.EnUSNumberFormatInfo))
					.Append('|')
					.Append(LowPx.ToString(LocalizeHelper.EnUSNumberFormatInfo))
					.Append('|')
					.Append(OpenPx.ToString(LocalizeHelper.EnUSNumberFormatInfo))
					.Append('|')
					.Append(RefPx.ToString(LocalizeHelper.EnUSNumberFormatInfo))
					.Replace("|0|", "||")
					.Replace("|0|", "||")
					.ToString();
				if (sb.StartsWith("|"))
				{
					sb = sb.Remove(0, 1);
				}

				if (sb.EndsWith("|"))
				{
					sb = sb.Remove(sb.Length - 1, 1);
				}

				sb = sb.TrimEnd(['|']);

				EncodedFirst = sb;
			}
			return prev == null
				? EncodedFirst
				: EncodedNext;
		}
	}


	/// <summary>
	/// Reverses Encode: the first record is absolute, and each later record is a delta against the
	/// record decoded just before it.
	/// </summary>
	public static List<HistInfo> Parse(string encoded)
	{
		if (string.IsNullOrEmpty(encoded))
		{
			return [];
		}

		var result = new List<HistInfo>();
		var records = encoded.Split(['#'], StringSplitOptions.RemoveEmptyEntries);

		HistInfo prev = null;
		foreach (var record in records)
		{
			var items = record.Split('|');
			var temp = new HistInfo();
			// Fields past index 10 are ignored and empty fields leave the property at zero;
			// malformed numbers throw from the Parse calls.
			for (var i = 0; i < items.Length && i <= 10; i++)
			{
				if (string.IsNullOrEmpty(items[i]))
				{
					continue;
				}

				switch (i)
				{
					case 0:
						temp.TradingKey = long.Parse(items[i]);
						break;
					case 9:
						temp.OpenPx = decimal.Parse(items[i], LocalizeHelper.EnUSNumberFormatInfo);
						break;
					case 7:
						temp.HighPx = decimal.Parse(items[i], LocalizeHelper.EnUSNumberFormatInfo);
						break;
					case 8:
						temp.LowPx = decimal.Parse(items[i], LocalizeHelper.EnUSNumberFormatInfo);
						break;
					case 1:
						temp.ClosePx = decimal.Parse(items[i], LocalizeHelper.EnUSNumberFormatInfo);
						break;
					case 10:
						temp.RefPx = decimal.Parse(items[i], LocalizeHelper.EnUSNumberFormatInfo);
						break;
					case 2:
						temp.Vol = decimal.Parse(items[i], LocalizeHelper.EnUSNumberFormatInfo);
						break;
					case 3:
						temp.QuoteVol = decimal.Parse(items[i], LocalizeHelper.EnUSNumberFormatInfo);
						break;
					case 4:
						temp.BuyVol = decimal.Parse(items[i], LocalizeHelper.EnUSNumberFormatInfo);
						break;
					case 5:
						temp.BuyQuoteVol = decimal.Parse(items[i], LocalizeHelper.EnUSNumberFormatInfo);
						break;
					case 6:
						temp.TradeCount = long.Parse(items[i]);
						break;
				}
			}

			if (prev != null)
			{
				// Running sums rebuild the key and prices, using the same 8-place rounding as
				// Encode; volumes and TradeCount are taken as they stand.
				temp.TradingKey += prev.TradingKey;
				temp.ClosePx = Math.Round(temp.ClosePx + prev.ClosePx, 8);
				temp.HighPx = Math.Round(temp.HighPx + prev.HighPx, 8);
				temp.LowPx = Math.Round(temp.LowPx + prev.LowPx, 8);
				temp.OpenPx = Math.Round(temp.OpenPx + prev.OpenPx, 8);
				temp.RefPx = Math.Round(temp.RefPx + prev.RefPx, 8);
			}

			prev = temp;
			result.Add(temp);
		}

		return result;
	}
}
