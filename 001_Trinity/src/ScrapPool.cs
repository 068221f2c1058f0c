/*
 * Tracks a player's carried scrap (cargo) and the scrap deposited toward the next level, and turns
 * deposits into level-ups. Cargo changes through AlterATOMs. While the player stands in a friendly
 * collecting depot, DepositScrap runs on a repeating timer and moves part of the cargo into the
 * deposit. AlterDepositedScrap then calls CheckForAndHandleLevelUp, which subtracts the depot
 * capacity and broadcasts GainLevel for each full capacity. Only the server or an unconnected game
 * applies these rules; connected clients take values from RPCUpdateScrap or
 * SubSerializeNetworkView and only re-broadcast the ScrapAltered and DepositedScrapAltered
 * notifications.
 */
using System.Collections;
using uLink;
using UnityEngine;
using MonoBehaviour = uLink.MonoBehaviour;
using Network = uLink.Network;
using NetworkStatus = uLink.NetworkStatus;
using NetworkPlayer = uLink.NetworkPlayer;
using BitStream = uLink.BitStream;
using NetworkMessageInfo = uLink.NetworkMessageInfo;
using RPCMode = uLink.RPCMode;
using RPC = UnityEngine.RPC;

public class ScrapPool : MonoBehaviour {
    /// <summary>
    /// Base cargo size; GetCapacity adds bonuses from AddCargoSize on top of it, and Awake raises
    /// negative values to 0.
    /// </summary>
    public int m_Capacity = 1000;
    /// <summary>
    /// Deposit needed to finish level 1; CalculateDepotCapacity grows it by
    /// m_LevelThresholdMultiplier for each later level.
    /// </summary>
    public int m_LevelThreshold = 1000;
    public float m_LevelThresholdMultiplier = 2.0f;
    /// <summary>
    /// Fraction of effective capacity moved per deposit tick, e.g. 0.2 of 1000 moves 200 scrap each
    /// m_DepositTick seconds.
    /// </summary>
    public float m_DepositPercentagePerTick = 0.2f;
    public float m_DepositTick = 1.0f;
    /// <summary>
    /// Passive deposit trickle used only in Capture mode: m_ScrapPerTick is added about every
    /// m_ScrapUpdateRate seconds.
    /// </summary>
    public int m_ScrapPerTick = 25;
    public float m_ScrapUpdateRate = 1.0f;
    /// <summary>
    /// Scrap deposited toward the next level; each level-up subtracts m_DepotCapacity from it.
    /// </summary>
    public int m_Deposited;
    protected int m_DepotCapacity;
    protected float m_LastDepositTime;
    protected int m_CurrentScrapInCargo;
    protected int m_CurrentLevel;
    protected int m_MaxLevel;

    /// <summary>
    /// Last values pushed to the owner by UpdateScrap, compared so that only changes are sent.
    /// </summary>
    private int m_LastSentOwnerCurrent;
    private int m_LastSentOwnerDeposit;
    private bool m_DoNetworkUpdates;
    /// <summary>
    /// Last values written by SubSerializeNetworkView, compared so that unchanged state is skipped.
    /// </summary>
    private int m_LastSerializedCurrent;
    private int m_LastSerializedDeposit;
    private PlayerNode m_PlayerStats;
    private int m_ScrapInCargoAtDeath;
    /// <summary>
    /// Summed gain bonus as a fraction: 0.5 makes each positive AlterATOMs delta 1.5 times larger.
    /// </summary>
    private float m_CurrentATOMGainAmountAdd;
    /// <summary>
    /// Summed capacity bonus; each AddCargoSize amount is rounded before it is added.
    /// </summary>
    private int m_CurrentCapacityAdd;
    private float m_TimeSinceLastScrapUpdate = 0.0f;

    /// <summary>
    /// Clamps the tuning values so the threshold is at least 1 and the multiplier never shrinks
    /// capacity. m_DepotCapacity starts at the level-1 value until SetLevelDepot runs. Without
    /// Stats, m_MaxLevel stays 0, which disables the max-level checks.
    /// </summary>
    public void Awake() {
        m_CurrentScrapInCargo = 0;
        m_Capacity = Mathf.Max(m_Capacity, 0);
        m_LevelThreshold = Mathf.Max(m_LevelThreshold, 1);
        m_LevelThresholdMultiplier = Mathf.Max(m_LevelThresholdMultiplier, 1.0f);
        m_DepotCapacity = m_LevelThreshold;
        Stats stats = GetComponent<Stats>();
        if (null != stats) {
            m_MaxLevel = stats.m_MaxLevel;
        }
    }

    public IEnumerator Start() {
        // Resumes one frame later, after other components have run Start, so the first level check
        // and notifications reach listeners that are already set up.
        yield return null;
        // fixes B-08488, ancillary issue where upgrade scrap complete quest could trigger early, but not consistently
        CheckForAndHandleLevelUp();
        SendScrapAlteredNotification();
        SendDepositedScrapAlteredNotification();
        StartCoroutine(UpdateScrap());
        //we don't want this code running in anything but Capture. Otherwise it might proc multiple times per server
        //not to mention, it'll break the MOBA
        GameMode.GameModeEnum CurrentGameType = GameMode.GameModeEnum.All;
        // The listener fills CurrentGameType by ref; if none answers, it stays All and the Capture
        // trickle is not started.
        Messenger<GameMode.GameModeEnum>.BroadcastToAllListeners("GetGameMode", ref CurrentGameType);
        if (CurrentGameType == GameMode.GameModeEnum.Capture) {
            StartCoroutine(AutoUpdateScrap());
        }
    }

    public void OnEnable() {
        Messenger<int>.AddListener(gameObject, MsgKeys.AlterATOMs, OnAlterATOMs);
        Messenger<int>.AddListener(gameObject, MsgKeys.AlterDepositedScrap, OnAlterDepositedScrap);
        Messenger<int>.AddListener(gameObject, "SetDepositedScrap", OnSetDepositedScrap);
        Messenger<Depot.DepotDefinition, int, int>.AddListener(gameObject, "DepotEntered", OnDepotEntered);
        Messenger<Depot.DepotDefinition, int, int>.AddListener(gameObject, "DepotExited", OnDepotExited);
        Messenger.AddListener(gameObject, "GainLevel", OnGainLevel);
        Messenger<PlayerNode>.AddListener(gameObject, "SetPlayerNode", OnSetPlayerNode);
        Messenger<PlayerNode>.AddListener(gameObject, "RestoreStats", OnRestoreStats);
        Messenger<int>.AddListener(gameObject, "LevelAltered", OnLevelAltered);
        Messenger<GameObject, GameObject, PlayerNode, GameObject>.AddListener(gameObject, MsgKeys.PreEnergyPoolDepleted, OnPreEnergyPoolDepleted);
        Messenger<float>.AddListener(gameObject, "AddATOMGain", OnAddATOMGain);
        Messenger<float>.AddListener(gameObject, "AddCargoSize", OnAddCargoSize);
        Messenger<float>.AddListener(gameObject, "GetScrapPercent", OnGetScrapPercent);
        Messenger<int, int>.AddListener(gameObject, "GetDepositedScrap", OnGetDepositedScrap);
    }

    public void OnDisable() {
        Messenger<int>.RemoveListener(gameObject, MsgKeys.AlterATOMs, OnAlterATOMs);
        Messenger<int>.RemoveListener(gameObject, MsgKeys.AlterDepositedScrap, OnAlterDepositedScrap);
        Messenger<int>.RemoveListener(gameObject, "SetDepositedScrap", OnSetDepositedScrap);
        Messenger<Depot.DepotDefinition, int, int>.RemoveListener(gameObject, "DepotEntered", OnDepotEntered);
        Messenger<Depot.DepotDefinition, int, int>.RemoveListener(gameObject, "DepotExited", OnDepotExited);
        Messenger.RemoveListener(gameObject, "GainLevel", OnGainLevel);
        Messenger<PlayerNode>.RemoveListener(gameObject, "SetPlayerNode", OnSetPlayerNode);
        Messenger<PlayerNode>.RemoveListener(gameObject, "RestoreStats", OnRestoreStats);
        Messenger<int>.RemoveListener(gameObject, "LevelAltered", OnLevelAltered);
        Messenger<GameObject, GameObject, PlayerNode, GameObject>.RemoveListener(gameObject, MsgKeys.PreEnergyPoolDepleted, OnPreEnergyPoolDepleted);
        Messenger<float>.RemoveListener(gameObject, "AddATOMGain", OnAddATOMGain);
        Messenger<float>.RemoveListener(gameObject, "AddCargoSize", OnAddCargoSize);
        Messenger<float>.RemoveListener(gameObject, "GetScrapPercent", OnGetScrapPercent);
        Messenger<int, int>.RemoveListener(gameObject, "GetDepositedScrap", OnGetDepositedScrap);
    }

    /// <summary>
    /// Cargo as a fraction of effective capacity, e.g. 250 of 1000 gives 0.25.
    /// </summary>
    private void OnGetScrapPercent(ref float percent) {
        percent = ((float)m_CurrentScrapInCargo) / ((float)GetCapacity());
    }

    private void OnGetDepositedScrap(ref int current, ref int capacity) {
        current = m_Deposited;
        capacity = m_DepotCapacity;
    }

    /// <summary>
    /// Every 0.2 s, after SetDoNetworkUpdates and only on a server, sends cargo and deposit to the
    /// owning player alone, and only when either value changed since the last send.
    /// </summary>
    private IEnumerator UpdateScrap() {
        while(true) {
            if (m_DoNetworkUpdates && Network.isServerOrCellServer && null != networkView) {
                if ((m_CurrentScrapInCargo != m_LastSentOwnerCurrent) || (m_Deposited != m_LastSentOwnerDeposit)) {
                    m_LastSentOwnerCurrent = m_CurrentScrapInCargo;
                    m_LastSentOwnerDeposit = m_Deposited;
                    NetworkHints myHints = GetComponent<NetworkHints>();

                    NetworkPlayer player;
                    // The owner is resolved through NetworkHints; with no hints or no player, no
                    // RPC is sent.
                    if (null != myHints && myHints.TryGetNetworkPlayer(out player)) {
                        NetworkManager.RPC(networkView, "RPCUpdateScrap", player, new object[] { m_CurrentScrapInCargo, m_Deposited });
                    }
                }
            }
            yield return new WaitForSeconds(0.2f);
        }
    }

    /// <summary>
    /// Adds up frame time each frame. Once the total passes m_ScrapUpdateRate, it resets to 0,
    /// dropping the overshoot, and adds m_ScrapPerTick to the deposit through AlterDepositedScrap,
    /// so max-level and level-up rules apply.
    /// </summary>
    private IEnumerator AutoUpdateScrap() {
        while (true) {
            m_TimeSinceLastScrapUpdate += Time.deltaTime;
            if (m_TimeSinceLastScrapUpdate > m_ScrapUpdateRate) {
                m_TimeSinceLastScrapUpdate = 0.0f;
                AlterDepositedScrap(m_ScrapPerTick);
            }
            yield return null;
        }
    }

    /// <summary>
    /// Keeps m_CurrentLevel and m_DepotCapacity in step; both max-level checks and level-ups read
    /// them.
    /// </summary>
    private void SetLevelDepot(int Level) {
        m_CurrentLevel = Level;
        m_DepotCapacity = CalculateDepotCapacity(Level);
    }

    public int CalculateDepotCapacity(int Level) {
        return CalculateDepotCapacity(Level, m_LevelThreshold, m_LevelThresholdMultiplier);
    }

    /// <summary>
    /// Returns LevelThreshold times the multiplier (Level - 1) times, rounding after each step.
    /// With 1000 and 2.0, level 1 gives 1000 and level 3 gives 4000; a Level of 1 or less returns
    /// the threshold.
    /// </summary>
    public static int CalculateDepotCapacity(int Level, int LevelThreshold, float LevelThresholdMultiplier) {
        int DepotCapacity = LevelThreshold;
        for (int i = 1; i < Level; ++i) {
            DepotCapacity = Mathf.RoundToInt(LevelThresholdMultiplier * DepotCapacity);
        }
        return DepotCapacity;
    }

    public void OnSetPlayerNode(ref PlayerNode PlayerStats) {
        m_PlayerStats = PlayerStats;
    }

    /// <summary>
    /// Restores level and deposit from saved metrics. The level is set first so the level-up check
    /// that follows compares against the restored level's capacity.
    /// </summary>
    public void OnRestoreStats(ref PlayerNode PlayerStats) {
        SetLevelDepot(PlayerStats.Metrics.Level);
        m_Deposited = PlayerStats.Metrics.Totals.AtomAtDepot;
        SendDepositedScrapAlteredNotification();
        CheckForAndHandleLevelUp();
    }

    /// <summary>
    /// At or above a positive max level the deposit is zeroed, since AlterDepositedScrap ignores
    /// further deposits there. Clients also re-broadcast the player's stats as PlayerLevelAltered.
    /// </summary>
    public void OnLevelAltered(ref int Level) {
        SetLevelDepot(Level);
        if ((m_MaxLevel > 0) && (m_CurrentLevel >= m_MaxLevel) && (m_Deposited > 0)) {
            m_Deposited = 0;
        }
        SendDepositedScrapAlteredNotification();
        if (!Network.isServerOrCellServer ) { 
            Messenger<PlayerNode>.BroadcastToAllListeners("PlayerLevelAltered", ref m_PlayerStats);
        }
        
    }

    /// <summary>
    /// On the server or offline, records cargo when this object's own energy pool is about to
    /// deplete; the instance ID check filters out broadcasts about other objects.
    /// </summary>
    public void OnPreEnergyPoolDepleted(ref GameObject DepletedGameObject, ref GameObject Instigator, ref PlayerNode InstigatorPlayerNode, ref GameObject Projectile) {
        if (!Network.isClient || Network.status != NetworkStatus.Connected)
        {
            if (null != DepletedGameObject && DepletedGameObject.GetInstanceID() == gameObject.GetInstanceID())
            {
                m_ScrapInCargoAtDeath = GetCurrentScrapInCargo();
            }
        }
    }

    /// <summary>
    /// Bonuses add up: two 0.25 gains give 0.5.
    /// </summary>
    public void OnAddATOMGain(ref float Amount) {
        m_CurrentATOMGainAmountAdd += Amount;
    }

    public void OnAddCargoSize(ref float Amount) {
        m_CurrentCapacityAdd += Mathf.RoundToInt(Amount);
    }

    /// <summary>
    /// Writes the deposit back into the player's metrics, where OnRestoreStats later reads it.
    /// </summary>
    public void OnDestroy() {
        if (null != m_PlayerStats) {
            m_PlayerStats.Metrics.Totals.AtomAtDepot = m_Deposited;
        }
    }

    private void OnAlterATOMs(ref int ATOMsDelta) {
        AlterATOMs(ATOMsDelta);
    }

    private void OnAlterDepositedScrap(ref int DepositedScrapDelta) {
        AlterDepositedScrap(DepositedScrapDelta);
    }

    private void OnSetDepositedScrap(ref int TotalDepot) {
        SetDeposited(TotalDepot);
    }

    /// <summary>
    /// On a server, GainLevel is forwarded to the other peers, whose RPCLvlUp re-broadcasts it
    /// locally; on a client, it announces PlayerLevelAltered instead.
    /// </summary>
    private void OnGainLevel() {
        if (Network.isServerOrCellServer) {
            NetworkManager.RPC(networkView, "RPCLvlUp", RPCMode.Others);
        } else {
            Messenger<PlayerNode>.BroadcastToAllListeners("PlayerLevelAltered", ref m_PlayerStats);
        }
    }

    private void OnDepotEntered(ref Depot.DepotDefinition DepotDef, ref int DepotTeam, ref int MyTeam) {
        // Only depots that collect scrap and belong to this team, or to no team (-1), take part.
        if (!DepotDef.collectsScrap || (DepotTeam != MyTeam && DepotTeam != -1)) {
            return;
        }

        // Keeps deposits spaced by m_DepositTick across re-entry: with a 1.0 s tick and re-entry
        // 0.3 s after the last deposit, the first deposit waits 0.7 s; after a longer absence it
        // starts at once.
        float Delay = m_DepositTick - (Time.time - m_LastDepositTime);
        if (Delay < 0.0f) {
            Delay = 0.0f;
        }

        if (!Network.isClient || Network.status != NetworkStatus.Connected) {
            // Only the server or an unconnected game starts the repeating deposit; connected
            // clients get results over the network.
            InvokeRepeating("DepositScrap", Delay, m_DepositTick);
        }
    }

    private void OnDepotExited(ref Depot.DepotDefinition DepotDef, ref int DepotTeam, ref int MyTeam) {
        if (!DepotDef.collectsScrap || (DepotTeam != MyTeam && DepotTeam != -1)) {
            return;
        }

        if (!Network.isClient || Network.status != NetworkStatus.Connected) {
            CancelInvoke("DepositScrap");
        }
    }

    public void SetDoNetworkUpdates() {
        m_DoNetworkUpdates = true;
    }

    /// <summary>
    /// Returns false when writing finds nothing changed and no forced update is requested, so
    /// nothing is sent. Both values go over the wire as ints, as the RPCUpdateScrap ones do.
    /// </summary>
    public bool SubSerializeNetworkView(ref BitStream stream, ref NetworkMessageInfo info, bool forceUpdate) {
        // When writing without force, an unchanged pair returns false so nothing is sent;
        // otherwise the pair is recorded as serialized before it is written.
        if (stream.isWriting && !forceUpdate) {
            if ((m_LastSerializedCurrent == m_CurrentScrapInCargo) &&
                (m_LastSerializedDeposit == m_Deposited)) {
                return false;
            }
            m_LastSerializedCurrent = m_CurrentScrapInCargo;
            m_LastSerializedDeposit = m_Deposited;
        }

        // The old values are kept so that a reading client raises notifications only for values
        // that actually changed.
        int previousCurrent = m_CurrentScrapInCargo;
        int previousDeposited = m_Deposited;
        int current = m_CurrentScrapInCargo;
        int deposit = m_Deposited;
        stream.Serialize(ref current);
        stream.Serialize(ref deposit);
        // Read values are applied only on a connected client; other peers serialize without
        // changing their state.
        if (stream.isReading && Network.isClient && Network.status == NetworkStatus.Connected) {
            m_CurrentScrapInCargo = current;
            m_Deposited = deposit;
            if (previousCurrent != m_CurrentScrapInCargo) {
                SendScrapAlteredNotification();
            }
            if (previousDeposited != m_Deposited) {
                SendDepositedScrapAlteredNotification();
            }
        }

        return true;
    }

    public int GetCurrentScrapInCargo() {
        return m_CurrentScrapInCargo;
    }

    public int GetCapacity() {
        return m_Capacity + m_CurrentCapacityAdd;
    }

    public int GetScrapInCargoAtDeath() {
        return m_ScrapInCargoAtDeath;
    }

    /// <summary>
    /// Goes through AlterATOMs, so a raise is scaled by the gain bonus and clamped. With 100 in
    /// cargo, a gain of 0.5 and a target of 200, the delta 100 becomes 150 and cargo ends at 250 if
    /// capacity allows.
    /// </summary>
    public void SetCurrent(int Current) {
        int Delta = Current - m_CurrentScrapInCargo;
        if (Delta != 0) {
            AlterATOMs(Delta);
        }
    }

    public int GetDeposited() {
        return m_Deposited;
    }

    /// <summary>
    /// Goes through AlterDepositedScrap: the change is ignored at max level, and a level-up can
    /// leave less than the requested total.
    /// </summary>
    public void SetDeposited(int Deposited) {
        int Delta = Deposited - m_Deposited;
        if (Delta != 0) {
            AlterDepositedScrap(Delta);
        }
    }

    /// <summary>
    /// Copies only capacity and deposit rate settings from the upgrade; cargo, deposit and bonuses
    /// keep their values.
    /// </summary>
    public void InstallUpgrade(ScrapPool NewValues) {
        if (null != NewValues) {
            m_Capacity = NewValues.m_Capacity;
            m_DepositPercentagePerTick = NewValues.m_DepositPercentagePerTick;
            m_DepositTick = NewValues.m_DepositTick;
            SendScrapAlteredNotification();
        }
    }

    /// <summary>
    /// Moves the tick's share of capacity, truncated and limited to what is carried: 0.2 of 1000 is
    /// 200, but with 150 in cargo only 150 moves. The time is stamped even when nothing moves,
    /// which OnDepotEntered uses for its delay.
    /// </summary>
    private void DepositScrap() {
        m_LastDepositTime = Time.time;
        int Amount = (int)(m_DepositPercentagePerTick * GetCapacity());
        if (Amount > m_CurrentScrapInCargo) {
            Amount = m_CurrentScrapInCargo;
        }
        if (Amount != 0) {
            float x = transform.position.x;
            float y = transform.position.y;
            // The deposit and achievement broadcasts need player stats; the scrap itself moves
            // either way.
            if (null != m_PlayerStats) {
                Messenger<float, float>.BroadcastToAllListeners("ScrapDepoted", ref x, ref y);
                Messenger<int>.Broadcast(m_PlayerStats.Achievements.GetListener(gameObject), "AchieveDepositATOM", ref Amount, true);
                Messenger<int, PlayerNode>.BroadcastToAllListeners("PlayerDepositedScrap", ref Amount, ref m_PlayerStats);
            }
            // A negative delta skips the gain bonus, so cargo drops by exactly Amount.
            AlterATOMs(-Amount);
            AlterDepositedScrap(Amount);
        }

    }

    [RPC]
    protected void RPCUpdateScrap(int Current, int Deposited) {
        // Only connected clients accept the owner update; servers and offline games keep their own
        // values.
        if (!Network.isClient || Network.status != NetworkStatus.Connected) {
            return;
        }

        int previousCurrent = m_CurrentScrapInCargo;
        int previousDeposited = m_Deposited;
        m_CurrentScrapInCargo = Current;
        m_Deposited = Deposited;
        if (previousCurrent != m_CurrentScrapInCargo) {
            SendScrapAlteredNotification();
        }
        if (previousDeposited != m_Deposited) {
            SendDepositedScrapAlteredNotification();
        }
    }

    /// <summary>
    /// Positive deltas are scaled by the gain bonus: 10 with a bonus of 0.5 becomes 15. The result
    /// is clamped to between 0 and the effective capacity.
    /// </summary>
    private void AlterATOMs(int ATOMsDelta) {
        if (ATOMsDelta > 0) {
            ATOMsDelta = Mathf.RoundToInt(ATOMsDelta * (1.0f + m_CurrentATOMGainAmountAdd));
        }
        m_CurrentScrapInCargo = Mathf.Clamp(m_CurrentScrapInCargo + ATOMsDelta, 0, GetCapacity());
        SendScrapAlteredNotification();
    }

    private void AlterDepositedScrap(int DepositedDelta) {
        // At or past a positive max level, deposits are ignored and no notification is sent.
        if ((m_MaxLevel > 0) && (m_CurrentLevel >= m_MaxLevel)) {
            return;
        }
        m_Deposited += DepositedDelta;
        SendDepositedScrapAlteredNotification();
        CheckForAndHandleLevelUp();
    }

    private void CheckForAndHandleLevelUp() {
        // Level-ups are decided only on the server or offline; clients learn of them through
        // RPCLvlUp.
        if (!Network.isClient || Network.status != NetworkStatus.Connected) {
            if (m_Deposited >= m_DepotCapacity) {
                // At the tutorial level cap, the deposit is held one below capacity so it never
                // levels up.
                if ((TutorialPopup.sm_PlayerMaxLevel > 0) && (m_CurrentLevel >= TutorialPopup.sm_PlayerMaxLevel)) {
                    m_Deposited = m_DepotCapacity - 1;
                } else {
                    // Each pass spends one capacity and broadcasts one GainLevel: 2500 against
                    // 1000 gives two levels and leaves 500. The capacity is reread on each pass,
                    // so a GainLevel handler that changes the level raises the cost of later
                    // passes.
                    while (m_Deposited >= m_DepotCapacity) {
                        m_Deposited = m_Deposited - m_DepotCapacity;
                        Messenger.Broadcast(gameObject, "GainLevel", true);
                    }
                }
            }
        }
    }

    private void SendScrapAlteredNotification() {
        // Capacity is copied to a local because the broadcast takes it by ref and it is computed,
        // not stored.
        int Capacity = GetCapacity();
        Messenger<int, int>.Broadcast(gameObject, "ScrapAltered", ref m_CurrentScrapInCargo, ref Capacity, true);
    }

    private void SendDepositedScrapAlteredNotification() {
        Messenger<int, int>.Broadcast(gameObject, "DepositedScrapAltered", ref m_Deposited, ref m_DepotCapacity, true);
    }

    [RPC]
    private void RPCLvlUp() {
        // Servers and offline games ignore it; a connected client replays GainLevel locally.
        if (!Network.isClient || Network.status != NetworkStatus.Connected) {
            return;
        }
        Messenger.Broadcast(gameObject, "GainLevel", true);
    }
}
