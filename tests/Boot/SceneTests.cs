// Job 5: zone loading: the loading screen, "LoadGameScene" through SceneLoadHelper and SceneLoader, helper scenes that hold the load.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class BootSceneTests : BootTest
{
    static SceneLoadHelper Helper(params SceneLoadHelper.PredownloadInfo[] zones)
    {
        var go = new GameObject("loader");
        go.SetActive(false);
        var helper = go.AddComponent<SceneLoadHelper>();
        helper.m_ZonePredownloads = zones;
        Object.DontDestroyOnLoad(go);
        go.SetActive(true);
        return helper;
    }

    static List<(float, bool)> Load(string zone, string[] helpers = null)
    {
        var progress = new List<(float, bool)>();
        float delay = 0f;
        SceneLoadHelper.LoadCallbackDelegate cb = (p, done) => progress.Add((p, done));
        Messenger<string, string[], float, SceneLoadHelper.LoadCallbackDelegate>.BroadcastToAllListeners("LoadGameScene", ref zone, ref helpers, ref delay, ref cb);
        return progress;
    }

    [Fact]
    public void Zone_LoadsBehindTheLoadingScreen_AndReplacesTheScene()
    {
        BootScene.Reset();
        PlayerLoop.RegisterScene("Zone-MOBA", () => new GameObject("arena"));
        Helper();
        var panel = new GameObject("loading");
        panel.AddComponent<UIPanel>();
        var loading = panel.AddComponent<PanelLoading>();
        loading._localPlayerName = BootScene.Label(null, panel.transform);
        Messenger<long>.AddListener(panel, "EndAPI:GetLocalAccountID", (ref long id) => id = 42);
        var menu = new GameObject("menu");
        var heard = BootScene.Hear("NewSceneLoading");
        PlayerLoop.RunFrames(1);

        Messenger.BroadcastToAllListeners("ShowLoading");
        var me = new PanelLoading.Parameters { name = "Bob", playerID = 42, curStatus = PanelLoading.LoadingStatus.LOADING };
        Messenger<PanelLoading.Parameters>.BroadcastToAllListeners("UpdateLoadingShip", ref me);
        Assert.Equal("Bob", loading._localPlayerName.Text);
        var progress = Load("Zone-MOBA");
        Assert.Equal(new[] { (1f, true) }, progress);
        Assert.Equal(new[] { "NewSceneLoading" }, heard);
        Assert.True(LoadLevelUtility.isLoadingLevel);
        PlayerLoop.RunFrames(1);

        Assert.Equal("Zone-MOBA", Application.loadedLevelName);
        Assert.False(LoadLevelUtility.isLoadingLevel);
        Assert.NotNull(GameObject.Find("arena"));
        Assert.True(menu == null);
        Assert.True(panel.activeSelf);
        Messenger.BroadcastToAllListeners("HideLoading");
        PlayerLoop.RunFrames(1);
        Assert.True(panel == null);
    }

    [Fact]
    public void Zone_WaitsForItsHelperScenes_AndReportsPartProgressMeanwhile()
    {
        BootScene.Reset();
        PlayerLoop.RegisterScene("Zone-A", () => new GameObject("a"));
        PlayerLoop.RegisterScene("UI-Chat", () => new GameObject("chat"));
        Helper(new SceneLoadHelper.PredownloadInfo { zoneName = "Zone-A", predownloads = new UsesAssetBundle[0], helperScenes = new[] { "UI-HUD" } });
        PlayerLoop.RunFrames(1);

        var progress = Load("Zone-A", new[] { "UI-Chat" });
        PlayerLoop.RunFrames(3);
        Assert.Equal("", Application.loadedLevelName);
        Assert.Equal(2f / 3f, progress[^1].Item1, 4);
        Assert.False(progress[^1].Item2);

        PlayerLoop.RegisterScene("UI-HUD", () => new GameObject("hud"));
        PlayerLoop.RunFrames(2);
        Assert.Equal((1f, true), progress[^1]);
        Assert.Equal("Zone-A", Application.loadedLevelName);
    }
}
