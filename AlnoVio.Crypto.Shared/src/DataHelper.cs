/*
 * Converts between dates, epoch seconds and integer trading keys, and formats numbers and dates
 * for display in LocalizeHelper's culture. Monthly data uses 288 keys per day and every other type
 * uses one key per day. Some key methods count from DataParserHelper.D0 and others from the Unix
 * epoch, so a key must go back through the same family of methods that made it. The To* parsers
 * return 0 for null or empty text.
 */
using RPSoft.Data;
using RPSoft.Utils;

namespace AlnoVio.Crypto.Shared;

public static class DataHelper
{
	public static DateTime DecryptDate(int tradingKey, DataTypeEnum type)
	{
		// 12 * 24 = 288 keys per day, one per 5 minutes; for example, Monthly key 288 maps to D0
		// plus one day.
		var keysPerDay = type == DataTypeEnum.Monthly ? 12 * 24 : 1;

		return DataParserHelper.D0.AddDays((double)tradingKey / keysPerDay);
	}

	public static int EncryptDate(DateTime tradingTime, DataTypeEnum type)
	{
		var keysPerDay = type == DataTypeEnum.Monthly ? 12 * 24 : 1;

		// Rounds to the nearest key, so a time that falls between slots snaps to the closer slot
		// instead of being truncated.
		return (int)Math.Round((tradingTime - DataParserHelper.D0).TotalDays * keysPerDay);
	}

	public static long EpochSecondToTradingKey(long epochSeconds, DataTypeEnum type)
	{
		if (type == DataTypeEnum.Monthly)
		{
			// 300 seconds per key, divided from the Unix epoch; for example, 600 seconds gives key
			// 2.
			return epochSeconds / 300;
		}
		return epochSeconds / (24 * 3600);
	}

	public static string TradingKeyToStringDateTime(long tradingKey, DataTypeEnum type)
	{
		if (type == DataTypeEnum.Monthly)
		{
			var result = DateTimeOffset.FromUnixTimeSeconds(tradingKey * 300).DateTime;
			return result.ToString(LocalizeHelper.Vietnamese
				? "dd/MM/yyyy HH:mm"
				: "dd/MMM/yyyy HH:mm");
		}
		{
			// Non-Monthly keys are day counts from D0.
			var date = DataParserHelper.D0.AddDays(tradingKey);
			return date.ToString(LocalizeHelper.Vietnamese
				? "dd/MM/yyyy(dddd)"
				: "dd/MMM/yyyy(dddd)");
		}
	}

	public static long TradingKeyToDaily(long epochSeconds, DataTypeEnum type)
	{
		if (type == DataTypeEnum.Monthly)
		{
			// Monthly keys are first turned back into epoch seconds, so key 288 becomes 86400 s
			// and then day 1. For other types the value is divided as seconds directly.
			epochSeconds = epochSeconds * 300;
		}
		return epochSeconds / (24 * 3600);
	}

	public static string IntegerToString(long value)
	{
		// Negative values appear in parentheses; for example, -1234 shows as (1,234) with comma
		// grouping.
		return value.ToString("#,0;(#,0)", LocalizeHelper.CultureInfo);
	}

	public static string DecimalToString(decimal value, int maxDecimals = 0)
	{
		string format;
		// An explicit maxDecimals wins. Otherwise smaller values get more fractional digits:
		// 1234.5678 shows as 1,234.57, and 0.005 keeps up to eight digits. Negative values fall
		// into the eight-digit case.
		if (maxDecimals > 0)
		{
			format = "#,0." + new string('#', maxDecimals);
		}
		else if (value >= 1000)
		{
			format = "#,0." + new string('#', 2);
		}
		else if (value >= 1)
		{
			format = "#,0." + new string('#', 4);
		}
		else if (value >= 0.01m)
		{
			format = "#,0." + new string('#', 6);
		}
		else
		{
			format = "#,0." + new string('#', 8);
		}
		return value.ToString(format, LocalizeHelper.CultureInfo);
	}

	public static string GetNumberString(double val, int factor, int scaleOffset = 1)
	{
		val = val * scaleOffset;

		var unit = string.Empty;
		// Divides by factor at most three times, each time only while the value is strictly above
		// it. With factor 1000, 1500 becomes 1.5K, but exactly 1000 stays 1,000.
		if (val > factor)
		{
			val /= factor;
			unit = "K";
			if (val > factor)
			{
				val /= factor;
				unit = "M";
				if (val > factor)
				{
					val /= factor;
					unit = factor == 1024
						? "G"
						: "B";
				}
			}
		}
		// The optional '#' decimals drop trailing zeros, e.g. 12.50 shows "12.5" and 100 "100".
		return val.ToString(val >= 100 ? "#,##0.#" : "#,##0.##", LocalizeHelper.CultureInfo)
				 + unit;
	}

	public static string GetValueString(decimal val, int factor, int scaleOffset = 1)
	{
		val = val * scaleOffset;

		var unit = string.Empty;
		if (val > factor)
		{
			val /= factor;
			unit = LocalizeHelper.GetText("M", "K");
			if (val > factor)
			{
				val /= factor;
				unit = LocalizeHelper.GetText("T", "M");
				if (val > factor)
				{
					val /= factor;
					unit = LocalizeHelper.GetText("Tỷ", "B");
				}
			}
		}
		return val.ToString(val >= 100
					 ? "#,##0.#"
					 : "#,##0.##", LocalizeHelper.CultureInfo)
				 + unit;
	}

	public static int ToInt(string val)
	{
		if (!string.IsNullOrEmpty(val))
		{
			return int.Parse(val);
		}

		return 0;
	}

	public static long ToInt64(string val)
	{
		if (!string.IsNullOrEmpty(val))
		{
			return long.Parse(val);
		}

		return 0;
	}

	public static double ToDouble(string val)
	{
		if (!string.IsNullOrEmpty(val))
		{
			return double.Parse(val, LocalizeHelper.EnUSNumberFormatInfo);
		}

		return 0;
	}

	public static float ToFloat(string val)
	{
		if (!string.IsNullOrEmpty(val))
		{
			return float.Parse(val, LocalizeHelper.EnUSNumberFormatInfo);
		}
		return 0;
	}
}
