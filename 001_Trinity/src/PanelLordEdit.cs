/*
 * Drives the panel where the player edits their handle. On bring-in it clears its fields and pulls
 * the current user record through the Messenger, filling the name field, the portrait and a
 * one-item image list. Continue validates the typed name, then either applies it at once or shows
 * a cost prompt; accepting the prompt re-checks the balance and broadcasts a purchase. The
 * purchase response for the name-change option then applies the name. The name is sent as an
 * "EndAPI:SetUserHandle" broadcast, optionally followed by a feed post, and listeners live only
 * while the panel is enabled.
 */
using QuavaVo.Localization;
using QuavaVoAPIModels;
using UnityEngine;

public class PanelLordEdit : PanelUtility
{
	public UIButton m_BtnEditName;

	public UIButton m_BtnContinue;

	public UIButton m_BtnCancel;

	public UITextField m_EditName;

	public WebUIImage m_CurrentPortrait;

	public UIScrollList m_ImageList;

	public ProfileImageItem m_ImagePrefab;

	public UIStateToggleBtn m_SendToFacebookCheck;

	/// <summary>
	/// Option ID passed to the can-post check and to the feed post; 0 turns posting off in
	/// ChangeName.
	/// </summary>
	public int m_FacebookFeedOptionID;

	/// <summary>
	/// Set once LoadUserInfo has filled the panel from a user record, so later refresh events leave
	/// the fields and any edit in progress alone until the next bring-in clears it.
	/// </summary>
	protected bool m_InitialInfoSet;

	/// <summary>
	/// Handle as loaded; OnContinue skips validation when the field still holds exactly this text.
	/// </summary>
	protected string m_StrName;

	protected string m_StrPortrait;

	/// <summary>
	/// Developer accounts bypass every check in ValidateName.
	/// </summary>
	protected bool m_IsDev;

	protected double m_DragonBucksBeforePurchase;

	protected bool m_IsChangingName;

	/// <summary>
	/// Purchasable option that prices the name change; purchase responses are matched against this
	/// ID.
	/// </summary>
	public int m_NameChangeOptionID = 4426;

	/// <summary>
	/// When the current mission's option ID equals this value, the name is applied free with no
	/// prompt; -1 by default.
	/// </summary>
	protected int m_NameChangeMissionID = -1;

	public int nameChangeMissionID
	{
		get
		{
			return m_NameChangeMissionID;
		}
		set
		{
			m_NameChangeMissionID = value;
		}
	}

	/// <summary>
	/// Buttons are wired to methods by name string, so renaming OnEdit, OnContinue or OnCancel
	/// breaks them. The validation delegate passes typed text through ValidateName's trimming.
	/// </summary>
	public override void Awake()
	{
		base.Awake();
		if (null != m_BtnEditName)
		{
			m_BtnEditName.scriptWithMethodToInvoke = this;
			m_BtnEditName.methodToInvoke = "OnEdit";
		}
		if (null != m_BtnContinue)
		{
			m_BtnContinue.scriptWithMethodToInvoke = this;
			m_BtnContinue.methodToInvoke = "OnContinue";
		}
		if (null != m_BtnCancel)
		{
			m_BtnCancel.scriptWithMethodToInvoke = this;
			m_BtnCancel.methodToInvoke = "OnCancel";
		}
		if (null != m_EditName)
		{
			m_EditName.AddValidationDelegate(EditNameValidation);
		}
	}

	public override void OnEnable()
	{
		base.OnEnable();
		// Load and refresh events both route to OnUserInfoRefreshed, which covers a record that
		// arrives after the panel is shown.
		Messenger.AddListener(base.gameObject, "EndAPI:LoadUserInfoComplete", OnUserInfoRefreshed);
		Messenger.AddListener(base.gameObject, "EndAPI:UserInfoRefreshed", OnUserInfoRefreshed);
		Messenger<int, QuavaVoAPI.PurchaseResponse, string, TransactionResult>.AddListener(base.gameObject, "EndAPI:PurchaseResponse", OnPurchaseResponse);
	}

	public override void OnDisable()
	{
		base.OnDisable();
		Messenger.RemoveListener(base.gameObject, "EndAPI:LoadUserInfoComplete", OnUserInfoRefreshed);
		Messenger.RemoveListener(base.gameObject, "EndAPI:UserInfoRefreshed", OnUserInfoRefreshed);
		Messenger<int, QuavaVoAPI.PurchaseResponse, string, TransactionResult>.RemoveListener(base.gameObject, "EndAPI:PurchaseResponse", OnPurchaseResponse);
	}

	/// <summary>
	/// Resets the panel so each showing reloads the user record. The name field stays disabled and
	/// the portrait invisible (clear color) until LoadUserInfo finds a record, possibly later on a
	/// refresh event.
	/// </summary>
	public override void OnBringInStart(EZTransition EZTFinished)
	{
		base.OnBringInStart(EZTFinished);
		m_InitialInfoSet = false;
		m_StrName = string.Empty;
		m_StrPortrait = string.Empty;
		m_IsDev = false;
		if (null != m_EditName)
		{
			m_EditName.Text = string.Empty;
			m_EditName.controlIsEnabled = false;
		}
		if (null != m_CurrentPortrait)
		{
			m_CurrentPortrait.EndColor = Color.clear;
		}
		if (null != m_ImageList)
		{
			// An empty prefab array plus ClearList drops the previous portrait item, so
			// LoadUserInfo adds only one.
			m_ImageList.prefabItems = new PrefabListItem[0];
			m_ImageList.ClearList(true);
		}
		LoadUserInfo();
		SetShareState();
	}

	public override void OnBringInEnd(EZTransition EZTFinished)
	{
		base.OnBringInEnd(EZTFinished);
		if (null != m_SendToFacebookCheck)
		{
			m_SendToFacebookCheck.SetState(m_SendToFacebookCheck.StateNum);
		}
	}

	private void OnUserInfoRefreshed()
	{
		// Events that arrive while the panel is hidden are ignored; the next bring-in reloads
		// anyway.
		if (m_IsVisible)
		{
			LoadUserInfo();
		}
	}

	private void OnEdit()
	{
		if (UIManager.Exists())
		{
			UIManager.instance.FocusObject = m_EditName;
		}
	}

	private void OnContinue()
	{
		if (null != m_EditName)
		{
			string text = m_EditName.Text;
			// Empty names are rejected, and an unchanged name skips validation entirely.
			// ChangeName later reads the field's own text, not this local copy.
			if (string.IsNullOrEmpty(text) || (text != m_StrName && !ValidateName(ref text)))
			{
				MonoBehaviour monoBehaviour = this;
				string empty = string.Empty;
				string empty2 = string.Empty;
				string message = "MessageBox_YesNo";
				string message2 = LocalizationManager.Translate("Error_invalidname");
				// Matches the two-label "Yes|No" button format with an empty first label and OK
				// second.
				string message3 = string.Format("|{0}", LocalizationManager.Translate("UImainmenuassets_OK"));
				Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref message, ref monoBehaviour, ref empty, ref empty2, ref message2, ref message3);
				return;
			}
		}
		m_IsChangingName = true;
		Option option = null;
		// Without the option record the method returns and nothing else happens.
		if (!QuavaVoAPIUtilities.GetOption(m_NameChangeOptionID, out option))
		{
			return;
		}
		int optionCount = QuavaVoAPIUtilities.GetOptionCount(m_NameChangeOptionID);
		MissionManager.Mission mission = MissionManager.GetCurrentMission();
		// An auto-set option or the matching mission applies the name immediately, with no
		// purchase or confirmation. The panel then closes and broadcasts Menu.None to DisplayMenu.
		if (option.AutoSet || (mission != null && mission.Option.OptionID == m_NameChangeMissionID))
		{
			ChangeName();
			Dismiss();
			MainMenuManager.Menu message4 = MainMenuManager.Menu.None;
			Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref message4);
			return;
		}
		MonoBehaviour monoBehaviour2 = this;
		// Method the message box calls on this panel when the player accepts; no cancel method is
		// given.
		string empty3 = "OnConfirmNameChange";
		string empty4 = string.Empty;
		string message5 = "MessageBox_YesNo";
		// The prompt shows the crystal cost (IgcCost) when a Titan Pass exists, otherwise the
		// Dragon Bucks PcCost.
		string message6 = ((!TitanPassExcluder.DoesTitanPassExist()) ? LocalizationManager.Translate("Purchasing_namechangecostsdragonbucks", null, option.PcCost.ToString()) : LocalizationManager.Translate("Purchasing_namechangecostscrystals", null, option.IgcCost.ToString()));
		string message7 = string.Format("{0}|{1}", LocalizationManager.Translate("UImainmenuassets_Yes"), LocalizationManager.Translate("UImainmenuassets_No"));
		Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref message5, ref monoBehaviour2, ref empty3, ref empty4, ref message6, ref message7);
	}

	/// <summary>
	/// Re-checks the option and the user's balance before buying. Currency follows the same Titan
	/// Pass switch as the prompt, and for Dragon Bucks the sale price applies when the option is on
	/// sale. A shortfall shows a message and stops; for Dragon Bucks that message has a Restock
	/// button that calls GetMorePc. With no user record the balance check is skipped and the
	/// purchase is still sent.
	/// </summary>
	private void OnConfirmNameChange()
	{
		Option option = null;
		if (QuavaVoAPIUtilities.GetOption(m_NameChangeOptionID, out option))
		{
			UserRecord userRecord = null;
			Messenger<UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref userRecord);
			if (!option.AutoSet && userRecord != null)
			{
				if (TitanPassExcluder.DoesTitanPassExist())
				{
					if (option.IgcCost > userRecord.IgcBalance)
					{
						ShowMessageBox(string.Empty, string.Empty, LocalizationManager.Translate("Purchasing_Youdonthaveenoughcrystals"), LocalizationManager.Translate("UImainmenuassets_OK"));
						return;
					}
				}
				else if ((option.IsOnSale ? option.PcSaleCost : option.PcCost) > userRecord.PcBalance)
				{
					ShowMessageBox("GetMorePc", string.Empty, LocalizationManager.Translate("Purchasing_YoudonthaveenoughDragonBucks"), string.Format("{0}|{1}", LocalizationManager.Translate("UImainmenuassets_Restock"), LocalizationManager.Translate("UImainmenuassets_OK")));
					return;
				}
			}
			// This wait box has no buttons; it stays up until OnPurchaseResponse dismisses it.
			ShowMessageBox(string.Empty, string.Empty, LocalizationManager.Translate("Misc_PleaseWait"), null);
			QuavaVoAPI.CurrencyType message = (TitanPassExcluder.DoesTitanPassExist() ? QuavaVoAPI.CurrencyType.IGC : QuavaVoAPI.CurrencyType.PC);
			// The result arrives later through the "EndAPI:PurchaseResponse" listener, which
			// exists only while the panel is enabled.
			Messenger<int, int, QuavaVoAPI.CurrencyType>.BroadcastToAllListeners("EndAPI:PurchaseOption", ref option.OptionID, ref option.ParentOptionID, ref message);
		}
	}

	private void OnCancel()
	{
	}

	/// <summary>
	/// Only responses for the name-change option matter. The wait box is closed on any outcome, but
	/// the name is applied only on SUCCESS.
	/// </summary>
	private void OnPurchaseResponse(ref int optionID, ref QuavaVoAPI.PurchaseResponse response, ref string message, ref TransactionResult result)
	{
		if (optionID == m_NameChangeOptionID)
		{
			if (response == QuavaVoAPI.PurchaseResponse.SUCCESS)
			{
				ChangeName();
			}
			DismissMessageBox();
		}
	}

	/// <summary>
	/// Sends the field's current text as the new handle without waiting for a result. The feed post
	/// follows only when the checkbox is in state 0 and a feed option ID is set.
	/// </summary>
	private void ChangeName()
	{
		bool handleSet = false;
		string message = m_EditName.Text;
		Messenger<string>.BroadcastToAllListeners("EndAPI:SetUserHandle", ref message);
		handleSet = true;
		if (handleSet && null != m_SendToFacebookCheck && m_SendToFacebookCheck.StateNum == 0 && m_FacebookFeedOptionID != 0)
		{
			JavaScriptCommunicator.PostToFeed(m_FacebookFeedOptionID);
		}
	}

	/// <summary>
	/// Returns the possibly trimmed text and ignores ValidateName's pass or fail result. Rejection
	/// therefore happens only in OnContinue.
	/// </summary>
	private string EditNameValidation(UITextField field, string text, ref int insertionPoint)
	{
		ValidateName(ref text);
		return text;
	}

	/// <summary>
	/// Gets the user record at once by broadcasting a ref parameter that a listener fills. Null
	/// means not loaded yet, and the next load or refresh event tries again. The panel is filled
	/// only once per bring-in.
	/// </summary>
	private void LoadUserInfo()
	{
		if (m_InitialInfoSet)
		{
			return;
		}
		UserRecord userRecord = null;
		Messenger<UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref userRecord);
		if (userRecord == null)
		{
			return;
		}
		m_InitialInfoSet = true;
		m_StrName = userRecord.Handle;
		m_StrPortrait = userRecord.ImageUrl;
		m_IsDev = userRecord.IsDeveloper;
		if (null != m_EditName)
		{
			m_EditName.Text = m_StrName;
			m_EditName.controlIsEnabled = true;
		}
		// The portrait is made visible only when there is a URL; otherwise it stays clear from
		// OnBringInStart.
		if (null != m_CurrentPortrait && !string.IsNullOrEmpty(m_StrPortrait))
		{
			m_CurrentPortrait.EndColor = Color.white;
			m_CurrentPortrait.LoadImage(m_StrPortrait);
		}
		if (null != m_ImageList && null != m_ImagePrefab)
		{
			// One list item shows the current portrait; OnBringInStart empties the list so
			// repeated showings do not stack items.
			ProfileImageItem profileImageItem = Object.Instantiate(m_ImagePrefab) as ProfileImageItem;
			if (null != profileImageItem.m_Image)
			{
				profileImageItem.m_Image.LoadImage(m_StrPortrait);
			}
			m_ImageList.AddItem(profileImageItem.gameObject);
		}
	}

	/// <summary>
	/// Developers always pass. For everyone else, leading characters that are not letters or digits
	/// are stripped through the ref parameter, and the rest must pass the profanity filter.
	/// Example: "  _Bob" becomes "Bob" before the check.
	/// </summary>
	private bool ValidateName(ref string name)
	{
		if (m_IsDev)
		{
			return true;
		}
		if (string.IsNullOrEmpty(name))
		{
			return false;
		}
		int i = 0;
		for (; i < name.Length; i++)
		{
			if (char.IsLetterOrDigit(name[i]))
			{
				break;
			}
		}
		if (i > 0)
		{
			name = name.Substring(i);
		}
		if (ProfanityFilter.ContainsProfanity(name))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// acceptFunc and cancelFunc name methods on this panel that the box invokes, and an empty
	/// string means none. Button labels are separated by '|'.
	/// </summary>
	private void ShowMessageBox(string acceptFunc, string cancelFunc, string message, string buttonText)
	{
		MonoBehaviour message2 = this;
		string message3 = "MessageBox_YesNo";
		Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref message3, ref message2, ref acceptFunc, ref cancelFunc, ref message, ref buttonText);
	}

	private void DismissMessageBox()
	{
		string message = "MessageBox_YesNo";
		Messenger<string>.BroadcastToAllListeners("DismissMessageBox", ref message);
	}

	/// <summary>
	/// Target of the Restock button in OnConfirmNameChange; opens the Dragonbucks menu.
	/// </summary>
	private void GetMorePc()
	{
		MainMenuManager.Menu message = MainMenuManager.Menu.Dragonbucks;
		Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref message);
	}

	/// <summary>
	/// State 0 means post, since ChangeName posts only at 0. If the account cannot post for this
	/// feed option, the checkbox is hidden and forced to 1. Otherwise it is shown and defaults to 0
	/// only in the web player.
	/// </summary>
	private void SetShareState()
	{
		if (null != m_SendToFacebookCheck)
		{
			int state = 0;
			if (!QuavaVoAPIUtilities.GetCanPostStream(-1L, m_FacebookFeedOptionID))
			{
				state = 1;
				Utilities.HideAllRecursively(m_SendToFacebookCheck.gameObject, true);
			}
			else
			{
				state = (Application.isWebPlayer ? 0 : 1);
				Utilities.HideAllRecursively(m_SendToFacebookCheck.gameObject, false);
			}
			m_SendToFacebookCheck.SetState(state);
		}
	}
}
