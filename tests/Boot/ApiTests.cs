// The web API client (QuavaVoAPI) against a small local server: sign-in and account load, errors, encryption, cache.
using System.Collections.Generic;
using QuavaVoAPIModels;
using Xunit;

[Collection("Engine")]
public class BootApiTests : BootTest
{
    /// <summary>
    /// The account reply for ID 42 that the server stubs below send when sign-in succeeds.
    /// </summary>
    const string Bob = "{\"success\":true,\"UserInfo\":{\"EndAccountID\":42,\"Handle\":\"Bob\",\"IgcBalance\":150}}";

    internal static QuavaVoAPI StartApi(string url, long id, System.Action<QuavaVoAPI> setup = null)
    {
        var api = BootScene.Add<QuavaVoAPI>();
        api.m_WaitForExternalSettings = true;
        api.m_UserLoading = QuavaVoAPI.LoadStyle.PRELOAD;
        api.m_AllowDiskCache = false;
        setup?.Invoke(api);
        // One frame runs before the settings broadcast. With no URL the API is returned still
        // waiting for its external settings.
        UnityEngine.PlayerLoop.RunFrames(1);
        if (url == null) return api;
        string token = "tok", lang = null;
        Messenger<string, long, string, string>.BroadcastToAllListeners("EndAPI:SetExternalInfo", ref url, ref id, ref token, ref lang);
        return api;
    }

    static List<string> HearErrors()
    {
        var errors = new List<string>();
        Messenger<long, string>.AddListener(new UnityEngine.GameObject("err"), "EndAPI:LoadUserInfoError", (ref long id, ref string msg) => errors.Add(id + " " + msg));
        return errors;
    }

    [Fact]
    public void Api_SignsIn_LoadsTheAccountFromTheServer_AndAnswersUserQueries()
    {
        BootScene.Reset();
        // Only the "account" path answers; any other request gets 404.
        using var server = new BootWebServer((path, q, b) => path == "account" ? (200, Bob) : (404, ""));
        var heard = BootScene.Hear("EndAPI:LoadUserInfoComplete", "EndAPI:PreloadComplete");
        StartApi(server.Url, 42);

        Assert.True(BootScene.RunUntil(() => heard.Count == 2));
        Assert.Equal(new[] { "EndAPI:LoadUserInfoComplete", "EndAPI:PreloadComplete" }, heard);
        string sent = server.Requests[0];
        Assert.StartsWith("account?", sent);
        Assert.Contains("ID=42", sent);
        Assert.Contains("agent=User&auth=", sent);

        UserRecord user = null;
        Messenger<UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref user);
        Assert.Equal("Bob", user.Handle);
        bool loaded = false;
        Messenger<bool>.BroadcastToAllListeners("EndAPI:IsUserLoaded", ref loaded);
        Assert.True(loaded);
    }

    [Fact]
    public void Api_ServerFailureIsRetried_ThenReported_WhileAnErrorReplyIsReportedAtOnce()
    {
        BootScene.Reset();
        int status = 500;
        // The lambda reads status on each request, so setting it to 200 later changes the replies
        // that follow.
        using var server = new BootWebServer((path, q, b) => (status, "{\"success\":false,\"error\":7,\"error_description\":\"banned\"}"));
        var errors = HearErrors();
        var heard = BootScene.Hear("EndAPI:PreloadComplete");
        Dictionary<QuavaVoAPI.LoadType, string> failed = null;
        Messenger<Dictionary<QuavaVoAPI.LoadType, string>>.AddListener(new UnityEngine.GameObject("f"), "EndAPI:PreloadFailed", (ref Dictionary<QuavaVoAPI.LoadType, string> d) => failed = d);
        StartApi(server.Url, 42);

        // A 500 is tried three times, then reported once as -1000. The preload then fails for
        // USER_INFO and never completes.
        Assert.True(BootScene.RunUntil(() => errors.Count == 1));
        Assert.Equal(3, server.Count("account"));
        Assert.StartsWith("42 -1000:Web request error", errors[0]);
        Assert.Empty(heard);
        Assert.True(failed.ContainsKey(QuavaVoAPI.LoadType.USER_INFO));

        // A 200 whose body says success false is reported at once with its own code and text. That
        // makes one more request, 4 in all.
        status = 200;
        long id = 42;
        var flags = new LoadAccountFlags(true, false);
        Messenger<long, LoadAccountFlags>.BroadcastToAllListeners("EndAPI:LoadAccount", ref id, ref flags);
        Assert.True(BootScene.RunUntil(() => errors.Count == 2));
        Assert.Equal(4, server.Count("account"));
        Assert.Equal("42 7:banned", errors[1]);
    }

    [Fact]
    public void Api_EncryptsRequests_AndReadsEncryptedReplies_WithTheSecretKey()
    {
        BootScene.Reset();
        const string key = "0123456789abcdef";
        string plain = null;
        using var server = new BootWebServer((path, q, b) =>
        {
            // The decrypted part of "e=" ends at the next '&', so another parameter must follow it
            // in the query.
            string e = q.Substring(q.IndexOf("e=") + 2);
            plain = QuavaVoAPI.Decrypt(e.Substring(0, e.IndexOf('&')), key);
            return (200, QuavaVoAPI.Encrypt(Bob, key));
        });
        var heard = BootScene.Hear("EndAPI:LoadUserInfoComplete");
        StartApi(server.Url, 42, api => { api.m_RequestEncryption = QuavaVoAPI.RequestEncryption.ALL_REQUESTS; api.m_SecretKey = key; });

        Assert.True(BootScene.RunUntil(() => heard.Count == 1));
        // The ID goes out only in encrypted form, so the raw query must not show it.
        Assert.DoesNotContain("ID=42", server.Requests[0]);
        Assert.Contains("ID=42", plain);
        UserRecord user = null;
        Messenger<UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref user);
        Assert.Equal("Bob", user.Handle);
    }

    [Fact]
    public void Api_DataFilesAreCachedForTheirLifetime_ButFailedRepliesAreNot()
    {
        BootScene.Reset();
        using var server = new BootWebServer((path, q, b) => path == "good.json" ? (200, "{\"Hi\":\"Hello\"}") : (200, "{\"success\":false}"));
        BootScene.Add<QuavaVoAPI>().m_WaitForExternalSettings = true;
        var got = new List<bool>();
        // Each load waits for its own callback, so the second load of a file starts after the
        // first has finished.
        void Load(string file)
        {
            string url = server.Url + file; var format = QuavaVoAPI.ResponseFormat.JSON; int life = 60;
            ResponseDelegate cb = r => got.Add(((EndApiRequest)r).Success);
            int before = got.Count;
            Messenger<string, QuavaVoAPI.ResponseFormat, int, ResponseDelegate>.BroadcastToAllListeners("EndAPI:LoadDataFile", ref url, ref format, ref life, ref cb);
            Assert.True(BootScene.RunUntil(() => got.Count > before));
        }
        // With a lifetime of 60, the second good.json load is answered from the cache: one
        // request, yet two callbacks.
        Load("good.json"); Load("good.json");
        Assert.Equal(1, server.Count("good.json"));
        // A reply with success false is not cached, so each bad.json load reaches the server. Four
        // loads give four callbacks.
        Load("bad.json"); Load("bad.json");
        Assert.Equal(2, server.Count("bad.json"));
        Assert.Equal(4, got.Count);
    }

    [Fact]
    public void Api_QueueSendsOneRequestAtATime_InTheOrderAsked()
    {
        BootScene.Reset();
        int busy = 0, most = 0;
        // Each reply takes 30 ms and counts the requests in progress. A peak of 1 shows they never
        // overlap.
        using var server = new BootWebServer((path, q, b) =>
        {
            most = System.Math.Max(most, System.Threading.Interlocked.Increment(ref busy));
            System.Threading.Thread.Sleep(30);
            System.Threading.Interlocked.Decrement(ref busy);
            return (200, "{}");
        });
        BootScene.Add<QuavaVoAPI>().m_WaitForExternalSettings = true;
        int done = 0;
        // All three loads are queued before any frame runs, with lifetime 0 so nothing is cached.
        foreach (string file in new[] { "a", "b", "c" })
        {
            string url = server.Url + file; var format = QuavaVoAPI.ResponseFormat.JSON; int life = 0;
            ResponseDelegate cb = r => done++;
            Messenger<string, QuavaVoAPI.ResponseFormat, int, ResponseDelegate>.BroadcastToAllListeners("EndAPI:LoadDataFile", ref url, ref format, ref life, ref cb);
        }
        Assert.True(BootScene.RunUntil(() => done == 3));
        Assert.Equal(new[] { "a", "b", "c" }, server.Requests);
        Assert.Equal(1, most);
    }
}
