// Stand-in for the Facebook Unity SDK (FB, FBResult, Facebook.MiniJSON): a local user signs in, and FB.API answers from an in-memory graph.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Facebook;
using Facebook.MiniJSON;
using UnityEngine;

public delegate void InitDelegate();
public delegate void HideUnityDelegate(bool isUnityShown);
public delegate void FacebookDelegate(FBResult result);

public class FBResult
{
    public FBResult(string text, string error) { Text = text; Error = error; }

    public string Text { get; private set; }
    public string Error { get; private set; }
}

public class FB
{
    static readonly HashSet<string> permissions = new HashSet<string>();
    static readonly Dictionary<string, long> scores = new Dictionary<string, long>();
    const string userId = "1000";
    const string userName = "Player";

    static readonly Dictionary<string, string> friends = new Dictionary<string, string>();

    static FB() { EngineLoop.ResetHooks += () => { IsLoggedIn = false; permissions.Clear(); scores.Clear(); friends.Clear(); }; }

    /// <summary>A friend of the player who plays the game, with a score: from the friends file, or a test's own call.</summary>
    public static void AddFriend(string id, string name, long score)
    {
        friends[id] = name;
        scores[id] = score;
    }

    public static string AppId { get { return "app"; } }
    public static bool IsLoggedIn { get; private set; }

    /// <summary>The friends who play the game, read at Init from this file in the working directory when it is there.</summary>
    const string friendsPath = "facebook-friends.json";

    /// <summary>
    /// Calls onInitComplete before returning and ignores onHideUnity and authResponse, which the
    /// SDK does use. The friends file must be an array of objects, each with a string id, a string
    /// name and an integer score.
    /// </summary>
    public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null)
    {
        if (File.Exists(friendsPath))
            foreach (Dictionary<string, object> friend in (List<object>)Json.Deserialize(File.ReadAllText(friendsPath)))
                AddFriend((string)friend["id"], (string)friend["name"], (long)friend["score"]);
        onInitComplete();
    }

    /// <summary>Signs the local user in with the asked permissions.</summary>
    public static void Login(string scope = "", FacebookDelegate callback = null)
    {
        // Signs in at once with no dialog and never fails, unlike the SDK, where the user may
        // cancel. basic_info is always granted, plus each non-empty comma-separated name in scope.
        IsLoggedIn = true;
        permissions.Add("basic_info");
        foreach (string p in scope.Split(',').Where(p => p.Length > 0)) permissions.Add(p);
        if (callback != null) callback(new FBResult(Json.Serialize(new Dictionary<string, object> { { "user_id", userId } }), null));
    }

    public static void API(string query, HttpMethod method, FacebookDelegate callback, WWWForm formData)
    {
        API(query, method, callback, formData.fields.ToDictionary(f => f.Key, f => f.Value as string));
    }

    public static void API(string query, HttpMethod method, FacebookDelegate callback = null, Dictionary<string, string> formData = null)
    {
        string error = null, text = null;
        try { text = Answer(query, method, formData ?? new Dictionary<string, string>()); }
        catch (InvalidOperationException e) { error = e.Message; }
        if (callback != null) callback(new FBResult(text, error));
    }

    static Dictionary<string, object> User() { return new Dictionary<string, object> { { "id", userId }, { "name", userName } }; }

    static string Answer(string query, HttpMethod method, Dictionary<string, string> form)
    {
        // Every failure reaches the callback as FBResult.Error with a null Text; for example, any
        // call made before Login gives "Not logged in".
        if (!IsLoggedIn) throw new InvalidOperationException("Not logged in");
        string path = query.Trim('/').Split('?')[0];
        if (path == "" && form.ContainsKey("batch"))
        {
            var batch = (List<object>)Json.Deserialize(form["batch"]);
            // If one entry in a batch fails, the whole call fails, whereas the Graph API gives
            // each entry its own code. POST entries are answered with an empty form.
            return Json.Serialize(batch.Cast<Dictionary<string, object>>().Select(b => new Dictionary<string, object> {
                { "code", 200 },
                { "body", Answer((string)b["relative_url"], ((string)b["method"]).ToUpper() == "POST" ? HttpMethod.POST : HttpMethod.GET, new Dictionary<string, string>()) } }).ToList());
        }
        var scoreList = scores.OrderByDescending(s => s.Value).Select(s => (object)new Dictionary<string, object> {
            { "user", s.Key == userId ? User() : new Dictionary<string, object> { { "id", s.Key }, { "name", friends[s.Key] } } },
            { "score", s.Value },
            { "application", new Dictionary<string, object> { { "id", AppId } } } }).ToList();
        switch (path)
        {
            case "me": return Json.Serialize(User());
            case "me/permissions": return Json.Serialize(new Dictionary<string, object> { { "data", new List<object> { permissions.ToDictionary(p => p, p => (object)1) } } });
            case "me/photos":
                if (!permissions.Contains("publish_actions")) throw new InvalidOperationException("Permission denied");
                return Json.Serialize(new Dictionary<string, object> { { "id", "photo" } });
            case "me/scores":
                if (method == HttpMethod.GET) return Json.Serialize(new Dictionary<string, object> { { "data", scoreList.Where(s => ((Dictionary<string, object>)((Dictionary<string, object>)s)["user"])["id"] as string == userId).ToList() } });
                if (!permissions.Contains("publish_actions")) throw new InvalidOperationException("Permission denied");
                scores[userId] = long.Parse(form["score"]);
                return "true";
        }
        if (path == AppId + "/scores") return Json.Serialize(new Dictionary<string, object> { { "data", scoreList } });
        if (query.Contains("fields=picture"))
            return Json.Serialize(new Dictionary<string, object> { { "picture", new Dictionary<string, object> { { "data", new Dictionary<string, object> { { "url", "https://graph.invalid/" + path + "/picture" } } } } } });
        throw new InvalidOperationException("Unknown path " + path);
    }
}

namespace Facebook
{
    public enum HttpMethod { GET, POST, DELETE }
}

namespace Facebook.MiniJSON
{
    /// <summary>JSON to and from dictionaries, lists, strings, longs, doubles and booleans, through System.Text.Json.</summary>
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try { return Value(JsonDocument.Parse(json).RootElement); }
            catch (JsonException) { return null; }
        }

        static object Value(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object: return e.EnumerateObject().ToDictionary(p => p.Name, p => Value(p.Value));
                case JsonValueKind.Array: return e.EnumerateArray().Select(Value).ToList();
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number: long l; return e.TryGetInt64(out l) ? (object)l : e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }

        public static string Serialize(object obj) { return JsonSerializer.Serialize(obj); }
    }
}
