using System;
using RPSoft.Utils;

namespace BackEnd;

public sealed class TextHolder
{
    private string _serverUrl = string.Empty;
    private string _username = string.Empty;
    private string _passwordHash = string.Empty;
    private string _version = string.Empty;
    private string _downloadUrl = string.Empty;
    private string _notes = string.Empty;

    /// <summary>
    /// The offered version.
    /// </summary>
    public string aia() => _version;

    public void aia(string value) => _version = value;

    /// <summary>
    /// The installer's download address.
    /// </summary>
    public string aib() => _downloadUrl;

    public void aib(string value) => _downloadUrl = value;

    /// <summary>
    /// The release notes.
    /// </summary>
    public string aic() => _notes;

    public void aic(string value) => _notes = value;
}

public static class AppStrings
{
    private static Action<string>? _callback;
    /// <summary>
    /// Resolved once at type initialization, so later language changes do not update it.
    /// </summary>
    private static string _text = LocalizeHelper.GetText(LabelCache.Get(1127905905), LabelCache.Get(1127905964));
}
