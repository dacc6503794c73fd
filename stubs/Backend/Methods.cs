// A stand-in for the game's backend server (not the real server): the state it keeps and the answer to each method.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;

namespace BackendStandIn
{
    internal sealed class Player
    {
        public int Id;
        public string Name;
        public int AllTime;
        public Dictionary<string, string> Store = new Dictionary<string, string>();
        public List<Message> Messages = new List<Message>();
        public CouponGrant Coupon;
    }

    internal sealed class Message
    {
        public int Id;
        public string Type, Value;
    }

    internal sealed class CouponGrant
    {
        public string Code;
        public long Expiry;
        public float Amount;
    }

    internal sealed class League
    {
        public string Id;
        public long End;
        public Dictionary<int, int> Scores = new Dictionary<int, int>();
    }

    public sealed partial class BackendServer
    {
        /// <summary>How long a new league runs.</summary>
        public static readonly TimeSpan LeagueLength = TimeSpan.FromDays(7);
        private const int ListLength = 100;

        private readonly Dictionary<int, Player> players = new Dictionary<int, Player>();
        private readonly Dictionary<string, int> installs = new Dictionary<string, int>();
        private readonly Dictionary<string, int> credentials = new Dictionary<string, int>();
        private readonly HashSet<string> transactions = new HashSet<string>();
        private readonly HashSet<string> products = new HashSet<string> { Purchaser.kAndroid90, Purchaser.kAndroid190, Purchaser.kAndroid450, Purchaser.kAndroid1000, Purchaser.kAndroid3000 };
        private readonly List<string> requests = new List<string>();
        private readonly Random random = new Random();
        private League current, last;
        private int nextPlayer = 1, nextMessage = 1, nextLeague = 1;

        private static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        private League NewLeague() => new League { Id = "league" + nextLeague++, End = Now + (long)LeagueLength.TotalSeconds };

        private Player NewPlayer()
        {
            var player = new Player { Id = nextPlayer++ };
            players.Add(player.Id, player);
            return player;
        }

        private string Handle(Dictionary<string, string> form)
        {
            var method = Field(form, "method");
            lock (gate)
            {
                if (Now >= current.End)
                {
                    last = current;
                    current = NewLeague();
                }
                Player player = null;
                if (method != "device.register")
                {
                    if (!installs.TryGetValue(Field(form, "_installId"), out var id))
                    {
                        Write(method, 0, "unknown install");
                        return Envelope("unknown_install", Element("error", "unknown install id"), null);
                    }
                    player = players[id];
                }
                string status = "ok", response = string.Empty, detail = string.Empty;
                switch (method)
                {
                    case "device.register":
                        player = Register(form);
                        var install = Guid.NewGuid().ToString("N");
                        installs.Add(install, player.Id);
                        response = Element("installId", install) + Element("playerId", player.Id);
                        Write(method, player.Id, status);
                        return Envelope(status, response, null);
                    case "device.update":
                        RememberCredentials(form, player);
                        break;
                    case "name.set":
                        var name = Field(form, "name");
                        detail = " name=" + name;
                        if (name.Length < 3 || name.Length > 15)
                        {
                            status = "name_invalid";
                        }
                        else if (players.Values.Any(p => p != player && string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)))
                        {
                            status = "name_taken";
                        }
                        else
                        {
                            player.Name = name;
                        }
                        break;
                    case "highscore.get":
                        response = LeagueBlock(player);
                        break;
                    case "highscore.setScore":
                        int.TryParse(Field(form, "leagueScore"), out var leagueScore);
                        int.TryParse(Field(form, "globalScore"), out var globalScore);
                        var leagueId = Field(form, "leagueId");
                        detail = " leagueId=" + leagueId + " leagueScore=" + leagueScore + " globalScore=" + globalScore;
                        if (leagueId == current.Id)
                        {
                            current.Scores[player.Id] = Math.Max(current.Scores.TryGetValue(player.Id, out var old) ? old : 0, leagueScore);
                        }
                        player.AllTime = Math.Max(player.AllTime, globalScore);
                        response = LeagueBlock(player);
                        break;
                    case "highscore.getLast":
                        response = Ranking(last == null ? new Dictionary<int, int>() : last.Scores, player.Id);
                        break;
                    case "store.set":
                        player.Store = form.Where(kv => kv.Key.StartsWith("store[") && kv.Key.EndsWith("]"))
                            .ToDictionary(kv => kv.Key.Substring(6, kv.Key.Length - 7), kv => kv.Value);
                        detail = " keys=" + player.Store.Count;
                        break;
                    case "store.get":
                        response = string.Concat(player.Store.Select(kv => "<node>" + Element("key", kv.Key) + Element("value", kv.Value) + "</node>"));
                        detail = " keys=" + player.Store.Count;
                        break;
                    case "payment.validateGoogle":
                        var receipt = Field(form, "receipt");
                        var valid = Validate(receipt);
                        response = Element("receipt", receipt) + Element("valid", valid ? 1 : 0);
                        detail = " valid=" + valid;
                        break;
                    case "coupon.get":
                        if (player.Coupon == null)
                        {
                            player.Coupon = new CouponGrant { Code = CouponCode(), Expiry = Now + 30 * 24 * 3600, Amount = 5f };
                        }
                        response = Element("code", player.Coupon.Code) + Element("expiry", player.Coupon.Expiry) + Element("amount", player.Coupon.Amount.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        detail = " code=" + player.Coupon.Code;
                        break;
                    case "devicemessage.markAsProcessed":
                        var done = form.Where(kv => kv.Key.StartsWith("deviceMessageIds[")).Select(kv => kv.Value).ToList();
                        player.Messages.RemoveAll(m => done.Contains(m.Id.ToString()));
                        detail = " ids=" + string.Join(",", done);
                        break;
                    case "log.login":
                    case "log.logout":
                    case "log.transaction":
                    case "log.gamesession":
                        detail = string.Concat(form.Where(kv => !kv.Key.StartsWith("_") && kv.Key != "method").Select(kv => " " + kv.Key + "=" + kv.Value));
                        break;
                    default:
                        status = "unknown_method";
                        break;
                }
                Write(method + detail, player.Id, status);
                return Envelope(status, response, player);
            }
        }

        /// <summary>Known credentials give their player back (a reinstall); otherwise a new player.</summary>
        private Player Register(Dictionary<string, string> form)
        {
            var known = Credentials(form).Select(c => credentials.TryGetValue(c, out var id) ? id : 0).FirstOrDefault(id => id != 0);
            var player = known != 0 ? players[known] : NewPlayer();
            RememberCredentials(form, player);
            return player;
        }

        private void RememberCredentials(Dictionary<string, string> form, Player player)
        {
            foreach (var credential in Credentials(form))
            {
                credentials[credential] = player.Id;
            }
        }

        private static IEnumerable<string> Credentials(Dictionary<string, string> form) =>
            form.Where(kv => kv.Key.StartsWith("credentials[") && kv.Value.Length > 0).Select(kv => kv.Key + "=" + kv.Value).ToList();

        /// <summary>Valid: the receipt names one of the game's products and a transaction not validated before.</summary>
        private bool Validate(string receipt)
        {
            var transaction = Regex.Match(receipt, "\"TransactionID\"\\s*:\\s*\"([^\"]*)\"");
            var product = Regex.Match(receipt, "\"ProductId\"\\s*:\\s*\"([^\"]*)\"");
            if (!transaction.Success || !product.Success || transaction.Groups[1].Value.Length == 0)
            {
                return false;
            }
            return products.Contains(product.Groups[1].Value) && transactions.Add(transaction.Groups[1].Value);
        }

        private string CouponCode()
        {
            const string letters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            while (true)
            {
                var code = new string(Enumerable.Range(0, 8).Select(_ => letters[random.Next(letters.Length)]).ToArray());
                if (!players.Values.Any(p => p.Coupon != null && p.Coupon.Code == code))
                {
                    return code;
                }
            }
        }

        /// <summary>The caller always has an entry in the current league (score 0 until it sends one).</summary>
        private string LeagueBlock(Player player)
        {
            if (!current.Scores.ContainsKey(player.Id))
            {
                current.Scores[player.Id] = 0;
            }
            var allTime = players.Values.Where(p => p.AllTime > 0 || p == player).ToDictionary(p => p.Id, p => p.AllTime);
            return "<highscoreCurrent>" + Element("identifier", current.Id) + Element("restart", current.End) + Ranking(current.Scores, player.Id)
                + "</highscoreCurrent><highscoreGlobal>" + Ranking(allTime, player.Id) + "</highscoreGlobal>";
        }

        /// <summary>Best first; equal scores share a rank (1, 2, 2, 4). The top entries plus the caller's own.</summary>
        private string Ranking(Dictionary<int, int> scores, int caller)
        {
            var text = new StringBuilder("<highscore>");
            var rank = 0;
            var sorted = scores.OrderByDescending(kv => kv.Value).ThenBy(kv => kv.Key).ToList();
            for (var i = 0; i < sorted.Count; i++)
            {
                rank = i > 0 && sorted[i].Value == sorted[i - 1].Value ? rank : i + 1;
                if (i < ListLength || sorted[i].Key == caller)
                {
                    text.Append("<node>").Append(Element("playerId", sorted[i].Key)).Append(Element("score", sorted[i].Value))
                        .Append(Element("name", players.TryGetValue(sorted[i].Key, out var p) && p.Name != null ? p.Name : "Player"))
                        .Append(Element("rank", rank)).Append("</node>");
                }
            }
            return text.Append("</highscore>").ToString();
        }

        /// <summary>The answer envelope; the player's unacknowledged messages ride along.</summary>
        private static string Envelope(string status, string response, Player player)
        {
            var text = new StringBuilder("<nodes>").Append(Element("status", status)).Append("<response>").Append(response).Append("</response>");
            if (player != null && player.Messages.Count > 0)
            {
                text.Append("<message>");
                foreach (var m in player.Messages)
                {
                    text.Append("<node>").Append(Element("deviceMessageId", m.Id)).Append(Element("messageType", m.Type)).Append(Element("messageValue", m.Value)).Append("</node>");
                }
                text.Append("</message>");
            }
            return text.Append("</nodes>").ToString();
        }

        private static string Element(string tag, object text) => "<" + tag + ">" + SecurityElement.Escape(text.ToString()) + "</" + tag + ">";

        private static string Field(Dictionary<string, string> form, string key) => form.TryGetValue(key, out var value) ? value : string.Empty;

        private void Write(string what, int playerId, string status)
        {
            var line = what.Split(' ')[0] + " " + playerId;
            lock (gate)
            {
                requests.Add(line);
            }
            Log?.WriteLine("[backend] " + DateTime.Now.ToString("HH:mm:ss") + " " + what + " player=" + playerId + " -> " + status);
        }
    }
}
