/*
 * Plays a kill-taunt effect on this object at most once per cooldown window. The RPC finds the
 * killer's player node from its network view ID and broadcasts "PlayKillTaunt" to the killer's
 * ship. The listener on that ship then plays m_KillTauntEffect when this client is connected and
 * its timer has elapsed, and resets the timer. Update advances the timer by the frame time.
 */
using UnityEngine;

    public class Taunter : MonoBehaviour
    {
        public BasicEffect m_KillTauntEffect;

        private Timer m_TauntSpazTimer;
        public float m_TauntSpazTime = 5f;

        public void Awake()
        {
            // Clamps the cooldown to a positive minimum. Example: a value of 0 set in the
            // inspector becomes 0.0001 seconds.
            m_TauntSpazTime = Mathf.Max(m_TauntSpazTime, 0.0001f);
            m_TauntSpazTimer = new Timer(m_TauntSpazTime, true);
        }

        public void OnEnable()
        {
            Messenger.AddListener(gameObject, "PlayKillTaunt", OnPlayKillTaunt);
        }

        public void OnDisable()
        {
            Messenger.RemoveListener(gameObject, "PlayKillTaunt", OnPlayKillTaunt);
        }

        public void Update()
        {
            m_TauntSpazTimer.Update(Time.deltaTime);
        }

        [RPC]
        private void RPCPlayKillTaunt(uLink.NetworkViewID KillerNetworkViewID)
        {
            // The RPC acts only on a client that is connected and has NetworkObject.sm_Self
            // available.
            if (!uLink.Network.isClient || uLink.Network.status != global::uLink.NetworkStatus.Connected || null == NetworkObject.sm_Self)
                return;

            PlayerNode killer = NetworkObject.sm_Self.GetPlayerNodeFromID(KillerNetworkViewID);

            if (killer != null)
            {
                GameObject killerShip = killer.m_SpawnedObject.m_ShipInstance.gameObject;

                if (null != killerShip)
                    Messenger.Broadcast(killerShip, "PlayKillTaunt");
            }
        }

        private void OnPlayKillTaunt()
        {
            // Both the connection state and the timer are checked, so repeated taunts within the
            // cooldown are ignored.
            if (uLink.Network.isClient && uLink.Network.status == global::uLink.NetworkStatus.Connected && m_TauntSpazTimer.GetIsElapsed())
            {
                BasicEffect.PlayEffect(gameObject, m_KillTauntEffect);
                // Resetting starts a new cooldown window from this play.
                m_TauntSpazTimer.Reset();
            }
        }
    }
