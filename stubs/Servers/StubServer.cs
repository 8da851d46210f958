// Stand-in for the maker's servers: the CDN (configs, images, bundles, music, APK), the lobby service
// (MobileLobby/ServiceStatus, Login, GameLogin), the wallet service (GetWithdrawalBank, Register) and the
// web lobby and web game pages, all on 127.0.0.1. Accounts, tokens and tickets are kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace StubServers
{
    public sealed class StubServer : IDisposable
    {
        private const string ConfigPath = "/web/lobby/core/common/configs/";

        private readonly string dataDir = Path.Combine(AppContext.BaseDirectory, "data");
        private readonly object gate = new object();
        private readonly Dictionary<string, string> passwords = new Dictionary<string, string>();   // login id -> password
        private readonly HashSet<string> expired = new HashSet<string>();                          // login ids whose tokens are refused
        private readonly Dictionary<string, string> tokens = new Dictionary<string, string>();   // token -> login id
        private readonly Dictionary<string, string> tickets = new Dictionary<string, string>();  // ticket -> login id
        private readonly HashSet<string> games = new HashSet<string>();
        private readonly HashSet<string> bankIds = new HashSet<string>();
        private HttpListener listener;
        private string serverConfig;
        private bool serviceMaintenance;

        public int HttpPort { get; private set; }
        public int FishPort { get; private set; }
        public string BaseUrl { get; private set; }
        public string HostsSetting { get; private set; }
        public FishServer Fish { get; private set; }

        public static StubServer Start(int httpPort = 0, int fishPort = 0, string serverConfig = "server-config.json")
        {
            var server = new StubServer();
            server.serverConfig = serverConfig;
            server.LoadData();
            server.Listen(httpPort);
            server.Fish = FishServer.Start(fishPort, server.TicketPlayer);
            server.FishPort = server.Fish.Port;
            var hosts = new List<string>();
            foreach (var host in new[] { "cdn.lobby.example", "tcdn.lobby.example", "uat.lobby-service.example", "prod.lobby-service.example" })
            {
                hosts.Add(host + "=127.0.0.1:" + server.HttpPort);
            }
            if (server.FishPort != 0)
            {
                hosts.Add("game-server.example=127.0.0.1:" + server.FishPort);
                hosts.Add("172.18.9.24=127.0.0.1:" + server.FishPort);
            }
            server.HostsSetting = string.Join(";", hosts);
            return server;
        }

        // The login id a GameLogin ticket was issued to, or null.
        public string TicketPlayer(string ticket)
        {
            lock (gate)
            {
                return ticket != null && tickets.TryGetValue(ticket, out var id) ? id : null;
            }
        }

        public void Dispose()
        {
            listener?.Close();
            listener = null;
            Fish?.Dispose();
        }

        private void LoadData()
        {
            foreach (var account in JsonDocument.Parse(Read("accounts.json")).RootElement.EnumerateArray())
            {
                string id = account.GetProperty("LoginId").GetString();
                passwords[id] = account.GetProperty("Password").GetString();
                if (account.TryGetProperty("SessionExpired", out var expiredFlag) && expiredFlag.GetBoolean())
                {
                    expired.Add(id);
                }
            }
            foreach (var game in JsonDocument.Parse(Read("arcade-game-data.json")).RootElement.GetProperty("Games").EnumerateArray())
            {
                if (bool.Parse(game.GetProperty("IsAvailable").GetString()))
                {
                    games.Add(game.GetProperty("ID").ToString());
                }
            }
            foreach (var bank in JsonDocument.Parse(Read("withdrawal-banks.json")).RootElement.GetProperty("Bank").EnumerateArray())
            {
                bankIds.Add(bank.GetProperty("Id").GetString());
            }
            // A config name with no data file is answered 404, as a CDN answers a missing file.
            var config = JsonDocument.Parse(File.Exists(Path.Combine(dataDir, serverConfig)) ? Read(serverConfig) : "{}").RootElement;
            serviceMaintenance = config.TryGetProperty("StubServiceMaintenance", out var flag) && flag.GetBoolean();
        }

        private void Listen(int port)
        {
            for (int attempt = 0; ; attempt++)
            {
                int tryPort = port != 0 ? port : FreePort();
                var candidate = new HttpListener();
                candidate.Prefixes.Add("http://127.0.0.1:" + tryPort + "/");
                try
                {
                    candidate.Start();
                }
                catch (HttpListenerException) when (port == 0 && attempt < 5)
                {
                    candidate.Close();
                    continue;
                }
                listener = candidate;
                HttpPort = tryPort;
                BaseUrl = "http://127.0.0.1:" + tryPort + "/";
                break;
            }
            Task.Run(AcceptLoop);
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task AcceptLoop()
        {
            var current = listener;
            while (current.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await current.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                Route(context);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[StubServer] " + context.Request.Url + ": " + e);
                try
                {
                    Reply(context, 500, "text/plain", Encoding.UTF8.GetBytes("stub server error"));
                }
                catch (Exception)
                {
                }
            }
        }

        private void Route(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            string name = Path.GetFileName(path);
            switch (path)
            {
                case "/MobileLobby/ServiceStatus":
                    Json(context, new { IsMaintenance = serviceMaintenance ? "true" : "false", Status = 200, Ts = (int)Now() });
                    return;
                case "/MobileLobby/Login":
                    Login(context, Body(context));
                    return;
                case "/MobileLobby/GameLogin":
                    GameLogin(context, Body(context));
                    return;
                case "/Wallet/GetWithdrawalBank":
                    Reply(context, 200, "application/json", Encoding.UTF8.GetBytes(Read("withdrawal-banks.json")));
                    return;
                case "/Wallet/Register":
                    Register(context, Body(context));
                    return;
                case "/web/lobby/index.html":
                    Reply(context, 200, "text/html; charset=utf-8", Encoding.UTF8.GetBytes(Read("lobby.html")));
                    return;
                case "/web/game/index.html":
                    Reply(context, 200, "text/html; charset=utf-8", Encoding.UTF8.GetBytes(Read("game.html")));
                    return;
            }
            if (path.StartsWith(ConfigPath) && (name.StartsWith("server-config") || name == "arcade-game-data.json" || name == "lobby-error.json"))
            {
                string file = name == "server-config.json" ? serverConfig : name;
                if (File.Exists(Path.Combine(dataDir, file)))
                {
                    Reply(context, 200, "application/json", Encoding.UTF8.GetBytes(Read(file)));
                    return;
                }
            }
            else if (path.StartsWith("/assets/") && name == "bg.jpg")
            {
                ReplyFile(context, "bg.jpg", "image/jpeg");
                return;
            }
            else if (path.StartsWith("/bgm/") && File.Exists(Path.Combine(dataDir, "bgm", name)))
            {
                ReplyFile(context, Path.Combine("bgm", name), "audio/mpeg");
                return;
            }
            else if (path.StartsWith("/bundles/") && File.Exists(Path.Combine(dataDir, "bundles", name)))
            {
                ReplyFile(context, Path.Combine("bundles", name), "application/octet-stream");
                return;
            }
            else if (path.StartsWith("/download/") && name.EndsWith(".apk"))
            {
                ReplyFile(context, "app.apk", "application/vnd.android.package-archive");
                return;
            }
            Reply(context, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
        }

        private void Login(HttpListenerContext context, JsonElement body)
        {
            string id = Field(body, "LoginId");
            string password = Field(body, "Password");
            string token = null;
            lock (gate)
            {
                if (id != null && passwords.TryGetValue(id, out var known) && known == password)
                {
                    token = Guid.NewGuid().ToString("N");
                    tokens[token] = id;
                }
            }
            if (token == null)
            {
                Json(context, new { Token = "", Url = "", Status = 4001, Ts = Now().ToString() });
                return;
            }
            Json(context, new { Token = token, Url = BaseUrl + "web/lobby/index.html?token=" + token, Status = 200, Ts = Now().ToString() });
        }

        // TargetPlatform comes as a string (ObvoFen) or a number (SampleP8Lobby); it is not checked.
        private void GameLogin(HttpListenerContext context, JsonElement body)
        {
            string token = Field(body, "Token");
            string game = Field(body, "Game");
            string ticket = null;
            int status;
            lock (gate)
            {
                if (token == null || !tokens.TryGetValue(token, out var id) || expired.Contains(id))
                {
                    status = 4000;
                }
                else if (game == null || !games.Contains(game))
                {
                    status = 4002;
                }
                else
                {
                    ticket = Guid.NewGuid().ToString("N");
                    tickets[ticket] = id;
                    status = 200;
                }
            }
            Json(context, new { GameTicket = ticket ?? "", GameUrl = "", Status = status, Ts = Now().ToString() });
        }

        private void Register(HttpListenerContext context, JsonElement body)
        {
            string id = Field(body, "LoginId");
            string password = Field(body, "Password");
            int status;
            lock (gate)
            {
                if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(password))
                {
                    status = 500;
                }
                else if (passwords.ContainsKey(id))
                {
                    status = 8005;
                }
                else if (!bankIds.Contains(Field(body, "BankId") ?? ""))
                {
                    status = 8001;
                }
                else
                {
                    passwords[id] = password;
                    status = 200;
                }
            }
            Json(context, new { Status = status, Description = status == 200 ? "OK" : "Error " + status });
        }

        private static JsonElement Body(HttpListenerContext context)
        {
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                string text = reader.ReadToEnd();
                try
                {
                    return JsonDocument.Parse(string.IsNullOrWhiteSpace(text) ? "{}" : text).RootElement;
                }
                catch (JsonException)
                {
                    return JsonDocument.Parse("{}").RootElement;
                }
            }
        }

        private static string Field(JsonElement body, string name)
        {
            if (body.ValueKind != JsonValueKind.Object || !body.TryGetProperty(name, out var value) || value.ValueKind == JsonValueKind.Null)
            {
                return null;
            }
            return value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
        }

        private static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        // Data files are text with a {base} placeholder for this server's URL.
        private string Read(string file)
        {
            return File.ReadAllText(Path.Combine(dataDir, file)).Replace("{base}", BaseUrl);
        }

        private void Json(HttpListenerContext context, object value)
        {
            Reply(context, 200, "application/json; charset=utf-8", JsonSerializer.SerializeToUtf8Bytes(value));
        }

        private void ReplyFile(HttpListenerContext context, string file, string contentType)
        {
            Reply(context, 200, contentType, File.ReadAllBytes(Path.Combine(dataDir, file)));
        }

        private static void Reply(HttpListenerContext context, int status, string contentType, byte[] body)
        {
            var response = context.Response;
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            if (context.Request.HttpMethod != "HEAD")
            {
                response.OutputStream.Write(body, 0, body.Length);
            }
            response.Close();
        }
    }
}
