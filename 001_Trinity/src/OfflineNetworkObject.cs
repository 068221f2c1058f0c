/*
 * Runs offline match logic, driven entirely through Messenger events on this GameObject. At Start,
 * or once user info has loaded, it may request an offline match start; that request later gates
 * whether the match result is sent. While enabled, it answers queries for the player list and
 * match status, and applies loadout and ship upgrades to the offline player. It also passes player
 * deaths to NetworkObject, splits team bounties among players, and reports end-of-match
 * achievements for the player node and the AI nodes.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using uLink;
using UnityEngine;

public class OfflineNetworkObject : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Policy for whether to request an offline match; ShouldRegisterOfflineMatch turns it into a
    /// yes or no.
    /// </summary>
    public enum RegisterOffline
    {
        ALWAYS,
        NEVER,
        NOT_IF_TUTORIAL,
        ONLY_TUTORIAL_FIRST_TIME
    }

    /// <summary>
    /// Set once a start request is broadcast. SendOfflineMatchFinish reports only when it is true,
    /// and OnIsOfflineMatchActive returns it.
    /// </summary>
    protected bool m_DidRegisterForOfflineMatch = false;

    public RegisterOffline m_RegisterOfflineMatch = RegisterOffline.NOT_IF_TUTORIAL;

    public void Awake()
    {
        // Network time is measured in real time. The global uLink log minimum is set to Off, then
        // the level for all flags is set from NetworkObject.sm_NetworkLogLevel.
        uLink.Network.config.timeMeasurementFunction = uLink.NetworkTimeMeasurementFunction.UseRealTime;

        uLink.NetworkLog.minLevel = uLink.NetworkLogLevel.Off;
        uLink.NetworkLog.SetLevel(uLink.NetworkLogFlags.All, NetworkObject.sm_NetworkLogLevel);
    }

    public void OnEnable()
    {
        // End API Related
        Messenger.AddListener(gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserInfo);

        Messenger<int>.AddListener(gameObject, "SendLoadoutUpgraded", OnLoadoutUpgraded);
        Messenger.AddListener(gameObject, "SendShipUpgraded", OnShipUpgraded);

        Messenger<GameObject, PlayerNode, GameObject, PlayerNode, string, List<AggroList.DamagerInfo>>.AddListener(gameObject, "PlayerDestroyedEvent", OnPlayerDestroyedEvent);
        Messenger<BountyOnDeath.BountyParams>.AddListener(gameObject, MsgKeys.RewardTeamBounty, OnRewardTeamBounty);

        Messenger.AddListener(gameObject, "MatchOver", OnMatchOver);
        Messenger<bool>.AddListener(gameObject, "IsOfflineMatchActive", OnIsOfflineMatchActive);
        Messenger<ArrayList>.AddListener(gameObject, "GetPlayerList", OnGetPlayerList);
        Messenger<int, float>.AddListener(gameObject, MsgKeys.SendMatchRewardResponse, OnSendMatchRewardResponse);
    }

    /// <summary>
    /// Must remove exactly the listeners OnEnable added, with the same keys and handlers, so a
    /// disabled object stops receiving them.
    /// </summary>
    public void OnDisable()
    {
        // End API Related
        Messenger.RemoveListener(gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserInfo);

        Messenger<int>.RemoveListener(gameObject, "SendLoadoutUpgraded", OnLoadoutUpgraded);
        Messenger.RemoveListener(gameObject, "SendShipUpgraded", OnShipUpgraded);

        Messenger<GameObject, PlayerNode, GameObject, PlayerNode, string, List<AggroList.DamagerInfo>>.RemoveListener(gameObject, "PlayerDestroyedEvent", OnPlayerDestroyedEvent);
        Messenger<BountyOnDeath.BountyParams>.RemoveListener(gameObject, MsgKeys.RewardTeamBounty, OnRewardTeamBounty);
        
        Messenger.RemoveListener(gameObject, "MatchOver", OnMatchOver);
        Messenger<bool>.RemoveListener(gameObject, "IsOfflineMatchActive", OnIsOfflineMatchActive);
        Messenger<ArrayList>.RemoveListener(gameObject, "GetPlayerList", OnGetPlayerList);
        Messenger<int, float>.RemoveListener(gameObject, MsgKeys.SendMatchRewardResponse, OnSendMatchRewardResponse);
    }

    protected void Start()
    {
        // If no listener answers EndAPI:IsUserLoaded, isUserLoaded stays false, and registration
        // waits for OnLoadUserInfo.
        bool isUserLoaded = false;
        Messenger<bool>.BroadcastToAllListeners("EndAPI:IsUserLoaded", ref isUserLoaded);
        if (isUserLoaded && ShouldRegisterOfflineMatch())
        {
            Messenger.BroadcastToAllListeners("EndAPI:RequestOfflineMatchStart");
            m_DidRegisterForOfflineMatch = true;
        }
    }

    protected bool ShouldRegisterOfflineMatch()
    {
        // ONLY_TUTORIAL_FIRST_TIME refuses when the user has either of the two checked options,
        // and otherwise falls through to true. NOT_IF_TUTORIAL refuses while a tutorial is active.
        // ALWAYS and any other value return true.
        switch (m_RegisterOfflineMatch)
        {
        case RegisterOffline.ONLY_TUTORIAL_FIRST_TIME:
            if (QuavaVoAPIUtilities.GetHasOption(172) || QuavaVoAPIUtilities.GetHasOption(94))
                return false;
            break;

        case RegisterOffline.NOT_IF_TUTORIAL:
            return !TutorialManager.IsTutorialActive();

        case RegisterOffline.NEVER:
            return false;

        case RegisterOffline.ALWAYS:
        default:
            break;
        }

        return true;
    }

    /// <summary>
    /// Runs on EndAPI:LoadUserInfoComplete and repeats the registration from Start, without the
    /// user-loaded query.
    /// </summary>
    protected void OnLoadUserInfo()
    {
        if (ShouldRegisterOfflineMatch())
        {
            Messenger.BroadcastToAllListeners("EndAPI:RequestOfflineMatchStart");
            m_DidRegisterForOfflineMatch = true;
        }
    }

    /// <summary>
    /// Needs at least one upgrade point. With no ship spawned, one point is spent here and the
    /// upgrade is recorded at the origin; for example, 2 points become 1, and UpgradeLoadout gets
    /// Vector3.zero. With a ship, the upgrade goes to its Hardpoints at the ship's position, and
    /// this method does not decrement points. The local upgrade messages are sent only in the case
    /// without a ship.
    /// </summary>
    protected void OnLoadoutUpgraded(ref int Loadout)
    {
        PlayerNode playerNode = null;
        Messenger<PlayerNode>.BroadcastToAllListeners("GetOfflinePlayerNode", ref playerNode);
        if (null != playerNode)
        {
            // we have to have an upgrade point to perform the upgrade.
            if (playerNode.Metrics.UpgradePoints > 0)
            {
                // Grab the ships position
                Vector3 position = Vector3.zero;
                
                // indicates spawning or not
                bool HandledUpgrade = false;
                bool DecrementedPoints = false;

                // With no ship instance, position stays Vector3.zero, and the upgrade counts as
                // handled right away.
                if (null == playerNode.m_SpawnedObject ||
                    null == playerNode.m_SpawnedObject.m_ShipInstance)
                {
                    HandledUpgrade = true;
                    DecrementedPoints = true;
                    playerNode.Metrics.UpgradePoints--;
                }
                else
                {
                    position = playerNode.m_SpawnedObject.m_ShipInstance.gameObject.transform.position;

                    // Update the spawned instance
                    Hardpoints hp = playerNode.m_SpawnedObject.m_ShipInstance.GetComponent<Hardpoints>();
                    // Hardpoints must exist and accept the upgrade; if UpgradeLoadout returns
                    // false, the metrics are left untouched.
                    if (null != hp && hp.UpgradeLoadout(Loadout, true))
                    {
                        // indicates that the upgrade was applied
                        HandledUpgrade = true;
                    }
                }

                if (HandledUpgrade)
                {
                    // received the upgrade!  update our local values
                    playerNode.Metrics.UpgradeLoadout(Loadout, position);

                    if (DecrementedPoints)
                    {
                        //send out upgrade message from server or offline player
                        //if not instantiated yet or not spawned
                        NetworkObject.SendLocalLoadoutUpgradeMessages(playerNode);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Follows OnLoadoutUpgraded with the branches in the other order, and records the ship upgrade
    /// in metrics as loadout 10. With a ship, HandledUpgrade is whatever UpgradeShipUpgradePackage
    /// returns.
    /// </summary>
    protected void OnShipUpgraded()
    {
        PlayerNode playerNode = null;
        Messenger<PlayerNode>.BroadcastToAllListeners("GetOfflinePlayerNode", ref playerNode);
        if (null != playerNode)
        {
            // we have to have an upgrade point to perform the upgrade.
            if (playerNode.Metrics.UpgradePoints > 0)
            {
                // Grab the ships position
                Vector3 position = Vector3.zero;

                // indicates spawning or not
                bool HandledUpgrade = false;
                bool DecrementedPoints = false;

                if (null != playerNode.m_SpawnedObject && null != playerNode.m_SpawnedObject.m_ShipInstance)
                {
                    position = playerNode.m_SpawnedObject.m_ShipInstance.gameObject.transform.position;

                    // Update the spawned instance
                    Hardpoints hp = playerNode.m_SpawnedObject.m_ShipInstance.GetComponent<Hardpoints>();
                    if (null != hp)
                    {
                        // indicates that the upgrade was applied
                        HandledUpgrade = hp.UpgradeShipUpgradePackage(true);
                    }

                }
                else
                {
                    // Only this branch without a ship spends a point here.
                    playerNode.Metrics.UpgradePoints--;
                    HandledUpgrade = true;
                    DecrementedPoints = true;
                }

                if (HandledUpgrade)
                {
                    // received the upgrade!  update our local values
                    playerNode.Metrics.UpgradeLoadout(10, position);

                    if (DecrementedPoints)
                    {
                        //send out upgrade message from server or offline player
                        //if not instantiated yet or not spawned
                        NetworkObject.SendLocalLoadoutUpgradeMessages(playerNode);
                    }
                }
            }
        }
    }

    /// <summary>
    /// NetworkObject handles the kill first. Then the victim's ship reference is cleared for any
    /// player but the local one. For the local player, the reference is kept, and StartDeadInput is
    /// broadcast with its team.
    /// </summary>
    protected void OnPlayerDestroyedEvent(ref GameObject Instigator, ref PlayerNode InstigatorPlayerNode, ref GameObject Destroyed, ref PlayerNode DestroyedPlayerNode, ref string DamageDisplay, ref List<AggroList.DamagerInfo> assists)
    {
        // Handle the event
        NetworkObject.HandlePlayerDestroyedEvent(Instigator, InstigatorPlayerNode, Destroyed, DestroyedPlayerNode, DamageDisplay, assists);

        // Clear out our reference to the victim ship
        if (null != DestroyedPlayerNode)
        {
            if(!DestroyedPlayerNode.m_IsMe)
            {
                DestroyedPlayerNode.m_SpawnedObject = null;
            }
            else
            {
                Messenger<int>.BroadcastToAllListeners("StartDeadInput", ref DestroyedPlayerNode.Metrics.Team);
            }
        }
    }

    protected void OnRewardTeamBounty(ref BountyOnDeath.BountyParams p)
    {
        RewardTeamBounty_Actual(p.DestroyedObject, p.BountyAmount, p.BountyRadius, p.ReceivingTeam, p.DestroyingPlayer, p.DestroyingPlayerNode, p.DestroyingAssists);
    }

    /// <summary>
    /// Splits a bounty among ReceivingTeam; enemies get nothing. The killer, or every team member
    /// when BountyRadius is negative, gets the full amount. Other living members get a share if
    /// they are within BountyRadius of the destroyed object, or if they are in the assist list at
    /// any distance.
    /// </summary>
    private void RewardTeamBounty_Actual(GameObject DestroyedObject, int BountyAmount, float BountyRadius, int ReceivingTeam, GameObject DestroyingPlayer, PlayerNode DestroyingPlayerNode, List<AggroList.DamagerInfo> DestroyingAssists)
    {
        if (null == DestroyedObject)
        {
            Debug.LogError("Had Invalid (null) Object In OnRewardTeamBounty");
            return;
        }

        // Grab the player node that hit most recently
        if (null == DestroyingPlayerNode && null != DestroyingAssists)
        {
            // Applies only when no killer node was given. Entries without a DamagerPlayer are
            // skipped, and on equal LastHitTime the earlier entry wins, since the test is strictly
            // greater.
            AggroList.DamagerInfo recentDI = null;
            foreach (AggroList.DamagerInfo di in DestroyingAssists)
            {
                if (null != di.DamagerPlayer)
                {
                    if (null == recentDI || di.LastHitTime > recentDI.LastHitTime)
                    {
                        recentDI = di;
                    }
                }
            }

            if (null != recentDI)
            {
                DestroyingPlayer = recentDI.Damager;
                DestroyingPlayerNode = recentDI.DamagerPlayer;
            }
        }

        // Populate our "If in range, they get assists" list
        HashSet<PlayerNode> AssistPlayerNodes = new HashSet<PlayerNode>();
        if (null != DestroyingAssists)
        {
            foreach (AggroList.DamagerInfo di in DestroyingAssists)
            {
                // The HashSet lists each player once, even with several damage entries, and leaves
                // out the killer node.
                if (null != di.DamagerPlayer && DestroyingPlayerNode != di.DamagerPlayer)
                {
                    AssistPlayerNodes.Add(di.DamagerPlayer);
                }
            }
        }


        // Now we go through our list and see who should be rewarded.
        List<PlayerNode> FearPlayers = new List<PlayerNode>();       // Gets bonus pay
        List<PlayerNode> BountyPlayers = new List<PlayerNode>();     // Gets LESS money

        ArrayList AllNodes = new ArrayList();
        // On this object, OnGetPlayerList answers with the offline player followed by the AI
        // nodes.
        Messenger<ArrayList>.BroadcastToAllListeners("GetPlayerList", ref AllNodes);

        // foreach casts each element to PlayerNode, so the list must hold only PlayerNodes.
        foreach(PlayerNode p in AllNodes)
        {
            if (p.Metrics.Team != ReceivingTeam)  // Enemies don't get a reward
                continue;

            // The destroying player always gets the full amount
            bool IsDestroyingPlayerNode = (DestroyingPlayerNode == p);
            if (IsDestroyingPlayerNode)
            {
                FearPlayers.Add(p);
                continue;
            }

            // Any Bounty Radius that's less than zero rewards everyone on this team
            if (BountyRadius < 0.0f)
            {
                FearPlayers.Add(p);
                continue;
            }

            // Determine distance in range
            bool InRange = true;
            // A dead player (no spawned ship instance) is never in range, even as an assist. Such
            // a player gets nothing unless they are the killer or the radius is negative.
            if (!IsPlayerAlive(p))
            {
                InRange = false;
            }
            else
            {
                float distance = Vector3.Distance(DestroyedObject.transform.position, p.m_SpawnedObject.m_ShipInstance.transform.position);
                // Example: with a radius of 50, a player 80 away who is not an assist is left out;
                // the same player listed as an assist is included.
                if (distance > BountyRadius && !AssistPlayerNodes.Contains(p))     // far away and not an assist, out of range
                {
                    InRange = false;
                }
            }

            if (InRange)
            {
                BountyPlayers.Add(p);
                continue;
            }

        }

        // And finally we award our players!
        // DestroyingPlayer (a FEAR player)
        foreach (PlayerNode p in FearPlayers)
        {
            AwardPlayerBounty(p, BountyAmount);
        }

        // WithinRange (a BOUNTY player, Bounty is divided)
        foreach (PlayerNode p in BountyPlayers)
        {
            // Integer division: a bounty of 100 with 3 players in range gives 100 / 6 = 16 each,
            // 48 in all. The shared pool is thus about half the amount, and the remainder is
            // dropped.
            AwardPlayerBounty(p, BountyAmount / (BountyPlayers.Count * 2));
        }
    }

    private bool IsPlayerAlive(PlayerNode player)
    {
        return (null != player.m_SpawnedObject && null != player.m_SpawnedObject.m_ShipInstance);
    }

    /// <summary>
    /// A living player gets the amount as AlterDepositedScrap on their ship; a player without a
    /// ship receives it through NetworkObject.GiveXpToInactivePlayer.
    /// </summary>
    private void AwardPlayerBounty(PlayerNode player, int amount)
    {
        if (IsPlayerAlive(player))
        {
            Messenger<int>.Broadcast(player.m_SpawnedObject.m_ShipInstance.gameObject, MsgKeys.AlterDepositedScrap, ref amount);
        }
        else
        {
            NetworkObject.GiveXpToInactivePlayer(player, amount);
        }
    }

    private void OnMatchOver()
    {
        // Report the match end achievements for every player, using the winning team
        int winningTeam = -1;
        // winningTeam stays -1 if no listener answers.
        Messenger<int>.BroadcastToAllListeners(MsgKeys.GetWinningTeam, ref winningTeam);

        ArrayList nodeList = new ArrayList();
        //========== Add Player ==================
        PlayerNode playerNode = null;
        Messenger<PlayerNode>.BroadcastToAllListeners("GetOfflinePlayerNode", ref playerNode);
        if (null != playerNode)
            nodeList.Add(playerNode);
        //========== Add AI ==================
        Messenger<ArrayList>.BroadcastToAllListeners("GetOfflineAI", ref nodeList);
        //=============================================

        int index = 0;
        // The loop runs over a copy, so changes made to nodeList during DoMatchEndAchievements
        // don't break it; the original list is still passed to each call.
        PlayerNode[] copyNodeList = new PlayerNode[nodeList.Count];
        foreach (PlayerNode node in nodeList)
            copyNodeList[index++] = node;

        foreach (PlayerNode node in copyNodeList)
        {
            // Nodes without an achievement listener are logged and skipped; the remaining nodes
            // are still processed.
            if (null == node.Achievements.Listener)
            {
                Debug.LogError("Had NULL Achievement Listener: " + node.Metrics.Handle);
                continue;
            }

            node.Metrics.DoMatchEndAchievements(winningTeam, node.Achievements.Listener, nodeList,
                /*we didn't sync*/ false, /*we didn't die*/ false);
        }
    }

    private void SendOfflineMatchFinish(int rewardResponse, float elapsedTime)
    {
        // Nothing is reported unless a match start was requested.
        if (!m_DidRegisterForOfflineMatch)
            return;

        // Now send off our match results
        int winningTeam = -1;
        Messenger<int>.BroadcastToAllListeners(MsgKeys.GetWinningTeam, ref winningTeam);

        PlayerNode playerNode = null;
        Messenger<PlayerNode>.BroadcastToAllListeners("GetOfflinePlayerNode", ref playerNode);
        if (null != playerNode)
        {
            // True only when the player's team equals the winning team that was answered. Score
            // and the option IDs are passed by ref, so a listener can write back into the player's
            // metrics.
            bool WinningTeam = false;
            if (playerNode.Metrics.Team == winningTeam)
                WinningTeam = true;
            Messenger<bool, int, int, float, int, int>.BroadcastToAllListeners("EndAPI:RequestOfflineMatchFinish",
                ref WinningTeam,
                ref playerNode.Metrics.Score,
                ref rewardResponse,
                ref elapsedTime,
                ref playerNode.Metrics.ShipOptionID,
                ref playerNode.Metrics.WeaponOptionID);
        }
    }

    private void OnIsOfflineMatchActive(ref bool isActive)
    {
        isActive = m_DidRegisterForOfflineMatch;
    }

    private void OnGetPlayerList(ref ArrayList List)
    {
        // Replaces whatever list the caller passed with a new one, so earlier contents are
        // discarded. The player node, if any, goes in first, and the GetOfflineAI listeners then
        // receive the list by ref.
        List = new ArrayList();
        //========== Add Player ==================
        PlayerNode playerNode = null;
        Messenger<PlayerNode>.BroadcastToAllListeners("GetOfflinePlayerNode", ref playerNode);
        if (null != playerNode)
            List.Add(playerNode);
        //========== Add AI ==================
        Messenger<ArrayList>.BroadcastToAllListeners("GetOfflineAI", ref List);
        //=============================================
    }

    private void OnSendMatchRewardResponse(ref int response, ref float elapsedTime)
    {
        // Within this class, this is the only path to the finish report.
        SendOfflineMatchFinish(response, elapsedTime);
    }
}
