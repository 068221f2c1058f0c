using UnityEngine;

// Useful for tracking when a player has reached a location. Should be added to an object
// at the desired location, with the collider set to trigger and the layer set appropriately.
public class TutorialPlayerListener : MonoBehaviour {

    /// <summary>
    /// Sentinel that stays in place when nothing answers GetLocalTeam.
    /// </summary>
    private const int kNoLocalTeam = -2;

    public float m_ColliderRadius = 300.0f;

	// Use this for initialization
	void Start ()
    {
        // If there's no collider, add a default
        if (null == collider)
        {
            SphereCollider sphereCollider = gameObject.AddComponent<SphereCollider>();
            sphereCollider.isTrigger = true;
            sphereCollider.radius = m_ColliderRadius;
        }
	}
    
    // Triggered only by enemy players, and only send a single event.
    void OnTriggerEnter(Collider other)
    {
        if (null == other)
        {
            return;
        }

        // Confirm this is a player
        PlayerNode playerNode = null;
        Messenger<PlayerNode>.Broadcast(other.gameObject, "GetPlayerNode", ref playerNode, true);
        if (playerNode == null)
        {
            return;
        }

        // Check which team the local player is on, return it they're not initialized yet.
        int localPlayerTeam = kNoLocalTeam;
        Messenger<int>.BroadcastToAllListeners(MsgKeys.GetLocalTeam, ref localPlayerTeam);
        // Until the local team is known, entries are ignored and the trigger stays armed.
        if (localPlayerTeam == kNoLocalTeam)
        {
            return;
        }

        // If we've encountered an enemy player, trigger the event, disable this trigger.
        if (playerNode.Metrics.Team != localPlayerTeam)
        {
            Messenger.BroadcastToAllListeners("TutorialEnemyPlayerEncountered");
            // Unity still sends trigger events to a disabled script, so turning off the collider
            // is what stops later events.
            if (null != collider)
            {
                collider.enabled = false;
            }
            enabled = false;
        }
    }
}
