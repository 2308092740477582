using System.Data;
using System.Net;
using AlnoVio.Crypto.Shared;
using RPSoft.Framework.Shared;

namespace BackEnd;

/// <summary>
/// The program's client of the company server (address in settings.json).
/// </summary>
public static class ServerGateway
{
    public static string UserName { get; set; } = string.Empty;
    public static string Password { get; set; } = string.Empty;

    public static Task Init() => throw new NotImplementedException();
    public static Task<Dictionary<string, string>> Auth(int pathId) => throw new NotImplementedException();
    public static Task<int> GetPath(int pathId) => throw new NotImplementedException();
    public static Task<string> Url_Get() => throw new NotImplementedException();
    public static IWebProxy? crg() => throw new NotImplementedException();
    public static Task<DataTable?> GetRecentNotifs() => throw new NotImplementedException();
    public static Task<(List<Notification>? items, int count)> FetchNotifications(string symbol, int days) => throw new NotImplementedException();
    public static Task<string?> GetNotificationContentAsync(long id) => throw new NotImplementedException();
    public static Task<Notification?> crp(int id) => throw new NotImplementedException();
    public static Task<int> auv(string recordCode) => throw new NotImplementedException();
    public static Task<ActRsl> auv(string loginId, string applyId, string pwd, string newPsw, string reason, string captcha) => throw new NotImplementedException();
    public static Task<DataTable?> cru(string code) => throw new NotImplementedException();
    public static Task<ActRsl> crt(string code) => throw new NotImplementedException();
    public static Task<string> GetActiveRecordAsync() => throw new NotImplementedException();
    public static Task<DataTable?> GetSubscribeInfoAsync() => throw new NotImplementedException();
    public static Task<ActRsl> GetCryptoSubAsync(string subCode, string note, string amount, string email) => throw new NotImplementedException();
    public static Task<ActRsl> auw(string licenseKey, string captcha) => throw new NotImplementedException();
    public static Task<ActRsl> ChangePasswordAsync(string first, string second, string captcha) => throw new NotImplementedException();
    public static Task<ActRsl> VerifyAsync(string account, string captcha) => throw new NotImplementedException();
    public static Task crl() => throw new NotImplementedException();
    public static Task<string> GetCaptchaAsync() => throw new NotImplementedException();
}
