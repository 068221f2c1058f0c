using UnityEngine;

/// <summary>
/// One reveal slot for a ship or weapon won from a random pack. Every incoming message is matched
/// against m_Identifier, so each slot needs its own.
/// </summary>
public class RandomPackItem : MonoBehaviour
{
	public UIButton m_OpenButton;
	public SpriteText m_ShipName;
	public SpriteText m_ShipTier;
	public WebUIImage m_ShipThumbnail;
	public GameObject m_DragonUnrevealed;
	public GameObject m_WeaponUnrevealed;
	public GameObject m_ItemRevealed;
	public BasicEffect m_ClearEffectGeneral;
	public BasicEffect m_OpenEffectGeneral;
	public BasicEffect m_OpenEffectContainer;
	public float m_OpenRevealDelay;
	public AnimationClip m_WiggleAnimation;
	
	public string m_Identifier = "";
	public bool m_ShowPlayerPreviewOnReveal = true;
	public bool m_SendOpenPackNotification = true;
	public float m_WiggleAnimSpeed = 1.0f;
	
	protected int m_OptionID = -1;
	protected int m_ParentID = -1;
	protected int m_Tier = 1;
	protected bool m_HasOpened = true;	// default is true so we don't accidentially open an uninitialized item
	protected PanelPackThumbnail.PackType m_PackType = PanelPackThumbnail.PackType.SHIP;

	void Start()
	{
		// Leaves the slot empty and unopenable until Init succeeds.
		ClearItemDisplay();
	}
	
	void OnEnable()
	{
		Messenger<string>.AddListener(gameObject, "OpenRandomPackItem", OnOpenedButtonPressed);
		Messenger<string, int, int, bool>.AddListener(gameObject, "OnInitRandomPackItem", OnInitRandomPackItem);
		Messenger<string, PanelPackThumbnail.PackType>.AddListener(gameObject, "OnClearRandomPackItem", OnClearRandomPackItem);
	}
	
	void OnDisable()
	{
		Messenger<string>.RemoveListener(gameObject, "OpenRandomPackItem", OnOpenedButtonPressed);
		Messenger<string, int, int, bool>.RemoveListener(gameObject, "OnInitRandomPackItem", OnInitRandomPackItem);
		Messenger<string, PanelPackThumbnail.PackType>.RemoveListener(gameObject, "OnClearRandomPackItem", OnClearRandomPackItem);
	}
	
	// Clears the display contents of this RandomPackItem and resets it to a tier of one.
	public void ClearItemDisplay()
	{
		if (m_DragonUnrevealed != null)
		{
			Utilities.HideAllRecursively(m_DragonUnrevealed, true);
		}
		
		if (m_WeaponUnrevealed != null)
		{
			Utilities.HideAllRecursively(m_WeaponUnrevealed, true);
		}
		
		if (m_ItemRevealed != null)
		{
			Utilities.HideAllRecursively(m_ItemRevealed, true);
		}

		if (m_ShowPlayerPreviewOnReveal)
		{
			NetworkLobby_Client.PlayerInfo playerInfo = new NetworkLobby_Client.PlayerInfo();
			playerInfo.IsLocalPlayer = true;
			playerInfo.SelectedShip = -1;
			Messenger<string, NetworkLobby_Client.PlayerInfo>.BroadcastToAllListeners("ShowPlayerPreview", ref m_Identifier, ref playerInfo);
		}
		
		if (null != m_ClearEffectGeneral)
		{
			BasicEffect.PlayEffect(gameObject, m_ClearEffectGeneral);
		}
		
		// m_OptionID of -1 lets Init accept a new option. m_HasOpened set to true blocks opening
		// until then.
		m_OptionID = -1;
		m_ParentID = -1;
		m_Tier = 1;
		m_HasOpened = true;
	}
		
	/*
	 * This function initializes this RandomPackItem to the ship or weapon option with the given ID.
	 * If parentID is greater than 0 and valid, the object will display the parent instead of the original option.
	 * If this object is already initialized/displaying an option, do nothing.
	 */
	public bool Init(int optionID, int parentID)
	{
		// Rejects IDs of zero or less and never overwrites a slot already showing an item.
		// ClearItemDisplay must run first.
		if (optionID <= 0 || m_OptionID != -1)
		{
			return false;
		}
		
		// Retrieve the required Option data, do nothing if it doesn't work
		QuavaVoAPIModels.Option optionChild = null;
		QuavaVoAPIModels.Option optionParent = null;
		
		if (!QuavaVoAPIUtilities.GetOption(optionID, out optionChild, QuavaVo.Localization.Locale.xx))
		{
			return false;
		}
				
		// A parentID of zero or less means there is no parent. A positive one that cannot be
		// fetched fails the whole init.
		if (parentID > 0 && !QuavaVoAPIUtilities.GetOption(parentID, out optionParent, QuavaVo.Localization.Locale.xx))
		{
			return false;
		}
		
		// Check the child..if it's a parent and ship, we know what it is
		// If it's a child (parent != null), check the parent type. If that is ship or weapon, we know the type
		QuavaVoAPIModels.Option option = (optionParent != null)? optionParent : optionChild;
		
		if (option.Type != "ship" && option.Type != "weapon")
		{
			return false;
		}
		
		// The pack type comes from the parent whenever there is one.
		m_PackType = (option.Type == "ship")? PanelPackThumbnail.PackType.SHIP : PanelPackThumbnail.PackType.WEAPON;
		
		m_OptionID = optionID;
		m_ParentID = parentID;
		m_Tier = 1;
		m_HasOpened = false;

		// Tier is read from the child even when the parent is displayed. Without the extra, tier
		// stays 1.
		if (optionChild.HasExtra("tier"))
		{
			string tier = optionChild.GetExtra("tier");
			m_Tier = int.Parse(tier);
		}

		if (m_DragonUnrevealed != null)
		{
			Utilities.HideAllRecursively(m_DragonUnrevealed, option.Type != "ship");
		}

		if (m_WeaponUnrevealed != null)
		{
			Utilities.HideAllRecursively(m_WeaponUnrevealed, option.Type != "weapon");
		}
		
		if (m_ItemRevealed != null)
		{
			Utilities.HideAllRecursively(m_ItemRevealed, true);
		}
		
		if (m_ShipThumbnail != null)
		{
			m_ShipThumbnail.LoadImage(option.ImageUrl);
		}
		
		if (m_ShipTier != null)
		{
			m_ShipTier.Text = Utilities.ToRoman(m_Tier);
		}
		
		if (m_ShipName != null)
		{
			m_ShipName.Text = option.Name;
		}
		
		PlayWiggleAnimation(true);
		return true;
	}
	
	// Its safe to handle the union of MouseUp, TouchEnd, and controller input since this is a button
	private void OnOpenedButtonPressed(ref string identifierToOpen)
	{
		// Ignores other slots and repeated presses. m_HasOpened is set before the effects, so a
		// press during the reveal delay does nothing.
		if (m_Identifier != identifierToOpen || m_HasOpened)
		{
			return;
		}
		
		m_HasOpened = true;
	
		if ( null != m_OpenEffectGeneral)
		{
			BasicEffect.PlayEffect(gameObject, m_OpenEffectGeneral);
		}
		
		if (null != m_OpenEffectContainer && m_DragonUnrevealed != null)
		{
			BasicEffect.PlayEffect(m_DragonUnrevealed, m_OpenEffectContainer);
		}
		
		if (null != m_OpenEffectContainer && m_WeaponUnrevealed != null)
		{
			BasicEffect.PlayEffect(m_WeaponUnrevealed, m_OpenEffectContainer);
		}
		
		// The reveal waits m_OpenRevealDelay seconds so the open effects can play first.
		Invoke("PerformReveal", m_OpenRevealDelay);
	}

	// Phases in the Reveal of the Item
	private void PerformReveal()
	{
		if (m_DragonUnrevealed != null)
		{
			Utilities.HideAllRecursively(m_DragonUnrevealed, true);
		}

		if (m_WeaponUnrevealed != null)
		{
			Utilities.HideAllRecursively(m_WeaponUnrevealed, true);
		}
		
		if (m_ItemRevealed != null)
		{
			Utilities.HideAllRecursively(m_ItemRevealed, false);
		}

		if (m_SendOpenPackNotification)
		{
			Messenger<PanelPackThumbnail.PackType>.BroadcastToAllListeners("OnOpenedPackItem", ref m_PackType);
		}
		
		PlayWiggleAnimation(false);
		
		// Update the player's preview with the ship/weapon attribute	
		if (m_ShowPlayerPreviewOnReveal)
		{
			NetworkLobby_Client.PlayerInfo playerInfo = new NetworkLobby_Client.PlayerInfo();
			playerInfo.IsLocalPlayer = true;
			playerInfo.SelectedShip = -1;
			playerInfo.SelectedWeapon = -1;
			playerInfo.SelectedAvatar = -1;
			playerInfo.SelectedWeaponSkin = -1;
			playerInfo.SelectedAvatarSkin = -1;
			playerInfo.ShipMasteryLevel = 0;
			playerInfo.WeaponMasteryLevel = 0;	// weapons always have mastery index of 0 (for now)
			playerInfo.ShipTier = m_Tier;
			
			// Uses the parent ID when there is one, matching what Init displayed.
			int option = (m_ParentID > 0)? m_ParentID : m_OptionID;
			
			if (m_PackType == PanelPackThumbnail.PackType.SHIP)
			{
				// The listener writes the index into playerInfo. If nobody answers, it stays -1.
				Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIndexFromID, ref option, ref playerInfo.SelectedShip);
			}
			else
			{
				Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetWeaponIndexFromID, ref option, ref playerInfo.SelectedWeapon);
			}
			
			Messenger<string, NetworkLobby_Client.PlayerInfo>.BroadcastToAllListeners("ShowPlayerPreview", ref m_Identifier, ref playerInfo);
		}
	}
	
	void PlayWiggleAnimation(bool doPlay)
	{
		string wiggleAnimation = "WiggleAnimation";
		
		if (m_WiggleAnimation != null)
		{
			Animation a = gameObject.GetComponent<Animation>();
			
			if (a != null)
			{
				if (doPlay)
				{
					a.AddClip(m_WiggleAnimation, wiggleAnimation);
					a.Play(wiggleAnimation);
					// Each slot starts at a random point, so several slots do not wiggle in step.
					a[wiggleAnimation].normalizedSpeed *= m_WiggleAnimSpeed;
					a[wiggleAnimation].normalizedTime = Random.value;
				}
				else
				{
					a.Stop(wiggleAnimation);
					a.RemoveClip(wiggleAnimation);
				}
			}
		}
	}
	
	// Messages
	private void OnInitRandomPackItem(ref string identifier, ref int optionID, ref int parentOptionID, ref bool success)
	{
		if (identifier == m_Identifier)
		{
			// Only the matching slot writes success. Other slots leave it untouched.
			success = Init(optionID, parentOptionID);
		}
	}
	
	private void OnClearRandomPackItem(ref string identifier, ref PanelPackThumbnail.PackType type)
	{
		// "all" clears every slot of the given pack type. A matching identifier clears the slot
		// whatever its type.
		if (identifier == m_Identifier || (identifier == "all" && type == m_PackType))
		{
			ClearItemDisplay();
		}
	}
}
