// A stand-in for the game's backend server (not the real server): loopback HTTP, transport and the API for tests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace BackendStandIn
{
    /// <summary>
    /// Answers the game's backend calls on http://127.0.0.1:PORT/ from state kept in memory. Bodies travel
    /// the way the client sends them: text, UTF-8, Base64, then the game's LZW. Paths under /admin/ are
    /// plain (not encoded) requests for runs and tests.
    /// </summary>
    public sealed partial class BackendServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Thread loop;
        private readonly object gate = new object();

        /// <summary>Port 0 picks a free loopback port.</summary>
        public BackendServer(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            current = NewLeague();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            loop = new Thread(Accept) { IsBackground = true, Name = "backend stand-in" };
            loop.Start();
        }

        public int Port { get; }

        /// <summary>The address to give the client as its backend URL.</summary>
        public string Url => "http://127.0.0.1:" + Port + "/rest.php";

        /// <summary>Where one line per request goes; null silences it.</summary>
        public TextWriter Log { get; set; } = Console.Out;

        public void Dispose()
        {
            try
            {
                listener.Close();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        // ---- read and seed access for tests ----

        /// <summary>Queues a client message for a player; it rides on that player's answers until acknowledged.</summary>
        public int QueueMessage(int playerId, string type, string value)
        {
            lock (gate)
            {
                if (!players.TryGetValue(playerId, out var player))
                {
                    throw new ArgumentException("unknown player " + playerId);
                }
                var message = new Message { Id = nextMessage++, Type = type, Value = value ?? string.Empty };
                player.Messages.Add(message);
                if (type == "NAME_RESET")
                {
                    player.Name = message.Value;
                }
                Log?.WriteLine("[backend] admin: message " + message.Id + " " + type + " " + message.Value + " queued for player " + playerId);
                return message.Id;
            }
        }

        /// <summary>Ends the current league now (it becomes the last league) and returns the new league's id.</summary>
        public string StartNewLeague()
        {
            lock (gate)
            {
                last = current;
                current = NewLeague();
                Log?.WriteLine("[backend] admin: league " + last.Id + " ended, league " + current.Id + " started");
                return current.Id;
            }
        }

        /// <summary>Adds a player without a device (for filling the lists); returns the player id.</summary>
        public int AddPlayer(string name, int leagueScore, int allTimeScore)
        {
            lock (gate)
            {
                var player = NewPlayer();
                player.Name = name;
                player.AllTime = allTimeScore;
                current.Scores[player.Id] = leagueScore;
                return player.Id;
            }
        }

        public string CurrentLeagueId
        {
            get { lock (gate) { return current.Id; } }
        }

        public string GetName(int playerId) => Read(playerId, p => p.Name);

        public Dictionary<string, string> GetStore(int playerId) => Read(playerId, p => new Dictionary<string, string>(p.Store));

        public List<int> PendingMessages(int playerId) => Read(playerId, p => p.Messages.Select(m => m.Id).ToList());

        public int LeagueScore(int playerId) => Read(playerId, p => current.Scores.TryGetValue(p.Id, out var s) ? s : 0);

        public int AllTimeScore(int playerId) => Read(playerId, p => p.AllTime);

        public string CouponCode(int playerId) => Read(playerId, p => p.Coupon?.Code);

        public List<string> ValidatedTransactions
        {
            get { lock (gate) { return transactions.ToList(); } }
        }

        /// <summary>"method player" per request served, oldest first.</summary>
        public List<string> Requests
        {
            get { lock (gate) { return requests.ToList(); } }
        }

        private T Read<T>(int playerId, Func<Player, T> read)
        {
            lock (gate)
            {
                return players.TryGetValue(playerId, out var player) ? read(player) : default(T);
            }
        }

        // ---- HTTP and transport ----

        private void Accept()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            try
            {
                var input = new MemoryStream();
                context.Request.InputStream.CopyTo(input);
                var path = context.Request.Url.AbsolutePath;
                if (path.StartsWith("/admin/"))
                {
                    var status = 200;
                    string text;
                    try
                    {
                        text = Admin(path, ParseForm(context.Request.Url.Query.TrimStart('?')));
                    }
                    catch (Exception e)
                    {
                        status = 400;
                        text = e.Message;
                    }
                    Reply(context, status, Encoding.UTF8.GetBytes(text + "\n"), "text/plain; charset=utf-8");
                    return;
                }
                string xml;
                try
                {
                    var body = Encoding.UTF8.GetString(Convert.FromBase64String(LZW.Decode(input.ToArray())));
                    xml = Handle(ParseForm(body));
                }
                catch (Exception e)
                {
                    Log?.WriteLine("[backend] undecodable request: " + e.Message);
                    xml = Envelope("error", Element("error", "undecodable request"), null);
                }
                Reply(context, 200, LZW.Encode(Convert.ToBase64String(Encoding.UTF8.GetBytes(xml))), "application/octet-stream");
            }
            catch (Exception e)
            {
                Log?.WriteLine("[backend] failed to serve a request: " + e.GetType().Name + ": " + e.Message);
                try
                {
                    context.Response.Abort();
                }
                catch (Exception)
                {
                }
            }
        }

        private static void Reply(HttpListenerContext context, int status, byte[] bytes, string type)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = type;
            // Chunked on purpose: Mono's HttpWebRequest frees the connection once it reads the last chunk, but
            // with a Content-Length only when the response is closed, which the game's client never does (two
            // unclosed answers would use up the per-host connection limit).
            context.Response.SendChunked = true;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private string Admin(string path, Dictionary<string, string> query)
        {
            switch (path)
            {
                case "/admin/message":
                    if (!query.TryGetValue("player", out var player) || !query.TryGetValue("type", out var type))
                    {
                        throw new ArgumentException("need player and type");
                    }
                    query.TryGetValue("value", out var value);
                    return QueueMessage(int.Parse(player), type, value).ToString();
                case "/admin/league":
                    return StartNewLeague();
                default:
                    throw new ArgumentException("unknown admin request " + path);
            }
        }

        /// <summary>
        /// Splits a form body: key=value pairs joined by '&amp;', both unescaped like WWW.UnEscapeURL ('+' is a
        /// space, %xx UTF-8). Keys keep their PHP array style (credentials[unityId]); a repeated key keeps its
        /// last value.
        /// </summary>
        internal static Dictionary<string, string> ParseForm(string body)
        {
            var form = new Dictionary<string, string>();
            foreach (var pair in body.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var at = pair.IndexOf('=');
                var key = at < 0 ? pair : pair.Substring(0, at);
                form[Unescape(key)] = at < 0 ? string.Empty : Unescape(pair.Substring(at + 1));
            }
            return form;
        }

        private static string Unescape(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));
    }
}
