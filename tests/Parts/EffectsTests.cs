// Job 45 of 003_part: the small effect scripts running together over frames.
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class EffectsTests
{
    [Fact]
    public void Job45_LookAtTurns_LifeBarFollowsMouse_RandomTintSetsColour()
    {
        PlayerLoop.Reset();
        Screen.SetResolution(800, 600, false);
        var target = new GameObject("target").transform;
        target.position = new Vector3(0, 0, 10);
        var looker = new GameObject("looker");
        looker.transform.rotation = Quaternion.LookRotation(Vector3.right);
        looker.AddComponent<LookAt>().LookAtTarget = target;
        var bar = new GameObject("bar");
        bar.AddComponent<MeshRenderer>();
        bar.AddComponent<LifeBar>();
        var tinted = new GameObject("tinted");
        tinted.AddComponent<MeshRenderer>();
        tinted.AddComponent<RandomTint>();
        Input.SetMousePosition(new Vector3(200, 300, 0));

        PlayerLoop.RunFrames(1);
        float firstTurn = Vector3.Angle(looker.transform.forward, Vector3.forward);
        Assert.InRange(firstTurn, 1f, 89f);
        PlayerLoop.RunFrames(120);
        Assert.True(Vector3.Angle(looker.transform.forward, Vector3.forward) < 0.5f);
        Assert.Equal(0.25f, bar.renderer.material.GetFloat("_Cutoff"), 4);
        Color c = tinted.renderer.material.color;
        foreach (float ch in new[] { c.r, c.g, c.b }) Assert.InRange(ch, 0.6f, 0.8f);
        Assert.Equal(1f, c.a);
    }
}
