using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Bundle offer splash. Picks a visible pack from the option category, skips packs containing items
/// the user already owns, and previews the contents on the lobby player.
/// </summary>
public class SurfaceComboPack : MonoBehaviour
{
	private List<int> m_AvailableComboPacks;

	public SpriteText m_ComboName;
	public SpriteText m_OneTimeHint;
	public SpriteText m_Cost;
	public SpriteText m_OriginalCost;
	public SpriteText m_WarMarksIncluded;
	public SpriteText m_DragonBucksIncluded;
	public SpriteText m_ComboPackText;

	public WebUIImage m_ComboImage;
	public PackedSprite m_WarmarksImage;
	public PackedSprite m_DragonbucksImage;

	public GameObject m_PreviewWindow;

	public string m_OptionCategoryKey = "offers";

	private int m_OptionIDShowing = -1;

	private bool m_DidInit = false;

#region FUNCTIONS
    public void Start()
    {
		if (!m_DidInit)
		{
			Init();
		}
    }

    /// <summary>
    /// Runs once. Start and GetComboPackToShow both call it, whichever comes first.
    /// </summary>
    private void Init()
    {
        if (m_DidInit)
        {
            return;
        }

        m_AvailableComboPacks = new List<int>();

		Dictionary<int, QuavaVoAPIModels.Option> optionValues = null;
        Messenger<string, Dictionary<int, QuavaVoAPIModels.Option>>.BroadcastToAllListeners("EndAPI:GetOptionsByType", ref m_OptionCategoryKey, ref optionValues);
        if (optionValues != null)
        {
            foreach (KeyValuePair<int, QuavaVoAPIModels.Option> pair in optionValues)
            {
                // Only visible options become candidates. The list shrinks as packs are rejected.
                if (pair.Value.Visible)
                {
                    m_AvailableComboPacks.Add(pair.Key);
                }
            }
        }

        // Resumes the last shown pack. A value of -1 means a random candidate is picked later.
        m_OptionIDShowing = GlobalSettings.GetLastComboPack();

        m_DidInit = true;
    }

    public void OnEnable()
    {
		Messenger.AddListener(gameObject, "RequestShowSplashForComboPack", GetComboPackToShow);
		Messenger.AddListener(gameObject, "RequestShowBetaSeasonComboPack", OnShowBetaSeasonPack);
		Messenger<int>.AddListener(gameObject, "ComboPackIDChanged", OnComboPackIDChanged);
	}

    public void OnDisable()
    {
		Messenger.RemoveListener(gameObject, "RequestShowSplashForComboPack", GetComboPackToShow);
		Messenger.RemoveListener(gameObject, "RequestShowBetaSeasonComboPack", OnShowBetaSeasonPack);
		Messenger<int>.RemoveListener(gameObject, "ComboPackIDChanged", OnComboPackIDChanged);
	}

    /// <summary>
    /// An ID whose option can't be found counts as not owned.
    /// </summary>
    private bool DoesUserOwnOption(int optionID)
	{
		QuavaVoAPIModels.Option option = null;
		if (QuavaVoAPIUtilities.GetOption(optionID, out option, QuavaVo.Localization.Locale.xx))
		{
			return DoesUserOwnOption(option);
		}
		
		return false;
	}
	
    /// <summary>
    /// Owned only when UserValues exists and is unlocked. Null at either level means not owned.
    /// </summary>
    private bool DoesUserOwnOption(QuavaVoAPIModels.Option option)
    {
        if (option != null)
        {
            if (option.UserValues != null)
            {
                if (option.UserValues.Unlocked)
                {
                    return true;
                }
            }
        }
		
		return false;
	}

	/// <summary>
	/// True as soon as the summed dollarworth of items the user doesn't hold exceeds the cost.
	/// Example: cost 10 with unheld items worth 4 and 7 gives 11, so true.
	/// </summary>
	private bool IsBetaPackValuableToUser(string[] bundleOptionsIDs, int originalCost)
	{
		int dragonBucksToBeGained = 0;
        int iapDollarValue = originalCost;
        bool packIsValuableToUser = false;
        
	    foreach (string optionIDAsString in bundleOptionsIDs)
	    {
			int optionID = 0;
            if (int.TryParse(optionIDAsString, out optionID))
            {
                QuavaVoAPIModels.Option optionValue = null;
                if (QuavaVoAPIUtilities.GetOption(optionID, out optionValue, QuavaVo.Localization.Locale.xx))
                {
					// Items already held add no value, and items without a parseable dollarworth
					// add nothing.
					if (QuavaVoAPIUtilities.GetOptionCount(optionID) <= 0)
					{
	                    string dollarWorth = string.Empty;
	                    if (optionValue.Extras != null && optionValue.Extras.TryGetValue("dollarworth", out dollarWorth))
	                    {
	                        int dollarsIncluded = 0;
	                        if (int.TryParse(dollarWorth, out dollarsIncluded))
	                        {
	                            dragonBucksToBeGained += dollarsIncluded;
	                        }
	                        
	                        if (dragonBucksToBeGained > iapDollarValue)
	                        {
	                            packIsValuableToUser = true;
	                            break;
	                        }
	                    }
					}
                }
            }
	    }
	    
	    return packIsValuableToUser;
	}
	
    /// <summary>
    /// Hides the currency parts and the preview. Forcing the beta pack ID skips the random pick.
    /// </summary>
    private void OnShowBetaSeasonPack()
    {
        m_OptionIDShowing = SurfaceItems.s_BetaSeasonComboPack;

        if (null != m_DragonbucksImage)
        {
            Utilities.HideParentAndChildrenButtonsSpritesAndText(m_DragonbucksImage.gameObject, true);
        }

        if (null != m_WarmarksImage)
        {
            Utilities.HideParentAndChildrenButtonsSpritesAndText(m_WarmarksImage.gameObject, true);
        }

        if (null != m_DragonBucksIncluded)
        {
            Utilities.HideParentAndChildrenButtonsSpritesAndText(m_DragonBucksIncluded.gameObject, true);
        }

        if (null != m_WarMarksIncluded)
        {
            Utilities.HideParentAndChildrenButtonsSpritesAndText(m_WarMarksIncluded.gameObject, true);
        }

        if (null != m_PreviewWindow)
        {
            Utilities.HideAllRecursively(m_PreviewWindow, true);
        }

        if (null != m_ComboPackText)
        {
            Utilities.HideParentAndChildrenButtonsSpritesAndText(m_ComboPackText.gameObject, true);
        }

        GetComboPackToShow();
    }

	private void GetComboPackToShow()
	{
		// When this toggle component is present, nothing shows unless the user has its option.
		OptionOwnedUIToggle optionChecker = GetComponent<OptionOwnedUIToggle>();
		if (null != optionChecker)
		{
			if (!QuavaVoAPIUtilities.GetHasOption(optionChecker.m_OptionID))
			{
				return;
			}
		}

		QuavaVoAPIModels.Option optionShowing = null;

		int dragonOptionID = -1;
		int weaponOptionID = -1;
		int avatarOptionID = -1;
		int dragonSkinOptionID = -1;
		
		int numWarMarksIncluded = 0;
        string originalCost = string.Empty;

		if (!m_DidInit)
		{
			Init();
		}

		// Each pass either breaks with a usable pack or removes the current ID and clears it. The
		// list shrinks until it is empty.
		while (true)
		{
			// Cleared on each pass so that IDs from a rejected pack aren't previewed.
			dragonOptionID = -1;
			weaponOptionID = -1;
			avatarOptionID = -1;
			dragonSkinOptionID = -1;
			optionShowing = null;

			if (null == m_AvailableComboPacks || m_AvailableComboPacks.Count <= 0)
			{
				Messenger.BroadcastToAllListeners("HideComboPackSplash");
				break;
			}

			if (m_OptionIDShowing == -1)
			{
				// The int overload excludes the upper bound, so the index stays within the list.
				int randomOptionIndex = Random.Range(0, m_AvailableComboPacks.Count);
				m_OptionIDShowing = m_AvailableComboPacks[randomOptionIndex];
			}

			// Another panel handles the half-off offer. Returning here skips ShowComboPack and the
			// last-shown record.
			if (m_OptionIDShowing == SurfaceItems.s_HalfOffDragonBucks)
			{
				Messenger<int>.BroadcastToAllListeners("LoadDragonBucksHalfOffOffer", ref m_OptionIDShowing);
				return;
			}

			if (QuavaVoAPIUtilities.GetOption(m_OptionIDShowing, out optionShowing, QuavaVo.Localization.Locale.xx))
			{
				optionShowing.Extras.TryGetValue("dollarworth", out originalCost);

				string bundlePacksList;
				if (optionShowing.Extras.TryGetValue("bundle", out bundlePacksList))
				{
					// Bundle format: with a '*', the second part holds the items; otherwise the
					// whole string does. Entries are separated by commas.
					string[] packs = bundlePacksList.Split(new char[] {'*'});
					if (packs.Length >= 1)
					{
						string[] ids;
						if (packs.Length > 1)
						{
							ids = packs[1].Split(new char[] {','});
						}
						else
						{
							ids = packs[0].Split(new char[] {','});
						}
                    
						if (m_OptionIDShowing == SurfaceItems.s_BetaSeasonComboPack)
						{
							// IapCost is truncated here, so 9.99 is compared as 9. A beta pack
							// that isn't worth it opens the bundles shop instead.
							if (!IsBetaPackValuableToUser(ids, (int)optionShowing.IapCost))
							{
								Messenger.BroadcastToAllListeners("ShowBundlesShopPage");
								return;
							}
						}

						foreach (string optionIDString in ids)
						{
							// An "id@count" entry sets the war mark count only when the id is 128.
							// Plain entries are looked up as items.
							string[] amountIn = optionIDString.Split(new char[] {'@'});
							QuavaVoAPIModels.Option subOptionValue = null;

							int optionID = 0;
							if (amountIn.Length > 1)
							{
								if (amountIn[0] == "128")
								{
									int.TryParse(amountIn[1], out numWarMarksIncluded);
								}
							}
							else
							{
								if (int.TryParse(optionIDString, out optionID))
								{
									if (QuavaVoAPIUtilities.GetOption(optionID, out subOptionValue, QuavaVo.Localization.Locale.xx))
									{
										// Any owned item rejects the pack, except the beta pack.
										// The ID is already removed, so the continue below skips
										// the second Remove.
										if (DoesUserOwnOption(subOptionValue) && m_OptionIDShowing != SurfaceItems.s_BetaSeasonComboPack)
										{
											m_AvailableComboPacks.Remove(m_OptionIDShowing);
											m_OptionIDShowing = -1;
											break;
										}
										
										if (subOptionValue.Type == "ship")
										{
											dragonOptionID = optionID;
										}
										else if (subOptionValue.Type == "weapon")
										{
											weaponOptionID = optionID;
										}
										else if (subOptionValue.Type == "avatar")
										{
											avatarOptionID = optionID;
										}
										else if (subOptionValue.Type == "skin")
										{
											dragonSkinOptionID = optionID;
										}
									}
								}
							}
						}

						if (m_OptionIDShowing == -1)
						{
							continue;
						}

						break;
					}
				}
			}

			// Reached when the option, its bundle extra or its item list is missing. The pack is
			// dropped and another is tried.
			m_AvailableComboPacks.Remove(m_OptionIDShowing);
			m_OptionIDShowing = -1;
		}

		ShowComboPack(optionShowing, dragonOptionID, weaponOptionID, avatarOptionID, dragonSkinOptionID, numWarMarksIncluded, originalCost);
	}

	private void ShowComboPack(QuavaVoAPIModels.Option optionToShow, int dragonOptionID, int weaponOptionID, int avatarOptionID, int dragonSkinOptionID, int numWarMarksIncluded, string originalCost)
	{
		// Stored even when nothing is shown, so the next Init resumes from this ID.
		GlobalSettings.SetLastShowedComboPack(m_OptionIDShowing);

		if (optionToShow == null)
		{
			Messenger.BroadcastToAllListeners("HideComboPackSplash");
			return;
		}

		m_ComboName.Text = optionToShow.Name;
		m_OneTimeHint.Text = optionToShow.Description;
		m_Cost.Text = LocalizationManager.GetLocalizedPrice(optionToShow.IapCost);
		m_ComboImage.LoadImage(optionToShow.ImageUrl);
        m_DragonBucksIncluded.Text = optionToShow.PcReward.ToString();
		m_WarMarksIncluded.Text = numWarMarksIncluded.ToString();
        m_OriginalCost.Text = LocalizationManager.GetLocalizedPrice(originalCost);

		// The preview uses default skins and zero mastery. Only the slots the bundle contains are
		// overridden.
		NetworkLobby_Client.PlayerInfo info = new NetworkLobby_Client.PlayerInfo();
		info.IsLocalPlayer = true;
		info.SelectedAvatar = GlobalSettings.GetLastUsedAvatar();
		info.SelectedWeaponSkin = -1;
		info.SelectedAvatarSkin = -1;
		info.ShipMasteryLevel = 0;
		info.WeaponMasteryLevel = 0;
		
		if (dragonOptionID >= 0)
		{
			Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIndexFromID, ref dragonOptionID, ref info.SelectedShip);
			
			// The skin index comes from matching the skin option ID in the ship's skin list. A
			// skin applies only when the bundle also has a ship.
			if (dragonSkinOptionID >= 0)
			{
				PlayerShipListUI.SShipInfo shipInfo = null;
				Messenger<int, PlayerShipListUI.SShipInfo>.BroadcastToAllListeners(MsgKeys.GetShipInfoFromID, ref dragonOptionID, ref shipInfo);

				if (shipInfo != null)
				{
					for (int i = 0; i < shipInfo.skinInfo.Length; i++)
					{
						if (shipInfo.skinInfo[i] != null && shipInfo.skinInfo[i].optionID == dragonSkinOptionID)
						{
							info.SelectedShipSkin = i;
							break;
						}
					}
				}
			}
		}
		
		if (weaponOptionID >= 0)
		{
			Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetWeaponIndexFromID, ref weaponOptionID, ref info.SelectedWeapon);
		}

		if (avatarOptionID >= 0)
		{
			Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetAvatarIndexFromID, ref avatarOptionID, ref info.SelectedAvatar);
		}
		
		int barID = 0;
		Messenger<int>.BroadcastToAllListeners("OpenWebDetails", ref barID);
		Messenger<NetworkLobby_Client.PlayerInfo>.BroadcastToAllListeners(MsgKeys.LobbyPlayerUpdated, ref info);
		Messenger.BroadcastToAllListeners("ShowComboPackSplash");
	}

	// buttons
	private void PurchaseButton()
	{
		// The splash hides immediately. The purchase result is not awaited here.
		JavaScriptCommunicator.PromptIapPurchase(m_OptionIDShowing);
		Messenger.BroadcastToAllListeners("HideComboPackSplash");
	}
	
	private void DismissComboPack()
	{
		Messenger.BroadcastToAllListeners("HideComboPackSplash");
		Messenger<int>.BroadcastToAllListeners("LastComboPackDismissed", ref m_OptionIDShowing);
	}
	
    /// <summary>
    /// The next GetComboPackToShow uses this ID unless it is -1.
    /// </summary>
    private void OnComboPackIDChanged(ref int newComboPackID)
    {
        m_OptionIDShowing = newComboPackID;
    }
#endregion
}
