namespace BackEnd;

/// <summary>
/// The button a ResultDialog was closed with; No when it was closed without a choice.
/// </summary>
public enum DialogResult
{
    No,
    Yes,
    Ok,
    DRCustomOk
}
