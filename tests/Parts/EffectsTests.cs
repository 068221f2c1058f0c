// 003_part: the small effect scripts of the parts scene running together over frames.
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class EffectsTests
{
    [Fact]
    public void LookAtTurns_LifeBarFollowsMouse_RandomTintSetsColour_HammerAndTeleporterMakeTheirEffects()
    {
        // At 800 wide, a mouse at x 200 is 200 / 800 = 0.25 of the screen, the cutoff checked
        // below.
        Screen.SetResolution(800, 600, false);
        PartsScene.Load();
        Transform turret = GameObject.Find("Turret").transform, unit = GameObject.Find("Unit").transform;
        float before = Vector3.Angle(turret.forward, unit.position - turret.position);
        Input.SetMousePosition(new Vector3(200, 300, 0));

        PlayerLoop.RunFrames(180);
        // The turret has turned, and now points within 0.5° of the unit.
        Assert.True(Vector3.Angle(turret.forward, unit.position - turret.position) < Mathf.Min(before, 0.5f));
        Assert.Equal(0.25f, GameObject.Find("Life Bar").renderer.material.GetFloat("_Cutoff"), 4);
        Color c = GameObject.Find("Crate").renderer.material.color;
        // Each colour channel must land in 0.6 to 0.8, with alpha left at 1.
        foreach (float ch in new[] { c.r, c.g, c.b }) Assert.InRange(ch, 0.6f, 0.8f);
        Assert.Equal(1f, c.a);
        Assert.Equal(new Vector3(2, 1.25f, -3), GameObject.Find("Sparks(Clone)").transform.position, new Near());
        Assert.Equal(new Vector3(18, 2, -3), GameObject.Find("Teleport Flash(Clone)").transform.position);
    }

    class Near : System.Collections.Generic.IEqualityComparer<Vector3>
    {
        public bool Equals(Vector3 a, Vector3 b) => Vector3.Distance(a, b) < 0.05f;
        /// <summary>
        /// A constant hash keeps the tolerant Equals consistent: near vectors must not hash apart.
        /// </summary>
        public int GetHashCode(Vector3 v) => 0;
    }
}
