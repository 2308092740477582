namespace AlnoVio.Crypto.Shared;


/// <summary>
/// Data granularity, daily or monthly, and live quotes.
/// </summary>
public enum DataTypeEnum
{
    Daily = 0,
    Monthly = 1,
    Quote = 2
}
