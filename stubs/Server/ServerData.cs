// Stand-in for the company server's database: loads data/*.json at start, turns relative times into
// keys and dates, and keeps users, captchas, orders and read marks in memory.
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json;
using AlnoVio.Crypto.Shared;
using RPSoft.Framework.Shared;
using RPSoft.Data;

public sealed record Listing(string Symbol, string Name, string Status, int CId, decimal StartPrice, decimal BaseVol, decimal[] Daily, decimal[] FiveMin);
public sealed record Market(int Days, int FiveMinSteps, List<Listing> Listings);
public sealed record Plan(string Code, string NameVi, string NameEn, int Days, decimal Price, int MaxServer);
public sealed record NotifSeed(long Id, string Symbol, string Title, string TypeCode, bool Pinned, double HoursAgo, string Content);
public sealed class User { public string Name { get; set; } = ""; public string Password { get; set; } = ""; public string Email { get; set; } = ""; public int PathId { get; set; } }
public sealed record Note(Notification N, string Symbol, string Content);
public sealed record Rec(string Code, string User, Plan Plan, int Quantity, string Note, string Email, DateTime Created, long NotifId, bool Paid);

public sealed class ServerData
{
    static readonly JsonSerializerOptions Opt = new(JsonSerializerDefaults.Web) { ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
    const string DateFmt = "yyyy-MM-dd HH:mm:ss";

    public readonly string Dir = Path.Combine(AppContext.BaseDirectory, "data");
    public readonly List<Listing> Listings;
    public readonly List<Plan> Plans;
    public readonly ConcurrentDictionary<string, User> Users;
    readonly Dictionary<string, List<HistInfo>> daily = new(), fiveMin = new();
    readonly ConcurrentDictionary<long, Note> notes = new();
    readonly ConcurrentDictionary<(string, long), bool> read = new();
    readonly ConcurrentDictionary<string, string> captchas = new();
    readonly ConcurrentDictionary<string, Rec> records = new();
    long nextNotif, nextRec;

    T Load<T>(string file) => JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(Dir, file)), Opt)!;

    public ServerData()
    {
        var market = Load<Market>("market.json");
        Listings = market.Listings;
        Plans = Load<List<Plan>>("plans.json");
        Users = new(Load<List<User>>("users.json").ToDictionary(u => u.Name));
        DateTime now = DateTime.UtcNow;
        long today = (long)(now.Date - DataParserHelper.D0).TotalDays, step = (long)(now - DataParserHelper.D0).TotalSeconds / 300;
        foreach (var l in Listings)
        {
            daily[l.Symbol] = Bars(l.StartPrice, l.BaseVol, l.Daily, market.Days, today);
            // The 5-minute series starts from the close two days back and runs to the current step.
            fiveMin[l.Symbol] = Bars(daily[l.Symbol][^3].ClosePx, l.BaseVol / 288, l.FiveMin, market.FiveMinSteps, step);
        }
        foreach (var s in Load<List<NotifSeed>>("notifications.json"))
            notes[s.Id] = new(new Notification { NtfId = s.Id, Title = s.Title, TypeCode = s.TypeCode, IsPinToTop = s.Pinned ? 1 : 0, CreatedDate = DateTime.Now.AddHours(-s.HoursAgo) }, s.Symbol, s.Content);
        nextNotif = notes.Keys.Max();
    }

    /// <summary>count bars ending at lastKey; each moves by the next percent of moves from the previous close.</summary>
    static List<HistInfo> Bars(decimal start, decimal baseVol, decimal[] moves, int count, long lastKey)
    {
        var list = new List<HistInfo>(count);
        decimal prev = start;
        for (int i = 0; i < count; i++)
        {
            decimal m = moves[i % moves.Length] / 100m, close = Math.Round(prev * (1 + m), 2), swing = Math.Abs(m) / 2 + 0.002m;
            decimal vol = Math.Round(baseVol * (1 + Math.Abs(m) * 20) * (1 + i % 7 / 20m), 3), buyVol = Math.Round(vol * (0.5m + m * 5), 3);
            list.Add(new HistInfo
            {
                TradingKey = lastKey - count + 1 + i, OpenPx = prev, ClosePx = close, RefPx = prev,
                HighPx = Math.Round(Math.Max(prev, close) * (1 + swing), 2), LowPx = Math.Round(Math.Min(prev, close) * (1 - swing), 2),
                Vol = vol, QuoteVol = Math.Round(vol * close, 2), BuyVol = buyVol, BuyQuoteVol = Math.Round(buyVol * close, 2),
                TradeCount = (long)(vol * 7 / (1 + close / 1000))
            });
            prev = close;
        }
        return list;
    }

    public static string Chain(List<HistInfo> bars) => string.Join('#', bars.Select((h, i) => h.Encode(i == 0 ? null! : bars[i - 1])));

    /// <summary>Store content: bars of the listings held by store cid (type 0/1), or every quote (type 2).</summary>
    public Dictionary<string, string> Store(int cid, int type) => type == (int)DataTypeEnum.Quote
        ? Listings.ToDictionary(l => l.Symbol, l => Quote(l).Encode())
        : Listings.Where(l => l.CId == cid).ToDictionary(l => l.Symbol, l => Chain((type == (int)DataTypeEnum.Daily ? daily : fiveMin)[l.Symbol]));

    QuoteInfo Quote(Listing l)
    {
        var d = daily[l.Symbol];
        HistInfo last = d[^1];
        decimal close = last.ClosePx;
        return new QuoteInfo
        {
            Symbol = l.Symbol, ClosePx = close, RefPx = d.Count > 1 ? d[^2].ClosePx : last.RefPx,
            OpenPx = last.OpenPx, HighPx = last.HighPx, LowPx = last.LowPx, Vol = last.Vol, QuoteVol = last.QuoteVol, TradeCount = last.TradeCount,
            BidPx = Math.Round(close * 0.9995m, 2), AskPx = Math.Round(close * 1.0005m, 2),
            BidVol = Math.Round(last.BuyVol / 1000, 3), AskVol = Math.Round((last.Vol - last.BuyVol) / 1000, 3), MatchedVol = fiveMin[l.Symbol][^1].Vol,
            StatusCode = l.Status, CId = l.CId, Name = l.Name
        };
    }

    public (string id, string text) NewCaptcha()
    {
        string id = Guid.NewGuid().ToString("N"), text = new string(Enumerable.Range(0, 5).Select(_ => "ABCDEFGHJKLMNPQRSTUVWXYZ23456789"[Random.Shared.Next(32)]).ToArray());
        captchas[id] = text;
        return (id, text);
    }

    /// <summary>A captcha id answers once; a wrong answer uses it up as well.</summary>
    public bool CheckCaptcha(string? id, string? text) => id != null && captchas.TryRemove(id, out var t) && string.Equals(t, text, StringComparison.OrdinalIgnoreCase);

    public User? FindUser(string? name) => name != null && Users.TryGetValue(name, out var u) ? u : null;

    Notification ForUser(Notification n, string? user) => new()
    {
        NtfId = n.NtfId, Title = n.Title, Username = n.Username, TypeCode = n.TypeCode, CreatedDate = n.CreatedDate,
        IsPinToTop = n.IsPinToTop, IsRead = read.ContainsKey((user ?? "", n.NtfId)) ? 1 : 0
    };

    IEnumerable<Note> Visible(string? user) => notes.Values.Where(x => x.N.Username == "" || x.N.Username == user)
        .OrderByDescending(x => x.N.IsPinToTop).ThenByDescending(x => x.N.CreatedDate);

    public List<Notification> Notifications(string? symbol, int days, string? user) => Visible(user)
        .Where(x => (string.IsNullOrEmpty(symbol) || x.Symbol == symbol) && x.N.CreatedDate >= DateTime.Now.AddDays(-days))
        .Select(x => ForUser(x.N, user)).ToList();

    public List<Notification> Recent(string? user, int count = 20) => Visible(user).Take(count).Select(x => ForUser(x.N, user)).ToList();

    public Notification? GetNotification(long id, string? user) => notes.TryGetValue(id, out var x) ? ForUser(x.N, user) : null;

    /// <summary>Reading the content marks the notification read for that user.</summary>
    public string? Content(long id, string? user)
    {
        if (!notes.TryGetValue(id, out var x)) return null;
        if (!string.IsNullOrEmpty(user)) read[(user, id)] = true;
        return x.Content;
    }

    static ActRsl Rsl(bool ok, string d = "") => new() { C = ok ? RslCode.Success : RslCode.Failed, D = d };
    public static ActRsl Refuse(string d) => Rsl(false, d);
    public static ActRsl Ok(string d = "") => Rsl(true, d);

    /// <summary>Creates an unpaid record for plan subCode and a notification telling the user how to pay.</summary>
    public ActRsl Order(string? subCode, string? note, string? amount, string? email, string? user)
    {
        Plan? plan = Plans.FirstOrDefault(p => p.Code == subCode);
        if (plan == null) return Refuse("Unknown plan " + subCode);
        if (FindUser(user) == null) return Refuse("Unknown user " + user);
        if (!int.TryParse(amount, out int qty) || qty < 1) return Refuse("Quantity must be a whole number of at least 1");
        var now = DateTime.Now;
        string code = now.ToString("yyMMdd", CultureInfo.InvariantCulture) + Interlocked.Increment(ref nextRec).ToString("D4", CultureInfo.InvariantCulture);
        long nid = Interlocked.Increment(ref nextNotif);
        decimal total = plan.Price * qty;
        notes[nid] = new(new Notification { NtfId = nid, Title = $"Order {code} awaits payment", Username = user!, TypeCode = "Billing", CreatedDate = now }, "",
            $"<div class=\"layui-card\"><div class=\"layui-card-header\">Order {code}</div><div class=\"layui-card-body\"><p>{plan.NameEn} x {qty}: {total.ToString(CultureInfo.InvariantCulture)} due. The order is activated once payment is received.</p></div></div>");
        records[code] = new(code, user!, plan, qty, note ?? "", email ?? "", now, nid, false);
        return Ok(code);
    }

    /// <summary>The record as one row whose columns are named by the program's LabelCache ids.</summary>
    public List<Dictionary<string, string>> Record(string code)
    {
        if (!records.TryGetValue(code, out var r)) return [];
        string Inv(decimal v) => v.ToString(CultureInfo.InvariantCulture);
        return [new()
        {
            ["1127889646"] = r.Plan.Code, ["1127890176"] = r.Code, ["1127890195"] = r.Plan.NameVi, ["1127890208"] = r.Plan.NameEn,
            ["1127890226"] = r.Paid ? "Active" : "Unpaid", ["1127890249"] = r.Quantity.ToString(CultureInfo.InvariantCulture),
            ["1127890264"] = Inv(r.Plan.Price), ["1127890282"] = Inv(r.Plan.Price * r.Quantity),
            ["1127890304"] = r.Created.ToString(DateFmt, CultureInfo.InvariantCulture), ["1127890324"] = r.Created.ToString(DateFmt, CultureInfo.InvariantCulture),
            ["1127890345"] = r.Paid ? r.Created.AddDays(r.Plan.Days * r.Quantity).ToString(DateFmt, CultureInfo.InvariantCulture) : "", ["1127890370"] = r.Note
        }];
    }

    public long RecordNotification(string code) => records.TryGetValue(code, out var r) ? r.NotifId : 0;

    /// <summary>Billing stand-in: no payment ever arrives, so an unpaid record cannot be activated.</summary>
    public ActRsl Activate(string code) => !records.TryGetValue(code, out var r) ? Refuse("Record " + code + " not found")
        : r.Paid ? Ok(code) : Refuse("Record " + code + " is unpaid; it can be activated once payment is received");

    /// <summary>The user's newest record that has not run out (unpaid ones included, so they can be activated later).</summary>
    public string ActiveRecord(string? user) => records.Values.Where(r => r.User == user && (!r.Paid || r.Created.AddDays(r.Plan.Days * r.Quantity) > DateTime.Now))
        .OrderByDescending(r => r.Created).Select(r => r.Code).FirstOrDefault() ?? "";

    public List<Dictionary<string, string>> PlanRows() => Plans.Select(p => new Dictionary<string, string>
    {
        ["1127927819"] = p.Code, ["1127927725"] = p.Days.ToString(CultureInfo.InvariantCulture), ["1127926447"] = p.Price.ToString(CultureInfo.InvariantCulture)
    }).ToList();
}
