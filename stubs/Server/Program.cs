// Stand-in for the company server, which cannot be had: one JSON endpoint per ServerGateway call, the
// SignalR feed at /hub and the logo, all answered from data/ and the request (see ServerData.cs).
// Listens on http://127.0.0.1:5080 unless --urls (or ASPNETCORE_URLS) says otherwise.
using AlnoVio.Crypto.Shared;
using Microsoft.AspNetCore.SignalR;
using RPSoft.Framework.Shared;

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"])) builder.WebHost.UseUrls("http://127.0.0.1:5080");
builder.Services.AddSignalR();
builder.Services.AddSingleton<ServerData>();
var app = builder.Build();
var data = app.Services.GetRequiredService<ServerData>();
string Base(HttpRequest r) => $"{r.Scheme}://{r.Host}";
IResult Captcha(string? id, string? text, Func<ActRsl> then) => Results.Json(data.CheckCaptcha(id, text) ? then() : ServerData.Refuse("Wrong or expired captcha"));

app.MapHub<FeedHub>("/hub");

app.MapGet("/api/init", () => new { version = typeof(ServerData).Assembly.GetName().Version?.ToString() });
app.MapPost("/api/auth", (AuthReq q, HttpRequest r) =>
{
    if (data.FindUser(q.User)?.Password is not { } p || p != q.Password) return Results.Unauthorized();
    var map = Enumerable.Range(1, data.Listings.Max(l => l.CId)).ToDictionary(i => i.ToString(), i => $"{Base(r)}/api/store/{i}");
    map["hub"] = Base(r) + "/hub";
    return Results.Json(map);
});
app.MapGet("/api/store/{index:int}", (int index, int type) => data.Store(index, type));
app.MapPost("/api/publish", async (PublishReq q, IHubContext<FeedHub> hub) =>
{
    await hub.Clients.Group(q.Type.ToString()).SendAsync("Push", q.Index, q.Msg);
    return Results.Ok();
});
app.MapGet("/api/path", (int pathId, string? user) => data.FindUser(user)?.PathId ?? pathId);
app.MapGet("/api/logo-url", (HttpRequest r) => Results.Json(Base(r) + "/files/logo.png"));
app.MapGet("/files/logo.png", () => Results.File(Path.Combine(data.Dir, "logo.png"), "image/png"));
app.MapGet("/api/captcha", () => { var (id, text) = data.NewCaptcha(); return new { id, text }; });

app.MapGet("/api/notifications/recent", (string? user) => data.Recent(user));
app.MapGet("/api/notifications", (string? symbol, int? days, string? user) =>
{
    var items = data.Notifications(symbol, days ?? 1, user);
    return new { items, unread = items.Count(n => n.IsRead == 0) };
});
app.MapGet("/api/notifications/{id:long}/content", (long id, string? user) => data.Content(id, user) is { } html ? Results.Json(html) : Results.NotFound());
app.MapGet("/api/notifications/{id:long}", (long id, string? user) => data.GetNotification(id, user) is { } n ? Results.Json(n) : Results.NotFound());

app.MapGet("/api/records/active", (string? user) => Results.Json(data.ActiveRecord(user)));
app.MapGet("/api/records/{code}", (string code) => data.Record(code));
app.MapGet("/api/records/{code}/notification", (string code) => data.RecordNotification(code));
app.MapPost("/api/records/{code}/activate", (string code) => data.Activate(code));
app.MapGet("/api/plans", () => data.PlanRows());
app.MapPost("/api/orders", (OrderReq q) => data.Order(q.SubCode, q.Note, q.Amount, q.Email, q.User));

app.MapPost("/api/licence/activate", (LicenceReq q) => Captcha(q.CaptchaId, q.Captcha,
    () => ServerData.Refuse("Licence key " + q.LicenseKey + " cannot be activated: no licence service is available")));
app.MapPost("/api/account/password", (PwdReq q) => Captcha(q.CaptchaId, q.Captcha, () => ChangePassword(q.User, q.OldPassword, q.NewPassword)));
// The account's current password is pwd; applyId and reason are taken as given.
app.MapPost("/api/account/user-password", (UserPwdReq q) => Captcha(q.CaptchaId, q.Captcha, () => ChangePassword(q.LoginId, q.Pwd, q.NewPsw)));
app.MapPost("/api/account/verify", (VerifyReq q) => Captcha(q.CaptchaId, q.Captcha,
    () => data.Users.Values.Any(u => u.Name == q.Account?.ToLowerInvariant() || string.Equals(u.Email, q.Account, StringComparison.OrdinalIgnoreCase))
        ? ServerData.Ok() : ServerData.Refuse("Account " + q.Account + " does not exist")));
app.MapPost("/api/logout", () => Results.Ok());

app.Run();

ActRsl ChangePassword(string? user, string? oldPassword, string? newPassword)
{
    if (data.FindUser(user) is not { } u) return ServerData.Refuse("Unknown user " + user);
    if (u.Password != oldPassword) return ServerData.Refuse("The old password is wrong");
    if (string.IsNullOrEmpty(newPassword)) return ServerData.Refuse("The new password is empty");
    u.Password = newPassword;
    return ServerData.Ok();
}

record AuthReq(string? User, string? Password, int PathId);
record PublishReq(int Type, int Index, Msg Msg);
record OrderReq(string? SubCode, string? Note, string? Amount, string? Email, string? User);
record LicenceReq(string? LicenseKey, string? CaptchaId, string? Captcha);
record PwdReq(string? User, string? OldPassword, string? NewPassword, string? CaptchaId, string? Captcha);
record UserPwdReq(string? LoginId, string? ApplyId, string? Pwd, string? NewPsw, string? Reason, string? CaptchaId, string? Captcha);
record VerifyReq(string? Account, string? CaptchaId, string? Captcha);
