namespace AlnoVio.Crypto.Shared;


/// <summary>
/// Data granularity, daily or monthly.
/// </summary>
public enum DataTypeEnum
{
    Daily = 0,
    Monthly = 1
}
