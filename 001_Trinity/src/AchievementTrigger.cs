/*
 * Tracks a single achievement for a single player and awards it when the player's play meets the
 * achievement's configured criteria. InitDynamic binds the player node, achievement definition,
 * option and persisted progress record, and OnEnable subscribes handlers to events sent to this
 * GameObject through Messenger. Event handlers such as kills, damage, hits, deposits, upgrades and
 * match end filter by achievement type and criteria, then raise m_Progress.Progress. Below the
 * threshold a handler either calls SaveProgress or keeps the value in memory; at the threshold it
 * calls DoAchievement. Update drives the time-based variants, and every path does nothing on a
 * client connected to a server. The static CheckStatsAchievement ranks the players at match end
 * and sends AchieveMatchEnd or ResetProgress to one account's listener.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuavaVoAPIModels;
using UnityEngine;

public class AchievementTrigger : MonoBehaviour
{
    public AchievementTrigger()
    {
    }

    /// <summary>
    /// Ranks PlayersList with SortObject and awards AchieveID to endAccountID only if that player's
    /// rank equals PrizeIndex. Ranks are dense, so tied players share a rank and the next distinct
    /// value takes the next rank. A negative PrizeIndex selects the last rank. When
    /// ResetProgressIfNotAwarded is set, a matching player at any other rank gets ResetProgress
    /// instead. The list is sorted in place, so callers see the new order.
    /// </summary>
    public static void CheckStatsAchievement(Constants.Achievements AchieveID, IComparer SortObject, int PrizeIndex, ArrayList PlayersList, long endAccountID, bool ResetProgressIfNotAwarded)
    {
        // This guard runs before a negative PrizeIndex is replaced, so a negative value always
        // continues. The number of ranks never exceeds the number of players, so any index this
        // large cannot match anyone.
        if (PrizeIndex >= PlayersList.Count)
        {
            return;
        }

        PlayersList.Sort(SortObject);

        // A negative PrizeIndex is turned into the last rank by counting the boundaries between
        // unequal neighbours. For sorted scores 10, 10, 7, 5 the neighbour pairs compare equal,
        // different, different, which gives PrizeIndex 2, the rank shared by the 5.
        if (PrizeIndex < 0)
        {
            PrizeIndex = 0;
            for (int i = 0; i < PlayersList.Count - 1; i++)
            {
                PlayerNode PlayerNode1 = PlayersList[i] as PlayerNode;
                PlayerNode PlayerNode2 = PlayersList[i+1] as PlayerNode;
                if (SortObject.Compare(PlayerNode1, PlayerNode2) != 0)
                {
                    PrizeIndex++;
                }
            }
        }

        // index is the dense rank of entry i. It only increases after entry i has been handled, at
        // a boundary with the next entry.
        int index = 0;

        for (int i = 0; i < PlayersList.Count; i++)
        {
            PlayerNode PlayerNode = PlayersList[i] as PlayerNode;
            if (PlayerNode.Metrics.EndAccountID == endAccountID)
            {
                // Only entries whose account matches are judged. Without the reset flag the search
                // stops after the first award, because nothing else needs to be sent.
                if (PrizeIndex == index)
                {
                    Messenger<Constants.Achievements>.Broadcast(PlayerNode.Achievements.Listener, "AchieveMatchEnd", ref AchieveID);
                    if(!ResetProgressIfNotAwarded)
                    {
                        break;
                    }
                }
                else
                {
                    if(ResetProgressIfNotAwarded)
                    {
                        Messenger<Constants.Achievements>.Broadcast(PlayerNode.Achievements.Listener, "ResetProgress", ref AchieveID);
                    }
                }
            }
            // The rank advances only when entry i differs from entry i+1. With scores 10, 10, 7
            // the ranks are 0, 0, 1.
            if (i < PlayersList.Count - 1)
            {
                PlayerNode NextPlayerNode = PlayersList[i+1] as PlayerNode;
                if (SortObject.Compare(PlayerNode, NextPlayerNode) != 0)
                {
                    index++;
                    // Without resets no later entry can still hit the prize rank once the rank has
                    // passed it, so the scan ends early. With resets the scan goes on so that
                    // lower-ranked matches are still reset.
                    if (!ResetProgressIfNotAwarded && index > PrizeIndex)
                    {
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Player this achievement belongs to, set by InitDynamic. Its Metrics.EndAccountID is the key
    /// for award flags and for saving.
    /// </summary>
    private PlayerNode m_PlayerNode;

    /// <summary>
    /// Progress is overwritten with UserOption.s_ProgressCompleted once completed. Every handler
    /// except OnResetProgress ignores events while it holds that value.
    /// </summary>
    private QuavaVoAPIModels.UserOption m_Progress;      // The progress information
    private Option m_Option;              // Achievement option
    private Achievement m_Achievement;
    /// <summary>
    /// Filled by the GetAchievementList broadcast in Start, or again in DoAchievement if it is
    /// still null there. It is only used to turn m_Achievement into the list index sent to the UI.
    /// </summary>
    private AchievementList m_AchievementList;
    /// <summary>
    /// Set by the first award this component makes and never cleared here. It makes later awards in
    /// the same match pass AddToCenter as false unless other conditions hold.
    /// </summary>
    private bool m_HasBeenAwardedThisMatch; // this achievement was already assignd during the same match

    /// <summary>
    /// Start reads m_Achievement without a null check, so InitDynamic has to run before Start.
    /// </summary>
    public void Start()
    {
        Messenger<AchievementList>.BroadcastToAllListeners("GetAchievementList", ref m_AchievementList);

        // The multi counts are raised to at least 1 because the Update loops compare
        // GetStatesCount() against them. With 0 the "fewer states than needed" branch could never
        // be taken, so the continuous timers would run even with no recorded victims or attackers.
        m_Achievement.m_KillMultiCount = Mathf.Max(m_Achievement.m_KillMultiCount, 1);
        m_Achievement.m_DamageMultiCount = Mathf.Max(m_Achievement.m_DamageMultiCount, 1);
        m_Achievement.m_DamagedMultiCount = Mathf.Max(m_Achievement.m_DamagedMultiCount, 1);
    }

    /// <summary>
    /// Every handler is registered on this GameObject only, so events must be sent to the object
    /// that carries this component. OnDisable removes exactly the same name and delegate pairs, and
    /// any added subscription needs a matching removal there.
    /// </summary>
    public void OnEnable()
    {
        Messenger<GameObject, GameObject, PlayerNode, GameObject>.AddListener(gameObject, "AchieveKill", OnAchieveKill);
        Messenger<GameObject, GameObject, PlayerNode, GameObject>.AddListener(gameObject, "AchieveAssist", OnAchieveAssist);
        Messenger<int, int, Loadout[]>.AddListener(gameObject, "AchieveUpgradeLoadout", OnAchieveUpgradeLoadout);
        Messenger<int>.AddListener(gameObject, "AchieveDepositATOM", OnAchieveDepositATOM);
        Messenger<Constants.Achievements>.AddListener(gameObject, "AchieveSpecial", OnAchieveSpecial);
        Messenger<Constants.Achievements>.AddListener(gameObject, "AchieveMatchEnd", OnAchieveMatchEnd);
        Messenger<GameObject, GameObject, float, Projectile>.AddListener(gameObject, "AchieveDamage", OnAchieveDamage);
        Messenger<GameObject, GameObject, Projectile>.AddListener(gameObject, "AchieveHit", OnAchieveHit);
        Messenger<EnergyPool.Type, Player, PlayerNode, float, float>.AddListener(gameObject, "AchieveEnergy", OnAchieveEnergy);
        Messenger<GameObject, GameObject, float, Projectile>.AddListener(gameObject, "AchieveDamaged", OnAchieveDamaged);
        Messenger<GameObject, PlayerNode, float>.AddListener(gameObject, "PlayerDied", OnPlayerDied);
        Messenger<GameObject, PlayerNode>.AddListener(gameObject, "DepotHealingBeginning", OnDepotHealingBeginning);
        Messenger<Constants.Achievements>.AddListener(gameObject, "ResetProgress", OnResetProgress);
    }

    public void OnDisable()
    {
        Messenger<GameObject, GameObject, PlayerNode, GameObject>.RemoveListener(gameObject, "AchieveKill", OnAchieveKill);
        Messenger<GameObject, GameObject, PlayerNode, GameObject>.RemoveListener(gameObject, "AchieveAssist", OnAchieveAssist);
        Messenger<int, int, Loadout[]>.RemoveListener(gameObject, "AchieveUpgradeLoadout", OnAchieveUpgradeLoadout);
        Messenger<int>.RemoveListener(gameObject, "AchieveDepositATOM", OnAchieveDepositATOM);
        Messenger<Constants.Achievements>.RemoveListener(gameObject, "AchieveSpecial", OnAchieveSpecial);
        Messenger<Constants.Achievements>.RemoveListener(gameObject, "AchieveMatchEnd", OnAchieveMatchEnd);
        Messenger<GameObject, GameObject, float, Projectile>.RemoveListener(gameObject, "AchieveDamage", OnAchieveDamage);
        Messenger<GameObject, GameObject, Projectile>.RemoveListener(gameObject, "AchieveHit", OnAchieveHit);
        Messenger<EnergyPool.Type, Player, PlayerNode, float, float>.RemoveListener(gameObject, "AchieveEnergy", OnAchieveEnergy);
        Messenger<GameObject, GameObject, float, Projectile>.RemoveListener(gameObject, "AchieveDamaged", OnAchieveDamaged);
        Messenger<GameObject, PlayerNode, float>.RemoveListener(gameObject, "PlayerDied", OnPlayerDied);
        Messenger<GameObject, PlayerNode>.RemoveListener(gameObject, "DepotHealingBeginning", OnDepotHealingBeginning);
        Messenger<Constants.Achievements>.RemoveListener(gameObject, "ResetProgress", OnResetProgress);
    }

    /// <summary>
    /// The achievement's timed states are advanced by the frame time only after the four per-frame
    /// checks have read them. Those checks assume m_Achievement is not null, which the guard above
    /// ensures.
    /// </summary>
    public void Update()
    {
        if (!ManagesAchievements())
        {
            return;
        }

        if (m_Achievement == null || m_Progress.Progress == UserOption.s_ProgressCompleted)
        {
            return;
        }

        UpdateDamageAchievement();
        UpdateHitAchievement();
        UpdateEnergyAchievement();
        UpdateDamagedAchievement();

        m_Achievement.UpdateStates(Time.deltaTime);
    }

    /// <summary>
    /// Returns false only for a client connected to a server. Servers, offline games and
    /// disconnected clients all evaluate achievements locally.
    /// </summary>
    public bool ManagesAchievements()
    {
        return !(uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected);
    }

    /// <summary>
    /// Must be called before the component starts handling events or runs Start. The progress
    /// record is held by reference, so changes made here are visible to whoever else holds that
    /// UserOption.
    /// </summary>
    public void InitDynamic(PlayerNode MyPlayer, Achievement MyAchieve, Option MyOption, UserOption MyProgress)
    {
        this.m_PlayerNode = MyPlayer;
        this.m_Achievement = MyAchieve;
        this.m_Option = MyOption;
        this.m_Progress = MyProgress;
    }

    /// <summary>
    /// Awards the achievement once every gate passes. It marks progress completed and flags the
    /// account as awarded, then persists, notifies stats and UI and counts the award. Finally it
    /// either rearms a repeatable achievement or leaves it completed, and on the local non-server
    /// player it forwards the award to the EndAPI listeners.
    /// </summary>
    private void DoAchievement()
    {
        if (!ManagesAchievements())
        {
            return;
        }

        // The awarded flag is stored on the shared Achievement per account ID. A second award for
        // the same account is blocked until the repeatable branch below clears it.
        if (this.m_Achievement.GetHasBeenAwarded(this.m_PlayerNode.Metrics.EndAccountID))
        {
            return;
        }

        // During a tutorial only options carrying the "tutorial" extra can be awarded. Offline,
        // options carrying "online" are skipped.
        if (TutorialManager.IsTutorialActive() && !m_Option.HasExtra("tutorial"))
        {
            return;
        }

        if (OfflineManager.IsOfflineMode() && m_Option.HasExtra("online"))
        {
            return;
        }

        // A non-repeatable option that is already unlocked is never awarded again, whatever the
        // progress.
        if (!this.m_Option.IsRepeatable && this.m_Progress.Unlocked)
        {
            return;
        }

        // Set before SaveProgress so the server persists the completed marker, not the raw count.
        this.m_Progress.Progress = UserOption.s_ProgressCompleted;

        // Start's broadcast may have got no answer, so the list is requested again here because
        // GetIndexFromAchievement below needs it.
        if (null == this.m_AchievementList)
        {
            Messenger<AchievementList>.BroadcastToAllListeners("GetAchievementList", ref this.m_AchievementList);
        }
        this.m_Achievement.SetHasBeenAwarded(this.m_PlayerNode.Metrics.EndAccountID, true);

        this.m_PlayerNode.Metrics.AchievementUnlocked(this.m_Achievement.m_OptionIndex);
		
		this.SaveProgress();
        if (null != NetworkObject.sm_Self) {
            NetworkObject.sm_Self.SendAllPlayersStatsToClient(m_PlayerNode);
        }

        int ListIndex = m_AchievementList.GetIndexFromAchievement(m_Achievement);
        // The centre display is requested for the first award ever (Count still 0), for the first
        // award this match, or for any match-end achievement. Count is incremented only after this
        // value is computed.
        bool AddToCenter = m_Progress.Count == 0 || !m_HasBeenAwardedThisMatch || m_Achievement.m_AchievementType == Achievement.AchievementType.MatchEnd;
        Messenger<int, bool>.Broadcast(gameObject, "DoServerUIAchievement", ref ListIndex, ref AddToCenter);
        this.m_Progress.Count++;
        this.m_HasBeenAwardedThisMatch = true;

        // A repeatable option is rearmed by putting progress back to 0 in memory and clearing the
        // award flag. The only exception is an option with "matchReset" but not "multiMatch",
        // which stays completed so it cannot fire again. The server has already saved the
        // completed value above.
        if (this.m_Option.IsRepeatable)
        {
            if (!this.m_Option.HasExtra("matchReset") || this.m_Option.HasExtra("multiMatch"))
            {
                this.m_Progress.Progress = 0;
                this.m_Achievement.SetHasBeenAwarded(this.m_PlayerNode.Metrics.EndAccountID, false);
            }
        }

        // This branch is for the local player's own machine when it is not a server and not a
        // connected client, which in practice means offline play. The server path above has
        // already skipped saving there unless it is a server.
        if (null != this.m_PlayerNode && this.m_PlayerNode.m_IsMe &&
            !uLink.Network.isServerOrCellServer &&
            (!uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected))
        {
            int iOptionIndex = (int) this.m_Achievement.m_OptionIndex;
            // m_Progress.Progress sent here is the value after the repeatable reset above, so a
            // repeatable option sends 0 rather than the completed marker.
            if (TutorialManager.IsTutorialActive() && this.m_Option.UserSettable )
            {
                String sResults = null;
                Messenger<Int64, int, int, Single, String>.BroadcastToAllListeners("EndAPI:SetOptionForUser", ref m_PlayerNode.Metrics.EndAccountID, ref iOptionIndex,
                    ref this.m_Progress.ParentOptionID, ref this.m_Progress.Progress, ref sResults);

                Messenger.BroadcastToAllListeners("EndAPI:SaveUserOptions");
                
                Messenger<int, bool>.BroadcastToAllListeners("DoClientUIAchievement", ref ListIndex, ref AddToCenter);
            }
            else
            {
                Messenger<int, int, bool>.BroadcastToAllListeners("EndAPI:RequestOfflineAchievement", ref iOptionIndex, ref ListIndex, ref AddToCenter);
            }

        }
    }

    /// <summary>
    /// Persists the current progress through the EndAPI:SetOptionForUser broadcast. It does so only
    /// on a server or cell server, and only for account IDs greater than zero. Elsewhere the call
    /// does nothing.
    /// </summary>
    private void SaveProgress()
    {
        if (uLink.Network.isServerOrCellServer && this.m_PlayerNode.Metrics.EndAccountID > 0)
        {
            int iOptionIndex = (int)this.m_Achievement.m_OptionIndex;
            String sResults = null;
            Messenger<long, int, int, float, String>.BroadcastToAllListeners("EndAPI:SetOptionForUser", ref this.m_PlayerNode.Metrics.EndAccountID,
                                                                                                        ref iOptionIndex, ref this.m_Progress.ParentOptionID,
                                                                                                        ref this.m_Progress.Progress, ref sResults);
        }
    }

    /// <summary>
    /// Progress is zeroed only under the same server and account condition as SaveProgress, so on
    /// other machines the in-memory value is left unchanged.
    /// </summary>
    private void ResetProgress()
    {
        if (uLink.Network.isServerOrCellServer && this.m_PlayerNode.Metrics.EndAccountID > 0)
        {
            this.m_Progress.Progress = 0;
            int iOptionIndex = (int)this.m_Achievement.m_OptionIndex;
            String sResults = null;
            Messenger<long, int, int, float, String>.BroadcastToAllListeners("EndAPI:SetOptionForUser", ref this.m_PlayerNode.Metrics.EndAccountID,
                                                                                                        ref iOptionIndex, ref this.m_Progress.ParentOptionID,
                                                                                                        ref this.m_Progress.Progress, ref sResults);
        }
    }

    /// <summary>
    /// No player check is made here, so every assist event delivered to this GameObject is passed
    /// to the kill filters for an Assist achievement.
    /// </summary>
    private void OnAchieveAssist(ref GameObject Victim, ref GameObject Instigator, ref PlayerNode InstigatorPlayerNode, ref GameObject ProjectileGameObject)
    {
        if (this.m_Achievement != null && this.m_Achievement.m_AchievementType == Achievement.AchievementType.Assist)
        {
            KillAchievement(this.m_Achievement.m_AchievementType, ref Victim, ref Instigator, ref InstigatorPlayerNode, ref ProjectileGameObject);
        }
    }

    private void OnAchieveKill(ref GameObject Victim, ref GameObject Instigator, ref PlayerNode InstigatorPlayerNode, ref GameObject ProjectileGameObject)
    {
        if (this.m_Achievement != null && null != this.m_PlayerNode)
        {
            bool match = false;

            // For Kill this player must be the instigator. For TeamKill the instigator only has to
            // be on this player's team.
            if (this.m_Achievement.m_AchievementType == Achievement.AchievementType.Kill)
            {
                match = this.m_PlayerNode == InstigatorPlayerNode;
            }
            else if (this.m_Achievement.m_AchievementType == Achievement.AchievementType.TeamKill)
            {
                if (null != InstigatorPlayerNode)
                {
                    match = InstigatorPlayerNode.Metrics.Team == this.m_PlayerNode.Metrics.Team;
                }
                else if (null != Instigator)
                {
                    // With no player node the instigator is asked for its team directly. The -1
                    // default stays if no listener answers, and normally fails to match a real
                    // team.
                    int instigatorsTeam = -1;
                    Messenger<int>.Broadcast(Instigator, "GetTeam", ref instigatorsTeam, true);
                    match = instigatorsTeam == this.m_PlayerNode.Metrics.Team;
                }
            }

            if (match)
            {
                KillAchievement(this.m_Achievement.m_AchievementType, ref Victim, ref Instigator, ref InstigatorPlayerNode, ref ProjectileGameObject);
            }
        }
    }

    /// <summary>
    /// Applies each configured kill criterion in turn and returns without any progress at the first
    /// one that fails. A kill that survives all of them adds 1 to progress, then awards at
    /// m_KillCount or saves below it. A non-positive m_KillCount disables the whole check.
    /// </summary>
    private void KillAchievement(Achievement.AchievementType achieveType, ref GameObject Victim, ref GameObject Instigator, ref PlayerNode InstigatorPlayerNode, ref GameObject ProjectileGameObject)
    {
        if (!ManagesAchievements())
        {
            return;
        }

        if (this.m_Progress.Progress == UserOption.s_ProgressCompleted)
        {
            return;
        }

        if (this.m_Achievement.m_KillCount > 0)
        {
            // The tag filter is skipped when the victim is null. The Self tag accepts only kills
            // where the instigator is the victim.
            if (this.m_Achievement.m_KillTag != KillTag.KillTagType.Unset && null != Victim)
            {
                if (this.m_Achievement.m_KillTag == KillTag.KillTagType.Self)
                {
                    if (Instigator != Victim)
                    {
                        return;
                    }
                }
                else
                {
                    // The Player tag first excludes self-kills. Every other tag is decided by
                    // asking the victim whether it matches the tag and sub-tag.
                    if (this.m_Achievement.m_KillTag == KillTag.KillTagType.Player && Instigator == Victim)
                    {
                        return;
                    }
                    bool HasKillTag = false;
                    Messenger<KillTag.KillTagType, KillTag.KillTagSubType, bool>.Broadcast(Victim, "GetMatchesKillTag", ref this.m_Achievement.m_KillTag, ref this.m_Achievement.m_KillSubTag, ref HasKillTag, true);
                    if (!HasKillTag)
                    {
                        return;
                    }
                }
            }
            if (this.m_Achievement.m_KillFlag != Achievement.KillFlag.None)
            {
                switch (this.m_Achievement.m_KillFlag)
                {
                    case Achievement.KillFlag.NoDamageFromVictim:
                        // Asks the instigator how much health damage it took from the victim's
                        // player. Damage starts at 1 so that an unanswered query counts as damaged
                        // and rejects the kill.
                        if (null != Victim && null != Instigator && null != NetworkObject.sm_Self)
                        {
                            PlayerNode VictimsPlayerNode = null;
                            Messenger<PlayerNode>.Broadcast(Victim, "GetPlayerNode", ref VictimsPlayerNode, true);

                            EnergyPool.Type EnergyType = EnergyPool.Type.HEALTH;
                            float Damage = 1.0f;
                            Messenger<EnergyPool.Type, PlayerNode, float>.Broadcast(Instigator, "GetDamageFromPlayer", ref EnergyType, ref VictimsPlayerNode, ref Damage, false);

                            if (Damage > 0.0f)
                            {
                                return;
                            }
                        }
                        break;
                    case Achievement.KillFlag.NoDamageToVictimFromOtherPlayers:
                        // The kill qualifies only if all health damage on the victim came from
                        // this player, meaning the total from all players equals this player's
                        // share within float tolerance.
                        if (null != Victim && null != this.m_PlayerNode)
                        {
                            EnergyPool.Type EnergyType = EnergyPool.Type.HEALTH;

                            float TotalDamageFromAllPlayers = 0.0f;
                            Messenger<EnergyPool.Type, float>.Broadcast(Victim, "GetDamageFromAllPlayers", ref EnergyType, ref TotalDamageFromAllPlayers);

                            float DamageFromMyPlayer = 0.0f;
                            Messenger<EnergyPool.Type, PlayerNode, float>.Broadcast(Victim, "GetDamageFromPlayer", ref EnergyType, ref this.m_PlayerNode, ref DamageFromMyPlayer, false);

                            if (!Utilities.AreFloatsEqual(TotalDamageFromAllPlayers, DamageFromMyPlayer))
                            {
                                return;
                            }
                        }
                        break;
                }
            }
            // A negative distance limit disables the check. For example, with a limit of 10 a kill
            // at distance 12 is rejected, and with an outside limit of 10 a kill at distance 8 is
            // rejected.
            if (this.m_Achievement.m_KillWithinDistance >= 0)
            {
                if (null == Victim || null == Instigator)
                {
                    return;
                }

                float Distance = Vector3.Distance(Victim.transform.position, Instigator.transform.position);
                if (Distance > this.m_Achievement.m_KillWithinDistance)
                {
                    return;
                }
            }
            if (this.m_Achievement.m_KillOutisdeDistance >= 0)
            {
                if (null == Victim || null == Instigator)
                {
                    return;
                }

                float Distance = Vector3.Distance(Victim.transform.position, Instigator.transform.position);
                if (Distance < this.m_Achievement.m_KillOutisdeDistance)
                {
                    return;
                }
            }

            Projectile ProjectileScript = null;
            if (null != ProjectileGameObject)
            {
                ProjectileScript = ProjectileGameObject.GetComponent<Projectile>();
            }

            // Needs a projectile that collided at least the configured number of times, for
            // example bounces. Kills without a Projectile component fail when this is set.
            if (this.m_Achievement.m_KillMinCollisionCount >= 0)
            {
                if (null == ProjectileScript)
                {
                    return;
                }

                if (ProjectileScript.GetCollisionCount() < this.m_Achievement.m_KillMinCollisionCount)
                {
                    return;
                }
            }
            // The cargo check passes when the victim has no ScrapPool or zero capacity. Otherwise
            // the percentage is rounded to a whole number: 37 scrap in 120 capacity gives 30.83,
            // rounded to 31.
            if (this.m_Achievement.m_KillWithMinCargoPercent >= 0)
            {
                if (null == Victim)
                {
                    return;
                }

                ScrapPool ScrapPoolScript = Victim.GetComponent<ScrapPool>();
                if (null != ScrapPoolScript && ScrapPoolScript.GetCapacity() > 0)
                {
                    int ScrapAtDeath = ScrapPoolScript.GetScrapInCargoAtDeath();
                    float CargoPercent = Mathf.RoundToInt(((float) ScrapAtDeath / ScrapPoolScript.GetCapacity()) * 100.0f);
                    if (CargoPercent < this.m_Achievement.m_KillWithMinCargoPercent)
                    {
                        return;
                    }
                }
            }
            // Asks the victim how much health damage this player dealt it. This check is skipped
            // when the victim or the player node is null.
            if (this.m_Achievement.m_KillDamageDoneToVictim >= 0 && null != Victim && this.m_PlayerNode != null)
            {
                EnergyPool.Type EnergyType = EnergyPool.Type.HEALTH;

                float DamageToVictim = 0.0f;
                Messenger<EnergyPool.Type, PlayerNode, float>.Broadcast(Victim, "GetDamageFromPlayer", ref EnergyType, ref this.m_PlayerNode, ref DamageToVictim, false);

                if (DamageToVictim < this.m_Achievement.m_KillDamageDoneToVictim)
                {
                    return;
                }
            }
            if (this.m_Achievement.m_KillProjectileFlag != Achievement.ProjectileFlag.None)
            {
                if (null == ProjectileScript || null == Victim)
                {
                    return;
                }
                switch (this.m_Achievement.m_KillProjectileFlag)
                {
                    case Achievement.ProjectileFlag.IsReturning:
                        if (!ProjectileScript.IsReturningToFirer())
                        {
                            return;
                        }
                        break;
                    case Achievement.ProjectileFlag.UndamagedByOtherProjectiles:
                        // The achievement's own kill projectiles are the exceptions. Any damage
                        // the victim took from other projectile prefabs rejects the kill.
                        List<Projectile> ExceptProjectilesFromOtherPlayer = new List<Projectile>(this.m_Achievement.m_KillWithProjectiles);

                        EnergyPool.Type EnergyType = EnergyPool.Type.HEALTH;

                        float Damage = 0.0f;
                        Messenger<EnergyPool.Type, List<Projectile>, float>.Broadcast(Victim, "GetDamageFromProjectilePrefabsOtherThan", ref EnergyType, ref ExceptProjectilesFromOtherPlayer, ref Damage, false);
                        if (Damage > 0.0f)
                        {
                            return;
                        }
                        break;
                }
            }
            if (null != this.m_Achievement.m_KillWithProjectiles && this.m_Achievement.m_KillWithProjectiles.Length > 0)
            {
                if (null == ProjectileScript)
                {
                    return;
                }

                bool ProjectileMatches = false;
                foreach (Projectile ar in this.m_Achievement.m_KillWithProjectiles)
                {
                    // Projectiles are compared by the instance ID of the prefab they were spawned
                    // from, so any instance of a listed prefab matches.
                    if (null != ar && ProjectileScript.GetMyPrefab().GetInstanceID() == ar.gameObject.GetInstanceID())
                    {
                        ProjectileMatches = true;
                        break;
                    }
                }
                if (!ProjectileMatches)
                {
                    return;
                }
            }
            // Each victim is recorded as a timed state keyed by its instance ID. For example, with
            // a multi count of 3, only the kill that brings the recorded states to 3 within the
            // window passes.
            if (this.m_Achievement.m_KillMultiCount > 1 && this.m_Achievement.m_KillMultiTime >= 0)
            {
                if (null == Victim)
                {
                    return;
                }

                this.m_Achievement.SetState(Victim.GetInstanceID(), this.m_Achievement.m_KillMultiTime);

                if (this.m_Achievement.GetStatesCount() < this.m_Achievement.m_KillMultiCount)
                {
                    return;
                }
            }
            // Looks for a collider within m_KillNearDistance of the instigator that matches one of
            // m_KillNearTags and is on the required side. The instigator itself never counts.
            if (this.m_Achievement.m_KillNearTags.Length > 0 && this.m_Achievement.m_KillNearDistance > 0)
            {
                if (null == Instigator)
                {
                    return;
                }

                Collider[] Results = Physics.OverlapSphere(Instigator.transform.position, this.m_Achievement.m_KillNearDistance);

                bool DoesHaveKillTag = false;
                foreach (Collider Result in Results)
                {
                    bool HasKillTag = false;
                    Messenger<KillTag.KillTagType[], bool>.Broadcast(Result.gameObject, "GetMatchesKillTags", ref this.m_Achievement.m_KillNearTags, ref HasKillTag, true);
                    if (HasKillTag)
                    {
                        int TeamOfVictim = -1;
                        int TeamOfNearObject = -1;
                        // Despite its name, TeamOfVictim receives the instigator's team, and each
                        // nearby object's team is compared with it.
                        Messenger<int>.Broadcast(Instigator, "GetTeam", ref TeamOfVictim, true);
                        Messenger<int>.Broadcast(Result.gameObject, "GetTeam", ref TeamOfNearObject, true);
                        // With m_KillNearEnemy the nearby object must be on another team,
                        // otherwise it must be on the same team. Both defaults of -1 count as the
                        // same team.
                        if (this.m_Achievement.m_KillNearEnemy && TeamOfVictim == TeamOfNearObject)
                        {
                            continue;
                        }
                        if (!this.m_Achievement.m_KillNearEnemy && TeamOfVictim != TeamOfNearObject)
                        {
                            continue;
                        }
                        if (Result.gameObject == Instigator)
                        {
                            continue;
                        }
                        DoesHaveKillTag = true;
                        break;
                    }
                }
                if (!DoesHaveKillTag)
                {
                    return;
                }
            }
            // Each qualifying kill adds one. For example, with m_KillCount 5, the fifth qualifying
            // kill calls DoAchievement and the first four are saved.
            this.m_Progress.Progress++;

            if (this.m_Progress.Progress >= this.m_Achievement.m_KillCount)
            {
                DoAchievement();
            }
            else
            {
                SaveProgress();
            }
        }
    }

    private void OnAchieveUpgradeLoadout(ref int LoadoutIndex, ref int LoadoutLevel, ref Loadout[] Loadouts)
    {
        if (!ManagesAchievements())
        {
            return;
        }

        if (this.m_Achievement == null || this.m_Progress.Progress == UserOption.s_ProgressCompleted)
        {
            return;
        }

        if (this.m_Achievement.m_AchievementType == Achievement.AchievementType.Upgrade)
        {
            if (this.m_Achievement.m_UpgradeLevel > 0)
            {
                // A slot index of -1 means every loadout must have reached the level. Null entries
                // are skipped, and Loadouts needs at least one entry per Hardpoints.Slot value.
                // Any other index awards only when that slot's upgrade event reaches the level.
                if (this.m_Achievement.m_UpgradeSlotIndex == -1)
                {
                    // Check all loadouts
                    for (int j = 0; j < System.Enum.GetValues(typeof(Hardpoints.Slot)).Length; j++)
                    {
                        Loadout TestLoadout = Loadouts[j];
                        if (null != TestLoadout && TestLoadout.m_UpgradeLevel < this.m_Achievement.m_UpgradeLevel)
                        {
                            return;
                        }
                    }
                    DoAchievement();
                }
                else if (this.m_Achievement.m_UpgradeSlotIndex == LoadoutIndex && LoadoutLevel >= this.m_Achievement.m_UpgradeLevel)
                {
                    DoAchievement();
                }
            }
        }
    }

    private void OnAchieveDepositATOM(ref int DepositedATOM)
    {
        if (!ManagesAchievements())
        {
            return;
        }

        if (this.m_Achievement == null || this.m_Progress.Progress == UserOption.s_ProgressCompleted)
        {
            return;
        }

        if (this.m_Achievement.m_AchievementType == Achievement.AchievementType.Deposit)
        {
            if (this.m_Achievement.m_DepositAmount > 0)
            {
                // Deposits add up across events. Below m_DepositAmount the new total is kept only
                // in memory; nothing is sent.
                this.m_Progress.Progress += DepositedATOM;

                if (this.m_Progress.Progress >= this.m_Achievement.m_DepositAmount)
                {
                    DoAchievement();
                }
            }
        }
    }

    private void OnAchieveSpecial(ref Constants.Achievements AchievementID)
    {
        if (!ManagesAchievements())
        {
            return;
        }

        if (this.m_Achievement == null || this.m_Progress.Progress == UserOption.s_ProgressCompleted)
        {
            return;
        }

        // The achievement ID sent with the event must match this component's option index.
        // Progress is set to completed before DoAchievement, which sets it again there.
        if (this.m_Achievement.m_AchievementType == Achievement.AchievementType.Special && this.m_Achievement.m_OptionIndex == AchievementID)
        {
            this.m_Progress.Progress = UserOption.s_ProgressCompleted;
            DoAchievement();
        }
    }

    private void OnAchieveMatchEnd(ref Constants.Achievements AchievementID)
    {
        if (!ManagesAchievements())
        {
            return;
        }

        if (this.m_Achievement == null || this.m_Progress.Progress == UserOption.s_ProgressCompleted)
        {
            return;
        }

        if (this.m_Achievement.m_AchievementType == Achievement.AchievementType.MatchEnd && this.m_Achievement.m_OptionIndex == AchievementID)
        {
            // A negative m_MatchEndCount awards on the first matching event, because the completed
            // marker is then compared against a negative count. Otherwise each event adds one, so
            // a count of 3 awards on the third match end.
            if (m_Achievement.m_MatchEndCount < 0)
            {
                this.m_Progress.Progress = UserOption.s_ProgressCompleted;
            }
            else
            {
                this.m_Progress.Progress++;
            }

            if (this.m_Progress.Progress >= this.m_Achievement.m_MatchEndCount)
            {
                DoAchievement();
            }
            else
            {
                SaveProgress();
            }
        }
    }

    private void OnAchieveDamage(ref GameObject Victim, ref GameObject Instigator, ref float EnergyDelta, ref Projectile DamagingProjectile)
    {
        if (!ManagesAchievements())
        {
            return;
        }

        if (this.m_Achievement == null || this.m_Progress.Progress == UserOption.s_ProgressCompleted)
        {
            return;
        }

        // The sign of m_DamageCount chooses the direction. A positive count accepts only negative
        // energy changes and a negative count accepts only positive ones. A zero count or zero
        // delta ignores the event.
        if (this.m_Achievement.m_AchievementType == Achievement.AchievementType.Damage && !Utilities.AreFloatsEqual(0.0f, EnergyDelta) && !Utilities.AreFloatsEqual(0.0f, this.m_Achievement.m_DamageCount))
        {
            // For example, a count of 500 with a delta of -40 continues, but a delta of +40
            // returns.
            if (this.m_Achievement.m_DamageCount > 0.0f && EnergyDelta > 0.0f ||
                this.m_Achievement.m_DamageCount < 0.0f && EnergyDelta < 0.0f)
            {
                return;
            }
            if (this.m_Achievement.m_DamageTag != KillTag.KillTagType.Unset && null != Victim)
            {
                if (this.m_Achievement.m_DamageTag == KillTag.KillTagType.Self)
                {
                    if (Instigator != Victim)
                    {
                        return;
                    }
                }
                else
                {
                    if (this.m_Achievement.m_DamageTag == KillTag.KillTagType.Player && Instigator == Victim)
                    {
                        return;
                    }
                    bool HasKillTag = false;
                    Messenger<KillTag.KillTagType, KillTag.KillTagSubType, bool>.Broadcast(Victim, "GetMatchesKillTag", ref this.m_Achievement.m_DamageTag, ref this.m_Achievement.m_DamageSubTag, ref HasKillTag, false);
                    if (!HasKillTag)
                    {
                        return;
                    }
                }
            }
            // The projectile filter applies only when a projectile was reported, so damage without
            // a projectile is not rejected by it.
            if (null != this.m_Achievement.m_DamageWithProjectiles && this.m_Achievement.m_DamageWithProjectiles.Length > 0 && null != DamagingProjectile)
            {
                bool ProjectileMatches = false;
                foreach (Projectile ar in this.m_Achievement.m_DamageWithProjectiles)
                {
                    if (null != ar && DamagingProjectile.GetMyPrefab().GetInstanceID() == ar.gameObject.GetInstanceID())
                    {
                        ProjectileMatches = true;
                        break;
                    }
                }
                if (!ProjectileMatches)
                {
                    return;
                }
            }
            // Rejects hits while the victim's health is above the limit. For example, 30 of 200 is
            // 15 percent, which passes a limit of 20. A victim reporting no maximum energy always
            // fails.
            if (this.m_Achievement.m_DamageVictimEnergyBelowPercent >= 0)
            {
                if (null == Victim)
                {
                    return;
                }

                EnergyPool.Type EnergyType = EnergyPool.Type.HEALTH;

                float CurrentEnergy = 0.0f;
                Messenger<EnergyPool.Type, float>.Broadcast(Victim, "GetCurrentEnergy", ref EnergyType, ref CurrentEnergy, true);

                float MaxEnergy = 0.0f;
                Messenger<EnergyPool.Type, float>.Broadcast(Victim, "GetMaxEnergy", ref EnergyType, ref MaxEnergy, true);
                if (MaxEnergy <= 0.0f)
                {
                    return;
                }

                float EnergyPercent = (CurrentEnergy / MaxEnergy) * 100.0f;
                if (EnergyPercent > this.m_Achievement.m_DamageVictimEnergyBelowPercent)
                {
                    return;
                }
            }
            // With a time window, progress becomes the damage total stored on the achievement,
            // filled by AddHistoricDamage. Without a window each event adds its absolute delta to
            // the stored progress.
            if (this.m_Achievement.m_DamageTime >= 0)
            {
                if (null == Victim)
                {
                    return;
                }

                this.m_Achievement.SetState(Victim.GetInstanceID(), this.m_Achievement.m_DamageTime);
                // The absolute value is used so that either direction adds a positive amount.
                this.m_Achievement.AddHistoricDamage(Mathf.Abs(EnergyDelta), this.m_Achievement.m_DamageTime);

                // Until enough distinct victims are recorded in the window, the damage is stored
                // but progress is not updated.
                if (this.m_Achievement.m_DamageMultiCount > 1 && this.m_Achievement.GetStatesCount() < this.m_Achievement.m_DamageMultiCount)
                {
                    return;
                }

                // When continuous time is configured, progress is set by UpdateDamageAchievement
                // from Update rather than here.
                if (this.m_Achievement.m_DamageContinuousTime >= 0)
                {
                    return;
                }

                float HistoricDamageTotal = this.m_Achievement.GetHistoricDamageTotal();
                SetDamageAchievementProgress(HistoricDamageTotal);
            }
            else
            {
                SetDamageAchievementProgress(this.m_Progress.Progress + Mathf.Abs(EnergyDelta));
            }
        }
    }

    /// <summary>
    /// Only records hits. The award is decided per frame by UpdateHitAchievement, which needs a Hit
    /// type, a non-negative m_HitTime, at least one hit group and a positive victim count, the same
    /// conditions checked here.
    /// </summary>
    private void OnAchieveHit(ref GameObject Victim, ref GameObject Instigator, ref Projectile HittingProjectile)
    {
        if (!ManagesAchievements())
        {
            return;
        }

        if (this.m_Achievement == null || this.m_Progress.Progress == UserOption.s_ProgressCompleted)
        {
            return;
        }

        if (this.m_Achievement.m_AchievementType == Achievement.AchievementType.Hit &&
            this.m_Achievement.m_HitTime >= 0 && null != this.m_Achievement.m_HitGroups && this.m_Achievement.m_HitGroups.Length > 0 &&
            this.m_Achievement.m_HitVictimCount > 0 && null != Victim && null != Instigator && null != HittingProjectile)
        {
            if (this.m_Achievement.m_HitTag != KillTag.KillTagType.Unset)
            {
                if (this.m_Achievement.m_HitTag == KillTag.KillTagType.Self)
                {
                    if (Instigator != Victim)
                    {
                        return;
                    }
                }
                else
                {
                    if (this.m_Achievement.m_HitTag == KillTag.KillTagType.Player && Instigator == Victim)
                    {
                        return;
                    }
                    bool HasKillTag = false;
                    Messenger<KillTag.KillTagType, KillTag.KillTagSubType, bool>.Broadcast(Victim, "GetMatchesKillTag", ref this.m_Achievement.m_HitTag, ref this.m_Achievement.m_HitSubTag, ref HasKillTag, false);
                    if (!HasKillTag)
                    {
                        return;
                    }
                }
            }

            // Each group records the victim when it has no projectile filter or when the hitting
            // projectile's prefab is in its list. A single hit can therefore count for several
            // groups.
            foreach (Achievement.HitGroup HitGroup in this.m_Achievement.m_HitGroups)
            {
                if (null == HitGroup.m_HitWithProjectiles || HitGroup.m_HitWithProjectiles.Length == 0)
                {
                    HitGroup.AddState(Victim.GetInstanceID(), this.m_Achievement.m_HitTime);
                }
                else
                {
                    foreach (Projectile ar in HitGroup.m_HitWithProjectiles)
                    {
                        if (null != ar && HittingProjectile.GetMyPrefab().GetInstanceID() == ar.gameObject.GetInstanceID())
                        {
                            HitGroup.AddState(Victim.GetInstanceID(), this.m_Achievement.m_HitTime);
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// For continuous damage, a timer runs only while at least m_DamageMultiCount victims are
    /// recorded and resets to 0 as soon as fewer are. Once it passes m_DamageContinuousTime,
    /// progress is set to the full absolute count, which awards, and the timer restarts.
    /// </summary>
    private void UpdateDamageAchievement()
    {
        if (this.m_Achievement.m_AchievementType == Achievement.AchievementType.Damage && !Utilities.AreFloatsEqual(0.0f,this.m_Achievement.m_DamageCount) &&
            this.m_Achievement.m_DamageContinuousTime >= 0)
        {
            if (this.m_Achievement.GetStatesCount() < this.m_Achievement.m_DamageMultiCount)
            {
                if (this.m_Achievement.GetDamageContinuousTimeElapsed() > 0.0f)
                {
                    this.m_Achievement.SetDamageContinuousTimeElapsed(0.0f);
                }
            }
            else
            {
                this.m_Achievement.SetDamageContinuousTimeElapsed(this.m_Achievement.GetDamageContinuousTimeElapsed() + Time.deltaTime);
            }

            if (this.m_Achievement.GetDamageContinuousTimeElapsed() > this.m_Achievement.m_DamageContinuousTime)
            {
                SetDamageAchievementProgress(Mathf.Abs(this.m_Achievement.m_DamageCount));
                this.m_Achievement.SetDamageContinuousTimeElapsed(0.0f);
            }
        }
    }

    /// <summary>
    /// A victim qualifies only if every non-null hit group reports it as satisfied. For example,
    /// groups reporting victims 1, 2, 3 and 2, 3, 4 leave 2 and 3, so a victim count of 2 awards.
    /// </summary>
    private void UpdateHitAchievement()
    {
        if (this.m_Achievement.m_AchievementType == Achievement.AchievementType.Hit &&
            this.m_Achievement.m_HitTime >= 0 && null != this.m_Achievement.m_HitGroups && this.m_Achievement.m_HitGroups.Length > 0 &&
            this.m_Achievement.m_HitVictimCount > 0)
        {
            List<int> GoodVictims = null;
            int i;
            for (i = 0; i < this.m_Achievement.m_HitGroups.Length; i++)
            {
                Achievement.HitGroup HitGroup = this.m_Achievement.m_HitGroups[i];
                if (null == HitGroup)
                {
                    continue;
                }

                List<int> VictimsOfHitGroup = HitGroup.GetVictimsForWhichSatisfied();
                if (null == GoodVictims)
                {
                    GoodVictims = VictimsOfHitGroup;
                }
                else
                {
                    GoodVictims = GoodVictims.Intersect(VictimsOfHitGroup).ToList();
                }
            }

            if (GoodVictims.Count >= this.m_Achievement.m_HitVictimCount)
            {
                DoAchievement();
            }
        }
    }

    /// <summary>
    /// Overwrites progress rather than adding to it, and compares against the absolute count
    /// because negative counts track healing.
    /// </summary>
    private void SetDamageAchievementProgress(float Progress)
    {
        this.m_Progress.Progress = Progress;

        if (this.m_Progress.Progress >= Mathf.Abs(this.m_Achievement.m_DamageCount))
        {
            DoAchievement();
        }
        else
        {
            SaveProgress();
        }
    }

    /// <summary>
    /// Tracks how long this player's health stays at or above m_EnergyMinPercent. A negative
    /// elapsed time means the timer is stopped.
    /// </summary>
    private void OnAchieveEnergy(ref EnergyPool.Type EnergyType, ref Player TargetPlayer, ref PlayerNode TargetPlayerNode, ref float CurrentEnergy, ref float MaxEnergy)
    {
        if (EnergyType != EnergyPool.Type.HEALTH)
        {
            return;
        }

        if (!ManagesAchievements())
        {
            return;
        }

        if (this.m_Achievement == null || this.m_Progress.Progress == UserOption.s_ProgressCompleted)
        {
            return;
        }

        if (this.m_Achievement.m_AchievementType == Achievement.AchievementType.Energy &&
            this.m_Achievement.m_EnergyMinPercent > 0.0f && this.m_Achievement.m_EnergyTime > 0.0f &&
            this.m_PlayerNode == TargetPlayerNode && MaxEnergy > 0.0f)
        {
            // For example, 170 of 200 is 85 percent, which meets a minimum of 80 and starts a
            // stopped timer at 0. A later 150 of 200 is 75 percent and stops it at -1.
            bool IsMinEnergy = (CurrentEnergy / MaxEnergy) * 100.0f >= this.m_Achievement.m_EnergyMinPercent;

            if (IsMinEnergy && this.m_Achievement.GetEnergyTimeElapsed() < 0.0f)
            {
                this.m_Achievement.SetEnergyTimeElapsed(0.0f);
            }
            else if (!IsMinEnergy)
            {
                this.m_Achievement.SetEnergyTimeElapsed(-1.0f);
            }
        }
    }

    private void OnAchieveDamaged(ref GameObject Victim, ref GameObject Instigator, ref float EnergyDelta, ref Projectile DamagingProjectile)
    {
        if (!ManagesAchievements())
        {
            return;
        }

        if (this.m_Achievement == null || this.m_Progress.Progress == UserOption.s_ProgressCompleted)
        {
            return;
        }

        // Mirrors OnAchieveDamage with the roles swapped. Tags are checked on the instigator, and
        // timed states are keyed by the instigator, so multi counts count distinct attackers
        // rather than victims.
        if (this.m_Achievement.m_AchievementType == Achievement.AchievementType.Damaged && !Utilities.AreFloatsEqual(0.0f, EnergyDelta) && !Utilities.AreFloatsEqual(0.0f, this.m_Achievement.m_DamagedCount))
        {
            if (this.m_Achievement.m_DamagedCount > 0.0f && EnergyDelta > 0.0f ||
                this.m_Achievement.m_DamagedCount < 0.0f && EnergyDelta < 0.0f)
            {
                return;
            }
            // The tag filter is skipped when the instigator is null. Here the instigator is asked
            // whether it matches the tag.
            if (this.m_Achievement.m_DamagedTag != KillTag.KillTagType.Unset && null != Instigator)
            {
                if (this.m_Achievement.m_DamagedTag == KillTag.KillTagType.Self)
                {
                    if (Instigator != Victim)
                    {
                        return;
                    }
                }
                else
                {
                    if (this.m_Achievement.m_DamagedTag == KillTag.KillTagType.Player && Instigator == Victim)
                    {
                        return;
                    }
                    bool HasKillTag = false;
                    Messenger<KillTag.KillTagType, KillTag.KillTagSubType, bool>.Broadcast(Instigator, "GetMatchesKillTag", ref this.m_Achievement.m_DamagedTag, ref this.m_Achievement.m_DamagedSubTag, ref HasKillTag, false);
                    if (!HasKillTag)
                    {
                        return;
                    }
                }
            }
            if (null != this.m_Achievement.m_DamagedWithProjectiles && this.m_Achievement.m_DamagedWithProjectiles.Length > 0 && null != DamagingProjectile)
            {
                bool ProjectileMatches = false;
                foreach (Projectile ar in this.m_Achievement.m_DamagedWithProjectiles)
                {
                    if (null != ar && DamagingProjectile.GetMyPrefab().GetInstanceID() == ar.gameObject.GetInstanceID())
                    {
                        ProjectileMatches = true;
                        break;
                    }
                }
                if (!ProjectileMatches)
                {
                    return;
                }
            }
            if (this.m_Achievement.m_DamagedTime >= 0)
            {
                if (null == Instigator)
                {
                    return;
                }

                this.m_Achievement.SetState(Instigator.GetInstanceID(), this.m_Achievement.m_DamagedTime);
                this.m_Achievement.AddHistoricDamage(Mathf.Abs(EnergyDelta), this.m_Achievement.m_DamagedTime);

                if (this.m_Achievement.m_DamagedMultiCount > 1 && this.m_Achievement.GetStatesCount() < this.m_Achievement.m_DamagedMultiCount)
                {
                    return;
                }

                if (this.m_Achievement.m_DamagedContinuousTime >= 0)
                {
                    return;
                }

                float HistoricDamageTotal = this.m_Achievement.GetHistoricDamageTotal();
                SetDamagedAchievementProgress(HistoricDamageTotal);
            }
            else
            {
                SetDamagedAchievementProgress(this.m_Progress.Progress + Mathf.Abs(EnergyDelta));
            }
        }
    }

    /// <summary>
    /// Resets progress when this player dies, for Kill, TeamKill, Damage and Damaged achievements
    /// configured to reset on death. The continuous timers are zeroed even when ResetProgress
    /// itself does nothing outside a server.
    /// </summary>
    private void OnPlayerDied(ref GameObject DeadPlayer, ref PlayerNode DeadPlayerNode, ref float RespawnTime)
    {
        if (!ManagesAchievements())
        {
            return;
        }

        if (this.m_Achievement == null || this.m_Progress.Progress == UserOption.s_ProgressCompleted)
        {
            return;
        }

        if (this.m_Achievement.m_AchievementType == Achievement.AchievementType.Kill || this.m_Achievement.m_AchievementType == Achievement.AchievementType.TeamKill)
        {
            if (this.m_Achievement.m_KillCount > 0 && this.m_Achievement.m_KillResetProgressOnDeath && null != DeadPlayerNode && this.m_PlayerNode == DeadPlayerNode)
            {
                ResetProgress();
            }
        }

        if (this.m_Achievement.m_AchievementType == Achievement.AchievementType.Damage && !Utilities.AreFloatsEqual(0.0f,this.m_Achievement.m_DamageCount) &&
            this.m_Achievement.m_DamageResetProgressOnDeath && null != DeadPlayerNode && this.m_PlayerNode == DeadPlayerNode)
        {
            ResetProgress();
            this.m_Achievement.SetDamageContinuousTimeElapsed(0.0f);
        }

        if (this.m_Achievement.m_AchievementType == Achievement.AchievementType.Damaged && !Utilities.AreFloatsEqual(0.0f,this.m_Achievement.m_DamagedCount) &&
            this.m_Achievement.m_DamagedResetProgressOnDeath && null != DeadPlayerNode && this.m_PlayerNode == DeadPlayerNode)
        {
            ResetProgress();
            this.m_Achievement.SetDamagedContinuousTimeElapsed(0.0f);
        }
    }

    /// <summary>
    /// A Damaged achievement configured for it loses its progress when this player starts healing
    /// at a depot, which stops healing from being counted during a damage-taking streak.
    /// </summary>
    private void OnDepotHealingBeginning(ref GameObject HealingGameObject, ref PlayerNode HealingPlayerNode)
    {
        if (!ManagesAchievements())
        {
            return;
        }

        if (this.m_Achievement == null || this.m_Progress.Progress == UserOption.s_ProgressCompleted)
        {
            return;
        }

        if (this.m_Achievement.m_AchievementType == Achievement.AchievementType.Damaged && !Utilities.AreFloatsEqual(0.0f,this.m_Achievement.m_DamagedCount) &&
            this.m_Achievement.m_DamagedResetProgressOnDepotHealing && null != HealingPlayerNode && this.m_PlayerNode == HealingPlayerNode)
        {
            ResetProgress();
            this.m_Achievement.SetDamagedContinuousTimeElapsed(0.0f);
        }
    }

    /// <summary>
    /// Advances the running health timer each frame. When it exceeds m_EnergyTime it awards, then
    /// stops the timer at -1 so the player must drop below the threshold and rise again before
    /// another run can start.
    /// </summary>
    private void UpdateEnergyAchievement()
    {
        if (this.m_Achievement.m_AchievementType == Achievement.AchievementType.Energy && this.m_Achievement.m_EnergyMinPercent > 0.0f && this.m_Achievement.m_EnergyTime > 0.0f)
        {
            if (this.m_Achievement.GetEnergyTimeElapsed() >= 0.0f)
            {
                this.m_Achievement.SetEnergyTimeElapsed(this.m_Achievement.GetEnergyTimeElapsed() + Time.deltaTime);
            }

            if (this.m_Achievement.GetEnergyTimeElapsed() > this.m_Achievement.m_EnergyTime)
            {
                this.m_Progress.Progress = UserOption.s_ProgressCompleted;
                DoAchievement();
                this.m_Achievement.SetEnergyTimeElapsed(-1.0f);
            }
        }
    }

    /// <summary>
    /// The same continuous timer as UpdateDamageAchievement, counting distinct attackers recorded
    /// by OnAchieveDamaged.
    /// </summary>
    private void UpdateDamagedAchievement()
    {
        if (this.m_Achievement.m_AchievementType == Achievement.AchievementType.Damaged && !Utilities.AreFloatsEqual(0.0f,this.m_Achievement.m_DamagedCount) &&
            this.m_Achievement.m_DamagedContinuousTime >= 0)
        {
            if (this.m_Achievement.GetStatesCount() < this.m_Achievement.m_DamagedMultiCount)
            {
                if (this.m_Achievement.GetDamagedContinuousTimeElapsed() > 0.0f)
                {
                    this.m_Achievement.SetDamagedContinuousTimeElapsed(0.0f);
                }
            }
            else
            {
                this.m_Achievement.SetDamagedContinuousTimeElapsed(this.m_Achievement.GetDamagedContinuousTimeElapsed() + Time.deltaTime);
            }

            if (this.m_Achievement.GetDamagedContinuousTimeElapsed() > this.m_Achievement.m_DamagedContinuousTime)
            {
                SetDamagedAchievementProgress(Mathf.Abs(this.m_Achievement.m_DamagedCount));
                this.m_Achievement.SetDamagedContinuousTimeElapsed(0.0f);
            }
        }
    }

    /// <summary>
    /// Overwrites progress and awards once it reaches the absolute m_DamagedCount. Otherwise it
    /// persists the new value through SaveProgress.
    /// </summary>
    public void SetDamagedAchievementProgress(float Progress)
    {
        this.m_Progress.Progress = Progress;

        if (this.m_Progress.Progress >= Mathf.Abs(this.m_Achievement.m_DamagedCount))
        {
            DoAchievement();
        }
        else
        {
            SaveProgress();
        }
    }

    /// <summary>
    /// Unlike the other handlers this runs even after completion, so CheckStatsAchievement can
    /// clear a completed match-end achievement. Only the damaged timer is reset, whatever the
    /// achievement type.
    /// </summary>
    private void OnResetProgress(ref Constants.Achievements AchievementID)
    {
        if (!ManagesAchievements())
        {
            return;
        }

        if (this.m_Achievement == null)
        {
            return;
        }

        if (this.m_Achievement.m_OptionIndex == AchievementID)
        {
            ResetProgress();
            this.m_Achievement.SetDamagedContinuousTimeElapsed(0.0f);
        }
    }
}
