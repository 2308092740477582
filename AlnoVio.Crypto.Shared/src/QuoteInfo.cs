/*
 * Holds one market quote snapshot and converts it to and from a compact text form. Encode writes
 * the seventeen values in the order of the Conversion table, separated by '|', and caches the
 * result. Parse takes many such records joined by '#' and turns each into a list of name/value
 * pairs rather than into QuoteInfo objects. A value's position selects its field, and an "n^value"
 * entry jumps to field n, so Encode, Conversion and ParseQuoteSpan must keep the same field order.
 * Clone gives a copy with an empty cache so it encodes afresh.
 */
using RPSoft.Utils;
using System;

namespace AlnoVio.Crypto.Shared
{
    public class QuoteInfo
    {
        /// <summary>
        /// Text fields start as empty strings, so getters return "" rather than null until they are
        /// set otherwise.
        /// </summary>
        string symbol = string.Empty;
        decimal closePx;
        decimal bidPx;
        decimal askPx;
        decimal bidVol;
        decimal askVol;
        decimal matchedVol;
        decimal vol;
        decimal quoteVol;
        long tradeCount;
        decimal highPx;
        decimal lowPx;
        decimal openPx;
        decimal refPx;
        string statusCode = string.Empty;
        long cId;
        string name = string.Empty;

        [RPSoft.Data.ComparisionStyle(RPSoft.Data.ComparisionMode.HashCode)]
        public string Symbol
        {
            get { return symbol; }
            set { symbol = value; }
        }


        public decimal ClosePx
        {
            get { return closePx; }
            set { closePx = value; }
        }

        public decimal BidPx
        {
            get { return bidPx; }
            set { bidPx = value; }
        }

        public decimal AskPx
        {
            get { return askPx; }
            set { askPx = value; }
        }

        public decimal BidVol
        {
            get { return bidVol; }
            set { bidVol = value; }
        }

        public decimal AskVol
        {
            get { return askVol; }
            set { askVol = value; }
        }

        public decimal MatchedVol
        {
            get { return matchedVol; }
            set { matchedVol = value; }
        }

        public decimal Vol
        {
            get { return vol; }
            set { vol = value; }
        }

        public decimal QuoteVol
        {
            get { return quoteVol; }
            set { quoteVol = value; }
        }

        public long TradeCount
        {
            get { return tradeCount; }
            set { tradeCount = value; }
        }

        public decimal HighPx
        {
            get { return highPx; }
            set { highPx = value; }
        }

        public decimal LowPx
        {
            get { return lowPx; }
            set { lowPx = value; }
        }
        public decimal OpenPx
        {
            get { return openPx; }
            set { openPx = value; }
        }

        public decimal RefPx
        {
            get { return refPx; }
            set { refPx = value; }
        }

        public string StatusCode
        {
            get { return statusCode; }
            set { statusCode = value; }
        }

        public long CId
        {
            get { return cId; }
            set { cId = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Holds the cached result of Encode and is null until the first call. Setters leave it
        /// untouched, so values changed after encoding do not appear in later Encode results on
        /// this instance.
        /// </summary>
        string encoded;
        public string Encode()
        {
            // The lock makes concurrent Encode calls on the same instance build the cache only
            // once; the property setters do not take this lock.
            lock (this)
            {
                if (string.IsNullOrEmpty(encoded))
                {
                    // Close, high, low, open and reference prices are fixed to two decimals in
                    // en-US format, so 12.3 becomes "12.30". Other decimals keep their full scale,
                    // so 0.500 stays "0.500". Each '^' in the built text, for example in Symbol or
                    // Name, becomes "%5E" so that no value is mistaken for the index marker that
                    // ParseQuoteSpan reads.
                    string newEncoded = new System.Text.StringBuilder(200)
                        .Append(Symbol).Append("|")
                        .Append(ClosePx.ToString("f2", LocalizeHelper.EnUSNumberFormatInfo)).Append("|")
                        .Append(BidPx.ToString(LocalizeHelper.EnUSNumberFormatInfo)).Append("|")
                        .Append(AskPx.ToString(LocalizeHelper.EnUSNumberFormatInfo)).Append("|")
                        .Append(BidVol.ToString(LocalizeHelper.EnUSNumberFormatInfo)).Append("|")
                        .Append(AskVol.ToString(LocalizeHelper.EnUSNumberFormatInfo)).Append("|")
                        .Append(MatchedVol.ToString(LocalizeHelper.EnUSNumberFormatInfo)).Append("|")
                        .Append(Vol.ToString(LocalizeHelper.EnUSNumberFormatInfo)).Append("|")
                        .Append(QuoteVol.ToString(LocalizeHelper.EnUSNumberFormatInfo)).Append("|")
                        .Append(TradeCount).Append("|")
                        .Append(HighPx.ToString("f2", LocalizeHelper.EnUSNumberFormatInfo)).Append("|")
                        .Append(LowPx.ToString("f2", LocalizeHelper.EnUSNumberFormatInfo)).Append("|")
                        .Append(OpenPx.ToString("f2", LocalizeHelper.EnUSNumberFormatInfo)).Append("|")
                        .Append(RefPx.ToString("f2", LocalizeHelper.EnUSNumberFormatInfo)).Append("|")
                        .Append(StatusCode).Append("|")
                        .Append(CId).Append("|")
                        .Append(Name)
                        .Replace("^", "%5E")
                        .ToString();


                    // Trailing separators are dropped so that empty trailing text fields are left
                    // out. With an empty StatusCode and Name and a CId of 0, the record ends
                    // "...||0", and Parse then yields sixteen pairs with no Name entry.
                    if (newEncoded.EndsWith("|"))
                    { newEncoded = newEncoded.Remove(newEncoded.Length - 1, 1); }
                    newEncoded = newEncoded.TrimEnd('|');

                    encoded = newEncoded;
                }
                return encoded;
            }
        }
        /// <summary>
        /// MemberwiseClone copies every field, including the cached encoding; clearing it makes the
        /// copy encode its own current values.
        /// </summary>
        public QuoteInfo Clone()
        {
            QuoteInfo result = (QuoteInfo)MemberwiseClone();
            result.encoded = null;

            return result;
        }

        /// <summary>
        /// Splits the input on '#' into records. Empty records from a leading, trailing or doubled
        /// '#' are skipped, and a null or empty input gives an empty list. For example, "A|1##B|2#"
        /// gives two lists, each holding a Symbol and a ClosePx.
        /// </summary>
        public static System.Collections.Generic.List<System.Collections.Generic.List<NVP>> Parse(string encoded)
        {
            if (string.IsNullOrEmpty(encoded))
            {
                return new System.Collections.Generic.List<System.Collections.Generic.List<NVP>>();
            }

            System.Collections.Generic.List<System.Collections.Generic.List<NVP>> result = new();
            ReadOnlySpan<char> span = encoded.AsSpan();
            int startIdx = 0;
            // Running i up to span.Length treats the end of the text as a final '#', so the last
            // record is handled without a separate step.
            for (int i = 0; i <= span.Length; i++)
            {
                if (i == span.Length || span[i] == '#')
                {
                    if (i > startIdx)
                    {
                        System.Collections.Generic.List<NVP> quote = ParseQuoteSpan(span.Slice(startIdx, i - startIdx));
                        // A record that yields no pairs is left out, such as "x^1", whose index is
                        // not a number.
                        if (quote.Count > 0)
                        {
                            result.Add(quote);
                        }
                    }
                    startIdx = i + 1;
                }
            }
            return result;
        }

        /// <summary>
        /// Reads one record field by field, with i as the Conversion position of the next value. A
        /// plain field takes the next position, while a field "n^value" sets i to n, so
        /// "BTC|10^5|4" gives Symbol "BTC", HighPx 5 and LowPx 4. An empty field still takes its
        /// position and is converted to 0 or "", so a trailing '|' adds one such empty value.
        /// </summary>
        private static System.Collections.Generic.List<NVP> ParseQuoteSpan(ReadOnlySpan<char> quote)
        {
            System.Collections.Generic.List<NVP> binders = new(Conversion.Length);

            int i = 0;
            int startIdx = 0;
            for (int j = 0; j <= quote.Length; j++)
            {
                if (j == quote.Length || quote[j] == '|')
                {
                    if (j > startIdx || (j == startIdx && i < Conversion.Length))
                    {
                        ReadOnlySpan<char> fieldSpan = quote.Slice(startIdx, j - startIdx);
                        int caretIdx = fieldSpan.IndexOf('^');
                        if (caretIdx >= 0)
                        {
                            ReadOnlySpan<char> indexSpan = fieldSpan.Slice(0, caretIdx);
                            ReadOnlySpan<char> valueSpan = fieldSpan.Slice(caretIdx + 1);

                            // A field whose index is not an integer is dropped without moving i. A
                            // parsed index must lie between 0 and Conversion.Length - 1, because
                            // it is used directly to pick the converter.
                            if (int.TryParse(indexSpan, out int newIdx))
                            {
                                i = newIdx;
                                binders.Add(Conversion[i++].DoConvert(valueSpan.ToString()));
                            }
                        }
                        else if (i < Conversion.Length)
                        {
                            binders.Add(Conversion[i++].DoConvert(fieldSpan.ToString()));
                        }

                        // Once the last Conversion entry has been filled, reading stops and any
                        // further fields in the record are ignored.
                        if (i >= Conversion.Length)
                        {
                            break;
                        }
                    }
                    startIdx = j + 1;
                }
            }

            return binders;
        }

        /// <summary>
        /// Lists the converters in field order. The array index is the position that plain fields
        /// fill in turn and that "n^" refers to, so entries must stay in the order Encode writes
        /// them. Symbol, StatusCode and Name keep their text unchanged.
        /// </summary>
        public static FieldConvertInfo[] Conversion = new FieldConvertInfo[]
        {
            new FieldConvertInfo("Symbol"),
            new FieldConvertInfo("ClosePx", (value) => FieldConvertInfo.ConvertDecimal(value)),
            new FieldConvertInfo("BidPx", (value) => FieldConvertInfo.ConvertDecimal(value)),
            new FieldConvertInfo("AskPx", (value) => FieldConvertInfo.ConvertDecimal(value)),
            new FieldConvertInfo("BidVol", (value) => FieldConvertInfo.ConvertDecimal(value)),
            new FieldConvertInfo("AskVol", (value) => FieldConvertInfo.ConvertDecimal(value)),
            new FieldConvertInfo("MatchedVol", (value) => FieldConvertInfo.ConvertDecimal(value)),
            new FieldConvertInfo("Vol", (value) => FieldConvertInfo.ConvertDecimal(value)),
            new FieldConvertInfo("QuoteVol", (value) => FieldConvertInfo.ConvertDecimal(value)),
            new FieldConvertInfo("TradeCount", (value) => FieldConvertInfo.ConvertInt64(value)),
            new FieldConvertInfo("HighPx", (value) => FieldConvertInfo.ConvertDecimal(value)),
            new FieldConvertInfo("LowPx", (value) => FieldConvertInfo.ConvertDecimal(value)),
            new FieldConvertInfo("OpenPx", (value) => FieldConvertInfo.ConvertDecimal(value)),
            new FieldConvertInfo("RefPx", (value) => FieldConvertInfo.ConvertDecimal(value)),
            new FieldConvertInfo("StatusCode", null),
            new FieldConvertInfo("CId", (value) => FieldConvertInfo.ConvertInt64(value)),
            new FieldConvertInfo("Name")
        };

        /// <summary>
        /// Pairs a field name with a function that turns the field's text into a value, falling
        /// back to ConvertString when the function is null. DoConvert wraps the result in an NVP
        /// named after the field.
        /// </summary>
        public class FieldConvertInfo
        {
            public FieldConvertInfo(string fieldName, Func<string, object>? convert = null)
            {
                this.fieldName = fieldName;
                this.convert = convert == null ? ConvertString : convert;
            }

            string fieldName;
            Func<string, object> convert;

            public NVP DoConvert(string value) { return new NVP() { Name = this.fieldName, Value = this.convert(value) }; }

            public static object ConvertString(string value)
            {
                return value;
            }

            public static object ConvertDecimal(string value)
            {
                // Empty text gives 0. Other text is parsed in en-US number format, so "1,234.5"
                // gives 1234.5, and text that is not a number throws FormatException.
                return string.IsNullOrEmpty(value) ? 0m : decimal.Parse(value, LocalizeHelper.EnUSNumberFormatInfo);
            }

            public static object ConvertInt64(string value)
            {
                // Empty text gives 0. Otherwise long.Parse reads the text in the current culture's
                // format, unlike ConvertDecimal, and non-numeric text throws FormatException.
                return string.IsNullOrEmpty(value) ? 0L : long.Parse(value);
            }
        }
    }
}
