/*
 * Tests shared types without the running program: HistInfo delta chains, positional QuoteInfo
 * parsing, DataHelper key, date and number conversions, the static rate limiter, and Msg's JSON
 * names. The assembly attribute turns off parallel runs for every test in the assembly, so tests
 * that touch static state such as LocalizeHelper.Vietnamese or BinanceRateLimiter run one at a
 * time.
 */
using System.Text.Json;
using AlnoVio.Crypto.Shared;
using RPSoft.Data;
using RPSoft.Utils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

public class SharedTests
{
    /// <summary>
    /// Unset fields default to 0, so each case carries only the values it sets.
    /// </summary>
    private static HistInfo Bar(long key, decimal close, decimal vol = 0, long trades = 0, decimal high = 0, decimal low = 0, decimal open = 0, decimal refPx = 0) =>
        new() { TradingKey = key, ClosePx = close, Vol = vol, TradeCount = trades, HighPx = high, LowPx = low, OpenPx = open, RefPx = refPx };

    [Fact]
    public void HistInfo_delta_chain_round_trips_with_zero_and_empty_fields()
    {
        var bars = new[]
        {
            Bar(20000, 100.5m, 12.25m, 7, 101m, 99m, 100m, 98m),
            Bar(20001, 100.5m, 0, 0, 102m, 99m, 100.5m, 100.5m),  // unchanged close and low: zero deltas
            Bar(20003, 97.12345678m, 3m, 2, 102m, 95m, 100.5m, 100.5m)
        };
        // The first bar is encoded in full and each later bar against its predecessor.
        var text = string.Join("#", bars.Select((b, i) => b.Encode(i == 0 ? null! : bars[i - 1], false)));
        // Zero deltas leave empty fields rather than '0'; the second bar's unchanged close and low
        // exercise this.
        Assert.DoesNotContain("|0|", text);

        var parsed = HistInfo.Parse(text);

        Assert.Equal(3, parsed.Count);
        for (var i = 0; i < bars.Length; i++)
        {
            Assert.Equal(bars[i].TradingKey, parsed[i].TradingKey);
            Assert.Equal(bars[i].ClosePx, parsed[i].ClosePx);
            Assert.Equal(bars[i].Vol, parsed[i].Vol);
            Assert.Equal(bars[i].TradeCount, parsed[i].TradeCount);
            Assert.Equal(bars[i].HighPx, parsed[i].HighPx);
            Assert.Equal(bars[i].LowPx, parsed[i].LowPx);
            Assert.Equal(bars[i].OpenPx, parsed[i].OpenPx);
            Assert.Equal(bars[i].RefPx, parsed[i].RefPx);
        }
        // An empty string parses to an empty list, not to one blank bar.
        Assert.Empty(HistInfo.Parse(string.Empty));
    }

    [Fact]
    public void QuoteInfo_encode_parses_back_by_position_with_jumps_and_empty_segments()
    {
        var quote = new QuoteInfo { Symbol = "BTCUSDT", ClosePx = 100.5m, BidPx = 100.4m, TradeCount = 12, RefPx = 99m, StatusCode = "E", CId = 2 };

        // Leading, doubled and trailing '#' give empty segments that are skipped, leaving two
        // quotes. In '5^9.5' the value 9.5 lands in AskVol, and the next '7' fills MatchedVol, the
        // field after it.
        var parsed = QuoteInfo.Parse("#" + quote.Encode() + "##BTC|5^9.5|7#");

        Assert.Equal(2, parsed.Count);
        var first = parsed[0].ToDictionary(n => n.Name, n => n.Value);
        Assert.Equal("BTCUSDT", first["Symbol"]);
        Assert.Equal(100.50m, first["ClosePx"]);
        // AskPx was never set yet is listed with 0.
        Assert.Equal(0m, first["AskPx"]);
        Assert.Equal(12L, first["TradeCount"]);
        Assert.Equal("E", first["StatusCode"]);
        Assert.Equal(2L, first["CId"]);
        // Only fields present in the text become entries.
        Assert.Equal(new[] { "Symbol", "AskVol", "MatchedVol" }, parsed[1].Select(n => n.Name));
        Assert.Equal(9.5m, parsed[1][1].Value);
    }

    [Fact]
    public void DataHelper_keys_and_dates_convert_both_ways()
    {
        var time = new DateTime(2026, 12, 14, 10, 35, 0);
        // Monthly keys are five-minute slots, as the next assertion shows with Unix seconds
        // divided by 300.
        var fiveMinuteKey = DataHelper.EncryptDate(time, DataTypeEnum.Monthly);
        Assert.Equal(time, DataHelper.DecryptDate(fiveMinuteKey, DataTypeEnum.Monthly));
        Assert.Equal(new DateTimeOffset(time, TimeSpan.Zero).ToUnixTimeSeconds() / 300, DataHelper.EpochSecondToTradingKey(new DateTimeOffset(time, TimeSpan.Zero).ToUnixTimeSeconds(), DataTypeEnum.Monthly));
        var dayKey = DataHelper.EncryptDate(time.Date, DataTypeEnum.Daily);
        // Daily keys count whole days from DataParserHelper.D0.
        Assert.Equal((time.Date - DataParserHelper.D0).Days, dayKey);
        // Maps a five-minute key to the key of its day.
        Assert.Equal(dayKey, DataHelper.TradingKeyToDaily(fiveMinuteKey, DataTypeEnum.Monthly));
        // Output text depends on this static language switch, so it is set before the formatting
        // checks.
        LocalizeHelper.Vietnamese = false;
        Assert.Equal("14/Dec/2026 10:35", DataHelper.TradingKeyToStringDateTime(fiveMinuteKey, DataTypeEnum.Monthly));
        Assert.StartsWith("14/Dec/2026", DataHelper.TradingKeyToStringDateTime(dayKey, DataTypeEnum.Daily));
    }

    [Fact]
    public void DataHelper_number_formats_keep_integer_zeros_and_put_units_after_the_number()
    {
        LocalizeHelper.Vietnamese = false;
        // Values below the step stay plain and keep their integer zeros; 1500 with step 1000
        // becomes 1.5K, and 2·1024³ with step 1024 becomes 2G.
        Assert.Equal("100", DataHelper.GetNumberString(100, 1000));
        Assert.Equal("250", DataHelper.GetNumberString(250, 1000));
        Assert.Equal("12.5", DataHelper.GetNumberString(12.50, 1000));
        Assert.Equal("1.5K", DataHelper.GetNumberString(1500, 1000));
        Assert.Equal("2G", DataHelper.GetNumberString(2d * 1024 * 1024 * 1024, 1024));
        Assert.Equal("100", DataHelper.GetValueString(100m, 1000));
        Assert.Equal("1.5K", DataHelper.GetValueString(1500m, 1000));
        Assert.Equal("2.5B", DataHelper.GetValueString(2_500_000_000m, 1000));
        // Negatives appear in parentheses with thousands separators; 1234.5678 is rounded to two
        // places, but 0.00012345 keeps all eight.
        Assert.Equal("(1,500)", DataHelper.IntegerToString(-1500));
        Assert.Equal("1,234.57", DataHelper.DecimalToString(1234.5678m));
        Assert.Equal("0.00012345", DataHelper.DecimalToString(0.00012345m));
    }

    [Fact]
    public void BinanceRateLimiter_keeps_the_longest_timeout_and_rounds_the_wait_up()
    {
        // The limiter is static, so it is cleared first and again at the end.
        BinanceRateLimiter.ClearTimeout();
        Assert.Equal(0, BinanceRateLimiter.GetWaitTimeMs());

        BinanceRateLimiter.SetTimeout(60);
        // A shorter timeout does not shorten a longer one: the 60 s stays, so the wait exceeds 50
        // 000 ms.
        BinanceRateLimiter.SetTimeout(1);
        Assert.True(BinanceRateLimiter.GetWaitTimeMs() > 50_000);

        BinanceRateLimiter.ClearTimeout();
        BinanceRateLimiter.SetTimeout(0);
        Assert.Equal(0, BinanceRateLimiter.GetWaitTimeMs());
        // One second gives a wait of 1 to 1000 ms, rounded up so it never shows as 0.
        BinanceRateLimiter.SetTimeout(1);
        Assert.InRange(BinanceRateLimiter.GetWaitTimeMs(), 1, 1000);
        BinanceRateLimiter.ClearTimeout();
    }

    [Fact]
    public void Msg_uses_the_short_json_names()
    {
        var json = JsonSerializer.Serialize(new Msg { Topic = "BTCUSDT", Data = "1|2" });
        // Topic becomes 't' and Data 'd', the names StandIn.PublishAsync uses in its body.
        Assert.Equal("{\"t\":\"BTCUSDT\",\"d\":\"1|2\"}", json);
        Assert.Equal("1|2", JsonSerializer.Deserialize<Msg>(json)!.Data);
    }
}
