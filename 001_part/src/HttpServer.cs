using System.Net;
using System.Text;
using AlnoVio.Crypto.Shared;
using RPSoft.Utils;

namespace BackEnd;

// Routes (GET, http://127.0.0.1:{port}/, plain text answers, 400 for a bad argument, 404 otherwise):
//   /data?type=T&symbol=S[&index=I][&from=K1][&to=K2]
//       records of symbol S (T = 0 daily, 1 five-minute) with K1 <= key <= K2 (default: all), as
//       '#'-joined HistInfo text (first absolute, later ones delta from the previous); index is
//       the store (CId), by default the one the symbol's quote names
//   /last?type=T&symbol=S      the symbol's last record key, -1 when none
//   /counts?type=T             one "symbol|count" per symbol of every store, '#'-joined
//   /quotes[?symbol=S]         the quotes (all, or the symbol's), '#'-joined QuoteInfo text

/// <summary>
/// Serves the market data to local programs on the settings' port.
/// </summary>
internal static class HttpServer
{
    static HttpListener? listener;
    static Task? loop;

    public static void Start()
    {
        if (listener != null) return;

        var http = new HttpListener();
        http.Prefixes.Add("http://127.0.0.1:" + DataFolderPicker.GetPort() + "/");
        try
        {
            http.Start();
        }
        catch (HttpListenerException ex)
        {
            // A port that is taken leaves the server off; the program goes on without it.
            Log.Write(LogType.Error, "HttpServer: port " + DataFolderPicker.GetPort() + ": " + ex.Message);
            http.Close();
            return;
        }
        listener = http;
        loop = Task.Run(() => ListenAsync(http));
    }

    public static async Task StopAsync()
    {
        var http = listener;
        var running = loop;
        listener = null;
        loop = null;
        if (http == null) return;

        http.Close();
        if (running != null) await running;
    }

    public static async Task RestartAsync()
    {
        await StopAsync();
        Start();
    }

    static async Task ListenAsync(HttpListener http)
    {
        while (http.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await http.GetContextAsync();
            }
            catch (Exception)
            {
                // Close() ends the wait with an exception.
                return;
            }

            _ = Task.Run(() => AnswerAsync(context));
        }
    }

    static async Task AnswerAsync(HttpListenerContext context)
    {
        var status = 200;
        string text;
        try
        {
            (status, text) = await RouteAsync(context.Request);
        }
        catch (Exception ex)
        {
            Log.Write(LogType.Error, "HttpServer: " + ex.Message);
            (status, text) = (500, ex.Message);
        }

        try
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        }
        catch (Exception ex)
        {
            Log.Write(LogType.Warning, "HttpServer: " + ex.Message);
        }
    }

    static async Task<(int, string)> RouteAsync(HttpListenerRequest request)
    {
        if (request.HttpMethod != "GET") return (404, string.Empty);

        var query = request.QueryString;
        var symbol = query["symbol"];
        switch (request.Url?.AbsolutePath.TrimEnd('/'))
        {
            case "/data":
            {
                if (!TryGetHistoryType(query["type"], out var type) || string.IsNullOrEmpty(symbol)) return (400, string.Empty);

                int index;
                if (query["index"] != null)
                {
                    if (!int.TryParse(query["index"], out index)) return (400, string.Empty);
                }
                else if (MarketDataSync.Quotes.TryGetValue(symbol, out var quote))
                {
                    index = (int)quote.CId;
                }
                else
                {
                    return (404, string.Empty);
                }

                var manager = MarketDataSync.GetManager(type);
                if (index < 1 || index > manager.GetWorkers().Count) return (404, string.Empty);

                long from = long.MinValue, to = long.MaxValue;
                if ((query["from"] != null && !long.TryParse(query["from"], out from))
                    || (query["to"] != null && !long.TryParse(query["to"], out to)))
                {
                    return (400, string.Empty);
                }

                return (200, await manager.FetchValue(index, symbol, from, to));
            }
            case "/last":
            {
                if (!TryGetHistoryType(query["type"], out var type) || string.IsNullOrEmpty(symbol)) return (400, string.Empty);

                return (200, (await MarketDataSync.GetManager(type).GetLastKey(symbol)).ToString());
            }
            case "/counts":
            {
                if (!TryGetHistoryType(query["type"], out var type)) return (400, string.Empty);

                var counts = await MarketDataSync.GetManager(type).CollectCounts();
                return (200, string.Join("#", counts.Select(x => x.Item1 + "|" + x.Item2)));
            }
            case "/quotes":
            {
                var quotes = await MarketDataSync.GetQuotesAsync(symbol);
                return (200, string.Join("#", quotes.Select(x => x.Encode())));
            }
        }

        return (404, string.Empty);
    }

    static bool TryGetHistoryType(string? text, out DataTypeEnum type)
    {
        type = DataTypeEnum.Daily;
        if (!int.TryParse(text, out var value) || (value != (int)DataTypeEnum.Daily && value != (int)DataTypeEnum.Monthly)) return false;

        type = (DataTypeEnum)value;
        return true;
    }
}
