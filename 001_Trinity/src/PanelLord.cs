/*
 * Shows the player's profile panel: handle, rating, leaver grade, combat statistics, match
 * history, achievements and masteries. The panel talks to the rest of the game only through
 * Messenger. While enabled it listens for events. Ref-parameter broadcasts let it ask whether the
 * user is loaded and request stats, achievements and matches, passing callbacks that fill the
 * widgets when responses arrive. Each list is built by a coroutine that spawns one thumbnail per
 * frame, then adds them all to a scroll list in one batch between increments and decrements of the
 * startup loading count. The current mission's option can steer Start to the edit-profile panel or
 * the avatars tab.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuavaVoAPIModels;
using UnityEngine;

public class PanelLord : PanelUtility
{
    /// <summary>
    /// Upper bound on entries in the nearest-mastery list; fewer appear when fewer masteries pass
    /// the filters in ProcessMasteries.
    /// </summary>
    public int m_NumNearestMasteries = 3;
    /// <summary>
    /// The x component is the horizontal gap between category columns in one mastery row, so
    /// category 0 sits at 0 and category 1 at 102.
    /// </summary>
    public Vector2 m_MasteryListOffsets = new Vector2(102, -54);
    public int m_NumNearestAchievements = 3;
    public Vector2 m_AchievementListOffsets = new Vector2(0, -40);
    /// <summary>
    /// Compared with the current mission's option ID in Start; a match opens the edit-profile panel
    /// and hands it this ID.
    /// </summary>
    public int m_NameChangeMissionOption = 4539;
    /// <summary>
    /// Compared with the current mission's option ID in Start and in OnPurchaseResponse to drive
    /// the avatar-purchase flow.
    /// </summary>
    public int m_PurchaseAvatarMissionOption = 4544;
    public UIPanelTab m_DefaultPanelTab;
    public UIPanelTab m_AchievementsPanelTab;
    public UIPanelTab m_AvatarsPanelTab;
    public UITextField m_Username;
    public SpriteText m_UsernameSpriteText;
    public SpriteText m_Rating;
    public SpriteText m_Leaver;
    public WebUIImage m_UserImage;
    public SpriteText m_FavoriteDragon;
    public WebUIImage m_FavoriteDragonImage;
    public SpriteText m_FavoriteWeapon;
    public WebUIImage m_FavoriteWeaponImage;
    public MasteryThumbnail m_MasteryThumbnailPrefab;
    public MasteryThumbnail m_NearestMasteryThumbnailPrefab;
    public UIScrollList m_MasteryScrollList;
    public UIScrollList m_NearestMasteryScrollList;
    /// <summary>
    /// When true, every mastery goes into column 0, so each row of the full list holds a single
    /// thumbnail instead of one per category.
    /// </summary>
    public bool m_OnlyUseOneMasteryList = false;
    public AchievementThumbnail m_AchievementThumbnailPrefab;
    public AchievementThumbnail m_NearestAchievementThumbnailPrefab;
    public UIScrollList m_AchievementScrollList;
    public UIScrollList m_NearestAchievementScrollList;
    public PlayerMatchThumbnail m_PlayerMatchThumbnailPrefab;
    public UIScrollList m_MatchesScrollList;
    public DisplayLevelPrefab m_DisplayLevel;
    public UIPanel m_EditProfile;
    public UIPanelManager m_EditProfilePanelManager;
    /// <summary>
    /// Scanned from last to first in OnLoadDragonPlayerStats, and the first entry whose threshold
    /// exceeds the player's AfkScore wins, so array order decides the grade.
    /// </summary>
    public LeaverDefinition[] m_LeaverDefinition;
    public SpriteText m_Wins;
    public SpriteText m_KDR;
    public SpriteText m_Score;
    public SpriteText m_Wins_Ratio;
    public SpriteText m_KDR_Ratio;
    public SpriteText m_AverageScore;
    public SpriteText m_PlayerKills;
    public SpriteText m_StructureKills;
    public SpriteText m_MinionKills;
    public SpriteText m_TotalKills;
    public SpriteText m_PlayerAssists;
    public SpriteText m_StructureAssists;
    public SpriteText m_MinionAssists;
    public SpriteText m_TotalAssists;
    public SpriteText m_PlayerDeaths;
    public SpriteText m_StructureDeaths;
    public SpriteText m_MinionDeaths;
    public SpriteText m_TotalDeaths;
    /// <summary>
    /// Null until OnLoadUserInfo first receives a record; the null-to-non-null change is what marks
    /// the first initialization there.
    /// </summary>
    private UserRecord m_UserInfo = null;
    /// <summary>
    /// Handed back by ref to anyone broadcasting GetFavoriteShip; the favorite-weapon field below
    /// works the same way.
    /// </summary>
    private int m_FavoriteShipID = 0;
    private int m_FavoriteWeaponID = 0;
    /// <summary>
    /// Time.realtimeSinceStartup of the last match request; 0 means no request yet, which bypasses
    /// the throttle in LoadMatches.
    /// </summary>
    private float m_LastRefresh = 0;
    /// <summary>
    /// Throttle window, in minutes, for LoadMatches.
    /// </summary>
    private int m_RefreshMinutes = 5;
    /// <summary>
    /// Static, so it can be set with no panel instance at hand; OnBringInStart reads it once and
    /// resets it to empty.
    /// </summary>
    public static string m_DisplayTabOnOpen = string.Empty;
    #region MonoBehaviour Functions
    /// <summary>
    /// Every listener bound here has a matching removal in OnDisable; keep the two lists in step,
    /// or a disabled panel keeps receiving messages.
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();
        // Both the refresh event and the load-complete event rerun OnLoadUserInfo, which copes
        // with being called many times.
        Messenger.AddListener(gameObject, "EndAPI:UserInfoRefreshed", OnLoadUserInfo);
        Messenger.AddListener(gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserInfo);        
        Messenger<Int64, Int32, double, Int32>.AddListener(gameObject, "EndAPI:OnlineMatchFinished", OnOnlineMatchFinished);
        Messenger<int>.AddListener(gameObject, "GetFavoriteShip", OnGetFavoriteShip);
        Messenger<int>.AddListener(gameObject, "GetFavoriteWeapon", OnGetFavoriteWeapon);
        Messenger.AddListener(gameObject, "ShowComboPackSplash", OnShowComboPackSplash);
        Messenger.AddListener(gameObject, "ShowAvatarSelect", OnShowAvatarSelect);
        Messenger<int, QuavaVoAPI.PurchaseResponse, string, TransactionResult>.AddListener(gameObject, "EndAPI:PurchaseResponse", OnPurchaseResponse);
    }

    public override void OnDisable()
    {
        base.OnDisable();
        Messenger.RemoveListener(gameObject, "EndAPI:UserInfoRefreshed", OnLoadUserInfo);
        Messenger.RemoveListener(gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserInfo);
        Messenger<Int64, Int32, double, Int32>.RemoveListener(gameObject, "EndAPI:OnlineMatchFinished", OnOnlineMatchFinished);
        Messenger<int>.RemoveListener(gameObject, "GetFavoriteShip", OnGetFavoriteShip);
        Messenger<int>.RemoveListener(gameObject, "GetFavoriteWeapon", OnGetFavoriteWeapon);
        Messenger.RemoveListener(gameObject, "ShowComboPackSplash", OnShowComboPackSplash);
        Messenger.RemoveListener(gameObject, "ShowAvatarSelect", OnShowAvatarSelect);
        Messenger<int, QuavaVoAPI.PurchaseResponse, string, TransactionResult>.RemoveListener(gameObject, "EndAPI:PurchaseResponse", OnPurchaseResponse);
    }

    /// <summary>
    /// Widgets are reset to placeholders before any request, so stale values never show while
    /// responses are pending.
    /// </summary>
    public override void Start()
    {
        base.Start();
        ClearSettings();
        
		bool bIsLoaded = false;		
		// A listener writes the answer into the ref bool; with no listener it stays false, and the
		// user info arrives later through the LoadUserInfoComplete event instead.
		Messenger<bool>.BroadcastToAllListeners("EndAPI:IsUserLoaded", ref bIsLoaded);
        if (bIsLoaded)
        {
            OnLoadUserInfo();
        }

        // The same ID variable and one delegate variable are passed by ref to both requests; the
        // delegate is reassigned between the broadcasts so each response reaches its own handler.
        Int64 lPlayerID = -1;
        ResponseDelegate responseDelegate = OnLoadDragonPlayerStats;
        Messenger<Int64, ResponseDelegate>.BroadcastToAllListeners("EndAPI:LoadDragonPlayerStats", ref lPlayerID, ref responseDelegate);
        responseDelegate = OnLoadDragonPlayerAchievements;
        Messenger<Int64, ResponseDelegate>.BroadcastToAllListeners("EndAPI:LoadDragonPlayerAchievements", ref lPlayerID, ref responseDelegate);

        MissionManager.Mission mission = MissionManager.GetCurrentMission();
        if (mission != null &&
            mission.Option.OptionID == m_NameChangeMissionOption &&
            m_EditProfile != null)
        {
            // With a panel manager the edit panel slides in from the right; without one it is
            // brought in directly.
            if (null != m_EditProfilePanelManager)
            {
                m_EditProfilePanelManager.BringIn(m_EditProfile, UIPanelManager.MENU_DIRECTION.RIGHT);
            }
            else
            {
                m_EditProfile.BringIn();
            }
            PanelLordEdit lordEdit = m_EditProfile.GetComponent<PanelLordEdit>();
            if (lordEdit)
            {
                // Tells the edit panel which mission option it is serving.
                lordEdit.nameChangeMissionID = m_NameChangeMissionOption;
            }
        }

        if (mission != null &&
            mission.Option.OptionID == m_PurchaseAvatarMissionOption &&
            m_AvatarsPanelTab != null)
        {
            // Goes through the deferred avatar-tab switch rather than setting the tab here.
            OnShowAvatarSelect();            
        }        
    }

    /// <summary>
    /// Each time the panel opens it reselects the default tab, then applies any pending tab
    /// request. The avatar switch is deferred with Invoke, so it lands after the default tab has
    /// been set here.
    /// </summary>
    public override void OnBringInStart(EZTransition EZTFinished)
    {
        base.OnBringInStart(EZTFinished);
        if (null != m_DefaultPanelTab && !m_DefaultPanelTab.Value)
        {
            m_DefaultPanelTab.Value = true;
        }
        if (null != m_DisplayLevel)
        {
            m_DisplayLevel.ResetLevelAnimation();
        }

        if (!String.IsNullOrEmpty(m_DisplayTabOnOpen))
        {
            // Trimming and lowercasing let a request such as " Avatars " match. Values with no
            // case are ignored but still cleared.
            switch (m_DisplayTabOnOpen.Trim().ToLower())
            {
                case "avatars":
                    OnShowAvatarSelect();                
                    break;
            }
            m_DisplayTabOnOpen = string.Empty;
        }
    }

    /// <summary>
    /// Replays the level animation once the transition has finished; OnBringInStart only reset it.
    /// </summary>
    public override void OnBringInEnd(EZTransition EZTFinished)
    {
        base.OnBringInEnd(EZTFinished);
        if(null != m_DisplayLevel)
        {
            m_DisplayLevel.ReplayLevelAnimation();
        }
    }
    #endregion
    #region Declarations
    /// <summary>
    /// Serializable, so the leaver grade table can be edited as an inspector array.
    /// </summary>
    [Serializable]
    public class LeaverDefinition
    {
        public int BelowAfkScore = 0;
        public string Name = "Good";
        public Color TextColor = Color.green;
    }
    #endregion
    #region Functions
    /// <summary>
    /// Puts "---" in every stat field, blanks the name fields and empties all five scroll lists.
    /// Each widget is null-checked, so a layout may leave any of them unassigned.
    /// </summary>
    private void ClearSettings()
    {
        string strNA = "---";
        if( null != m_Username ) { m_Username.Text = String.Empty; }
        if( null != m_UsernameSpriteText ) { m_UsernameSpriteText.Text = String.Empty; }
        if( null != m_Rating ) { m_Rating.Text = strNA; }
        if( null != m_Leaver ) { m_Leaver.Text = strNA; }
        if( null != m_FavoriteDragon ) { m_FavoriteDragon.Text = strNA; }
        if( null != m_FavoriteWeapon ) { m_FavoriteWeapon.Text = strNA; }
        if( null != m_Wins ) { m_Wins.Text = strNA; }
        if( null != m_KDR ) { m_KDR.Text = strNA; }
        if( null != m_Score ) { m_Score.Text = strNA; }
        if( null != m_Wins_Ratio ) { m_Wins_Ratio.Text = strNA; }
        if( null != m_KDR_Ratio ) { m_KDR_Ratio.Text = strNA; }
        if( null != m_AverageScore ) { m_AverageScore.Text = strNA; }
        if( null != m_PlayerKills ) { m_PlayerKills.Text = strNA; }
        if( null != m_StructureKills ) { m_StructureKills.Text = strNA; }
        if( null != m_MinionKills ) { m_MinionKills.Text = strNA; }
        if( null != m_TotalKills ) { m_TotalKills.Text = strNA; }
        if( null != m_PlayerAssists ) { m_PlayerAssists.Text = strNA; }
        if( null != m_StructureAssists ) { m_StructureAssists.Text = strNA; }
        if( null != m_MinionAssists ) { m_MinionAssists.Text = strNA; }
        if( null != m_TotalAssists ) { m_TotalAssists.Text = strNA; }
        if( null != m_PlayerDeaths ) { m_PlayerDeaths.Text = strNA; }
        if( null != m_StructureDeaths ) { m_StructureDeaths.Text = strNA; }
        if( null != m_MinionDeaths ) { m_MinionDeaths.Text = strNA; }
        if( null != m_TotalDeaths ) { m_TotalDeaths.Text = strNA; }
        if (null != m_MasteryScrollList) { m_MasteryScrollList.ClearList(true); }
        if (null != m_NearestMasteryScrollList) { m_NearestMasteryScrollList.ClearList(true); }
        if (null != m_AchievementScrollList) { m_AchievementScrollList.ClearList(true); }
        if (null != m_NearestAchievementScrollList) { m_NearestAchievementScrollList.ClearList(true); }
        if (null != m_MatchesScrollList) { m_MatchesScrollList.ClearList(true); }
    }

    /// <summary>
    /// Copies the user record into the widgets. Text fields are written only when their value
    /// changed. The avatar image and the masteries are built only on the first successful load;
    /// later refreshes touch text only. SetupDragonForLordPanel is broadcast on every successful
    /// load.
    /// </summary>
    private void OnLoadUserInfo()
    {
        // Must be read before the broadcast below overwrites m_UserInfo, or a first load could
        // never be detected.
        bool isFirstInitialization = m_UserInfo == null;
        // A listener replaces the record by ref; with no listener the previous value, possibly
        // null, is kept.
        Messenger<UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref m_UserInfo);
        if (m_UserInfo != null)
        {
            if (null != m_Username && m_Username.Text != m_UserInfo.Handle)
            {
                m_Username.Text = m_UserInfo.Handle;
            }
            if (null != m_UsernameSpriteText && m_UsernameSpriteText.Text != m_UserInfo.Handle)
            {
                m_UsernameSpriteText.Text = m_UserInfo.Handle;
            }
            if (null != m_Rating)
            {
                string strRating = m_UserInfo.Rating.ToString();
                if (m_Rating.Text != strRating)
                {
                    m_Rating.Text = strRating;
                }
            }
            if (isFirstInitialization && null != m_UserImage && !String.IsNullOrEmpty(m_UserInfo.ImageUrl))
            {
                m_UserImage.LoadImage(m_UserInfo.ImageUrl);
            }

            if (isFirstInitialization)
            {
                ProcessMasteries();
            }

            Messenger.BroadcastToAllListeners(MsgKeys.SetupDragonForLordPanel);
        }
    }

    /// <summary>
    /// A finished match marks the first scroll-list thumbnail with the same match ID as claimed;
    /// the reward arguments are not used here.
    /// </summary>
    private void OnOnlineMatchFinished(ref Int64 MatchID, ref Int32 RewardOptionID, ref double IgcReward, ref Int32 XpReward)
    {
        if (null == this.m_MatchesScrollList)
        {
            return;
        }
        for (int listIndex = 0, listSize = m_MatchesScrollList.Count; listIndex < listSize; ++listIndex)
        {
            IUIListObject item = m_MatchesScrollList.GetItem(listIndex);
            PlayerMatchThumbnail playerThumb = item.gameObject.GetComponent<PlayerMatchThumbnail>();
            if (playerThumb.matchID == MatchID)
            {
                playerThumb.SetClaimed(true);
                break;
            }
        }
    }

    /// <summary>
    /// Answers a ref-parameter query: the broadcaster's variable is overwritten with the cached ID.
    /// </summary>
    private void OnGetFavoriteShip(ref int id)
    {
        id = m_FavoriteShipID;
    }

    private void OnGetFavoriteWeapon(ref int id)
    {
        id = m_FavoriteWeaponID;
    }

    /// <summary>
    /// If the avatars tab is open, switches back to the default tab; otherwise does nothing.
    /// </summary>
    private void OnShowComboPackSplash()
    {
        if (null != m_AvatarsPanelTab && m_AvatarsPanelTab.Value && null != m_DefaultPanelTab)
        {
            m_DefaultPanelTab.Value = true;
        }
    }

    private void OnShowAvatarSelect()
    {
        // Invoke looks the method up by its string name with zero delay, so renaming
        // DelayedShowAvatarSelect would silently stop the switch.
        Invoke("DelayedShowAvatarSelect", 0f);
    }

    private void DelayedShowAvatarSelect()
    {
        if (null != m_AvatarsPanelTab && !m_AvatarsPanelTab.Value)
        {
            m_AvatarsPanelTab.Value = true;
        }
    }

    /// <summary>
    /// Fills the stat widgets from a stats response. When the response holds no stats, the
    /// placeholders from ClearSettings stay.
    /// </summary>
    private void OnLoadDragonPlayerStats(object objResponse)
    {
        PlayerStatsResponse statResponse = objResponse as PlayerStatsResponse;
        PlayerStats stats = statResponse.Stats;
        if (stats == null) { return; }

        if (null != m_Leaver)
        {
            //Leaver grades are inverted - the smaller the better
            for (int i = m_LeaverDefinition.Length - 1; i >= 0; --i)
            {
                // Example with thresholds ordered 100, 30, 10: an AfkScore of 5 matches 10 first,
                // 25 matches 30, and 150 matches none, so the text stays "---".
                if (stats.AfkScore < m_LeaverDefinition[i].BelowAfkScore)
                {
                    m_Leaver.Text = LocalizationManager.TryTranslate(m_LeaverDefinition[i].Name);
                    m_Leaver.Color = m_LeaverDefinition[i].TextColor;
                    break;
                }
            }
        }
        // Wins appear in green and losses, computed as Matches minus Wins, in white; 12 wins out
        // of 20 matches gives "[#94d528]12[#ffffff]/8".
        if (null != m_Wins) { m_Wins.Text = "[#94d528]" + stats.Wins.ToString() + "[#ffffff]/" + (stats.Matches - stats.Wins).ToString(); }
        if (null != m_KDR) { m_KDR.Text = "[#94d528]" + stats.KillsPlayer.ToString() + "[#ffffff]/" + stats.DeathsPlayer.ToString(); }
        // N0 adds group separators with no decimals, and F2 below gives two decimals, both in the
        // current culture's format.
        if (null != m_Score) { m_Score.Text = stats.TotalScore.ToString("N0"); }

        if (null != m_Wins_Ratio) { m_Wins_Ratio.Text = stats.WinRatio.ToString("F2"); }
        if (null != m_KDR_Ratio) { m_KDR_Ratio.Text = stats.KdRatio.ToString("F2"); }
        if (null != m_AverageScore) { m_AverageScore.Text = "(" + LocalizationManager.Translate("UImainmenuassets_Avg") + ": " + stats.AvgScore.ToString("N0") + ")"; }

        if (null != m_PlayerKills) { m_PlayerKills.Text = stats.KillsPlayer.ToString("N0"); }
        if (null != m_StructureKills) { m_StructureKills.Text = stats.KillsStructures.ToString("N0"); }
        if (null != m_MinionKills) { m_MinionKills.Text = stats.KillsAI.ToString("N0"); }
        // Totals are summed here rather than read from the response; for example 10 player, 3
        // structure and 40 AI kills show 53.
        if (null != m_TotalKills) { m_TotalKills.Text = (stats.KillsPlayer + stats.KillsStructures + stats.KillsAI).ToString("N0"); }
        if (null != m_PlayerAssists) { m_PlayerAssists.Text = stats.AssistsPlayer.ToString("N0"); }
        if (null != m_StructureAssists) { m_StructureAssists.Text = stats.AssistsStructures.ToString("N0"); }
        if (null != m_MinionAssists) { m_MinionAssists.Text = stats.AssistsAI.ToString("N0"); }
        if (null != m_TotalAssists) { m_TotalAssists.Text = (stats.AssistsPlayer + stats.AssistsStructures + stats.AssistsAI).ToString("N0"); }
        if (null != m_PlayerDeaths) { m_PlayerDeaths.Text = stats.DeathsPlayer.ToString("N0"); }
        if (null != m_StructureDeaths) { m_StructureDeaths.Text = stats.DeathsStructures.ToString("N0"); }
        if (null != m_MinionDeaths) { m_MinionDeaths.Text = stats.DeathsAI.ToString("N0"); }
        if (null != m_TotalDeaths) { m_TotalDeaths.Text = (stats.DeathsPlayer + stats.DeathsStructures + stats.DeathsAI).ToString("N0"); }
    }

    /// <summary>
    /// Requests the match history at most once per m_RefreshMinutes. With a last request at 100 s
    /// and the clock at 250 s, 2.5 minutes have passed, so the call is skipped. The timestamp is
    /// taken when the request is sent, not when the reply arrives.
    /// </summary>
    private void LoadMatches()
    {
        //skip if the matches were refreshed less than m_RefreshMinutes ago
        if (m_LastRefresh > 0f && ((Time.realtimeSinceStartup - m_LastRefresh) / 60f) < m_RefreshMinutes)
        {
            return ;
        }
        
        Int64 lPlayerID = -1;
        ResponseDelegate responseDelegate = OnLoadDragonPlayerMatches;
        Messenger<Int64, ResponseDelegate>.BroadcastToAllListeners("EndAPI:LoadDragonPlayerMatches", ref lPlayerID, ref responseDelegate);
        m_LastRefresh = Time.realtimeSinceStartup;
    }

    private void OnLoadDragonPlayerMatches(object objResponse)
    {
        PlayerMatchesResponse matchResponse = objResponse as PlayerMatchesResponse;
        PlayerMatch[] matches = matchResponse.Matches;

        // Stops an unfinished fill before starting a new one, so two fills never add thumbnails to
        // the same list. Stopping by name only works because the coroutine is also started by
        // name.
        StopCoroutine("FillInPlayerMatches");
        StartCoroutine("FillInPlayerMatches", matches);
    }

    /// <summary>
    /// Saves the scroll position and clears the list, then waits a frame. It builds one match
    /// thumbnail per frame, adds them all in one batch and restores the saved scroll position. The
    /// loading count brackets the whole fill.
    /// </summary>
    private IEnumerator FillInPlayerMatches(PlayerMatch[] matches)
    {
        QuavaVoStartup.IncrementLoadingCount();
        float ScrollPos = 0f;
        if (null != this.m_MatchesScrollList)
        {
            ScrollPos = this.m_MatchesScrollList.ScrollPosition;
            m_MatchesScrollList.ClearList(true);
            yield return null;
        }
        if (null != this.m_MatchesScrollList && null != m_PlayerMatchThumbnailPrefab)
        {
            List<IUIListObject> itemsToAdd = new List<IUIListObject>();

            for (int i = 0; i < matches.Length; ++i)
            {
                PlayerMatchThumbnail thumb = Instantiate(m_PlayerMatchThumbnailPrefab, Constants.Infinity, Quaternion.identity) as PlayerMatchThumbnail;
                thumb.SetFromPlayerMatch(matches[i]);
                IUIListObject uiObj = thumb.GetComponent(typeof(IUIListObject)) as IUIListObject;
                if (null != uiObj)
                {
                    itemsToAdd.Add(uiObj);
                }
                yield return null;
            }

            // Thumbnails are collected first and added together between BeginBatch and EndBatch
            // instead of one by one.
            m_MatchesScrollList.BeginBatch();
            foreach (IUIListObject uiObj in itemsToAdd)
            {
                m_MatchesScrollList.AddItem(uiObj);
            }
            m_MatchesScrollList.EndBatch();
            m_MatchesScrollList.ScrollPosition = ScrollPos;
        }
        QuavaVoStartup.DecrementLoadingCount();
    }

    /// <summary>
    /// Both achievement lists are cleared right away; a null or empty achievement list leaves them
    /// empty and starts no coroutine.
    /// </summary>
    private void OnLoadDragonPlayerAchievements(object objResponse)
    {
        PlayerAchievementsResponse achievementsResponse = objResponse as PlayerAchievementsResponse;
        List<QuavaVoAPIModels.Achievement> achievements = achievementsResponse.Achievements;

        if (null != m_AchievementScrollList)
        {
            m_AchievementScrollList.ClearList(true);
        }
        if (null != m_NearestAchievementScrollList)
        {
            m_NearestAchievementScrollList.ClearList(true);
        }
        if (null != m_AchievementThumbnailPrefab || null != m_NearestAchievementThumbnailPrefab)
        {
            if (achievements != null && achievements.Count > 0)
            {
                StartCoroutine(CreateAchievementThumbnails(achievements));
            }
        }
    }

    /// <summary>
    /// Builds the nearest-achievement list from a sorted copy, then the full list in the response's
    /// own order. Copying into an ArrayList keeps the sort from reordering the caller's list. Each
    /// full-list frame waits only after a thumbnail with a list component is added.
    /// </summary>
    private IEnumerator CreateAchievementThumbnails(List<QuavaVoAPIModels.Achievement> achievements)
    {
        QuavaVoStartup.IncrementLoadingCount();

        ArrayList sortedEntries = new ArrayList();
        for (int cntAchievements = 0; cntAchievements < achievements.Count; ++cntAchievements)
        {
            sortedEntries.Add(achievements[cntAchievements]);
        }

        if (null != m_NearestAchievementScrollList)
        {
            NearestAchievementThumbnailSortComparer nearComparer = new NearestAchievementThumbnailSortComparer();
            sortedEntries.Sort(nearComparer);
            List<IUIListObject> nearItemsToAdd = new List<IUIListObject>();
            for (int cntNearestAchievements = 0; (cntNearestAchievements < m_NumNearestAchievements) && (cntNearestAchievements < sortedEntries.Count); ++cntNearestAchievements)
            {
                Vector3 position = Constants.Infinity;
                QuavaVoAPIModels.Achievement nearestAchievement = (QuavaVoAPIModels.Achievement)sortedEntries[cntNearestAchievements];
                // Falls back to the full-list prefab when no nearest prefab is assigned.
                AchievementThumbnail thumb = Instantiate((null != m_NearestAchievementThumbnailPrefab) ? m_NearestAchievementThumbnailPrefab : m_AchievementThumbnailPrefab, position, Quaternion.identity) as AchievementThumbnail;
                thumb.SetFromAchievement(nearestAchievement);
                // Pressing a nearest thumbnail jumps to the same achievement in the full list,
                // through OnNearAchievementPress.
                thumb.SetCallback(OnNearAchievementPress);
                IUIListObject uiObj = thumb.GetComponent(typeof(IUIListObject)) as IUIListObject;
                if (null != uiObj)
                {
                    nearItemsToAdd.Add(uiObj);
                }
                yield return null;
            }

            m_NearestAchievementScrollList.BeginBatch();
            foreach (IUIListObject uiObj in nearItemsToAdd)
            {
                m_NearestAchievementScrollList.AddItem(uiObj);
            }
            m_NearestAchievementScrollList.EndBatch();
        }

        List<IUIListObject> itemsToAdd = new List<IUIListObject>();
        for (int i = 0; i < achievements.Count; ++i)
        {
            if (null != m_AchievementScrollList && null != m_AchievementThumbnailPrefab)
            {
                Vector3 position = Constants.Infinity;
                AchievementThumbnail thumb = Instantiate(m_AchievementThumbnailPrefab, position, Quaternion.identity) as AchievementThumbnail;
                thumb.SetFromAchievement(achievements[i]);
                IUIListObject uiObj = thumb.GetComponent(typeof(IUIListObject)) as IUIListObject;
                if (null != uiObj)
                {
                    itemsToAdd.Add(uiObj);
                    yield return null;
                }
            }
        }

        if (null != m_AchievementScrollList)
        {
            m_AchievementScrollList.BeginBatch();
            foreach (IUIListObject uiObj in itemsToAdd)
            {
                m_AchievementScrollList.AddItem(uiObj);
            }
            m_AchievementScrollList.EndBatch();
        }
        QuavaVoStartup.DecrementLoadingCount();
    }

    /// <summary>
    /// Finds the full-list thumbnail with the pressed thumbnail's option ID, scrolls to it and
    /// switches to the achievements tab; if none matches, nothing happens.
    /// </summary>
    private void OnNearAchievementPress(AchievementThumbnail nearThumb)
    {
        if (null != m_AchievementScrollList)
        {
            for (int i = 0; i < m_AchievementScrollList.Count; ++i)
            {
                IUIListObject item = m_AchievementScrollList.GetItem(i);
                AchievementThumbnail thumb = item.gameObject.GetComponent<AchievementThumbnail>();
                if (thumb.optionID == nearThumb.optionID)
                {
                    m_AchievementScrollList.ScrollToItem(item, 1.0f);
                    if (null != m_AchievementsPanelTab)
                    {
                        m_AchievementsPanelTab.Value = true;
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Gathers visible ship and weapon options with their mastery data and starts the thumbnail
    /// coroutine. It reads m_UserInfo.IsDeveloper, so it must run after a user record is loaded, as
    /// OnLoadUserInfo ensures.
    /// </summary>
    private void ProcessMasteries()
    {
        if (null != m_MasteryScrollList)
        {
            m_MasteryScrollList.ClearList(true);
        }
        if (null != m_NearestMasteryScrollList)
        {
            m_NearestMasteryScrollList.ClearList(true);
        }
        if (null != m_MasteryThumbnailPrefab || null != m_NearestMasteryThumbnailPrefab)
        {
            #region Get Masteries
            // The index in this array becomes each entry's category: 0 for ship options, 1 for
            // weapon options.
            string[] strTypes = new string[] { "ship", "weapon" };
            ArrayList sortedEntries = new ArrayList();
            for (int cntTypes = 0; cntTypes < strTypes.Length; ++cntTypes)
            {
                Dictionary<int, Option> options = null;
                // The array element itself is passed by ref; a listener fills the options
                // dictionary, and a null or empty result adds nothing for that type.
                Messenger<string, Dictionary<int, Option>>.BroadcastToAllListeners("EndAPI:GetOptionsByType", ref strTypes[cntTypes], ref options);
                if (options != null && options.Count > 0)
                {
                    foreach (Option option in options.Values)
                    {
                        if (!option.Visible || option.HasExtra("hideAlways"))
                        {
                            continue;
                        }
                        // Options marked hideUnlessOwned are kept only for developers, auto-set
                        // options, or when the user holds any tier of them.
                        if (option.HasExtra("hideUnlessOwned") && !m_UserInfo.IsDeveloper &&
                            !option.AutoSet && !QuavaVoAPIUtilities.HasAnyTier(option.UserValues))
                        {
                            continue;
                        }

                        MasterySortInfo info = new MasterySortInfo();
                        info.option = option;
                        // The four mastery values are written straight into the new entry's fields
                        // through out parameters.
                        QuavaVoAPIUtilities.GetMasteryInfo(option.OptionID, out info.MasteryXP, out info.MasteryLevel, out info.MasteryPrevXP, out info.MasteryNextXP);
                        info.category = cntTypes;
                        sortedEntries.Add(info);

                    }
                }
            }
            #endregion
            StartCoroutine(CreateMasteryThumbnails(sortedEntries));
        }
    }

    /// <summary>
    /// Two phases share one ArrayList. It is first sorted by the nearest comparer for the short
    /// list, then resorted by the full comparer for the full list. The full phase is skipped when
    /// its prefab or list is missing, and each phase brackets its work with the loading count.
    /// </summary>
    private IEnumerator CreateMasteryThumbnails(ArrayList sortedEntries)
    {
        if (null != m_NearestMasteryScrollList)
        {
            #region Near Masteries
            QuavaVoStartup.IncrementLoadingCount();
            NearestMasteryThumbnailSortComparer nearComparer = new NearestMasteryThumbnailSortComparer();
            sortedEntries.Sort(nearComparer);
            List<IUIListObject> nearItemsToAdd = new List<IUIListObject>();
            for (int i = 0; (i < m_NumNearestMasteries) && (i < sortedEntries.Count); ++i)
            {
                MasterySortInfo nearestToCompletion = (MasterySortInfo)sortedEntries[i];

                Vector3 position = Constants.Infinity;

                // Falls back to the full-list prefab when no nearest prefab is assigned.
                MasteryThumbnail thumb = Instantiate((null != m_NearestMasteryThumbnailPrefab) ? m_NearestMasteryThumbnailPrefab : m_MasteryThumbnailPrefab, position, Quaternion.identity) as MasteryThumbnail;
                thumb.SetFromOption(nearestToCompletion.option.OptionID);
                thumb.SetDescription(nearestToCompletion.category);
                nearItemsToAdd.Add(thumb.GetComponent(typeof(IUIListObject)) as IUIListObject);
                yield return null;
            }

            m_NearestMasteryScrollList.BeginBatch();
            foreach (IUIListObject uiObj in nearItemsToAdd)
            {
                m_NearestMasteryScrollList.AddItem(uiObj);
            }
            m_NearestMasteryScrollList.EndBatch();
            QuavaVoStartup.DecrementLoadingCount();
            #endregion
        }

        // Stops after the nearest list when the full list cannot be built.
        if (null == m_MasteryThumbnailPrefab || null == m_MasteryScrollList)
        {
            yield break;
        }

        #region Placing Masteries in entire list
        QuavaVoStartup.IncrementLoadingCount();
        MasteryThumbnailSortComparer comparer = new MasteryThumbnailSortComparer();
        sortedEntries.Sort(comparer);

        List<IUIListObject> itemsToAdd = new List<IUIListObject>();
        // One bucket per category. Any category of 2 or more has no bucket, so it is logged and
        // skipped.
        var infoByCategory = new[] { new List<MasterySortInfo>(), new List<MasterySortInfo>() };
        foreach (MasterySortInfo info in sortedEntries)
        {
            if (m_OnlyUseOneMasteryList)
            {
                infoByCategory[0].Add(info);
            }
            else
            {
                if (info.category >= infoByCategory.Length)
                {
                    Debug.LogWarning("Bad Category Fetching Mastery Info: " + info.option + ", " + info.category);
                    continue;
                }

                infoByCategory[info.category].Add(info);
            }
        }

        // Row count is the longer column; with 5 ship and 3 weapon masteries there are 5 rows, and
        // rows 3 and 4 hold only a ship thumbnail.
        var largestEntry = Mathf.Max(infoByCategory[0].Count, infoByCategory[1].Count);

        for (var i = 0; i < largestEntry; i++)
        {
            // Each row is a new object with a UIListItemContainer, so the scroll list sees one
            // item per row holding up to one thumbnail per column.
            var masteryList = new GameObject("MasteryList");
            masteryList.transform.position = Constants.Infinity;
            UIListItemContainer container = masteryList.AddComponent<UIListItemContainer>();

            for (var cat = 0; cat < infoByCategory.Length; cat++)
            {
                if (i >= infoByCategory[cat].Count)
                {
                    continue;
                }

                var info = infoByCategory[cat][i];

                // Column offset from the row origin: category 1 with the default offsets lands 102
                // units along x.
                var position = new Vector3(cat * m_MasteryListOffsets.x, 0, 0);

                MasteryThumbnail thumb = Instantiate(m_MasteryThumbnailPrefab,
                    position + masteryList.transform.position, Quaternion.identity) as MasteryThumbnail;
                thumb.SetFromOption(info.option.OptionID);
                thumb.SetDescription(info.category);

                thumb.transform.parent = masteryList.transform;
                IUIListObject uiObj = thumb.GetComponent(typeof(IUIListObject)) as IUIListObject;
                if (null != uiObj)
                {
                    // The thumbnail's own list component is removed at once, before ScanChildren
                    // runs in this frame, so only the row container acts as a list item.
                    DestroyImmediate(uiObj as MonoBehaviour);
                }

                yield return null;
            }
            container.ScanChildren();
            itemsToAdd.Add(container);
        }

        m_MasteryScrollList.BeginBatch();
        foreach (IUIListObject uiObj in itemsToAdd)
        {
            m_MasteryScrollList.AddItem(uiObj);
        }
        m_MasteryScrollList.EndBatch();

        Utilities.ScanChildrenUpward(m_MasteryScrollList.transform);

        QuavaVoStartup.DecrementLoadingCount();
        #endregion
    }

    /// <summary>
    /// Acts only on a successful purchase that unlocked something. When the bought option is an
    /// avatar and the current mission is the avatar-purchase mission, it broadcasts DisplayMenu
    /// with Menu.None.
    /// </summary>
    private void OnPurchaseResponse(ref int optionID, ref QuavaVoAPI.PurchaseResponse response, ref string message, ref TransactionResult result)
    {
        if ((response != QuavaVoAPI.PurchaseResponse.SUCCESS) || (null == result) || (null == result.Unlocks) || (result.Unlocks.Count == 0))
            return;

        MissionManager.Mission mission = MissionManager.GetCurrentMission();
        QuavaVoAPIModels.Option[] avatars = QuavaVoAPIUtilities.GetOptionsByType("avatar");
        bool bIsAvatar = false;
        // Checks the purchased option ID against every avatar option; any match sets the flag.
        for (int cntAvatars = 0; cntAvatars < avatars.Length; ++cntAvatars)
        {
            if (avatars[cntAvatars].OptionID == optionID)
            {
                bIsAvatar = true;
            }
        }

        if (mission != null &&
            mission.Option.OptionID == m_PurchaseAvatarMissionOption &&
            m_AvatarsPanelTab != null &&
            bIsAvatar)
        {
            MainMenuManager.Menu menu = MainMenuManager.Menu.None;
            Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref menu);
        }
    }
    #endregion
    #region Delegates
    /// <summary>
    /// Per-option record built in ProcessMasteries: category is the index into its type array,
    /// option is the source, and the XP and level fields come from GetMasteryInfo.
    /// </summary>
    public class MasterySortInfo
    {
        /// <summary>
        /// -1 until ProcessMasteries assigns the type index.
        /// </summary>
        public int category = -1;
        public int MasteryXP = 0;
        public int MasteryLevel = 0;
        public int MasteryPrevXP = 0;
        public int MasteryNextXP = 0;
        public Option option;
    }
    #endregion
}
