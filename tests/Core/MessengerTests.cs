// The game's core: Messenger queries answered by the game's own listeners.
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
        // One frame lets the BoostList listeners register.
        UnityEngine.PlayerLoop.RunFrames(1);

        int count = -1;
        // Broadcast reaches only listeners in ship's hierarchy: the hardpoint answers 2, never
        // other's 5.
        Assert.True(Messenger<int>.Broadcast(ship, "GetBoostCount", ref count));
        Assert.Equal(2, count);
        count = -1;
        // With no listener and DONT_REQUIRE_LISTENER, Broadcast returns false and leaves count
        // untouched.
        Assert.False(Messenger<int>.Broadcast(empty, "GetBoostCount", ref count, MessengerMode.DONT_REQUIRE_LISTENER));
        Assert.Equal(-1, count);
        Assert.True(Messenger<int>.BroadcastToAllListeners("GetBoostCount", ref count));

        // An inactive listener does not answer, even inside the hierarchy.
        hardpoint.SetActive(false);
        count = -1;
        Assert.False(Messenger<int>.Broadcast(ship, "GetBoostCount", ref count, true));
        Assert.Equal(-1, count);

        // After a frame the destroyed listener is gone; with the hardpoint inactive no listener
        // remains.
        UnityEngine.Object.Destroy(other);
        UnityEngine.PlayerLoop.RunFrames(1);
        Assert.False(Messenger<int>.BroadcastToAllListeners("GetBoostCount", ref count));
    }
}
