/*
 * Returns the Vietnamese or English form of a text, character or culture, according to one static
 * flag shared by the whole process.
 */
using System.Globalization;

namespace RPSoft.Utils;

/// <summary>
/// Two-language switch: Vietnamese or English. Changing the flag raises LanguageChanged.
/// </summary>
public static class LocalizeHelper
{
    private static bool _vietnamese;

    public static event EventHandler? LanguageChanged;

    public static NumberFormatInfo EnUSNumberFormatInfo { get; } = new CultureInfo("en-US").NumberFormat;

    /// <summary>
    /// A new CultureInfo is built on every read, so it matches the flag at that moment.
    /// </summary>
    public static CultureInfo CultureInfo => new(Vietnamese ? "vi-VN" : "en-US");

    public static bool Vietnamese
    {
        get => _vietnamese;
        set
        {
            // Setting the current value again returns early, so subscribers hear only of real
            // changes.
            if (_vietnamese == value) return;
            _vietnamese = value;
            LanguageChanged?.Invoke(null, EventArgs.Empty);
        }
    }

    public static string GetText(string vietnamese, string english) => Vietnamese ? vietnamese : english;

    public static char GetChar(char vietnamese, char english) => Vietnamese ? vietnamese : english;
}
