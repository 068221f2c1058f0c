// Ship flight and input (in the run/ zone the local ship's input handler turns it to the mouse, thrusts on the key, flies by the arrow keys while the fire key fires, follows the stick).
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MatchFlightTests
{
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
    public void Flight_TheZonesLocalShip_TurnsToTheMouse_ThrustsOnTheKey_FiresWhileTheArrowsFlyIt_AndFollowsTheStick()
    {
        using var zone = ZoneMatch.Load();
        GameObject me = ZoneMatch.Ship(ZoneMatch.Me);
        Rigidbody body = me.GetComponent<Rigidbody>();
        me.transform.position = new Vector3(me.transform.position.x / 2f, 0f, 0f);   // out of its base's depot, where loadouts are locked
        MatchScene.Run(0.5f);   // (and the input handler comes once the ship has started)
        float mana = MatchCombatTests.Energy(me, EnergyPool.Type.MANA);
        Input.SetKey(KeyCode.Q, true);   // the dragon's primary fire key
        MatchScene.Run(0.1f);
        Input.SetKey(KeyCode.Q, false);
        Assert.True(MatchCombatTests.Energy(me, EnergyPool.Type.MANA) < mana);
        Assert.Contains(Object.FindObjectsOfType<Projectile>(), p => Vector3.Distance(p.transform.position, me.transform.position) < 40f);

        Input.SetMousePosition(Camera.main.WorldToScreenPoint(me.transform.position + new Vector3(0f, 100f, 0f)));   // straight above the ship
        Input.SetKey(KeyCode.UpArrow, true);   // the thrust key
        MatchScene.Run(2f);
        Input.SetKey(KeyCode.UpArrow, false);
        Assert.Equal(90f, me.transform.eulerAngles.z, 0);
        Assert.InRange(body.velocity.y, 60f, 81f);

        mana = MatchCombatTests.Energy(me, EnergyPool.Type.MANA);
        Input.SetKey(KeyCode.RightArrow, true);   // an arrow key and the fire key at once: the keyboard, not the stick
        Input.SetKey(KeyCode.Q, true);
        MatchScene.Run(2f);
        Input.SetKey(KeyCode.RightArrow, false);
        Input.SetKey(KeyCode.Q, false);
        Assert.True(body.velocity.x > 40f, body.velocity.ToString());
        Assert.True(MatchCombatTests.Energy(me, EnergyPool.Type.MANA) < mana);

        Input.SetAxis("Horizontal", -1f);   // the stick pushed left
        MatchScene.Run(2f);
        Input.SetAxis("Horizontal", 0f);
        Assert.Equal(180f, me.transform.eulerAngles.z, 0);
        Assert.True(body.velocity.x < -40f, body.velocity.ToString());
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
