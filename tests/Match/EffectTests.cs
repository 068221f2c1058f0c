// Job 38: visual and audio effects (a unit's death effect plays its sound where it died, then goes back to the pool).
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MatchEffectTests
{
    static BasicEffect Boom(float seconds) => PlayerLoop.MakePrefab("boom", go =>
    {
        go.AddComponent<BasicEffect>();
        go.AddComponent<AudioSource>().clip = new AudioClip { length = seconds };
        go.AddComponent<AudioEmitter>();
    }).GetComponent<BasicEffect>();

    static GameObject Unit(BasicEffect deathEffect, Vector3 at)
    {
        GameObject unit = MatchCombatTests.Unit("creep", 1, 100f);
        unit.transform.position = at;
        unit.GetComponent<Spawnable>().m_DeathEffect = deathEffect;
        return unit;
    }

    [Fact]
    public void DeathEffect_PlaysSoundWhereTheUnitDied_ThenReturnsToThePoolForReuse()
    {
        MatchScene.Reset();
        BasicEffect boom = Boom(1f);
        GameObject first = Unit(boom, new Vector3(30f, 4f, 0f)), second = Unit(boom, new Vector3(-8f, 2f, 0f));
        MatchScene.Run(0.1f);

        MatchScene.Hit(first, -5000f);
        MatchScene.Run(0.1f);
        BasicEffect played = Assert.Single(Object.FindObjectsOfType<BasicEffect>());
        Assert.Equal(new Vector3(30f, 4f, 0f), played.transform.position);
        Assert.True(played.GetIsPlaying());
        Assert.True(played.GetComponent<AudioSource>().isPlaying);

        MatchScene.Run(1.1f);
        Assert.False(played.gameObject.activeSelf);   // done: pooled

        MatchScene.Hit(second, -5000f);
        MatchScene.Run(0.1f);
        Assert.Same(played, Assert.Single(Object.FindObjectsOfType<BasicEffect>()));
        Assert.Equal(new Vector3(-8f, 2f, 0f), played.transform.position);
        Assert.Empty(MatchScene.Errors);
    }

    [Fact]
    public void Effects_FarFromTheCameraAreCulled_AndLifetimeStopsLoopingSound()
    {
        MatchScene.Reset();
        MatchScene.Add<Camera>("Main Camera").tag = "MainCamera";
        BasicEffect looping = Boom(1f);
        looping.GetComponent<AudioSource>().loop = true;
        looping.m_LifeTime = 2f;
        var near = new GameObject("near"); var far = new GameObject("far");
        far.transform.position = new Vector3(400f, 301f, 0f);

        Assert.Null(BasicEffect.PlayEffect(far, looping));
        BasicEffect fx = BasicEffect.PlayEffect(near, looping);
        MatchScene.Run(1.5f);
        Assert.True(fx.gameObject.activeSelf);   // loops past its clip
        MatchScene.Run(1f);
        Assert.False(fx.gameObject.activeSelf);
    }
}
