// Player identity: the host page's user info or a platform sign-in reaches the web API, and the bridge answers login queries.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class BootIdentityTests : BootTest
{
    /// <summary>
    /// Account(42) gives the load reply for account 42 with handle Bob; loads read EndAccountID
    /// from the nested UserInfo object.
    /// </summary>
    static string Account(long id) => "{\"success\":true,\"UserInfo\":{\"EndAccountID\":" + id + ",\"Handle\":\"Bob\"}}";

    [Fact]
    public void HostPage_UserInfoSignsInThroughTheApi_AndTheBridgeAnswersLoginQueries()
    {
        BootScene.Reset();
        // Only the "account" path answers; any other request gets a 404, so the load must go to
        // that path for LoadUserInfoComplete to be heard.
        using var server = new BootWebServer((path, q, b) => path == "account" ? (200, Account(42)) : (404, ""));
        var bridge = BootScene.Add<JavaScriptCommunicator>();
        BootScene.Add<LocalizationManager>();
        BootApiTests.StartApi(null, 0);
        var heard = BootScene.Hear("EndAPI:LoadUserInfoComplete");

        // The bridge gets the user info by SendMessage, as the host page calls it; ApiHost points
        // the API at the test server, and the platform and locale given here are checked below.
        bridge.gameObject.SendMessage("SetUserInfo", "{\"EndAccountID\":42,\"Token\":\"t\",\"Locale\":\"ru_RU\",\"Platform\":22,\"ApiHost\":\"" + server.Url + "\"}");
        Assert.True(BootScene.RunUntil(() => heard.Count == 1));
        Assert.Contains("ID=42", server.Requests[0]);
        Assert.Equal(PlatformExtraInfo.Platform.STEAM, PlatformExtraInfo.GetPlatform(false));
        Assert.Equal(QuavaVo.Localization.Locale.ru, LocalizationManager.CurrentLocale);

        long id = 0; string token = null, ip = null;
        // GetLoginInfo is a query: the bridge fills the ref arguments, so id and token start empty
        // and only an answer sets them.
        Messenger<long, string, string>.BroadcastToAllListeners(MsgKeys.GetLoginInfo, ref id, ref token, ref ip);
        Assert.Equal(42, id);
        Assert.Equal("t", token);
    }

    [Fact]
    public void PlatformSignIn_CreatesTheAccountThenLoadsIt_AndAFailedCreateIsReported()
    {
        BootScene.Reset();
        string create = "{\"success\":true,\"EndAccountID\":77}";
        // The lambda captures create, so reassigning it later changes the next create reply; only
        // a query with ID=77 loads an account, and anything else gets success false.
        using var server = new BootWebServer((path, q, b) => path == "account/create" ? (200, create) : q.Contains("ID=77") ? (200, Account(77)) : (200, "{\"success\":false}"));
        BootScene.Add<JavaScriptCommunicator>();
        BootApiTests.StartApi(null, 0, api => { api.m_Environment = QuavaVoAPI.Environment.SYLELIX_LOCAL; api.m_ApiUrls[api.m_Environment] = server.Url; });
        var heard = BootScene.Hear("EndAPI:LoadUserInfoComplete");
        var errors = new List<string>();
        Messenger<string>.AddListener(new GameObject("e"), "EndAPI:CreateAccountError", (ref string e) => errors.Add(e));

        string uuid = "ouya-1", name = "Zed";
        Messenger<string, string>.BroadcastToAllListeners(MsgKeys.OuyaLoggedIn, ref uuid, ref name);
        Assert.True(BootScene.RunUntil(() => heard.Count == 1));
        Assert.StartsWith("account/create?", server.Requests[0]);
        Assert.Contains("PlatformUserID=ouya-1", server.Requests[0]);
        Assert.Contains("ID=77", server.Requests[1]);
        Assert.Equal(77, JavaScriptCommunicator.m_UserInfo.EndAccountID);

        // A failing create must be reported as "error: description", must load nothing, and must
        // still leave heard at one.
        create = "{\"success\":false,\"error\":5,\"error_description\":\"taken\"}";
        Messenger<string, string>.BroadcastToAllListeners(MsgKeys.OuyaLoggedIn, ref uuid, ref name);
        Assert.True(BootScene.RunUntil(() => errors.Count == 1));
        Assert.Equal("5: taken", errors[0]);
        // The second sign-in asks for creation again instead of reusing account 77.
        Assert.Equal(2, server.Count("account/create"));
        Assert.Equal(1, heard.Count);
    }
}
