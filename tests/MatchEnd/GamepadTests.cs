// Job 40 (gamepad menu navigation; its job test is in tests/Match): hotkeys, the back button, leaving for the mouse, and a dialog's start focus.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class EndGamepadTests
{
    static UIPanel Opens(UIButton b)
    {
        var target = EndScene.Add<UIPanel>(b.name + " panel");
        target.gameObject.SetActive(false);
        b.scriptWithMethodToInvoke = target; b.methodToInvoke = "BringIn";
        return target;
    }

    static UIButton Button(string name, GameObject parent = null, string hotkey = null, bool startHovered = false)
    {
        var b = EndScene.Off<UIButton>(name, parent);
        var c = b.gameObject.AddComponent<UIGamepadCompass>();
        c.hotkey = hotkey; c.startHovered = startHovered;
        return EndScene.Wake(b);
    }

    static void Press(string button)
    {
        Input.SetButton(button, true);
        EndScene.Run(0.3f);
        Input.SetButton(button, false);
        EndScene.Run(0.1f);
    }

    [Fact]
    public void Gamepad_HotkeyPressesItsButton_BackShowsNoMenu_ADialogFocusesItsStartButton_AMouseClickLeavesGamepadMode()
    {
        EndScene.Reset();
        EndScene.Add<UIManager>("ui");
        EndScene.Add<UIGamepadManager>("gamepad");
        UIPanel playing = Opens(Button("Play", startHovered: true)), store = Opens(Button("Store", hotkey: "Fire3"));
        var menus = EndScene.Record<MainMenuManager.Menu>(MsgKeys.DisplayMenu);
        Input.SetAxis("Horizontal", 0.5f);   // the stick moves: gamepad mode
        PlayerLoop.RunFrames(1);
        Input.SetAxis("Horizontal", 0f);
        EndScene.Run(0.1f);

        Press("Fire3");
        Assert.True(store.gameObject.activeSelf);
        Assert.False(playing.gameObject.activeSelf);
        Press("Fire2");
        Assert.Equal(new[] { MainMenuManager.Menu.None }, menus);

        var dialog = EndScene.Add<UIPanel>("dialog");    // a dialog opened in gamepad mode takes the focus
        UIPanel confirmed = Opens(Button("Ok", dialog.gameObject, startHovered: true));
        PlayerLoop.RunFrames(1);
        Press("Fire1");
        Assert.True(confirmed.gameObject.activeSelf);
        Assert.False(playing.gameObject.activeSelf);

        confirmed.gameObject.SetActive(false);
        Input.SetMouseButton(0, true);
        PlayerLoop.RunFrames(1);
        Input.SetMouseButton(0, false);
        Press("Fire1");                      // the mouse took over: A does nothing
        Assert.False(confirmed.gameObject.activeSelf);
        EndScene.Reset();
    }
}
