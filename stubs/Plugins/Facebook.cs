// Stand-in for the Facebook Unity SDK (FB, FBResult, Facebook.HttpMethod): no Facebook session here, so nobody is
// logged in and every call answers its callback with an error result.
using System.Collections.Generic;

namespace Facebook
{
    public enum HttpMethod { GET, POST, DELETE }
}

public delegate void InitDelegate();
public delegate void FacebookDelegate(FBResult result);

public class FBResult
{
    public FBResult(string text, string error)
    {
        Text = text;
        Error = error;
    }

    public string Text { get; private set; }
    public string Error { get; private set; }
}

public static class FB
{
    const string NotLoggedIn = "Facebook is not available: not logged in";

    public static bool IsLoggedIn { get { return false; } }
    public static string UserId { get { return string.Empty; } }
    public static string AccessToken { get { return string.Empty; } }

    public static void Init(InitDelegate onInitComplete)
    {
        if (onInitComplete != null) onInitComplete();
    }

    /// <summary>
    /// Opens no login dialog: the callback gets an error at once, where the SDK answers after the
    /// user's choice.
    /// </summary>
    public static void Login(string scope, FacebookDelegate callback) { Fail(callback); }

    public static void API(string query, Facebook.HttpMethod method, FacebookDelegate callback, Dictionary<string, string> formData)
    {
        Fail(callback);
    }

    public static void AppRequest(string message, string[] to, string filters, string[] excludeIds, int? maxRecipients,
        string data, string title, FacebookDelegate callback)
    {
        Fail(callback);
    }

    public static void Feed(string toId, string link, string linkName, string linkCaption, string linkDescription, string picture,
        string mediaSource, string actionName, string actionLink, string reference, Dictionary<string, string[]> properties,
        FacebookDelegate callback)
    {
        Fail(callback);
    }

    static void Fail(FacebookDelegate callback)
    {
        if (callback != null) callback(new FBResult(string.Empty, NotLoggedIn));
    }

    public static class AppEvents
    {
        public static void LogEvent(string logEvent) { }
    }
}
