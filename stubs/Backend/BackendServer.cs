// Stand-in for the game's two servers, which can't be had here: the Laravel API (guest and social
// login, the account and wallet, the entry fee table) and the Nakama server (custom
// authentication, the socket, the matchmaker that takes entry fees and hands out signed match
// tickets). Accounts live in memory. Options: --api-port 8000 --nakama-port 7350
// --server-key defaultkey --coins 200 --ticket-secret local-match-secret --match-host 127.0.0.1
// --match-port 7777.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

public class BackendServer
{
    private static readonly JsonSerializerOptions Snake = new() { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower };
    private static readonly Dictionary<string, long> Fees = new() { ["1v1"] = 50, ["2v2"] = 100, ["5v5"] = 250 };
    private static readonly string[] Providers = { "google_play", "apple", "facebook" };

    public int ApiPort, NakamaPort, MatchPort = 7777;
    public long Coins = 200;
    public string ServerKey = "defaultkey", TicketSecret = "local-match-secret", MatchHost = "127.0.0.1";

    private readonly Dictionary<string, Account> _accounts = new();
    private readonly Dictionary<string, List<Player>> _forming = new();
    private readonly HttpListener _api = new(), _nakama = new();

    private class Account { public long Id, Coins; public string Username, Token, CustomId; public bool IsGuest; }
    private class Player { public Account Account; public WebSocket Socket; public string Ticket; }

    public static void Main(string[] args)
    {
        var server = new BackendServer { ApiPort = 8000, NakamaPort = 7350 };
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            string v = args[i + 1];
            switch (args[i])
            {
                case "--api-port": server.ApiPort = int.Parse(v); break;
                case "--nakama-port": server.NakamaPort = int.Parse(v); break;
                case "--server-key": server.ServerKey = v; break;
                case "--coins": server.Coins = long.Parse(v); break;
                case "--ticket-secret": server.TicketSecret = v; break;
                case "--match-host": server.MatchHost = v; break;
                case "--match-port": server.MatchPort = int.Parse(v); break;
            }
        }
        server.Start();
        Console.WriteLine($"Stand-in Laravel API on 127.0.0.1:{server.ApiPort}/api, Nakama on 127.0.0.1:{server.NakamaPort}");
        Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>Starts both listeners; a port of 0 takes a free one.</summary>
    public void Start()
    {
        if (ApiPort == 0) ApiPort = FreePort();
        if (NakamaPort == 0) NakamaPort = FreePort();
        Listen(_api, ApiPort, Api);
        Listen(_nakama, NakamaPort, Nakama);
    }

    private static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    private static void Listen(HttpListener listener, int port, Func<HttpListenerContext, Task> handle)
    {
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        Task.Run(async () =>
        {
            while (listener.IsListening) { var ctx = await listener.GetContextAsync(); _ = Task.Run(() => handle(ctx)); }
        });
    }

    // -- Laravel ----------------------------------------------------------

    private async Task Api(HttpListenerContext ctx)
    {
        string path = ctx.Request.Url.AbsolutePath;
        JsonNode body = ctx.Request.HasEntityBody ? JsonNode.Parse(await new StreamReader(ctx.Request.InputStream).ReadToEndAsync()) : null;
        lock (_accounts)
        {
            if (path == "/api/auth/guest")
            {
                string deviceId = (string)body?["device_id"];
                if (string.IsNullOrWhiteSpace(deviceId)) Invalid(ctx, "device_id", "The device id field is required.");
                else Reply(ctx, 200, Auth(AccountFor("guest:" + deviceId, "Guest-" + deviceId.Substring(0, Math.Min(6, deviceId.Length)), true)));
            }
            else if (path == "/api/auth/social")
            {
                string provider = (string)body?["provider"], token = (string)body?["token"];
                if (!Providers.Contains(provider)) Invalid(ctx, "provider", "The selected provider is invalid.");
                else if (string.IsNullOrWhiteSpace(token)) Invalid(ctx, "token", "The token field is required.");
                else Reply(ctx, 200, Auth(AccountFor(provider + ":" + token, token, false)));
            }
            else if (path == "/api/me")
            {
                string bearer = ctx.Request.Headers["Authorization"]?.Replace("Bearer ", "");
                Account a = _accounts.Values.FirstOrDefault(x => x.Token == bearer);
                if (a == null) Reply(ctx, 401, new { message = "Unauthenticated." });
                else Reply(ctx, 200, new { user = User(a), wallet = new { coins = a.Coins, diamonds = 0 }, stats = new { }, progression = new { } });
            }
            else if (path == "/api/match/fees") Reply(ctx, 200, new { fees = Fees });
            else Reply(ctx, 404, new { message = "Not found." });
        }
    }

    private Account AccountFor(string key, string username, bool guest)
    {
        if (!_accounts.TryGetValue(key, out Account a))
            _accounts[key] = a = new Account
            {
                Id = _accounts.Count + 1, Coins = Coins, Username = username, IsGuest = guest,
                Token = Guid.NewGuid().ToString("N"), CustomId = Guid.NewGuid().ToString(),
            };
        return a;
    }

    private static object User(Account a) => new { id = a.Id, username = a.Username, is_guest = a.IsGuest };
    private static object Auth(Account a) => new { token = a.Token, nakama_custom_id = a.CustomId, user = User(a) };

    private static void Invalid(HttpListenerContext ctx, string field, string message) =>
        Reply(ctx, 422, new { message, errors = new Dictionary<string, string[]> { [field] = new[] { message } } });

    private static void Reply(HttpListenerContext ctx, int status, object body)
    {
        byte[] bytes = JsonSerializer.SerializeToUtf8Bytes(body, Snake);
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = "application/json";
        ctx.Response.OutputStream.Write(bytes);
        ctx.Response.Close();
    }

    // -- Nakama -----------------------------------------------------------

    private async Task Nakama(HttpListenerContext ctx)
    {
        string path = ctx.Request.Url.AbsolutePath;
        if (path == "/v2/account/authenticate/custom")
        {
            string basic = Convert.ToBase64String(Encoding.UTF8.GetBytes(ServerKey + ":"));
            string id = (string)JsonNode.Parse(await new StreamReader(ctx.Request.InputStream).ReadToEndAsync())?["id"];
            Account a;
            lock (_accounts) a = _accounts.Values.FirstOrDefault(x => x.CustomId == id);
            // Nakama's custom authentication normally creates an account for an unknown id; this
            // stub answers 401 unless a login on its Laravel side has already made the account.
            if (ctx.Request.Headers["Authorization"] != "Basic " + basic || a == null)
                Reply(ctx, 401, new { error = "Unauthenticated", code = 16, message = "Unauthenticated" });
            else
                Reply(ctx, 200, new { token = Jwt(a), refresh_token = Jwt(a), created = false });
        }
        else if (path == "/ws" && ctx.Request.IsWebSocketRequest)
        {
            Account a;
            lock (_accounts) a = _accounts.Values.FirstOrDefault(x => Jwt(x) == ctx.Request.QueryString["token"]);
            if (a == null) { Reply(ctx, 401, new { message = "Unauthenticated" }); return; }
            WebSocket ws = (await ctx.AcceptWebSocketAsync(null)).WebSocket;
            await Socket(a, ws);
        }
        else Reply(ctx, 404, new { message = "Not found." });
    }

    /// <summary>A token shaped as Nakama's JWT (uid, usn, exp), signed with the server key.</summary>
    private string Jwt(Account a)
    {
        string Part(object o) => Convert.ToBase64String(JsonSerializer.SerializeToUtf8Bytes(o)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        string unsigned = Part(new { alg = "HS256", typ = "JWT" }) + "." + Part(new { uid = a.CustomId, usn = a.Username, exp = 4102444800 });
        using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(ServerKey));
        return unsigned + "." + Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(unsigned))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }

    private async Task Socket(Account account, WebSocket ws)
    {
        var buffer = new byte[16384];
        var me = new Player { Account = account, Socket = ws };
        try
        {
            while (ws.State == WebSocketState.Open)
            {
                var text = new StringBuilder();
                WebSocketReceiveResult r;
                do
                {
                    r = await ws.ReceiveAsync(buffer, CancellationToken.None);
                    text.Append(Encoding.UTF8.GetString(buffer, 0, r.Count));
                } while (!r.EndOfMessage);
                if (r.MessageType == WebSocketMessageType.Close) break;

                JsonNode envelope = JsonNode.Parse(text.ToString());
                string cid = (string)envelope["cid"];
                lock (_forming)
                {
                    if (envelope["matchmaker_add"] is JsonNode add)
                    {
                        me.Ticket = Guid.NewGuid().ToString();
                        Send(me, new { cid, matchmaker_ticket = new { ticket = me.Ticket } });
                        // The stub groups players only by the mode property and min_count and
                        // ignores the query and max_count, whereas Nakama's matchmaker evaluates
                        // the query and may match any count between minimum and maximum.
                        Join(me, (string)add["string_properties"]?["mode"] + "/" + (int)add["min_count"], (int)add["min_count"]);
                    }
                    else
                    {
                        if (envelope["matchmaker_remove"] != null) Leave(me);
                        // Any other request carrying a cid gets back only an empty envelope with
                        // that cid, whatever it asked for.
                        if (cid != null) Send(me, new { cid });
                    }
                }
            }
        }
        catch (Exception e) when (e is WebSocketException || e is IOException) { }
        lock (_forming) Leave(me);
    }

    /// <summary>Adds a player to its mode's forming match; a full match is charged and assigned.</summary>
    private void Join(Player player, string queue, int count)
    {
        if (!_forming.TryGetValue(queue, out List<Player> players)) _forming[queue] = players = new List<Player>();
        players.Add(player);
        string mode = queue.Split('/')[0];
        SendRoster(mode, players);
        if (players.Count < count) return;

        _forming.Remove(queue);
        long fee = Fees.GetValueOrDefault(mode);
        Player broke;
        lock (_accounts)
        {
            broke = players.FirstOrDefault(p => p.Account.Coins < fee);
            if (broke == null) players.ForEach(p => p.Account.Coins -= fee);
        }
        string matchId = Guid.NewGuid().ToString();
        for (int i = 0; i < players.Count; i++)
        {
            object content = broke != null
                ? new { reason = $"{broke.Account.Username} cannot pay the {fee} coin entry fee." }
                : new { host = MatchHost, port = MatchPort, ticket = Ticket(players[i].Account.Username, i % 2), team = i % 2, slot = i / 2, mode, scene = "Arena", matchId };
            Notify(players[i], broke != null ? "match_cancelled" : "match_assignment", content);
        }
    }

    private void Leave(Player player)
    {
        foreach (var (queue, players) in _forming.ToArray())
            if (players.Remove(player)) SendRoster(queue.Split('/')[0], players);
    }

    private void SendRoster(string mode, List<Player> players)
    {
        var roster = new
        {
            mode,
            players = players.Select((p, i) => new { userId = p.Account.CustomId, username = p.Account.Username, team = i % 2, slot = i / 2, joined = true }),
        };
        players.ForEach(p => Notify(p, "match_roster", roster));
    }

    public string Ticket(string username, int team)
    {
        string payload = Convert.ToBase64String(JsonSerializer.SerializeToUtf8Bytes(new { username, team }));
        using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(TicketSecret));
        return payload + "." + Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(payload)));
    }

    private static void Notify(Player player, string subject, object content) => Send(player, new
    {
        notifications = new
        {
            notifications = new[]
            {
                new { id = Guid.NewGuid().ToString(), subject, content = JsonSerializer.Serialize(content), code = 1, create_time = DateTime.UtcNow.ToString("o") },
            },
        },
    });

    private static void Send(Player player, object envelope)
    {
        lock (player)
        {
            if (player.Socket.State != WebSocketState.Open) return;
            player.Socket.SendAsync(JsonSerializer.SerializeToUtf8Bytes(envelope), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
        }
    }
}
