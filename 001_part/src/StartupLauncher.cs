using System;
using RPSoft.Utils;

namespace BackEnd;

public sealed class TextHolder
{
    private string _serverUrl = string.Empty;
    private string _username = string.Empty;
    private string _passwordHash = string.Empty;
}

public static class AppStrings
{
    private static Action<string>? _callback;
    /// <summary>
    /// Resolved once at type initialization, so later language changes do not update it.
    /// </summary>
    private static string _text = LocalizeHelper.GetText(LabelCache.Get(1127905905), LabelCache.Get(1127905964));
}
