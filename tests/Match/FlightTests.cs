// Job 26: ship flight and input (the local ship's input handler steers toward the mouse and thrusts on the key).
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MatchFlightTests
{
    static void Static(System.Type t, string field, object value)
        => t.GetField(field, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);

    // The default key bindings, registered once per world as the start scene does.
    static void Bindings()
    {
        foreach (string map in new[] { "sm_KeyCTMBindIDs", "sm_KeyLegacyBindIDs", "sm_KeyJoystickBindIDs" })
            Static(typeof(InputAdapter), map, new Dictionary<Constants.KeyBindID, string>());
        Static(typeof(InputAdapter), "sm_This", null);
        Static(typeof(cInputInitializer), "sm_This", null);
        MatchScene.Add<InputAdapter>("input");
        MatchScene.Add<cInputInitializer>("bindings");
        InputAdapter.SetCurrentInputMode(InputAdapter.InputType.Input_CTM);
    }

    internal static Thruster Ship()
    {
        GameObject ship = MatchScene.Inactive("ship");
        ship.AddComponent<Rigidbody>().drag = 2f;
        Thruster t = ship.AddComponent<Thruster>();
        t.m_MaxNormalSpeed = 80f; t.m_ShouldBank = false;
        ship.SetActive(true);
        return t;
    }

    [Fact]
    public void Flight_LocalShipTurnsTowardTheMouse_ThrustsToTopSpeed_AndStopsWhenLocked()
    {
        MatchScene.Reset();
        Bindings();
        Camera cam = MatchScene.Add<Camera>("Main Camera");
        cam.tag = "MainCamera"; cam.transform.position = new Vector3(0f, 0f, -50f);
        GameObject handler = PlayerLoop.MakePrefab("handler", go => go.AddComponent<InputHandler>());
        MatchScene.Add<InputHandlerManager>("inputManager").m_InputHandlerPrefabToAttach = handler.GetComponent<InputHandler>();
        Thruster ship = Ship();
        MatchScene.Run(0.1f);
        GameObject shipGo = ship.gameObject;
        Messenger<GameObject>.BroadcastToAllListeners("LocalPlayerLoaded", ref shipGo);

        Input.SetMousePosition(new Vector3(Screen.width / 2f, Screen.height - 10f, 0f));   // straight above the ship
        Input.SetKey(KeyCode.UpArrow, true);
        MatchScene.Run(3f);
        Rigidbody body = ship.GetComponent<Rigidbody>();
        Assert.Equal(90f, ship.transform.eulerAngles.z, 0);
        Assert.InRange(body.velocity.y, 75f, 81f);
        Assert.InRange(Mathf.Abs(body.velocity.x), 0f, 2f);

        bool locked = true;
        Messenger<bool>.BroadcastToAllListeners("SetPlayerControlsLocked", ref locked);
        MatchScene.Run(3f);
        Assert.True(body.velocity.magnitude < 5f);
        Input.SetKey(KeyCode.UpArrow, false);
        Assert.Empty(MatchScene.Errors);
    }

    internal static void Steer(Thruster ship, float seconds, bool afterburner)
    {
        for (int i = 0; i < Mathf.CeilToInt(seconds / PlayerLoop.FrameTime); i++)
        {
            float thrust = 1f; bool ab = afterburner;
            Messenger<float, bool>.Broadcast(ship.gameObject, "SetThrust", ref thrust, ref ab);
            UnityEngine.PlayerLoop.RunFrames(1);
        }
    }

    [Fact]
    public void Afterburner_RaisesTopSpeedForHealth_OverheatsLow_AndSlowsObeyTheCap()
    {
        MatchScene.Reset();
        Thruster ship = Ship();
        ship.gameObject.SetActive(false);
        ship.m_UseAfterburner = true;   // 130, 100 to start, 35 a second, overheats at 100
        var health = ship.gameObject.AddComponent<EnergyPool>();
        health.m_Current = 300f; health.m_RegenerationAmount = 0f;
        ship.gameObject.SetActive(true);
        Rigidbody body = ship.GetComponent<Rigidbody>();

        Steer(ship, 3f, false);
        Assert.InRange(body.velocity.magnitude, 78f, 80.01f);
        Steer(ship, 2f, true);
        Assert.InRange(body.velocity.magnitude, 125f, 130.01f);
        Assert.InRange(MatchCombatTests.Energy(ship.gameObject, EnergyPool.Type.HEALTH), 128f, 133f);   // 300 - 100 - 2 s x 35

        Steer(ship, 3f, true);   // down to 100: overheated, back to normal speed, no more drain
        Assert.InRange(body.velocity.magnitude, 78f, 80.01f);
        Assert.InRange(MatchCombatTests.Energy(ship.gameObject, EnergyPool.Type.HEALTH), 95f, 100f);

        float slow = -0.5f;
        Messenger<float>.Broadcast(ship.gameObject, MsgKeys.SetSpeedAdjust, ref slow);
        Steer(ship, 1f, false);
        Assert.InRange(body.velocity.magnitude, 38f, 40.01f);
    }
}
