using UnityEngine;


/// <summary>
/// 3D preview of one player's ship, avatar and weapon. Only selections that changed are pushed to
/// the visual, and the pushes wait while asset bundles are still downloading.
/// </summary>
public class PanelPlayerPreview : MonoBehaviour
{
	/// <summary>
	/// Empty follows the local player's lobby updates. Otherwise the preview changes only on
	/// ShowPlayerPreview addressed to this identifier or to "all".
	/// </summary>
	public string m_Identifier = string.Empty;
	public Transform m_ShipHolder;
	public SpriteText m_ShipName;
	public SpriteText m_WeaponName;
	public SpriteText m_AvatarName;
	public SpriteText m_PlayerName;
	public string m_ListenForRotate = string.Empty;
	public bool m_DisplayFullWeapon;
	
	protected string m_CurrentPlayerName = string.Empty;
	/// <summary>
	/// -1 means nothing selected, so any real selection on the first update counts as a change.
	/// </summary>
	protected int m_CurrentShipType = -1;
	protected int m_CurrentWeaponType = -1;
	protected int m_CurrentAvatarType = -1;
	protected int m_CurrentShipSkin = -1;
	protected int m_CurrentWeaponSkin = -1;
	protected int m_CurrentAvatarSkin = -1;
	protected int m_CurrentShipTier;
	protected GameObject m_ShipVisual;

	// Flag indicating whether or not this preview is turned on.
	protected bool m_PreviewEnabled = true;
	
	// When rotating, we actually rotate the ship holder about the local z.  Cache the original rotation, so the ship doesn't go crazy the first time we spin it.
	protected Quaternion m_OriginalRotation = Quaternion.identity;
	
	// Set while the preview's asset bundles are still downloading
	protected bool m_ShipDownloading = false;
	
	private void Start()
	{
		if(null != m_ShipHolder)
		{
			m_OriginalRotation = m_ShipHolder.localRotation;
		}

		UpdatePlayerName();
		UpdateShipName();
		UpdateWeaponName();
		UpdateAvatarName();
	}
	
	private void OnEnable()
	{
		Messenger<NetworkLobby_Client.PlayerInfo>.AddListener(gameObject, MsgKeys.LobbyPlayerUpdated, OnLobbyPlayerUpdated);
		Messenger<string,NetworkLobby_Client.PlayerInfo>.AddListener(gameObject, "ShowPlayerPreview", OnShowPlayerPreview);
		Messenger<string,bool>.AddListener(gameObject, "EnablePlayerPreview", OnEnablePlayerPreview);
		Messenger<string,BasicEffect>.AddListener(gameObject, "PlayPlayerPreviewEffect", OnPlayPlayerPreviewEffect);
		
		// OnDisable repeats this check, so m_ListenForRotate must not change while the component
		// is enabled.
		if(!string.IsNullOrEmpty(m_ListenForRotate)) // Should we listen for user input to spin this preview?
		{
			Messenger<string,Vector2>.AddListener(gameObject, "DragToRotate", OnDragToRotate);
		}
	}
	
	private void OnDisable()
	{
		Messenger<NetworkLobby_Client.PlayerInfo>.RemoveListener(gameObject, MsgKeys.LobbyPlayerUpdated, OnLobbyPlayerUpdated);
		Messenger<string,NetworkLobby_Client.PlayerInfo>.RemoveListener(gameObject, "ShowPlayerPreview", OnShowPlayerPreview);
		Messenger<string,bool>.RemoveListener(gameObject, "EnablePlayerPreview", OnEnablePlayerPreview);
		Messenger<string,BasicEffect>.RemoveListener(gameObject, "PlayPlayerPreviewEffect", OnPlayPlayerPreviewEffect);
		
		if(!string.IsNullOrEmpty(m_ListenForRotate)) // Should we listen for user input to spin this preview?
		{
			Messenger<string,Vector2>.RemoveListener(gameObject, "DragToRotate", OnDragToRotate);
		}
	}
	
	
	// External Callbacks ***************************************************
	private void OnLobbyPlayerUpdated(ref NetworkLobby_Client.PlayerInfo info)
	{
		if(!info.IsLocalPlayer) // Don't mess with remote players' choices
		{
			return;
		}
		
		// this panel has no identifier, so it observes the local player info
		if(m_Identifier == string.Empty)
		{
			UpdatePreview(info);
		}
	}
	
	private void UpdatePreview(NetworkLobby_Client.PlayerInfo info)
	{
		bool bNameChange = SetString(info.Username, ref m_CurrentPlayerName);
		
		bool bShipChange = SetInt(info.SelectedShip, ref m_CurrentShipType);
		
		// A new ship forces the avatar to be reapplied, and a new avatar forces the weapon. The
		// non-short-circuit | keeps every SetInt call running, so all values are stored.
		bool bAvatarChange = bShipChange | SetInt(info.SelectedAvatar, ref m_CurrentAvatarType);
		bool bWeaponChange = bAvatarChange | SetInt(info.SelectedWeapon, ref m_CurrentWeaponType);
		
		bool bShipSkinChanged = SetInt(info.SelectedShipSkin, ref m_CurrentShipSkin);
		
		bool bAvatarSkinChanged = SetInt(info.SelectedAvatarSkin, ref m_CurrentAvatarSkin);
		
		bool bWeaponSkinChanged = SetInt(info.SelectedWeaponSkin, ref m_CurrentWeaponSkin);
		
		// Tier starts at 0, so a first tier of 0 is not flagged; the ship change on the first
		// update still pushes it.
		bool bShipTierChanged = SetInt(info.ShipTier, ref m_CurrentShipTier);
		
		// This needs to run once BEFORE the skins.
		if(bShipChange)
		{
			UpdateShipTypeVisual();
		}
		
		// This needs to run once AFTER the type change
		if(bShipChange || bShipSkinChanged)
		{
			UpdateShipSkinVisual();
		}

		if(bAvatarChange)
		{
			UpdateAvatarTypeVisual();
		}
		
		if(bAvatarChange || bAvatarSkinChanged)
		{
			UpdateAvatarSkinVisual();
		}

		if(bWeaponChange)
		{
			UpdateWeaponTypeVisual();
		}

		// Same as the two above about weapon skin requiring a previous type change
		if(bWeaponChange || bWeaponSkinChanged)
		{
			UpdateWeaponSkinVisual();
		}
		
		if(bShipChange || bShipTierChanged)
		{
			UpdateShipTierVisual();
		}
		
		if(bNameChange)
		{
			UpdatePlayerName();
		}
		
		if(bShipChange)
		{
			UpdateShipName();
		}
		
		if(bAvatarChange)
		{
			UpdateAvatarName();
		}
		
		if(bWeaponChange)
		{
			UpdateWeaponName();
		}
		
		// Reset the rotation of the ship holder (since it may be different between ships)
		if(bShipChange && null != m_ShipHolder)
		{
			m_ShipHolder.localRotation = m_OriginalRotation;
		}

		// A newly built visual starts active, so a disabled preview has to hide it again.
		if(!m_PreviewEnabled && null != m_ShipVisual && m_ShipVisual.activeSelf)
		{
			m_ShipVisual.SetActive(false);
		}
	}
	
	private void OnShowPlayerPreview(ref string identifier, ref NetworkLobby_Client.PlayerInfo info)
	{
		if(m_Identifier == identifier || identifier == "all")
		{
			UpdatePreview(info);
		}
	}

	private void OnEnablePlayerPreview(ref string identifier, ref bool enable)
	{
		if(m_Identifier == identifier || identifier == "all")
		{
			EnablePreview(enable);
		}
	}
	
	private void OnPlayPlayerPreviewEffect(ref string identifier, ref BasicEffect effect)
	{
		// Unlike the other handlers, this one does not accept "all"; the identifier must match
		// exactly.
		if(m_Identifier != identifier || null == effect)
		{
			return;
		}

		GameObject followObj = gameObject;
		if(null != m_ShipVisual)
		{
			followObj = m_ShipVisual;
		}
		else if(null != m_ShipHolder)
		{
			followObj = m_ShipHolder.gameObject;
		}

		BasicEffect.PlayEffect(followObj, effect);
	}
	
	private void OnDragToRotate(ref string dragTag, ref Vector2 dragDelta)
	{
		if(null == m_ShipHolder || m_ListenForRotate != dragTag)
		{
			return;
		}
	
		// Horizontal drag maps straight to degrees about local z, so a delta of 10 turns the
		// holder 10 degrees.
		m_ShipHolder.Rotate(0,0,dragDelta.x);
	}
	// **********************************************************************
	
	private bool SetInt(int input, ref int output)
	{
		bool changed = (input != output);
		output = input;
		return changed;
	}
	
	private bool SetString(string input, ref string output)
	{
		// string != compares contents, and null against an empty name counts as a change.
		bool changed = (input != output);
		output = input;
		return changed;
	}
	
	private void UpdatePlayerName()
	{
		if(null != m_PlayerName)
		{
			Utilities.UpdateTextOnParentAndChildren(m_PlayerName, m_CurrentPlayerName);
		}
	}
	
	private void UpdateShipName()
	{
		if(null != m_ShipName)
		{
			PlayerShipListUI.SShipInfo info = null;
			// -1 skips the lookup; it and an unanswered lookup both show "-----".
			if(m_CurrentShipType != -1)
			{
				Messenger<int,PlayerShipListUI.SShipInfo>.BroadcastToAllListeners(MsgKeys.GetShipInfoFromIndex, ref m_CurrentShipType, ref info);
			}
			
			Utilities.UpdateTextOnParentAndChildren(m_ShipName, (null != info) ? info.option.Name : "-----");
		}
	}
	
	private void UpdateWeaponName()
	{
		if(null != m_WeaponName)
		{
			PlayerShipListUI.SShipInfo info = null;
			if(m_CurrentWeaponType != -1)
			{
				Messenger<int,PlayerShipListUI.SShipInfo>.BroadcastToAllListeners(MsgKeys.GetWeaponInfoFromIndex, ref m_CurrentWeaponType, ref info);
			}
			
			Utilities.UpdateTextOnParentAndChildren(m_WeaponName, (null != info) ? info.option.Name : "-----");
		}
	}
	
	private void UpdateAvatarName()
	{
		if(null != m_AvatarName)
		{
			PlayerShipListUI.SShipInfo info = null;
			if(m_CurrentAvatarType != -1)
			{
				Messenger<int,PlayerShipListUI.SShipInfo>.BroadcastToAllListeners(MsgKeys.GetAvatarInfoFromIndex, ref m_CurrentAvatarType, ref info);
			}
			
			Utilities.UpdateTextOnParentAndChildren(m_AvatarName, (null != info) ? info.option.Name : "-----");
		}
	}
	
	
	private void UpdateShipTypeVisual()
	{
		// A pending poll for the previous visual must not re-enable or reapply onto the new one.
		CancelInvoke("CheckForShipReferences"); // Cancel checking references from any previous ship
		m_ShipDownloading = false;
		
		// Wipe out any old preview ship(s)
		if(null != m_ShipVisual)
		{
			// Listeners on the old visual are told before it goes. DestroyObject removes it only
			// at the end of the frame.
			Messenger.Broadcast(m_ShipVisual, "PrepareForSilentDeath");
			DestroyObject(m_ShipVisual);
			m_ShipVisual = null;
		}
		
		// In full-weapon mode the visual is built by UpdateWeaponTypeVisualFull instead.
		if(m_CurrentShipType != -1 && !m_DisplayFullWeapon)
		{
			Ship shipToDisplay = null;
			Messenger<int,Ship>.BroadcastToAllListeners(MsgKeys.GetShipFromIndex, ref m_CurrentShipType, ref shipToDisplay);
			
			if(null != shipToDisplay && null != m_ShipHolder)
			{
				// the cast here works on anything that inherits from UnityEngine.Object (basically anything in the scene)
				m_ShipVisual = Instantiate(shipToDisplay.gameObject, m_ShipHolder.position, m_ShipHolder.rotation) as GameObject;
				PrefabPointer.SetPrefab(m_ShipVisual, shipToDisplay.gameObject);
				// Strips gameplay components so the copy acts as display only.
				DestroyShipGameplayComponents(m_ShipVisual);
				
				m_ShipVisual.transform.parent = m_ShipHolder;
				// These are set after parenting, so they are relative to the holder; prefab scale
				// (1,1,1) with uiScale 0.5 gives (0.5,0.5,0.5).
				m_ShipVisual.transform.localScale = shipToDisplay.transform.localScale * shipToDisplay.uiScale;
				m_ShipVisual.transform.localPosition = shipToDisplay.uiOffset;
				
				// if this object has missing references, attempt to get them. The flag is false when no asset bundles were missing
				UsesAssetBundle bundle = m_ShipVisual.GetComponent<UsesAssetBundle>();
				// Renderers stay hidden, and m_ShipDownloading blocks skin, tier and type pushes
				// until CheckForShipReferences sees the bundle references restored.
				if(null != bundle && bundle._referencesBroken)
				{
					Renderer[] renderers = m_ShipVisual.GetComponentsInChildren<Renderer>();
					foreach(Renderer renderer in renderers)
					{
						renderer.enabled = false;
					}
					
					m_ShipDownloading = true; // flag to say that preview assets are currently downloading
					
					// attempt to display ship multiple times over a few frames
					Invoke("CheckForShipReferences", 0.01f);
				}
			}
		}
	}
	
	
	public static void DestroyShipGameplayComponents(GameObject obj)
	{
		// Do the OnPrepareForSilentDeath calls FIRST as to ensure that we're not over-ridden
		ActOnDisable[] actOnDisable = obj.GetComponentsInChildren<ActOnDisable>(true);
		foreach (ActOnDisable act in actOnDisable)
		{
			act.OnPrepareForSilentDeath();
		}
		
		DropOnDeath[] dropOnDeath = obj.GetComponentsInChildren<DropOnDeath>(true);
		foreach (DropOnDeath drp in dropOnDeath)
		{
			GameObject.Destroy(drp);
		}
		
		Loadout[] loadoutComponents = obj.GetComponentsInChildren<Loadout>(true);
		foreach (Loadout ld in loadoutComponents)
		{
			GameObject.Destroy(ld);
		}
		
		PlayBasicEffectEvent[] basicEffects = obj.GetComponentsInChildren<PlayBasicEffectEvent>(true);
		foreach(PlayBasicEffectEvent evt in basicEffects)
		{
			evt.BasicEffectEvent = null;
		}
		
		Destroy(obj.GetComponent<Player>());
		Destroy(obj.GetComponent<InputHandler>());
		Destroy(obj.GetComponent<BountyOnDeath>());
		Destroy(obj.GetComponent<KillingSpreeHandler>());
		Destroy(obj.GetComponent<Spawnable>());
		Destroy(obj.GetComponent<Stats>());
		Destroy(obj.GetComponent<NetworkHints>());
		
		// You know, I've got this code here, but I should really just be filtering out which things get cloned, I think.
		Destroy(obj.GetComponent<Thruster>());
		Destroy(obj.GetComponent<SpawnChildObjects>());
		
		Destroy(obj.GetComponent<AchievementLoader>());
		Destroy(obj.GetComponent<Hardpoints>());
		
		Destroy(obj.GetComponent<Collector>());
		Destroy(obj.GetComponent<HasMastery>());
		
		if(null != obj.rigidbody)
		{
			// Kinematic keeps physics from moving the preview.
			obj.rigidbody.isKinematic = true;
		}
	}
	
	
	/// <summary>
	/// Polls every 0.01 s until the references are restored, then shows the renderers and reapplies
	/// everything that was skipped while downloading.
	/// </summary>
	private void CheckForShipReferences()
	{
		if(null != m_ShipVisual)
		{ 
			UsesAssetBundle bundle = m_ShipVisual.GetComponent<UsesAssetBundle>();
		
			if(null != bundle && bundle._referencesBroken)
			{
				Invoke("CheckForShipReferences", 0.01f);
				return;
			}
		
			Renderer[] renderers = m_ShipVisual.GetComponentsInChildren<Renderer>();
			foreach(Renderer renderer in renderers)
			{
				renderer.enabled = true;
			}
		}
		
		m_ShipDownloading = false;
		UpdateShipSkinVisual();
		
		UpdateAvatarTypeVisual();
		UpdateAvatarSkinVisual();
		
		// In full-weapon mode this call could rebuild the weapon and restart the poll, so it is
		// skipped.
		if (!m_DisplayFullWeapon)
		{
			UpdateWeaponTypeVisual();
		}
		
		UpdateWeaponSkinVisual();
		
		UpdateShipTierVisual();
		
		if(null != m_ShipVisual && !m_PreviewEnabled)
		{
			m_ShipVisual.SetActive(false);
		}
	}
	
	private void UpdateWeaponTypeVisual()
	{
		// In full-weapon mode the weapon is rebuilt only when this test fails, such as with no
		// visual yet or no avatar chosen.
		if(null != m_ShipVisual && m_CurrentAvatarType != -1 && m_CurrentWeaponType != -1 && !m_ShipDownloading)
		{
			Messenger<int>.Broadcast(m_ShipVisual, "SetUserWeaponType", ref m_CurrentWeaponType);
		}
		else if (m_DisplayFullWeapon)
		{
			UpdateWeaponTypeVisualFull();
		}
	}
	// Use this if we're displaying a full weapon, so we don't need to deal with the replacable model system.
	private void UpdateWeaponTypeVisualFull()
	{
		CancelInvoke("CheckForShipReferences"); // Cancel checking references from any previous weapon
		m_ShipDownloading = false;
		
		// Wipe out any old preview ship(s)
		if(null != m_ShipVisual)
		{
			Messenger.Broadcast(m_ShipVisual, "PrepareForSilentDeath");
			DestroyObject(m_ShipVisual);
			m_ShipVisual = null;
		}
		
		if(m_CurrentWeaponType != -1)
		{
			GameObject weaponToDisplay = null;
			Messenger<int,GameObject>.BroadcastToAllListeners(MsgKeys.GetWeaponFromIndex, ref m_CurrentWeaponType, ref weaponToDisplay);
			
			if(null != weaponToDisplay && null != m_ShipHolder)
			{
				// the cast here works on anything that inherits from UnityEngine.Object (basically anything in the scene)
				m_ShipVisual = Instantiate(weaponToDisplay, m_ShipHolder.position, m_ShipHolder.rotation) as GameObject;
				PrefabPointer.SetPrefab(m_ShipVisual, weaponToDisplay);
				
				m_ShipVisual.transform.parent = m_ShipHolder;
				m_ShipVisual.transform.localScale = weaponToDisplay.transform.localScale;
				
				// if this object has missing references, attempt to get them. The flag is false when no asset bundles were missing
				UsesAssetBundle bundle = m_ShipVisual.GetComponent<UsesAssetBundle>();
				if(null != bundle && bundle._referencesBroken)
				{
					Renderer[] renderers = m_ShipVisual.GetComponentsInChildren<Renderer>();
					foreach(Renderer renderer in renderers)
					{
						renderer.enabled = false;
					}
					
					m_ShipDownloading = true; // flag to say that preview assets are currently downloading
					
					// attempt to display ship multiple times over a few frames
					Invoke("CheckForShipReferences", 0.01f);
				}
			}
		}
	}
	
	private void UpdateAvatarTypeVisual()
	{
		if(null != m_ShipVisual && m_CurrentAvatarType != -1 && !m_ShipDownloading)
		{
			Messenger<int>.Broadcast(m_ShipVisual, "SetUserAvatarType", ref m_CurrentAvatarType);
		}
	}
	
	// This function must be called AFTER a type change.
	private void UpdateShipSkinVisual()
	{
		if(null != m_ShipVisual && !m_ShipDownloading)
		{
			Messenger<int>.Broadcast(m_ShipVisual, "SetUserShipSkinType", ref m_CurrentShipSkin, true);
		}
	}
	// This function must be called AFTER a type change.
	private void UpdateWeaponSkinVisual()
	{
		if(null != m_ShipVisual && !m_ShipDownloading)
		{
			Messenger<int>.Broadcast(m_ShipVisual, "SetUserWeaponSkinType", ref m_CurrentWeaponSkin);
		}
	}
	// This function must be called AFTER a type change.
	private void UpdateAvatarSkinVisual()
	{
		if(null != m_ShipVisual && !m_ShipDownloading)
		{
			Messenger<int>.Broadcast(m_ShipVisual, "SetUserAvatarSkinType", ref m_CurrentAvatarSkin);
		}
	}
	
	private void UpdateShipTierVisual()
	{
		if(null != m_ShipVisual && !m_ShipDownloading)
		{
			// DontRequireReceiver keeps visuals without a tier handler from raising errors.
			m_ShipVisual.BroadcastMessage("SetUserShipTier", m_CurrentShipTier, SendMessageOptions.DontRequireReceiver);
		}
	}
	
	private void EnablePreview(bool enable)
	{
		m_PreviewEnabled = enable;

		if(null != m_ShipVisual)
		{
			m_ShipVisual.SetActive(enable);
		}

		// The player name is hidden along with the ship.
		if(null != m_PlayerName)
		{
			m_PlayerName.gameObject.SetActive(enable);
		}
	}

}
