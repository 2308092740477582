/*
 * Holds an offered update's version, download address and notes in private strings. Each is read
 * and written through a pair of methods with the same name: the overload without an argument
 * reads, the one with an argument writes. AppStrings keeps a static callback and a localized text.
 */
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
    public string Version() => _version;

    public void Version(string value) => _version = value;

    /// <summary>
    /// The installer's download address.
    /// </summary>
    public string DownloadUrl() => _downloadUrl;

    public void DownloadUrl(string value) => _downloadUrl = value;

    /// <summary>
    /// The release notes.
    /// </summary>
    public string Notes() => _notes;

    public void Notes(string value) => _notes = value;
}

public static class AppStrings
{
    private static Action<string>? _callback;
    /// <summary>
    /// The language is chosen once, when the class first initializes, so a later language change
    /// does not update this text.
    /// </summary>
    private static string _text = LocalizeHelper.GetText(LabelCache.Get(1127905905), LabelCache.Get(1127905964));
}
