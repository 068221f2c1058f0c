// Job 38 (visual and audio effects; its job test is in tests/Match): the fanfare a finished match leaves for the menu, and stopping it.
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class EndFanfareTests
{
    static FanfareListener Listener(string key, BasicEffect shine, Vector3 at)
    {
        var l = EndScene.Off<FanfareListener>(key + " button");
        l.GetComponent<OptionOwnedUIToggle>().m_FocusKey = key;
        l.m_FanfareBasicEffect = shine;
        l.transform.position = at;
        return EndScene.Wake(l);
    }

    [Fact]
    public void Fanfare_PendingKeyPlaysOnItsButtonAfterTheMenuLoads_StopEndsIt_AndTheNextFanfarePlaysAgain()
    {
        EndScene.Reset();
        var shine = PlayerLoop.MakePrefab("shine", go =>
        {
            go.AddComponent<BasicEffect>();
            var a = go.AddComponent<AudioSource>();
            a.clip = new AudioClip { length = 2f }; a.loop = true;
            go.AddComponent<AudioEmitter>();
        }).GetComponent<BasicEffect>();
        Listener("battle", shine, new Vector3(3f, 1f, 0f));
        Listener("grounds", shine, new Vector3(-3f, 1f, 0f));
        FanfareManager.SetPendingFanfare("battle");   // as a finished match does
        EndScene.Add<FanfareManager>("fanfare");
        EndScene.Run(0.5f);
        Assert.Empty(Object.FindObjectsOfType<BasicEffect>());
        EndScene.Run(0.6f);
        BasicEffect played = Assert.Single(Object.FindObjectsOfType<BasicEffect>());
        Assert.Equal(new Vector3(3f, 1f, 0f), played.transform.position);
        Assert.True(played.GetIsPlaying());

        FanfareManager.StopAllFanfare();
        Assert.False(played.GetIsPlaying());
        EndScene.Run(0.5f);

        FanfareManager.SetPendingFanfare("grounds");
        EndScene.Add<FanfareManager>("fanfare again");
        EndScene.Run(1.1f);
        played = Assert.Single(Object.FindObjectsOfType<BasicEffect>());
        Assert.Equal(new Vector3(-3f, 1f, 0f), played.transform.position);
        Assert.True(played.GetIsPlaying());
        EndScene.Reset();
    }
}
