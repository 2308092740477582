namespace BackEnd;

/// <summary>
/// The buttons a ResultDialog offers.
/// </summary>
public enum MessageButtons
{
    Ok,
    OkCancel,
    YesNo,
    None,
    Close,
    CustomOk_Question,
    OK_Error
}
