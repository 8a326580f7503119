// Stand-in for the game's own server (leaderboards and play statistics), reached through the engine
// stand-in's WWW: the host registers GameServer.Answer as the engine's web handler. It serves
//   leaderboards.php?ac=save   (www.fruitgame.example) a player's scores, sent after a level when signed in;
//   stats.php                  (www.fruitgame.example) one level's play statistics;
//   leaderboards2.php?ac=list  (leaderboard.example)   one page of the leaderboard, ranked by score.
// It keeps what it receives in memory, in Scores and Stats, and prints each stats post. Any other URL is not served (null).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;

public static class GameServer
{
    public const int PageSize = 10;

    // One accepted ac=save: the player (from the Facebook token), the numbers shown on the board, when,
    // and every field received (query and form). Tests may add entries to stand for other players.
    public class Entry
    {
        public string UserId, Name;
        public int Score, Stars, Level, Achievements;
        public DateTime Time = DateTime.UtcNow;
        public Dictionary<string, string> Fields = new Dictionary<string, string>();
    }

    public static readonly List<Entry> Scores = new List<Entry>();
    // The fields of each stats.php post, in order.
    public static readonly List<Dictionary<string, string>> Stats = new List<Dictionary<string, string>>();

    public static string Answer(string url, UnityEngine.WWWForm form)
    {
        if (!Uri.TryCreate(url ?? "", UriKind.Absolute, out Uri uri)) return null;
        var fields = Query(uri.Query);
        if (form != null) foreach (var kv in form.fields) fields[kv.Key] = kv.Value;
        string ac = fields.TryGetValue("ac", out var a) ? a : "";
        string at = uri.Host + uri.AbsolutePath;

        if (at == "www.fruitgame.example/fruitbump/server/stats.php")
        {
            Stats.Add(fields);
            if (UnityEngine.EngineHost.Print != null)
                UnityEngine.EngineHost.Print("server stats " + string.Join(" ", fields.Select(kv => kv.Key + "=" + kv.Value)));
            return "{\"result\":\"ok\"}";
        }
        if (at == "www.fruitgame.example/fruitbump/server/leaderboards.php" && ac == "save")
        {
            string token = Field(fields, "token");
            if (token != FB.TestAccessToken) return "{\"error\":\"invalid token\"}";
            Scores.Add(new Entry {
                UserId = FB.TestUserId, Name = FB.TestUserName, Fields = fields,
                Score = Number(fields, "score"), Stars = Number(fields, "stars"),
                Level = Number(fields, "level"), Achievements = Number(fields, "achievements") });
            return "{\"result\":\"ok\"}";
        }
        if (at == "leaderboard.example/fruitbump/server/leaderboards2.php" && ac == "list")
            return List(Field(fields, "range"), Math.Max(1, Number(fields, "page")), Field(fields, "uid"));
        return null;
    }

    // Forgets everything received, and puts Facebook, Unibill and the ad rotator back to their start.
    public static void Reset()
    {
        Scores.Clear();
        Stats.Clear();
        FB.Reset();
        Unibiller.Reset();
        Elreno.Adrotator.MyAdRotator.Reset();
    }

    // Each player's best entry in the range (today: this UTC day; week: the last 7 days; always: all;
    // friends: the asking player and their Facebook friends, of whom the test user has none), best first.
    static string List(string range, int page, string uid)
    {
        DateTime now = DateTime.UtcNow;
        var ranked = Scores
            .Where(e => range == "today" ? e.Time.Date == now.Date
                      : range == "week" ? e.Time > now.AddDays(-7)
                      : range == "friends" ? e.UserId == uid
                      : true)
            .GroupBy(e => e.UserId)
            .Select(g => g.OrderByDescending(e => e.Score).ThenBy(e => e.Time).First())
            .OrderByDescending(e => e.Score).ThenBy(e => e.Time)
            .ToList();
        int total = ranked.Count;
        int mine = ranked.FindIndex(e => e.UserId == uid);
        string me = mine >= 0 ? Node(ranked[mine], mine + 1, total)
            : Node(new Entry { UserId = uid ?? "", Name = uid == FB.TestUserId ? FB.TestUserName : "" }, 0, total);
        var list = ranked.Skip((page - 1) * PageSize).Take(PageSize)
            .Select((e, i) => Node(e, (page - 1) * PageSize + i + 1, total));
        return "{\"me\":" + me + ",\"list\":[" + string.Join(",", list) + "]}";
    }

    static string Node(Entry e, int rank, int total)
    {
        return "{\"userId\":" + JsonSerializer.Serialize(e.UserId ?? "") + ",\"name\":" + JsonSerializer.Serialize(e.Name ?? "")
            + ",\"picture\":\"\",\"stars\":" + e.Stars + ",\"score\":" + e.Score + ",\"level\":" + e.Level
            + ",\"rank\":" + rank + ",\"total\":" + total + ",\"achievements\":" + e.Achievements + "}";
    }

    static Dictionary<string, string> Query(string query)
    {
        var d = new Dictionary<string, string>();
        foreach (string part in query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            int eq = part.IndexOf('=');
            string key = eq < 0 ? part : part.Substring(0, eq), value = eq < 0 ? "" : part.Substring(eq + 1);
            d[Uri.UnescapeDataString(key.Replace('+', ' '))] = Uri.UnescapeDataString(value.Replace('+', ' '));
        }
        return d;
    }

    static string Field(Dictionary<string, string> fields, string key)
    {
        return fields.TryGetValue(key, out var v) ? v : "";
    }

    static int Number(Dictionary<string, string> fields, string key)
    {
        return int.TryParse(Field(fields, key), NumberStyles.Integer, CultureInfo.InvariantCulture, out int n) ? n : 0;
    }
}
