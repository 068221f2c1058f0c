/*
 * Shows one teammate's HUD slot: name, level, mastery, health and mana, ship thumbnail, and the
 * dead, respawn-countdown and disconnected indicators. The slot binds to the player whose team
 * equals m_LocalTeamID and whose team index equals m_Index. That player is found by polling the
 * player list at start or after a team change, and by filtering the added-player and stats
 * messages. UpdateFromPlayer does the full refresh and stores the player in m_MonitorNode, which
 * the death, disconnect and level handlers check before acting. While that player has no spawned
 * object, MonitorRespawnTimer ticks the countdown each frame.
 */
using UnityEngine;
using System.Collections;
using PlatformSpecificUtils;
using PlayerStatEnums;

public class PanelHUDTeammate : MonoBehaviour {
    /// <summary>
    /// Team slot this panel shows; it is matched against PlayerNode.m_TeamIndex.
    /// </summary>
    public int m_Index = 0;
    public WebUIImage m_IconWeb = null;
    public SpriteText m_PlayerLevel = null;
    public SpriteText m_PlayerName = null;
    public EnergyKeeper m_HealthMonitor = null;
    public EnergyKeeper m_ManaMonitor = null;
    public GameObject m_DeadState = null;
    public SpriteText m_RespawnTimer = null;
    public GameObject m_DisconnectedState = null;
    public AudioEmitter m_DisconnectedTeammateAudioSound = null;
    protected GameObject m_IconInstance = null;
    protected PlayerNode m_MonitorNode = null;
    protected bool m_MonitoringRespawn = false;
    /// <summary>
    /// All MasteryKeeper components on this object, gathered in Awake; each is handed the monitored
    /// node on every refresh.
    /// </summary>
    protected MasteryKeeper[] m_MasteryKeepers = null;
    /// <summary>
    /// Stays -1 until Start asks for the local team; the message filters compare each player's team
    /// with this value.
    /// </summary>
    protected int m_LocalTeamID = -1;

    void Awake() {
        m_MasteryKeepers = GetComponents<MasteryKeeper>();
    }

    void OnEnable() {
        if(null != m_RespawnTimer) { m_RespawnTimer.Hide(true); }
        // Each listener added here is removed in OnDisable with the same key and handler.
        Messenger<int>.AddListener(gameObject, MsgKeys.SetLocalTeam, OnSetLocalTeam);
        Messenger<PlayerNode>.AddListener(gameObject, MsgKeys.AddedPlayer, OnAddedPlayer);
        Messenger<PlayerNode>.AddListener(gameObject, MsgKeys.UpdatePlayerStats, OnUpdatePlayerStats);
        Messenger<GameObject, PlayerNode, float>.AddListener(gameObject, MsgKeys.PlayerDied, OnPlayerDied);
        Messenger<PlayerNode>.AddListener(gameObject, MsgKeys.PlayerDisconnected, OnPlayerDisconnectedMessage);
        Messenger<PlayerNode>.AddListener(gameObject, MsgKeys.PlayerLevelAltered, OnPlayerLevelAltered);
    }
    
    void OnDisable() {
        Messenger<int>.RemoveListener(gameObject, MsgKeys.SetLocalTeam, OnSetLocalTeam);
        Messenger<PlayerNode>.RemoveListener(gameObject, MsgKeys.AddedPlayer, OnAddedPlayer);
        Messenger<PlayerNode>.RemoveListener(gameObject, MsgKeys.UpdatePlayerStats, OnUpdatePlayerStats);
        Messenger<GameObject, PlayerNode, float>.RemoveListener(gameObject, MsgKeys.PlayerDied, OnPlayerDied);
        Messenger<PlayerNode>.RemoveListener(gameObject, MsgKeys.PlayerDisconnected, OnPlayerDisconnectedMessage);
        Messenger<PlayerNode>.RemoveListener(gameObject, MsgKeys.PlayerLevelAltered, OnPlayerLevelAltered);
        // Clears the respawn guard so a new MonitorRespawnTimer can be started after the panel is
        // enabled again.
        m_MonitoringRespawn = false;
    }

    void Start() {
        // The local team comes back through the ref argument of the broadcast.
        Messenger<int>.BroadcastToAllListeners(MsgKeys.GetLocalTeam, ref m_LocalTeamID);
        StartCoroutine("HideAllConditionally");
    }

    IEnumerator HideAllConditionally() {
        // Hides all renderers, waits one frame and hides them again, then looks up the player; if
        // a player is found, UpdateFromPlayer turns the renderers back on.
        if(null == m_IconInstance) {
            SetAllVisible(false);
            yield return null;
            SetAllVisible(false);
            FetchCurrentPlayer();
        }
    }
    
    void SetAllVisible(bool visible) {
        // Covers every Renderer in the children, including the respawn timer and the state
        // objects, which is why UpdateFromPlayer saves the timer's hidden state first.
        Renderer[] rendererList = gameObject.GetComponentsInChildren<Renderer>();
        foreach(Renderer currRenderer in rendererList) { currRenderer.enabled = visible; }
    }
    
    void OnSetLocalTeam(ref int localTeam) {
        // Repeats of the current team are ignored; on a real change the old binding is dropped and
        // the slot rebinds to the player at this index on the new team.
        if(m_LocalTeamID != localTeam) {
            m_LocalTeamID = localTeam;
            DestroyIcon();
            m_MonitorNode = null;
            SetAllVisible(false);
            FetchCurrentPlayer();
        }
    }

    void FetchCurrentPlayer() {
        System.Collections.ArrayList connectedPlayListNodes = null;
        // The list is filled through the ref argument; a null list leaves the slot hidden, and
        // only the first node matching both team and index is used.
        Messenger<System.Collections.ArrayList>.BroadcastToAllListeners("GetPlayerList", ref connectedPlayListNodes);
        if(null != connectedPlayListNodes) {
            foreach(PlayerNode currNode in connectedPlayListNodes) {
                if(currNode.Metrics.Team == m_LocalTeamID && currNode.m_TeamIndex == m_Index) {
                    UpdateFromPlayer(currNode);
                    break;
                }
            }
        }
    }

    void OnAddedPlayer(ref PlayerNode node) {
        // Both handlers accept only the node for this slot's team and index.
        if(node.Metrics.Team != m_LocalTeamID) { return; }
        if(node.m_TeamIndex != m_Index) { return; }
        UpdateFromPlayer(node);
    }

    void OnUpdatePlayerStats(ref PlayerNode node) {
        if(node.Metrics.Team != m_LocalTeamID) { return; }
        if(node.m_TeamIndex != m_Index) { return; }
        UpdateFromPlayer(node);
    }

    void UpdateFromPlayer(PlayerNode node) {
        m_MonitorNode = node;
        // Read before SetAllVisible(true), which also enables the timer's renderers, so the dead
        // branch can restore the hidden state it had; with no timer this is just true.
        bool wasHidden = (null != m_RespawnTimer) ? m_RespawnTimer.IsHidden() : true;
        SetAllVisible(true);
        // The name and level texts are written only when they differ from the node's handle and
        // level.
        if(null != m_PlayerName && m_PlayerName.Text != node.Metrics.Handle) { m_PlayerName.Text = node.Metrics.Handle; }
        if(null != m_PlayerLevel && m_PlayerLevel.Text != node.Metrics.Level.ToString()) { 
            m_PlayerLevel.Text = node.Metrics.Level.ToString(); 
        }
        foreach(MasteryKeeper currMasteryKeeper in m_MasteryKeepers) { 
            currMasteryKeeper.SetFromPlayerNode(node);
        }
        // A spawned ship instance means the player is alive: the health and mana keepers are
        // pointed at the ship and both death indicators are cleared.
        if(null != node.m_SpawnedObject && null != node.m_SpawnedObject.m_ShipInstance) {
            GameObject shipObject = node.m_SpawnedObject.m_ShipInstance.gameObject;
            if(null != m_HealthMonitor) { m_HealthMonitor.MonitorObject(shipObject); }
            if(null != m_ManaMonitor) { m_ManaMonitor.MonitorObject(shipObject); }
            if(null != m_DeadState) { m_DeadState.SetActive(false); }
            if(null != m_RespawnTimer) { m_RespawnTimer.Hide(true); }
        } else {
            // The dead indicator shows unless the player is disconnected and a disconnected
            // indicator exists to replace it. For example, a disconnected player with
            // m_DisconnectedState set gives dead off and disconnected on; without it, the dead
            // indicator stays on.
            if(null != m_DeadState) { m_DeadState.SetActive(!node.IsDisconnected() || null == m_DisconnectedState); }
            if(null != m_RespawnTimer) { m_RespawnTimer.Hide(wasHidden); }
            // m_MonitoringRespawn keeps a second countdown coroutine from starting while one runs.
            if(null != m_RespawnTimer && !m_MonitoringRespawn) { StartCoroutine(MonitorRespawnTimer()); }
        }
        if(null != m_DisconnectedState) { m_DisconnectedState.SetActive(node.IsDisconnected()); }
        if(null != m_IconWeb) {
            QuavaVoAPIModels.Option outModel = null;
            // Looks up the ship option by ID and loads its thumbnail URL into the web image; if
            // the lookup fails, the current image is left as it is.
            if(QuavaVoAPIUtilities.GetOption(node.Metrics.ShipOptionID, out outModel, QuavaVo.Localization.Locale.xx)) {
                m_IconWeb.LoadImage(outModel.ThumbnailUrl);
            }
        }
    }

    void DestroyIcon() {
        if(null != m_IconInstance) { Destroy(m_IconInstance); m_IconInstance = null; }
    }

    /// Bubbled Messages
    void OnPlayerDied(ref GameObject DeadPlayer, ref PlayerNode DeadPlayerNode, ref float RespawnTime) {
        // Acts only when the dead node is the one this slot monitors, applying the same
        // dead/disconnected rule as UpdateFromPlayer and starting the countdown if none is
        // running.
        if(null != m_MonitorNode && m_MonitorNode == DeadPlayerNode) {
            if(null != m_DeadState) { m_DeadState.SetActive(!m_MonitorNode.IsDisconnected() || null == m_DisconnectedState); }
            if(null != m_DisconnectedState) { m_DisconnectedState.SetActive(m_MonitorNode.IsDisconnected()); }
            if(null != m_RespawnTimer && !m_MonitoringRespawn) { StartCoroutine(MonitorRespawnTimer()); }
        }
    }
    
    void OnPlayerDisconnectedMessage(ref PlayerNode DisconnectedPlayer) {
        if(null != m_MonitorNode && m_MonitorNode == DisconnectedPlayer) {
            // A disconnect takes priority: the dead indicator stays on only when no disconnected
            // indicator exists, and the sound plays only for the monitored player.
            if(null != m_DeadState) { m_DeadState.SetActive(null == m_DisconnectedState); }
            if(null != m_DisconnectedState) { m_DisconnectedState.SetActive(true); }
            if(null != m_DisconnectedTeammateAudioSound) {
                m_DisconnectedTeammateAudioSound.Play();
            }
        }
    }
    
    void OnPlayerLevelAltered( ref PlayerNode node ) {
        // Updates only the level text, and only for the monitored node when the shown value
        // differs.
        if(null != m_MonitorNode && node == m_MonitorNode && 
           null != m_PlayerLevel && m_PlayerLevel.Text != node.Metrics.Level.ToString()) {
            m_PlayerLevel.Text = node.Metrics.Level.ToString();
        }
    }

    IEnumerator MonitorRespawnTimer() {
        m_MonitoringRespawn = true;
        // The first loop check happens one frame after the coroutine starts.
        yield return null;
        // Runs while the monitored player exists, has no spawned object and is connected;
        // respawning, disconnecting or losing the binding ends the loop.
        while(null != m_MonitorNode && null == m_MonitorNode.m_SpawnedObject && !m_MonitorNode.IsDisconnected()) {
            // Seconds left, rounded to the nearest whole number. Ready at 12.6 with Time.time at
            // 10.0 gives 2.6, shown as 3. The timer hides only once the value rounds below zero;
            // for example, -0.6 rounds to -1.
            int readyForRespawnDiff = Mathf.RoundToInt(m_MonitorNode.m_ReadyForRespawnTime - Time.time);
            if(readyForRespawnDiff < 0) {
                if(!m_RespawnTimer.IsHidden()) { m_RespawnTimer.Hide(true); }
            } else {
                if(m_RespawnTimer.IsHidden()) { m_RespawnTimer.Hide(false); }
                // The text changes only when the whole-second value changes.
                if(m_RespawnTimer.Text != readyForRespawnDiff.ToString()) {
                    Utilities.UpdateTextOnParentAndChildren(m_RespawnTimer, readyForRespawnDiff.ToString(), false);
                }
            }
            yield return null;
        }
        // On exit the timer is hidden and the guard is cleared, so a later death can start a new
        // countdown.
        m_RespawnTimer.Hide(true);
        m_MonitoringRespawn = false;
    }
}
