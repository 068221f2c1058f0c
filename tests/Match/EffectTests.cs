// Visual and audio effects (a ship's death effect and the match's fanfare in the run/ scenes; effect culling and lifetime).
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

    // The run/ zone: the local ship's death plays its explosion where it died; the finished match leaves the "battle" fanfare, which the
    // menu plays on its button a second after it loads.
    [Fact]
    public void Zone_ShipDeathPlaysItsEffect_MatchEndFanfarePlaysInTheMenu()
    {
        using var zone = ZoneMatch.Load();
        GameObject ship = ZoneMatch.Ship(ZoneMatch.Me);   // in the camera's view (effects far from it are culled)
        MatchScene.Run(0.5f);
        Vector3 at = ship.transform.position;
        MatchScene.Hit(ship, -100000f);
        MatchScene.Run(0.1f);
        BasicEffect boom = Assert.Single(Object.FindObjectsOfType<BasicEffect>(), e => e.name == "ExplosionFX(Clone)");
        Assert.Equal(at, boom.transform.position);
        Assert.True(boom.GetComponent<AudioSource>().isPlaying);

        Messenger.BroadcastToAllListeners("RequestEndMatch");
        BootScenes.Register(new BootScenes.Options { ApiUrl = "http://127.0.0.1:9/" });
        Application.LoadLevel("UI - Main Menu");
        MatchScene.Run(1.2f);
        BasicEffect fanfare = Assert.Single(Object.FindObjectsOfType<BasicEffect>(), e => e.name == "FanfareFX(Clone)");
        Assert.Equal(GameObject.Find("Fanfare-battle").transform.position, fanfare.transform.position);
        Assert.True(fanfare.GetIsPlaying());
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
