// Job 40: gamepad menu navigation (the stick moves the hover between linked buttons, A presses the hovered one).
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MatchGamepadTests
{
    static UIButton Button(string name, UIPanel opens)
    {
        UIButton b = MatchScene.Add<UIButton>(name);
        b.scriptWithMethodToInvoke = opens; b.methodToInvoke = "BringIn";
        b.gameObject.AddComponent<UIGamepadCompass>();
        return b;
    }

    static void Stick(float vertical, float seconds = 0.05f)
    {
        Input.SetAxis("Vertical", vertical);
        MatchScene.Run(seconds);
    }

    [Fact]
    public void Gamepad_StickMovesHoverAlongTheLinks_AndAPressesTheHoveredButton()
    {
        MatchScene.Reset();
        MatchScene.Add<UIManager>("ui");
        MatchScene.Add<UIGamepadManager>("gamepad");
        UIPanel play = MatchScene.Add<UIPanel>("playPanel"), options = MatchScene.Add<UIPanel>("optionsPanel");
        play.gameObject.SetActive(false); options.gameObject.SetActive(false);
        UIButton top = Button("Play", play), bottom = Button("Options", options);
        top.GetComponent<UIGamepadCompass>().nextDown = bottom.gameObject;
        MatchScene.Run(0.1f);

        Stick(-1f);   // down
        Assert.Equal(UIButton.CONTROL_STATE.OVER, bottom.controlState);
        Assert.Equal(UIButton.CONTROL_STATE.NORMAL, top.controlState);
        Stick(0f);
        Stick(1f);    // up again, by the link mirrored on the way down
        Assert.Equal(UIButton.CONTROL_STATE.OVER, top.controlState);
        Stick(0f);

        Input.SetButton("Fire1", true);
        MatchScene.Run(0.3f);
        Input.SetButton("Fire1", false);
        MatchScene.Run(0.1f);
        Assert.True(play.gameObject.activeSelf);
        Assert.False(options.gameObject.activeSelf);
        Assert.Empty(MatchScene.Errors);
    }
}
