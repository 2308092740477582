namespace RPSoft.Data;

public static class DataParserHelper
{
    /// <summary>
    /// Day zero of the trading keys: the Unix epoch.
    /// </summary>
    public static readonly DateTime D0 = new(1970, 1, 1);
}

public enum ComparisionMode
{
    Value,
    HashCode
}

[AttributeUsage(AttributeTargets.Property)]
public sealed class ComparisionStyleAttribute(ComparisionMode mode) : Attribute
{
    public ComparisionMode Mode { get; } = mode;
}
