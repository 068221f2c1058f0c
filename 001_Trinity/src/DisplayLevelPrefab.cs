/*
 * Shows the player's level on a panel by revealing the info prefab for that level, animating a
 * gilded material's cutoff, and fading in the gem of each level reached. The level comes from the
 * user record by broadcast on load, refresh and "LevelUpdated". It is compared with a static last
 * known level, so a rise is still detected after leaving the page or reloading. Pressing a level
 * number or gem shows a tooltip built from that level's reward option, and closing the panel may
 * post to the feed.
 */
using System.Collections;
using System.Text.RegularExpressions;
using UnityEngine;
using QuavaVoAPIModels;
using QuavaVo.Localization;
using Locale = QuavaVo.Localization.Locale;

/// <summary>
/// This will display the correct level, increment it, and remove old levels.
/// </summary>
public class DisplayLevelPrefab : MonoBehaviour
{
    public float fadeSpeed = .05f;
    public GameObject[] LevelInfoPrefabList;
    public GameObject[] LevelNumberPrefabList;
    public int[] LevelRewardOptionIDs;
    public int m_ShowRuneMenuAtLevel = 2;
    /// <summary>
    /// Stays -1 until OnLevel runs, so before that every level's tooltip shows the locked label.
    /// </summary>
    private int currentPlayerLevel = -1;

    public UIPanel tooltipPanel;
    public SpriteText[] tooltipText;
    public SpriteText tooltipUnlocksText;
    public SpriteText tooltipUnlockedLabel;
    public SpriteText tooltipLockedLabel;
    public SpriteText tooltipLevelNumber;

    public MeshRenderer gildedRenderer;
    public float[] gildedPercentsByLevel;

    public UIStateToggleBtn m_SendToFacebookCheck;
    public int m_FacebookFeedOptionID;

    private UIPanel myPanel;

    private Material gildedMaterial;

    private GameObject[] LevelGemPrefabList;

    private bool started;

    /// <summary>
    /// We need to store the last known player level to that even if we come back from a pushed page
    /// or reload the game, this value is preserved.
    /// </summary>
    private static int lastKnownPlayerLevel = -1;

    [System.Serializable]
    public class TooltipData
    {
        public string[] info;
    }

    private void Awake()
    {
        myPanel = GetComponent<UIPanel>();

        if(null != gildedRenderer)
        {
            gildedMaterial = gildedRenderer.material;
        }
    }

    private void OnEnable()
    {
        Messenger.AddListener(gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserInfo);
        Messenger.AddListener(gameObject, "EndAPI:UserInfoRefreshed", OnLoadUserInfo);
        Messenger.AddListener(gameObject, "LevelUpdated", OnLevelUpdated);
    }
    private void OnDisable()
    {
        Messenger.RemoveListener(gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserInfo);
        Messenger.RemoveListener(gameObject, "EndAPI:UserInfoRefreshed", OnLoadUserInfo);
        Messenger.RemoveListener(gameObject, "LevelUpdated", OnLevelUpdated);
    }

    // Use this for initialization
    private void Start()
    {
        PopulateLevelGemPrefabs();

        //In case we became enabled late
        bool ret = false;
        Messenger<bool>.BroadcastToAllListeners("EndAPI:IsUserLoaded", ref ret);
        if(ret)
        {
            UpdatePlayerLevel();
        }

        started = true;
    }

    private void PopulateLevelGemPrefabs()
    {
        // The gem array runs parallel to LevelNumberPrefabList: index i holds the
        // "Level-Unlocked-Gem" child of level i's number prefab, or null.
        LevelGemPrefabList = new GameObject[LevelNumberPrefabList.Length];

        for(int i = 0; i < LevelNumberPrefabList.Length; ++i)
        {
            if(null != LevelNumberPrefabList[i])
            {
                //It has a child gem that we want to grab as well, to avoid duplicated scripts on a lot of the level prefabs
                Transform gemTransform = GameObjectHelpers.FindChildRecursive(LevelNumberPrefabList[i].transform, "Level-Unlocked-Gem");
                if(null != gemTransform)
                {
                    LevelGemPrefabList[i] = gemTransform.gameObject;

                    //Add a touch listener to the potential gem's sprite if it exists and the level number so it can open the containing panel when pressed'
                    AutoSpriteControlBase sprCtrl = LevelGemPrefabList[i].GetComponent<AutoSpriteControlBase>();
                    if(null != sprCtrl)
                    {
                        // The gem and the number both route input to one delegate, which finds the
                        // level by matching the touched object against these two arrays.
                        sprCtrl.AddInputDelegate(OnButtonInputDelegate);
                    }
                }

                AutoSpriteControlBase ctrl = LevelNumberPrefabList[i].GetComponent<AutoSpriteControlBase>();
                if(null != ctrl)
                {
                    ctrl.AddInputDelegate(OnButtonInputDelegate);
                }
            }
        }
    }

    private void UpdatePlayerLevel()
    {
        UserRecord userRecord = null;
        Messenger<UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref userRecord);
        if(null != userRecord)
        {
            // Only a rise is acted on; a level equal to or below the stored one changes nothing on
            // screen.
            if(userRecord.Lvl > lastKnownPlayerLevel)
            {
                //If we've changed from what we thought it was before, flash it
                if(lastKnownPlayerLevel != -1 || null == myPanel)
                {
                    // On a panel the first load, with a stored level of -1, does not trigger
                    // OnLevel, so opening the game is not treated as a level-up; without a UIPanel
                    // the level is always shown. With a stored 3 and a record of 4, OnLevel(4)
                    // runs.
                    OnLevel(userRecord.Lvl);
                }
            }

            //Update our last known level for the next time we try to open this masked panel
            if(null != myPanel)
            {
                // Only panel-hosted instances record the level, so a panel-less display does not
                // hide a later rise from the panel.
                lastKnownPlayerLevel = userRecord.Lvl;
            }
        }
    }

    private void OnLoadUserInfo()
    {
        UpdatePlayerLevel();
    }

    private void OnLevelUpdated()
    {
        UpdatePlayerLevel();
    }

    private void OnLevel(int playerLevel)
    {
        currentPlayerLevel = playerLevel;

        TurnOffAllPlayerLevelPrefabs();
        // A level outside the info array leaves every info prefab hidden and skips the animation,
        // the share state and the bring-in.
        if(playerLevel >= 0 && playerLevel < LevelInfoPrefabList.Length)
        {
            Utilities.HideParentAndChildrenButtonsSpritesAndText(LevelInfoPrefabList[playerLevel], false);

            // Started by name so that ResetLevelAnimation can stop it with StopCoroutine by the
            // same name.
            StartCoroutine("BeginGildedAnimation", playerLevel);

            SetShareState();

            //Let the levels update before we bring in the panel so they won't stream in
            if(null != myPanel)
            {
                // The 1.5 second delay lets the gems and the info update before the panel slides
                // in.
                Invoke("Delayed_BringIn", 1.5f);
            }
        }
    }

    private void Delayed_BringIn()
    {
        if(null != myPanel)
        {
            myPanel.BringIn();
        }
    }

    private void SetShareState()
    {
        if(null != m_SendToFacebookCheck)
        {
            // The share toggle and its children are hidden when GetCanPostStream does not allow
            // posting for m_FacebookFeedOptionID.
            if(!QuavaVoAPIUtilities.GetCanPostStream(-1, m_FacebookFeedOptionID))
            {
                Utilities.HideAllRecursively(m_SendToFacebookCheck.gameObject, true);
            }
            else
            {
                Utilities.HideAllRecursively(m_SendToFacebookCheck.gameObject, false);
            }
        }
    }

    public void ResetLevelAnimation()
    {
        // Before Start runs the gem array may not exist yet, so reset and replay both do nothing.
        if(!started)
            return;

        StopCoroutine("BeginGildedAnimation");
        if(null != LevelGemPrefabList)
        {
            foreach(GameObject g in LevelGemPrefabList)
            {
                if(null == g)
                    continue;

                AutoSpriteControlBase sprite = g.GetComponent<AutoSpriteControlBase>();
                if(null != sprite)
                {
                    Color color = sprite.Color;
                    color.a = 0f;
                    sprite.Color = color;

                    sprite.Hide(true);
                }
            }
        }
        if(null != gildedMaterial)
        {
            // A cutoff of 1 matches the value BeginGildedAnimation starts from at zero percent.
            gildedMaterial.SetFloat("_Cutoff", 1f);
        }
    }

    public void ReplayLevelAnimation()
    {
        if(!started)
            return;

        UserRecord userRecord = null;
        Messenger<UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref userRecord);
        // Unlike UpdatePlayerLevel, level 0 is skipped here and no last-known comparison is made,
        // so the animation replays even without a rise.
        if(null != userRecord && userRecord.Lvl > 0)
        {
            OnLevel(userRecord.Lvl);
        }
    }

    private void TurnOffAllPlayerLevelPrefabs()
    {
        for(int i = 0; i < LevelInfoPrefabList.Length; ++i)
        {
            Utilities.HideParentAndChildrenButtonsSpritesAndText(LevelInfoPrefabList[i], true);
        }
    }

    /// <summary>
    /// Posts to the feed only at close, only when the toggle is in state 0 and only when an option
    /// ID is set.
    /// </summary>
    private void ClosePanel()
    {
        //If they opted to post their level achievement on the level-up screen...  Only on close because we don't want to accidently leak our achievement if they don't press this
        if(null != m_SendToFacebookCheck &&
            m_SendToFacebookCheck.StateNum == 0 &&
            m_FacebookFeedOptionID != 0)
        {
            //Post it!
            JavaScriptCommunicator.PostToFeed(m_FacebookFeedOptionID, null);
        }

        if(null != myPanel)
        {
            myPanel.Dismiss();
        }
    }

    public void OnButtonInputDelegate(ref POINTER_INFO ptr)
    {
        // The tooltip opens on MOVE over a known level number or gem and closes on MOVE_OFF; MOVE
        // over any other object does nothing.
        if(ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE && ptr.targetObj != null)
        {
            GameObject go = ptr.targetObj.gameObject;
            bool goodTap = false;
            int level = -1;

            for(int i = 0; i < LevelNumberPrefabList.Length; ++i)
            {
                // The index is valid in LevelGemPrefabList because PopulateLevelGemPrefabs sizes
                // it to LevelNumberPrefabList's length.
                if(go == LevelNumberPrefabList[i] || go == LevelGemPrefabList[i])
                {
                    level = i;
                    goodTap = true;
                    break;
                }
            }

            if(goodTap)
            {
                if(null != tooltipUnlockedLabel)
                {
                    // Levels up to and including currentPlayerLevel show as unlocked and higher
                    // ones as locked.
                    tooltipUnlockedLabel.gameObject.SetActive(level <= currentPlayerLevel);
                }
                if(null != tooltipLockedLabel)
                {
                    tooltipLockedLabel.gameObject.SetActive(level > currentPlayerLevel);
                }

                PopulateRewardsText(level);

                tooltipPanel.BringIn();
            }
        }
        else if(ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF)
        {
            tooltipPanel.Dismiss();
        }
    }

    private void PopulateRewardsText(int level)
    {
        int optionID = 0;
        // Levels past the end of the reward ID array fall back to option ID 0.
        if(level < LevelRewardOptionIDs.Length)
        {
            optionID = LevelRewardOptionIDs[level];
        }

        Option option;
        QuavaVoAPIUtilities.GetOption(optionID, out option, Locale.xx);

        if(option != null)
        {
            Utilities.UpdateTextOnParentAndChildren(tooltipLevelNumber, option.Name, false);

            // first, split the description by line breaks
            string[] lines = Regex.Split(option.Description, "\\r?\\n|\\r");

            // assign each line, if lines > array length we'll just ignore the extras
            for (int i = 0; i < tooltipText.Length; i++)
            {
                // The description is split on \r\n, \n or a lone \r. "A\nB" fills the first two
                // tooltip lines and blanks the rest, and lines beyond the tooltip array are
                // dropped.
                if(lines != null && i < lines.Length)
                {
                    tooltipText[i].Text = lines[i];
                }
                else
                {
                    tooltipText[i].Text = string.Empty;
                }
            }
        }
        else
        {
            Utilities.UpdateTextOnParentAndChildren(tooltipLevelNumber, string.Empty, false);

            for(int i = 0; i < tooltipText.Length; ++i)
            {
                tooltipText[i].Text = string.Empty;
            }
        }
    }

    private IEnumerator BeginGildedAnimation(int playerLevel)
    {
        if(null == LevelGemPrefabList)
            PopulateLevelGemPrefabs();

        // Needs at least two gems because the fallback percent divides by the gem count minus one.
        if(null == gildedMaterial ||
            LevelGemPrefabList.Length <= 1)
            yield break;

        // Uses the per-level table if it covers the level, otherwise a linear share: level 2 with
        // 5 gems gives 2/4 = 0.5.
        float percent = gildedPercentsByLevel.Length > playerLevel ? gildedPercentsByLevel[playerLevel] : (float)playerLevel / (float)(LevelGemPrefabList.Length - 1);
        float curPercent = 0f;
        int curLevel = 0;
        gildedMaterial.SetFloat("_Cutoff", 1f);
        yield return null;

        bool finished = false;
        while(!finished)
        {
            // Advances by fadeSpeed per second, so with the default .05 a full fill from 0 to 1
            // takes 20 seconds.
            curPercent += Time.deltaTime * fadeSpeed;

            if(curPercent >= percent)
            {
                curPercent = percent;
                finished = true;
            }

            int actualLevel = 0;
            // actualLevel becomes the highest table index, not above playerLevel, whose threshold
            // curPercent has reached.
            for(int i = 0; i < gildedPercentsByLevel.Length &&
                i <= playerLevel; ++i)
            {
                if(curPercent >= gildedPercentsByLevel[i])
                {
                    actualLevel = i;
                }
            }

            // Catches up one level at a time, so several thresholds crossed in one frame each
            // start their own gem fade; level 0's gem is never faded here because curLevel starts
            // at 0.
            while(curLevel < actualLevel)
            {
                ++curLevel;

                if(curLevel < LevelGemPrefabList.Length &&
                    null != LevelGemPrefabList[curLevel])
                {
                    AutoSpriteControlBase gem = LevelGemPrefabList[curLevel].GetComponent<AutoSpriteControlBase>();
                    if(null != gem)
                    {
                        StartCoroutine(FadeInSprite(gem, 1f));
                    }
                }
            }

            // The cutoff falls as the percent rises: a percent of 0.3 gives a cutoff of 0.7.
            gildedMaterial.SetFloat("_Cutoff", 1f - curPercent);
            yield return null;
        }
    }

    private IEnumerator FadeInSprite(AutoSpriteBase sprite, float duration)
    {
        // Starts fully transparent, then raises alpha by deltaTime/duration each frame until it
        // reaches 1.
        Color c = sprite.Color;
        c.a = 0f;
        sprite.Color = c;
        sprite.Hide(false);
        yield return null;

        bool finished = false;
        while(!finished)
        {
            //Code to fade-in the button properly
            c.a += Time.deltaTime / duration;
            if(c.a > 1f)
            {
                c.a = 1f;
                finished = true;
            }

            sprite.Color = c;

            yield return null;
        }
    }

    /// <summary>
    /// Sets the static level that UpdatePlayerLevel compares against, which every instance shares.
    /// </summary>
    public static void SetLastKnownPlayerLevel(int level)
    {
        lastKnownPlayerLevel = level;
    }
}
