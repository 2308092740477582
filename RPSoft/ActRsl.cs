namespace RPSoft.Framework.Shared;

public enum RslCode
{
    Success = 0,
    Failed = 1
}

/// <summary>
/// The result of a server action: a code and its detail text.
/// </summary>
public class ActRsl
{
    public RslCode C { get; set; }
    public string D { get; set; } = string.Empty;
}
