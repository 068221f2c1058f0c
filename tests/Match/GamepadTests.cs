// Gamepad menu navigation (the stick moves the focus along the menu bar's linked buttons, A presses the focused one, B shows
// no menu, a mouse click leaves gamepad mode).
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MatchGamepadTests : MenuTest
{
    static UIButton.CONTROL_STATE State(string button) => GameObject.Find(button).GetComponent<UIButton>().controlState;

    // The start program's menu, signed in against the backend stand-in, with the gamepad as the start program's presses give it.
    [Fact]
    public void Gamepad_StickMovesFocusAlongTheMenuBar_AOpensTheFocusedPanel_BClosesIt_AMouseClickLeavesGamepadMode()
    {
        MenuBoot.SignIn();
        SocialScenes.Pad("Horizontal=1");   // right, from the bar's first button
        Assert.Equal(UIButton.CONTROL_STATE.OVER, State("ButtonLord"));
        Assert.Equal(UIButton.CONTROL_STATE.NORMAL, State("ButtonShop"));
        SocialScenes.Pad("Horizontal=-1");   // back, by the link mirrored on the way
        Assert.Equal(UIButton.CONTROL_STATE.OVER, State("ButtonShop"));

        SocialScenes.Pad("Fire1");
        UnityEngine.PlayerLoop.RunFrames(30);
        Assert.NotNull(GameObject.Find("PanelShop"));
        Assert.Null(GameObject.Find("PanelLord"));
        SocialScenes.Pad("Fire2");
        UnityEngine.PlayerLoop.RunFrames(30);
        Assert.Null(GameObject.Find("PanelShop"));

        Input.SetMouseButton(0, true);
        UnityEngine.PlayerLoop.RunFrames(1);
        Input.SetMouseButton(0, false);
        SocialScenes.Pad("Fire1");   // the mouse took over: A does nothing
        UnityEngine.PlayerLoop.RunFrames(30);
        Assert.Null(GameObject.Find("PanelShop"));
    }
}
