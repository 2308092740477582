/*
 * Wraps the program's HTTP calls to its server, joining each path to the address DataFolderPicker
 * gives. Reads go through Get, which turns a 404 into a default value, and actions through Post,
 * which returns the server's ActRsl; both throw on other failures. UserName and Password hold the
 * signed-in user. GetCaptchaAsync stores the captcha id that later captcha-checked actions send
 * back, so it has to run before them.
 */
using System.Data;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using AlnoVio.Crypto.Shared;
using RPSoft.Framework.Shared;

namespace BackEnd;

/// <summary>
/// The program's client of the company server (address in settings.json).
/// </summary>
public static class ServerGateway
{
    public static string UserName { get; set; } = string.Empty;
    /// <summary>
    /// Sent only by Auth; ChangePasswordAsync replaces it after a successful change.
    /// </summary>
    public static string Password { get; set; } = string.Empty;

    private static readonly HttpClient Client = new();
    /// <summary>
    /// Empty until GetCaptchaAsync runs; each captcha-checked action sends the id of the last
    /// captcha fetched, so the typed text must come from that captcha.
    /// </summary>
    private static string captchaId = string.Empty;

    private sealed record Captcha(string Id, string Text);
    private sealed record NotificationPage(List<Notification>? Items, int Unread);

    /// <summary>
    /// The trailing slash is trimmed so the path's leading slash isn't doubled: "X/" and
    /// "/api/init" give "X/api/init".
    /// </summary>
    private static string Url(string path) => DataFolderPicker.GetServerUrl().TrimEnd('/') + path;
    private static string User => Uri.EscapeDataString(UserName);

    /// <summary>
    /// Reads the JSON answer of a GET; a 404 gives null, any other failure throws.
    /// </summary>
    private static async Task<T?> Get<T>(string path)
    {
        using var response = await Client.GetAsync(Url(path));
        // For value types default is zero, so GetPath and GetRecordNotificationIdAsync return 0
        // for a missing path or record; GetLogoUrlAsync and GetActiveRecordAsync turn the null
        // into an empty string.
        if (response.StatusCode == HttpStatusCode.NotFound) return default;
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<T>();
    }

    private static async Task<ActRsl> Post(string path, object body)
    {
        using var response = await Client.PostAsJsonAsync(Url(path), body);
        response.EnsureSuccessStatusCode();
        return (await response.Content.ReadFromJsonAsync<ActRsl>())!;
    }

    /// <summary>
    /// Rows as the server sends them (one JSON object per row), every value as text.
    /// </summary>
    private static DataTable? Table(List<Dictionary<string, JsonElement>>? rows)
    {
        // Columns are added in the order their names first appear, so the schema is the union of
        // all rows' names.
        if (rows == null) return null;
        var table = new DataTable();
        foreach (var row in rows)
        {
            DataRow r = table.NewRow();
            foreach (var (name, value) in row)
            {
                if (!table.Columns.Contains(name)) table.Columns.Add(name);
                // Strings are stored unquoted; other kinds keep their JSON text, so the number
                // 12.5 becomes "12.5".
                r[name] = value.ValueKind == JsonValueKind.String ? value.GetString() : value.ToString();
            }
            table.Rows.Add(r);
        }
        return table;
    }

    public static async Task Init()
    {
        using var response = await Client.GetAsync(Url("/api/init"));
        response.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Any non-success status throws here, a 404 included, unlike Get.
    /// </summary>
    public static async Task<Dictionary<string, string>> Auth(int pathId)
    {
        using var response = await Client.PostAsJsonAsync(Url("/api/auth"), new { user = UserName, password = Password, pathId });
        response.EnsureSuccessStatusCode();
        return (await response.Content.ReadFromJsonAsync<Dictionary<string, string>>())!;
    }

    public static async Task<int> GetPath(int pathId) => await Get<int>($"/api/path?pathId={pathId}&user={User}");

    public static async Task<string> GetLogoUrlAsync() => await Get<string>("/api/logo-url") ?? string.Empty;

    public static IWebProxy? GetProxy() => null;

    public static async Task<DataTable?> GetRecentNotifs()
    {
        // A 404 gives null rather than an empty table; otherwise the schema is fixed and typed, so
        // NtfId reads as long and CreatedDate as DateTime.
        var items = await Get<List<Notification>>($"/api/notifications/recent?user={User}");
        if (items == null) return null;
        var table = new DataTable();
        table.Columns.Add("NtfId", typeof(long));
        table.Columns.Add("Title");
        table.Columns.Add("TypeCode");
        table.Columns.Add("CreatedDate", typeof(DateTime));
        table.Columns.Add("IsPinToTop", typeof(int));
        table.Columns.Add("IsRead", typeof(int));
        foreach (var n in items) table.Rows.Add(n.NtfId, n.Title, n.TypeCode, n.CreatedDate, n.IsPinToTop, n.IsRead);
        return table;
    }

    public static async Task<(List<Notification>? items, int count)> FetchNotifications(string symbol, int days)
    {
        // A null symbol is sent empty; a 404 gives no items and an unread count of 0.
        var page = await Get<NotificationPage>($"/api/notifications?symbol={Uri.EscapeDataString(symbol ?? string.Empty)}&days={days}&user={User}");
        return (page?.Items, page?.Unread ?? 0);
    }

    public static Task<string?> GetNotificationContentAsync(long id) => Get<string>($"/api/notifications/{id}/content?user={User}");

    public static Task<Notification?> GetNotificationAsync(int id) => Get<Notification>($"/api/notifications/{id}?user={User}");

    public static async Task<int> GetRecordNotificationIdAsync(string recordCode) => await Get<int>($"/api/records/{Uri.EscapeDataString(recordCode)}/notification");

    /// <summary>
    /// Sends the stored captchaId, so GetCaptchaAsync must have run first.
    /// </summary>
    public static Task<ActRsl> ChangeUserPasswordAsync(string loginId, string applyId, string pwd, string newPsw, string reason, string captcha) =>
        Post("/api/account/user-password", new { loginId, applyId, pwd, newPsw, reason, captchaId, captcha });

    public static async Task<DataTable?> GetRecordAsync(string code) => Table(await Get<List<Dictionary<string, JsonElement>>>($"/api/records/{Uri.EscapeDataString(code)}"));

    public static Task<ActRsl> ActivateRecordAsync(string code) => Post($"/api/records/{Uri.EscapeDataString(code)}/activate", new { user = UserName });

    public static async Task<string> GetActiveRecordAsync() => await Get<string>($"/api/records/active?user={User}") ?? string.Empty;

    public static async Task<DataTable?> GetSubscribeInfoAsync() => Table(await Get<List<Dictionary<string, JsonElement>>>("/api/plans"));

    public static Task<ActRsl> CreateCryptoSubAsync(string subCode, string note, string amount, string email) =>
        Post("/api/orders", new { subCode, note, amount, email, user = UserName });

    public static Task<ActRsl> ActivateLicenceAsync(string licenseKey, string captcha) => Post("/api/licence/activate", new { licenseKey, captchaId, captcha });

    /// <summary>
    /// A non-success HTTP status throws from Post before the result is checked, leaving Password
    /// unchanged.
    /// </summary>
    public static async Task<ActRsl> ChangePasswordAsync(string oldPassword, string newPassword, string captcha)
    {
        ActRsl result = await Post("/api/account/password", new { user = UserName, oldPassword, newPassword, captchaId, captcha });
        // The next Auth signs in with the new password.
        if (result.C == RslCode.Success) Password = newPassword;
        return result;
    }

    public static Task<ActRsl> VerifyAsync(string account, string captcha) => Post("/api/account/verify", new { account, captchaId, captcha });

    public static async Task LogoutAsync()
    {
        using var response = await Client.PostAsJsonAsync(Url("/api/logout"), new { user = UserName });
        response.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Asks the server for a new captcha, keeps its id for the next call that sends one and returns its text.
    /// </summary>
    public static async Task<string> GetCaptchaAsync()
    {
        // A failing status throws here, and CaptchaWindow.ShowAsync shows the message in place of
        // the captcha; the stored id changes only after a successful read.
        var captcha = (await Get<Captcha>("/api/captcha"))!;
        captchaId = captcha.Id;
        return captcha.Text;
    }
}
