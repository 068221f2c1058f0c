// Settings: the options panel, player prefs, the settings blob kept by the API, and key bindings.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class BootSettingsTests : BootTest
{
    static List<string> HearBlob()
    {
        var saved = new List<string>();
        // Each settings blob sent to the API arrives here as a string.
        Messenger<string>.AddListener(new GameObject("api"), "EndAPI:SetAppSettings", (ref string s) => saved.Add(s));
        return saved;
    }

    [Fact]
    public void Options_TheMuteVSyncAndQualityControlsApplyAndStoreTheSettings_AndTheCloseButtonSavesTheBlob()
    {
        BootScene.Reset();
        // The pref is set before GlobalSettings is added, and the filter check reads it as off.
        PlayerPrefs.SetInt("ProfanityFilter", 0);
        RunMenu.Load();   // the run/ menu, whose options panel the player opens
        BootScene.Add<GlobalSettings>();
        Assert.False(GlobalSettings.GetProfanityFilterEnabled());
        var muted = new List<bool>();
        Messenger<bool>.AddListener(new GameObject("audio"), MsgKeys.SetAudioMuted, (ref bool m) => muted.Add(m));
        var saved = HearBlob();
        RunMenu.Press("ButtonOptions.OnPress");   // the menu bar's button
        UIStateToggleBtn Toggle(string name) => GameObject.Find("PanelOptions/" + name).GetComponent<UIStateToggleBtn>();
        // StateNum 1 is unmuted audio; tapping moves it to 0, as checked below.
        Assert.Equal(1, Toggle("MuteAudio").StateNum);
        bool vsync = GlobalSettings.GetVSyncEnabled();

        BootScene.Tap(Toggle("MuteMusic"));
        BootScene.Tap(Toggle("MuteAudio"));
        BootScene.Tap(Toggle("VSync"));
        GameObject.Find("PanelOptions/Quality").GetComponent<UISlider>().Value = 1f;   // the quality slider pulled to its end (its level: the graphics test)
        // Only the audio mute broadcasts SetAudioMuted, once; the music mute broadcasts nothing.
        Assert.Equal(new[] { true }, muted);
        // Muting leaves the listener volume at 0.0001 rather than 0.
        Assert.Equal(0.0001f, AudioListener.volume);
        Assert.Equal(1, PlayerPrefs.GetInt("IsAudioMuted"));
        Assert.Equal(0, Toggle("MuteAudio").StateNum);
        Assert.True(GlobalSettings.GetIsMusicMuted());
        Assert.Equal(!vsync, GlobalSettings.GetVSyncEnabled());
        // The taps apply and store settings at once, but no blob is sent before the panel closes.
        Assert.Empty(saved);

        BootScene.Tap(GameObject.Find("PanelOptions/Close").GetComponent<UIButton>());
        PlayerLoop.RunFrames(2);
        Assert.Null(GameObject.Find("PanelOptions"));
        Assert.NotEmpty(saved);
        // saved[^1] is the latest blob, which must hold every change made while the panel was
        // open.
        Assert.Contains("\"sIsAudioMuted\":true", saved[^1]);
        Assert.Contains("\"sIsMusicMuted\":true", saved[^1]);
        Assert.Contains("\"sVSyncEnabled\":" + (!vsync).ToString().ToLower(), saved[^1]);
        Assert.Contains("\"sRenderQualityLevel\":5", saved[^1]);
        Assert.Contains("\"sProfanityFilter\":false", saved[^1]);
    }

    [Fact]
    public void Settings_TheApiBlobWinsOverLocalPrefs_IsAppliedWithoutSavingBack_AndABadBlobChangesNothing()
    {
        BootScene.Reset();
        var saved = HearBlob();
        var muted = new List<bool>();
        Messenger<bool>.AddListener(new GameObject("audio"), MsgKeys.SetAudioMuted, (ref bool m) => muted.Add(m));
        // Loading a blob applies it, mute broadcast included, but never sends it back to the API.
        GlobalSettings.Load("{\"sIsAudioMuted\":true,\"sUserLanguage\":\"ru\",\"sProfanityFilter\":false}");
        Assert.Equal(new[] { true }, muted);
        Assert.True(GlobalSettings.GetIsAudioMuted());
        Assert.Equal("ru", GlobalSettings.GetUserLanguage());
        Assert.Empty(saved);

        // A local pref of 1 must not override the blob's false when GlobalSettings starts
        // afterwards.
        PlayerPrefs.SetInt("ProfanityFilter", 1);
        BootScene.Add<GlobalSettings>();
        Assert.False(GlobalSettings.GetProfanityFilterEnabled());

        // An unparseable blob leaves the loaded settings as they were.
        GlobalSettings.Load("{not json");
        Assert.True(GlobalSettings.GetIsAudioMuted());
        // One setter call sends exactly one blob, and loading that blob gives the language back.
        GlobalSettings.SetUserLanguage("de");
        Assert.Single(saved);
        GlobalSettings.Load(saved[0]);
        Assert.Equal("de", GlobalSettings.GetUserLanguage());
    }

    [Fact]
    public void KeyBindings_AnswerByScheme_AndOnlyTheFirstInitializerStays()
    {
        BootScene.Reset();
        // The static maps and singletons are cleared so bindings and instances from earlier tests
        // do not carry over.
        foreach (string map in new[] { "sm_KeyCTMBindIDs", "sm_KeyLegacyBindIDs", "sm_KeyJoystickBindIDs" })
            BootScene.Static(typeof(InputAdapter), map, new Dictionary<Constants.KeyBindID, string>());
        BootScene.Static(typeof(InputAdapter), "sm_This", null);
        BootScene.Static(typeof(cInputInitializer), "sm_This", null);
        BootScene.Add<InputAdapter>();
        BootScene.Add<cInputInitializer>();
        var second = BootScene.Add<cInputInitializer>("second");
        PlayerLoop.RunFrames(1);
        // The second initializer is destroyed; Unity's == reports a destroyed object as null.
        Assert.True(second == null);

        // While X is held, it answers secondary fire under the legacy scheme but not under CTM.
        Input.SetKey(KeyCode.X, true);
        PlayerLoop.RunFrames(1);
        Assert.False(InputAdapter.GetKey(Constants.KeyBindID.KeyFireDragonSecondary));
        InputAdapter.SetCurrentInputMode(InputAdapter.InputType.Input_Legacy);
        Assert.True(InputAdapter.GetKey(Constants.KeyBindID.KeyFireDragonSecondary));
        // The key went down in an earlier frame, so GetKeyDown is false while it is held.
        Assert.False(InputAdapter.GetKeyDown(Constants.KeyBindID.KeyFireDragonSecondary));
        // The input mode is static, so CTM is restored for later tests.
        InputAdapter.SetCurrentInputMode(InputAdapter.InputType.Input_CTM);
    }

    [Fact]
    public void Graphics_QualitySliderSetsTheLevel_LowQualityDropsColliders_AndTheBlobKeepsOnePerDevice()
    {
        BootScene.Reset();
        BootScene.Add<GlobalSettings>();
        var slider = BootScene.Add<RenderQualitySlider>().GetComponent<UISlider>();
        var level = BootScene.Add<RemoveAllColliders>();
        var wall = new GameObject("wall").AddComponent<BoxCollider>();
        wall.transform.parent = level.transform;
        PlayerLoop.RunFrames(1);
        // At the starting quality RemoveAllColliders disables the colliders below it; raising the
        // quality turns them back on.
        Assert.False(wall.enabled);

        slider.Value = 1f;
        Assert.Equal(5, QualitySettings.GetQualityLevel());
        Assert.Equal(5, PlayerPrefs.GetInt("QualityLevel"));
        Assert.True(wall.enabled);

        // An entry for another device is ignored: the level falls back to 0 and colliders go off
        // again.
        GlobalSettings.Load("{\"sGraphicsDict\":{\"other-pc\":{\"sRenderQualityLevel\":4}}}");
        Assert.Equal(0, GlobalSettings.GetRenderQualityLevel());
        Assert.False(wall.enabled);
        GlobalSettings.Load("{\"sGraphicsDict\":{\"" + SystemInfo.deviceUniqueIdentifier + "\":{\"sRenderQualityLevel\":3}}}");
        Assert.Equal(3, GlobalSettings.GetRenderQualityLevel());
        // Level 3 of 5 puts the slider at 3 / 5 = 0.6.
        Assert.Equal(0.6f, slider.Value, 3);
    }
}
