// The game's core: Messenger queries answered by the game's own listeners, JsonWrapper and Utilities helpers.
using System;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MessengerTests
{
    [Fact]
    public void Messenger_ListenersAnswerQueriesByRef_OnlyForTheirOwnHierarchy()
    {
        UnityEngine.PlayerLoop.Reset();
        var ship = new GameObject("ship");
        var hardpoint = new GameObject("hardpoint");
        hardpoint.transform.parent = ship.transform;
        hardpoint.AddComponent<BoostList>().m_Boosts = new Loadout[2];
        var other = new GameObject("other");
        other.AddComponent<BoostList>().m_Boosts = new Loadout[5];
        var empty = new GameObject("empty");
        UnityEngine.PlayerLoop.RunFrames(1);

        int count = -1;
        Assert.True(Messenger<int>.Broadcast(ship, "GetBoostCount", ref count));
        Assert.Equal(2, count);
        count = -1;
        Assert.False(Messenger<int>.Broadcast(empty, "GetBoostCount", ref count, MessengerMode.DONT_REQUIRE_LISTENER));
        Assert.Equal(-1, count);
        Assert.True(Messenger<int>.BroadcastToAllListeners("GetBoostCount", ref count));

        hardpoint.SetActive(false);
        count = -1;
        Assert.False(Messenger<int>.Broadcast(ship, "GetBoostCount", ref count, true));
        Assert.Equal(-1, count);

        UnityEngine.Object.Destroy(other);
        UnityEngine.PlayerLoop.RunFrames(1);
        Assert.False(Messenger<int>.BroadcastToAllListeners("GetBoostCount", ref count));
    }

    [Fact]
    public void JsonWrapper_LeavesOutJsonIgnore_AndUtilitiesFormat()
    {
        var metrics = new MetricsManager { Handle = "pilot", SessionID = 77, Score = 12 };
        string json = JsonWrapper.Serialize(metrics);
        Assert.DoesNotContain("SessionID", json);
        MetricsManager back = JsonWrapper.Deserialize<MetricsManager>(json);
        Assert.Equal("pilot", back.Handle);
        Assert.Equal(12, back.Score);
        Assert.Equal(0, back.SessionID);

        Assert.Equal("XIV", Utilities.ToRoman(14));
        Assert.Equal("26:03:05", Utilities.TimeSpanToHourMinSec(new TimeSpan(1, 2, 3, 5)));
        Assert.Equal("FF0033", Utilities.ColorToHex(new Color(1f, 0f, 0.2f)));
        Assert.Equal("9e107d9d372bb6826bd81d3542a419d6", Utilities.Md5Sum("The quick brown fox jumps over the lazy dog"));
    }
}
