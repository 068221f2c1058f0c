/*
 * Controls the join-game dialog. Solo practice is enabled only when the loaded user's level
 * reaches a minimum set by "SetMinLevelForSoloPractice"; a locked state shows a greyed detail
 * text, an unlock message and lock objects. _AdvRewardObjects show while a loaded user lacks
 * option 173. The live, solo and tutorial buttons hide while the player is in a party. Global
 * settings are saved on dismissal if the render quality changed while the dialog was shown.
 */
using QuavaVo.Localization;
using QuavaVoAPIModels;
using UnityEngine;

public class PanelMessageBoxJoinGame : PanelUtility
{
	public UIButton _LiveMatchButton;

	public UIButton _SoloPracticeButton;

	public UIButton _AdvancedTutorialButton;

	public GameObject[] _DisabledSoloPracticeObjects;

	public Color _SoloPracticeDetailDisabledColor = Color.gray;

	public SpriteText _UnlockMessageText;

	public SpriteText _SoloPracticeDetailText;

	public SpriteText _AdvRewardText;

	public GameObject[] _AdvRewardObjects;

	/// <summary>
	/// Captured from the detail text in Start, so unlocking restores the color set in the scene.
	/// </summary>
	protected Color _SoloPracticeDetailEnabledColor = Color.white;

	/// <summary>
	/// Starts at 0, so until a minimum is broadcast every loaded user counts as unlocked.
	/// </summary>
	protected int _MinLevelForSoloPractice;

	/// <summary>
	/// Quality level recorded at bring-in and compared at dismissal to decide whether to save.
	/// </summary>
	protected int _LastRenderQualitySetting;

	public override void OnEnable()
	{
		base.OnEnable();
		Messenger<int>.AddListener(base.gameObject, "SetMinLevelForSoloPractice", OnSetMinLevelForSoloPractice);
		Messenger.AddListener(base.gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserInfoComplete);
		Messenger.AddListener(base.gameObject, "EndAPI:UserInfoRefreshed", OnLoadUserInfoComplete);
	}

	public override void OnDisable()
	{
		base.OnDisable();
		Messenger<int>.RemoveListener(base.gameObject, "SetMinLevelForSoloPractice", OnSetMinLevelForSoloPractice);
		Messenger.RemoveListener(base.gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserInfoComplete);
		Messenger.RemoveListener(base.gameObject, "EndAPI:UserInfoRefreshed", OnLoadUserInfoComplete);
	}

	public override void Start()
	{
		// The color must be captured before UpdateSoloButton can recolor the text.
		if (null != _SoloPracticeDetailText)
		{
			_SoloPracticeDetailEnabledColor = _SoloPracticeDetailText.Color;
		}
		base.Start();
		UpdateSoloButton();
		UpdateAdvRewardObjects();
	}

	public override void OnBringInStart(EZTransition EZTFinished)
	{
		base.OnBringInStart(EZTFinished);
		_LastRenderQualitySetting = GlobalSettings.GetRenderQualityLevel();
		UpdateButtonsForParty();
	}

	public override void OnDismissStart(EZTransition EZTFinished)
	{
		base.OnDismissStart(EZTFinished);
		int renderQualityLevel = GlobalSettings.GetRenderQualityLevel();
		if (renderQualityLevel != _LastRenderQualitySetting)
		{
			_LastRenderQualitySetting = renderQualityLevel;
			GlobalSettings.Save();
		}
	}

	protected void OnSetMinLevelForSoloPractice(ref int minLevel)
	{
		// A repeated value skips the update.
		if (minLevel != _MinLevelForSoloPractice)
		{
			_MinLevelForSoloPractice = minLevel;
			UpdateSoloButton();
		}
	}

	protected void OnLoadUserInfoComplete()
	{
		UpdateSoloButton();
		UpdateAdvRewardObjects();
	}

	protected void UpdateSoloButton()
	{
		bool message = false;
		Messenger<bool>.BroadcastToAllListeners("EndAPI:IsUserLoaded", ref message);
		// Before the user loads nothing changes; the load event runs this again.
		if (!message)
		{
			return;
		}
		UserRecord userRecord = null;
		Messenger<UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref userRecord);
		int playerLevel;
		if (userRecord != null)
		{
			playerLevel = userRecord.Lvl;
		}
		else
		{
			playerLevel = 0;
		}
		bool soloPracticeUnlocked = playerLevel >= _MinLevelForSoloPractice;
		if (null != _SoloPracticeButton)
		{
			_SoloPracticeButton.controlIsEnabled = soloPracticeUnlocked;
		}
		if (null != _SoloPracticeDetailText)
		{
			_SoloPracticeDetailText.Color = ((!soloPracticeUnlocked) ? _SoloPracticeDetailDisabledColor : _SoloPracticeDetailEnabledColor);
		}
		// Empty once unlocked; for example a minimum of 5 at level 3 shows "Unlocked At Level 5".
		Utilities.UpdateTextOnParentAndChildren(_UnlockMessageText, soloPracticeUnlocked ? string.Empty : ("Unlocked At Level " + _MinLevelForSoloPractice));
		if (_DisabledSoloPracticeObjects != null && _DisabledSoloPracticeObjects.Length > 0)
		{
			GameObject[] disabledSoloPracticeObjects = _DisabledSoloPracticeObjects;
			foreach (GameObject gameObject in disabledSoloPracticeObjects)
			{
				if (null != gameObject)
				{
					// These objects are visible only while solo practice is locked.
					gameObject.SetActive(!soloPracticeUnlocked);
				}
			}
		}
	}

	protected void UpdateAdvRewardObjects()
	{
		bool message = false;
		Messenger<bool>.BroadcastToAllListeners("EndAPI:IsUserLoaded", ref message);
		Option option = null;
		// The reward objects are hidden while the user is not loaded or already has option 173.
		if (message && !QuavaVoAPIUtilities.GetHasOption(173, out option))
		{
			SetAdvRewardObjectsVisible(true);
		}
		else
		{
			SetAdvRewardObjectsVisible(false);
		}
	}

	protected void SetAdvRewardObjectsVisible(bool visible)
	{
		// No null checks here: the array and each element must be assigned.
		GameObject[] advRewardObjects = _AdvRewardObjects;
		foreach (GameObject gameObject in advRewardObjects)
		{
			gameObject.SetActive(visible);
		}
	}

	private void UpdateButtonsForParty()
	{
		bool message = false;
		// A listener fills the flag; with no listener it stays false and all buttons show.
		Messenger<bool>.BroadcastToAllListeners("GetIsInParty", ref message);
		if (_LiveMatchButton != null)
		{
			_LiveMatchButton.gameObject.SetActive(!message);
		}
		if (_SoloPracticeButton != null)
		{
			_SoloPracticeButton.gameObject.SetActive(!message);
		}
		if (_AdvancedTutorialButton != null)
		{
			_AdvancedTutorialButton.gameObject.SetActive(!message);
		}
	}
}
