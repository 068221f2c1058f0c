// Job 5 (its job test is tests/Start/StartBootTests.cs): "LoadGameScene" through SceneLoadHelper waits for the zone's helper scenes.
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
