using UnityEngine;
using System;

/// <summary>
/// Displays a single achievement entry
/// </summary>
public class AchievementThumbnail : MonoBehaviour
{
	
	public delegate void ButtonPressDelegate(AchievementThumbnail thumb);
	
	/// <summary>
	/// if unset (-1), populated from thumbnail, or set from explicitly calling LoadOption
	/// </summary>
    public int optionID = -1;
	
	/// <summary>
	/// The reference to the title text object
	/// </summary>
	public SpriteText textTitle;

	/// <summary>
	/// The reference to the achievement description text object
	/// </summary>
	public SpriteText textDescription;

	/// <summary>
	/// The displayed IGC amount
	/// </summary>
	public SpriteText textCrystalReward;

	/// <summary>
	/// The displayed crystal icon
	/// </summary>
	public GameObject iconCrystalReward;

	/// <summary>
	/// The displayed unlock count for this achievement
	/// </summary>
	public SpriteText textUnlockCount;

	/// <summary>
	/// The progress text
	/// </summary>
	public SpriteText textProgress;
	
	/// <summary>
	/// The display progress bar
	/// </summary>
	public UIProgressBar pbProgress;
	
	/// <summary>
	/// The achievement's web thumbnail
	/// </summary>
	public WebUIImage webThumbnail;
	
	/// <summary>
	/// The repeatable indicator text
	/// </summary>
	public SpriteText textIsRepeatable;
	
	/// <summary>
	/// The date unlocked text
	/// </summary>
	public SpriteText textUnlockedOn;
	
	/// <summary>
	/// The button clear button functionality for this thumbnail, optional
	/// </summary>
	public UIButton m_BtnCallback;
	
	/// <summary>
	/// The clear button press delegate, when the button is actioned this will be called, optional
	/// </summary>
	protected ButtonPressDelegate m_BtnPressDelegate;

	/// <summary>
	/// Prevent stupid errors with message registration
	/// </summary>
	private bool objIsEnabled = false;
	
	/// <summary>
	/// Whether Start has run
	/// </summary>
	private bool started = false;

	/// <summary>
	/// The local copy of the achievement data
	/// </summary>
    private QuavaVoAPIModels.Achievement achievement = null;
	
	/// <summary>
	/// The achievement's required goal
	/// </summary>
	private double	achievementProgressRequirement = 0;
	
	/// <summary>
	/// The user's current progress 
	/// </summary>
	private double	achievementProgressCurrent = 0;
	
	/// <summary>
	/// If this achievement requires the stat to be incremented in a single match, it resets, a.k.a matchReset enabled
	/// </summary>
	private bool	achievementResetsAtMatchStart = false;

	/// <summary>
	/// If the user has unlocked this achievement to its current type/or non-repeatable
	/// </summary>
	private bool	achievementUnlocked = false;
	
	/// <summary>
	/// If the achievement can be completed repeatedly
	/// </summary>
	private bool	achievementRepeatable = false;

	/// <summary>
	/// methodToInvoke is looked up by name, so renaming OnBtnCallback stops the button working
	/// without any compile error.
	/// </summary>
	public void Awake()
	{
	    if(null != m_BtnCallback)
		{
			m_BtnCallback.scriptWithMethodToInvoke = this;
			m_BtnCallback.methodToInvoke = "OnBtnCallback";
		}
	}
	
	/// <summary>
	/// Loading waits until Start, so setters called earlier only store their values and Start
	/// applies them.
	/// </summary>
	public void Start()
	{
		// The option loads before the achievement so that the achievement's unlock and repeatable
		// values overwrite the option's.
		if(optionID != -1)
			LoadOption();
		if(achievement != null)
			LoadAchievement();
		started = true;
	}
	
	#region Message registration
	
	public void OnEnable()
    {
		// This guard keeps the listener from being added twice if OnEnable runs again without an
		// OnDisable in between.
		if(!objIsEnabled)
		{
			objIsEnabled = true;
			Messenger.AddListener(gameObject,"EndAPI:LoadOptionsComplete",OnLoadOptionsComplete);
		}
    }

    /// <summary>
    /// Unregister from events
    /// </summary>
    public void OnDisable()
    {
		if(objIsEnabled)
		{
			objIsEnabled = false;
			Messenger.RemoveListener(gameObject,"EndAPI:LoadOptionsComplete",OnLoadOptionsComplete);
		}
    }
	
	#endregion
	#region Event Handlers
	
	/// <summary>
	/// When we get the Data
	/// </summary>
	private void OnLoadOptionsComplete()
	{
		// Before Start has run there is nothing to refresh, because Start will load the option
		// itself.
		if(optionID != -1 && started)
			LoadOption();
	}
	
	#endregion
	#region Load Data
	
	/// <summary>
	/// Update the display to reflect the specified option
	/// </summary>
	public void SetFromOption(int ID)
    {
        if (optionID != ID)
        {
            optionID = ID;
			
			if(started)
				LoadOption();
        }
    }
	
	/// <summary>
	/// Update the display to reflect the specified achievement component
	/// </summary>
	public void SetFromAchievement(QuavaVoAPIModels.Achievement Achieve)
	{
		// Achieve must not be null because it is dereferenced here. The option is applied first so
		// the achievement data on top of it wins.
		if(optionID != Achieve.OptionID)
        {
            optionID = Achieve.OptionID;
			
			if(started)
				LoadOption();
        }
		
		if(achievement != Achieve)
		{
			achievement = Achieve;
			
			if(started)
				LoadAchievement();
		}
	}
	
	/// <summary>
	/// Set the callback to use when this object is actioned
	/// </summary>
	public void SetCallback(ButtonPressDelegate callback)
	{
		m_BtnPressDelegate = callback;
	}
	
	/// <summary>
	/// Sets the object's text fields using the specified option's data
	/// </summary>
	private void LoadOption()
    {
        QuavaVoAPIModels.Option option = null;
        // The option comes back through the ref argument. If no listener fills it in, the display
        // is left unchanged.
        Messenger<int, QuavaVoAPIModels.Option>.BroadcastToAllListeners("EndAPI:GetOption", ref optionID, ref option);
		if (option == null)
			return;

        if (null != textTitle)
            textTitle.Text = string.IsNullOrEmpty(option.Name) ? string.Empty : option.Name;

        if (null != textDescription)
            textDescription.Text = string.IsNullOrEmpty(option.Description) ? string.Empty : option.Description;
		
		if (null != textCrystalReward)
		{
            // A zero or negative reward shows empty text and also hides the crystal icon below.
            if (option.IgcReward > 0)
                textCrystalReward.Text = option.IgcReward.ToString("N0");
            else
                textCrystalReward.Text = string.Empty;
		}
		
		if (null != iconCrystalReward)
		{
			Utilities.SetAlphaOnParentAndChildrenButtonsSpritesAndText(iconCrystalReward, option.IgcReward > 0 ? 1 : 0);
		}
		
		achievementResetsAtMatchStart = option.HasExtra("matchReset");
		achievementProgressRequirement = option.AchievementAmount;
		achievementRepeatable = option.IsRepeatable;
		// Without user values, the unlock state from the last load is kept.
		if(null != option.UserValues)
			achievementUnlocked = option.UserValues.Unlocked;
		UpdateAchievementProgress();

        if (null != textIsRepeatable)
        {
            Utilities.SetAlphaOnParentAndChildrenText(textIsRepeatable.gameObject, option.IsRepeatable ? 1 : 0);
        }

        // Without a URL the previous image stays and its alpha is not updated here.
        if (null != webThumbnail && !string.IsNullOrEmpty(option.ImageUrl))
        {
            UpdateWebImageAlpha();
            webThumbnail.LoadImage(option.ImageUrl);
        }
    }
	
	/// <summary>
	/// Sets the object's text fields using the specified achievement's data, intended as an overly for non-translation review
	/// </summary>
	private void LoadAchievement()
	{
		if (achievement == null)
			return;
		
		if (null != textUnlockedOn)
		{
			// The date is shown only for an unlocked achievement that has a recorded date and at
			// least one unlock.
			if (achievement.DateObtained.HasValue && achievement.IsUnlocked && achievement.Unlocks > 0)
			{
				DateTime unlockTime = achievement.DateObtained.Value.ToLocalTime();
				textUnlockedOn.Text = LocalizationManager.Translate("UImainmenuassets_Unlockedon", null, unlockTime);
			}
			else
				textUnlockedOn.Text = string.Empty;
		}
		
		if (null != textUnlockCount)
		{
			// The count is shown only for repeatable achievements that have been unlocked at least
			// once.
			if(!achievement.IsUnlocked || achievement.Unlocks == 0 || !achievement.IsRepeatable)
					textUnlockCount.Text = string.Empty;
			else
				textUnlockCount.Text = LocalizationManager.Translate("UImainmenuassets_AwardedXTimes", null, achievement.Unlocks);
		}
		
		// Negative progress is clamped to 0 so the text and bar never go below empty.
		achievementProgressCurrent = Mathf.Max(achievement.Progress, 0);
		achievementUnlocked = achievement.IsUnlocked;
		achievementRepeatable = achievement.IsRepeatable;
		UpdateAchievementProgress();

        UpdateWebImageAlpha();
    }

    /// <summary>
    /// Updates the progress text and progress bar
    /// </summary>
    private void UpdateAchievementProgress()
    {
		if (null != textProgress)
		{
            // Match-reset progress does not carry over between matches, so it always shows 0 here.
            double currentProgress = achievementResetsAtMatchStart ? 0 : achievementProgressCurrent;
            // The text is empty when there is no goal, or when a match-reset achievement is
            // already unlocked.
            if (achievementProgressRequirement > 0 && (!achievementResetsAtMatchStart || !achievementUnlocked))
            {
                // Unlocked non-repeatable achievements show the goal on both sides, e.g. "50 /
                // 50", whatever the stored progress.
                if (achievementUnlocked && !achievementRepeatable)
                    textProgress.Text = achievementProgressRequirement.ToString("N0") + " / " + achievementProgressRequirement.ToString("N0");
                else
                    textProgress.Text = currentProgress.ToString("N0") + " / " + achievementProgressRequirement.ToString("N0");
            }
            else
                textProgress.Text = string.Empty;
		}

		if(null != pbProgress)
		{
			// The bar is full for unlocked achievements that are match-reset or non-repeatable.
			if (achievementUnlocked && (achievementResetsAtMatchStart || !achievementRepeatable))
			{
				pbProgress.Value = 1;
			}
            else if (achievementProgressRequirement <= 0)
			{
                pbProgress.Value = achievementUnlocked ? 1 : 0;
			}
			else
			{
				// Example: progress 30 with a goal of 120 gives 0.25.
				pbProgress.Value = (float)(achievementProgressCurrent / achievementProgressRequirement);
			}
		}
    }

    /// <summary>
    /// Sets the web image's alpha based on the current unlock state
    /// </summary>
    private void UpdateWebImageAlpha()
    {
        // Locked achievements are drawn at quarter opacity.
        SetWebImageAlpha(achievementUnlocked ? 1 : .25f);
    }
	
	/// <summary>
	/// Specifically sets the web image's alpha
	/// </summary>
	private void SetWebImageAlpha(float alpha)
	{
		if(null != webThumbnail)
		{
			// Color is a struct, so it has to be copied, changed and assigned back.
			Color clr = webThumbnail.EndColor;
			clr.a = alpha;
			webThumbnail.EndColor = clr;
		}
	}
	
	#endregion
	#region User Events
	
	/// <summary>
	/// Called when the button is pressed to invoke delegates/logic if any is set
	/// </summary>
	private void OnBtnCallback()
	{
		if(null != m_BtnPressDelegate)
			m_BtnPressDelegate(this);
	}
	
	#endregion
}
