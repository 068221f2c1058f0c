// Job 40: gamepad menu navigation (the stick moves the focus along the menu bar's linked buttons, A presses the focused one).
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MatchGamepadTests
{
    static UIButton.CONTROL_STATE State(string button) => GameObject.Find(button).GetComponent<UIButton>().controlState;

    // The start program's menu scene, with the gamepad as the start program's presses give it.
    [Fact]
    public void Gamepad_StickMovesFocusAlongTheMenuBar_AndAOpensTheFocusedPanel()
    {
        RunMenu.Load();
        SocialScenes.Pad("Horizontal=1");   // right, from the bar's first button
        Assert.Equal(UIButton.CONTROL_STATE.OVER, State("ButtonLord"));
        Assert.Equal(UIButton.CONTROL_STATE.NORMAL, State("ButtonShop"));
        SocialScenes.Pad("Horizontal=-1");   // back, by the link mirrored on the way
        Assert.Equal(UIButton.CONTROL_STATE.OVER, State("ButtonShop"));

        SocialScenes.Pad("Fire1");
        UnityEngine.PlayerLoop.RunFrames(30);
        Assert.NotNull(GameObject.Find("PanelShop"));
        Assert.Null(GameObject.Find("PanelLord"));
    }
}
