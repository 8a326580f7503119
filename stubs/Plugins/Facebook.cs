// Stand-in for the Facebook Unity SDK (a sign-in service): FB, FBResult, Facebook.HttpMethod and the
// callback delegates, as SocialConnect calls them. Nothing leaves the machine: Init marks the SDK
// initialised, Login signs a local test user in with the permissions asked, /me/permissions answers
// those permissions in Facebook's JSON format, and every other call answers plainly. Every call is
// recorded, in order, in FB.Requests so tests can read what the game asked; a feed post is also printed.
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook;

namespace Facebook
{
    public enum HttpMethod { GET, POST, DELETE }

    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isGameShown);
    public delegate void FacebookDelegate(FBResult result);
}

public class FBResult
{
    public FBResult(string text, string error = "") { Text = text; Error = error; }
    public string Text { get; private set; }
    public string Error { get; private set; }
}

public static class FB
{
    // The local test user that Login signs in.
    public const string TestUserId = "1000000001";
    public const string TestUserName = "Test User";
    public const string TestAccessToken = "test-token-1000000001";

    public static bool IsInitialized { get; private set; }
    public static bool IsLoggedIn { get; private set; }
    public static string UserId { get; private set; } = "";
    public static string AccessToken { get; private set; } = "";

    // Permissions granted to the signed-in user, in the order they were granted.
    public static readonly List<string> Permissions = new List<string>();

    // What the game asked, one line a call, e.g. "Login public_profile,user_friends,email",
    // "API GET /v2.2/me/permissions", "API POST /v2.2/me/scores score=12", "Feed toId=...; link=...; linkName=...",
    // "AppRequest message=...; maxRecipients=5; title=...", "LogPurchase 0.99 USD platform=android; item=...".
    public static readonly List<string> Requests = new List<string>();

    public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null)
    {
        Requests.Add("Init");
        IsInitialized = true;
        if (onInitComplete != null) onInitComplete();
    }

    public static void Login(string scope = "", FacebookDelegate callback = null)
    {
        Requests.Add("Login " + scope);
        if (!IsInitialized) { Answer(callback, "", "FB.Init() has not been called"); return; }
        // Every permission asked is granted here with no dialog, unlike Facebook, where the user
        // may decline some.
        IsLoggedIn = true;
        UserId = TestUserId;
        AccessToken = TestAccessToken;
        foreach (string p in (scope ?? "").Split(',').Select(s => s.Trim()))
            if (p.Length > 0 && !Permissions.Contains(p)) Permissions.Add(p);
        Answer(callback, "{\"access_token\":\"" + AccessToken + "\",\"user_id\":\"" + UserId + "\"}");
    }

    public static void Logout()
    {
        Requests.Add("Logout");
        IsLoggedIn = false;
        UserId = "";
        AccessToken = "";
        Permissions.Clear();
    }

    public static void API(string query, HttpMethod method, FacebookDelegate callback = null, Dictionary<string, string> formData = null)
    {
        Requests.Add("API " + method + " " + query + (formData != null && formData.Count > 0 ? " " + Join(formData, " ") : ""));
        if (!IsLoggedIn) { Answer(callback, "", "An active access token must be used to query information about the current user."); return; }
        string path = query.Split('?')[0].TrimEnd('/');
        if (method == HttpMethod.GET && path.EndsWith("/me/permissions"))
            Answer(callback, "{\"data\":[" + string.Join(",", Permissions.Select(p =>
                "{\"permission\":\"" + p + "\",\"status\":\"granted\"}")) + "]}");
        else if (method == HttpMethod.GET)
            Answer(callback, "{\"data\":[]}");
        else
            Answer(callback, "{\"success\":true}");
    }

    public static void ActivateApp()
    {
        Requests.Add("ActivateApp");
    }

    public static void GetDeepLink(FacebookDelegate callback)
    {
        Requests.Add("GetDeepLink");
        Answer(callback, "");
    }

    public static void Feed(string toId = "", string link = "", string linkName = "", string linkCaption = "",
        string linkDescription = "", string picture = "", Dictionary<string, string[]> properties = null,
        FacebookDelegate callback = null)
    {
        Requests.Add("Feed toId=" + toId + "; link=" + link + "; linkName=" + linkName + "; linkCaption=" + linkCaption
            + "; linkDescription=" + linkDescription + "; picture=" + picture);
        if (UnityEngine.EngineHost.Print != null) UnityEngine.EngineHost.Print("facebook feed " + linkName + " " + linkCaption);
        Answer(callback, "{\"id\":\"" + UserId + "_1\"}");
    }

    public static void AppRequest(string message, int? maxRecipients = null, string title = "", FacebookDelegate callback = null)
    {
        Requests.Add("AppRequest message=" + message + "; maxRecipients=" + maxRecipients + "; title=" + title);
        Answer(callback, "{\"request\":\"1\",\"to\":[]}");
    }

    public static class AppEvents
    {
        public static void LogPurchase(float logPrice, string currency = "USD", Dictionary<string, object> parameters = null)
        {
            Requests.Add("LogPurchase " + logPrice.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + currency
                + (parameters != null && parameters.Count > 0 ? " " + Join(parameters, "; ") : ""));
        }
    }

    // Back to the state before Init (tests).
    public static void Reset()
    {
        IsInitialized = false;
        Logout();
        Requests.Clear();
    }

    /// <summary>
    /// Callbacks run at once, inside the call, unlike the Facebook SDK, which answers later, after
    /// its network request or dialog.
    /// </summary>
    static void Answer(FacebookDelegate callback, string text, string error = "")
    {
        if (callback != null) callback(new FBResult(text, error));
    }

    static string Join<T>(Dictionary<string, T> d, string separator)
    {
        return string.Join(separator, d.Select(kv => kv.Key + "=" + kv.Value));
    }
}
