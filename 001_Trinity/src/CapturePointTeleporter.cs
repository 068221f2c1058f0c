/*
 * Moves same-team players from a capture point's pad to an exit once they have stood in its
 * trigger long enough. A CapturePointCaptured message, such as the one CapturePointSpawner
 * broadcasts with its own transform, sets the team visuals, effects and exit. The server or an
 * offline game applies it directly, and the server passes it to clients through UpdtTele.
 * OnTriggerEnter queues matching players, and Update counts time while the queue is non-empty,
 * then teleports every queued collider when the delay passes. OnTriggerExit resets the timer once
 * the pad empties.
 */
using UnityEngine;
using System.Collections.Generic;
using Network = uLink.Network;
using RPCMode = uLink.RPCMode;

public class CapturePointTeleporter : Teleporter 
{
    /// <summary>
    /// Must equal the m_SpawnerID of the spawner this pad belongs to, since captures carrying any
    /// other id are ignored.
    /// </summary>
    public int m_SpawnerID;
    public GameObject m_BlueTeamVisuals;
    public GameObject m_RedTeamVisuals;
    public BasicEffect m_StartTeleportRed;
    public BasicEffect m_EndTeleportRed;
    public BasicEffect m_StartTeleportBlue;
    public BasicEffect m_EndTeleportBlue;

    public BasicEffect m_ChargeUpEffectRed;
    public BasicEffect m_ChargeUpEffectBlu;

    public float m_delayTime = 2.0f;
    private float m_accumulatedDelayTime = 0.0f;

    /// <summary>
    /// Colliders of same-team players waiting to teleport; other teams and non-player objects are
    /// never added.
    /// </summary>
    List<Collider> m_ObjectsInPoint = new List<Collider>();

    public void OnEnable()
    {
        Messenger<int, int, Transform>.AddListener(this.gameObject, MsgKeys.CapturePointCaptured, OnCapturePointCaptured);
    }

    public void OnDisable()
    {
        Messenger<int, int, Transform>.RemoveListener(this.gameObject, MsgKeys.CapturePointCaptured, OnCapturePointCaptured);
    }

    public override void OnTriggerEnter(Collider other)
    {
        KillTag objectTag = other.gameObject.GetComponent<KillTag>();

        if (null != objectTag && (objectTag.m_KillTagType == KillTag.KillTagType.Player))
        {
            int otherTeam = -1;
            Messenger<int>.Broadcast(other.gameObject, MsgKeys.GetTeam, ref otherTeam, MessengerMode.DONT_REQUIRE_LISTENER); //BasePlayerType Responds

            if (otherTeam == m_Team)
            {
                // The charge effect starts only for the first player in; later arrivals join the
                // countdown already running.
                if (m_ObjectsInPoint.Count == 0)
                {
                    if (Network.isServerOrCellServer)
                    {
                        // The server sends PlyChrg to the others; elsewhere it is called directly,
                        // and it only plays on a connected client.
                        NetworkManager.RPC(networkView, "PlyChrg", RPCMode.Others);
                    }
                    else
                    {
                        PlyChrg();
                    }
                }

                m_ObjectsInPoint.Add(other);
            }
        }
    }

    public override void OnTriggerExit(Collider other) 
    {
        m_ObjectsInPoint.Remove(other);

        if (m_ObjectsInPoint.Count == 0)
        {
            // Leaving drops the progress, so the next arrival waits the full delay again.
            m_accumulatedDelayTime = 0.0f;
        }
    }

    public void Update()
    {
        bool active = m_ObjectsInPoint.Count != 0;

        if (active)
        {
            m_accumulatedDelayTime += Time.deltaTime;
        }

        // The test is strictly greater: with m_delayTime 2.0 at 60 frames a second, the pad fires
        // on about the 121st occupied frame, when the sum first passes 2.0.
        if (m_accumulatedDelayTime > m_delayTime) //teleporter delay
        {
            m_accumulatedDelayTime = 0;

            for (int i = 0; i < m_ObjectsInPoint.Count; i++)
            {
                TeleportToExit(m_ObjectsInPoint[i]);
            }

            m_ObjectsInPoint.Clear();
        }
    }

    void OnCapturePointCaptured(ref int TeamCaptured, ref int spawnerID, ref Transform exit)
    {
        // ignore if this is not the capture point with our linked spawner id
        if (m_SpawnerID != spawnerID)
        {
            return;
        }

        // Only the server or an offline game applies the capture here; connected clients wait for
        // UpdtTele.
        if (!Network.isClient || Network.status != uLink.NetworkStatus.Connected)
        {
            UpdateTeleporterData(TeamCaptured, exit);
        }

        // if we are the server, tell the update to everyone
        if (Network.isServerOrCellServer)
        {
            // Sends this pad's team with the exit broken into position, rotation and scale values
            // rather than the Transform itself.
            NetworkManager.RPC(networkView, "UpdtTele", RPCMode.Others, m_Team, TeamCaptured, exit.position,
                                                                         exit.rotation, exit.localScale);
        }
    }

    private void UpdateTeleporterData(int TeamCaptured, Transform exit)
    {
        bool visible = false;
        Transform teleExit = null;
        // Visible only when the capturing team is not neutral and matches this pad; light gets
        // blue, any other team red. If another team captures, the visuals stay as they were, but
        // the exit is cleared and the collider disabled.
        if (TeamCaptured != GameManager.NeutralTeamID && m_Team == TeamCaptured)
        {
            visible = true;
            teleExit = exit;

            if (m_Team == TeamManager.LightTeamID) //team = 0 is light team
            {
                m_BlueTeamVisuals.SetActive(true);
                m_RedTeamVisuals.SetActive(false);
                SetStartTeleportEffect(m_StartTeleportBlue);
                SetEndTeleportEffect(m_EndTeleportBlue);
            }
            else
            {
                m_BlueTeamVisuals.SetActive(false);
                m_RedTeamVisuals.SetActive(true);
                SetStartTeleportEffect(m_StartTeleportRed);
                SetEndTeleportEffect(m_EndTeleportRed);
            }
        }
        else if (TeamCaptured == GameManager.NeutralTeamID)
        {
            m_BlueTeamVisuals.SetActive(false);
            m_RedTeamVisuals.SetActive(false);
            SetStartTeleportEffect(null);
            SetEndTeleportEffect(null);
        }

        SetExit(teleExit);

        if (!Network.isClient || Network.status != uLink.NetworkStatus.Connected)
        {
            BoxCollider box = GetComponent<BoxCollider>();
            if (box != null)
                box.enabled = visible;
        }
    }

    [RPC]
    protected void UpdtTele(int teleTeam, int TeamCaptured, Vector3 exitPosition, Quaternion exitRotation, Vector3 exitScale)
    {
        if (Network.isClient && Network.status == uLink.NetworkStatus.Connected)
        {
            m_Team = teleTeam;
            // Rebuilds an exit from the received values on a new GameObject so
            // UpdateTeleporterData can take a Transform.
            Transform exit = new GameObject().transform;
            exit.position = exitPosition;
            exit.rotation = exitRotation;
            exit.localScale = exitScale;
            UpdateTeleporterData(TeamCaptured, exit);
        }
    }
    
    [RPC]
    protected void PlyChrg()
    {
        if (Network.isClient && Network.status == uLink.NetworkStatus.Connected)
        {
            BasicEffect charge = m_Team == TeamManager.LightTeamID ? m_ChargeUpEffectBlu : m_ChargeUpEffectRed;

            if (charge != null)
            {
                PlayEffectAt(charge, gameObject, null, m_Team);
            }
        }
    }
}
