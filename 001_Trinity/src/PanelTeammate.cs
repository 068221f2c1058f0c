/*
 * Shows one lobby player's picks (name, ship, weapon, avatar, two perks and ready state) and keeps
 * them in step with lobby updates. While enabled, the panel listens for player-updated messages
 * and calls RefreshControls only when the update is for its own player. RefreshControls compares
 * each selection index with a cached last-seen value, so the Load methods run only when something
 * changed. Each Load method asks other listeners for that option by broadcasting its index, then
 * fills in the name text and the web thumbnail. A cached index of -1 means nothing is loaded, and
 * the visibility methods hide that slot's thumbnail.
 */
using UnityEngine;

public class PanelTeammate : PanelUtility
{
    
    /// <summary>
    /// The player this panel shows. Null means the slot is empty, and RefreshControls then either
    /// shows a connecting placeholder or deactivates the panel.
    /// </summary>
    public NetworkLobby_Client.PlayerInfo myPlayer;
    public SpriteText textAccountName;
    public SpriteText textReady;
    public SpriteText textPicking;
    public SpriteText textShipName;
    public SpriteText textWeaponName;
    public SpriteText textAvatarName;
    public GameObject techTreeDropDown;
    public WebUIImage shipWebThumbnail;
    public WebUIImage weaponWebThumbnail;
    public PackedSprite avatarThumbnailHolder;
    public WebUIImage spell1Thumbnail;
    public WebUIImage spell2Thumbnail;
    public bool useMicroShipThumbnail = true;
    /// <summary>
    /// Start shows these objects only when teamID is 0 and hides them for every other team.
    /// </summary>
    public GameObject[] elementsToHideForEnemiesInBlindPick;
    /// <summary>
    /// Only team 0 gets its selections loaded in RefreshControls. Any other value leaves ship,
    /// weapon, avatar and perk slots unloaded.
    /// </summary>
    public int teamID = 0;
    
    /// <summary>
    /// Last-seen selection indices, with -1 meaning none loaded. RefreshControls compares them with
    /// the player's current values so that each Load runs only on a change.
    /// </summary>
    private int lastSelectedShip = -1;
    private int lastSelectedShipSkin = -1;
    private int lastSelectedWeapon = -1;
    private int lastSelectedWeaponSkin = -1;
    private int lastSelectedAvatar = -1;
    private int lastSelectedAvatarSkin = -1;
    private int lastSelectedOp1 = -1;
    private int lastSelectedOp2 = -1;
    
	/// <summary>
	/// Filled by reference through the GetPerkInfoFromIndex broadcast in LoadOps, so a listener can
	/// supply the perk info.
	/// </summary>
	private PerkListUI.SPerkInfo opPrefab1 = null;
	private PerkListUI.SPerkInfo opPrefab2 = null;
    
    /// <summary>
    /// When false, a null player deactivates the panel instead of showing the placeholder, and the
    /// picking label stays hidden.
    /// </summary>
    private bool showEmptySlots = true;
    
    public override void Start()
    {
        base.Start();
        // Blind-pick visibility is set only here. Because the cached indices start at -1, the two
        // refresh calls hide both thumbnails until something is loaded.
        HideEnemyInfoForBlindPick();
        RefreshShipVisibility();
        RefreshWeaponVisibility();
    }
    
    public override void OnEnable()
    {
        base.OnEnable();
        // The subscription lasts only while the panel is enabled. OnDisable removes it, so a
        // disabled panel does not refresh.
        Messenger<NetworkLobby_Client.PlayerInfo>.AddListener(this.gameObject, MsgKeys.LobbyPlayerUpdated, OnLobbyPlayerUpdated);
    }
    
    public override void OnDisable()
    {
        base.OnDisable();
        Messenger<NetworkLobby_Client.PlayerInfo>.RemoveListener(this.gameObject, MsgKeys.LobbyPlayerUpdated, OnLobbyPlayerUpdated);
    }
    
    public void OnLobbyPlayerUpdated(ref NetworkLobby_Client.PlayerInfo playerInfo)
    {
        // Updates for any other player are ignored.
        if(myPlayer == playerInfo)
        {
            RefreshControls();
        }
    }
    
    public void ShowEmptySlots(bool show)
    {
        // Only stores the flag. It takes effect on the next RefreshControls call.
        showEmptySlots = show;
    }
    
    public bool IsShowingEmptySlots()
    {
        return showEmptySlots;
    }
    
    public void RefreshControls()
    {
        // There are three outcomes: a bound player is displayed, an empty online slot shows a
        // placeholder, or the panel is deactivated.
        if(myPlayer != null)
        {
            gameObject.SetActive(true);
            RefreshShipVisibility();
            RefreshWeaponVisibility();
            
            Utilities.UpdateTextOnParentAndChildren(textAccountName, myPlayer.Username, false);
            
            //don't display any enemies' selection in blind pick mode
            if (0 == teamID)
            {
                // These flags note that the base selection changed, so the matching skin cache
                // below is resynced even if the skin index looks the same.
                bool refreshShip = false;
                bool refreshWeapon = false;    
                bool refreshAvatar = false;    

                // Example: the cache holds 2 and the player now has 5. The cache becomes 5 and
                // LoadShip fetches ship 5. A later update that still says 5 reloads nothing.
                if(lastSelectedShip != myPlayer.SelectedShip)
                {
                    lastSelectedShip = myPlayer.SelectedShip;
                    refreshShip = true;
                    LoadShip();
                }
                if(lastSelectedWeapon != myPlayer.SelectedWeapon)
                {
                    lastSelectedWeapon = myPlayer.SelectedWeapon;
                    refreshWeapon = true;
                    LoadWeapon();
                }
                if (lastSelectedAvatar != myPlayer.SelectedAvatar)
                {
                    lastSelectedAvatar = myPlayer.SelectedAvatar;
                    refreshAvatar = true;
                    LoadAvatar();
                }
                
                // Skin indices are only cached here, and no thumbnail is reloaded for a skin
                // change.
                if(refreshShip || lastSelectedShipSkin != myPlayer.SelectedShipSkin)
                {
                    lastSelectedShipSkin = myPlayer.SelectedShipSkin;
                }
                if(refreshWeapon || lastSelectedWeaponSkin != myPlayer.SelectedWeaponSkin)
                {
                    lastSelectedWeaponSkin = myPlayer.SelectedWeaponSkin;
                }
                if (refreshAvatar || lastSelectedAvatarSkin != myPlayer.SelectedAvatarSkin)
                {
                    lastSelectedAvatarSkin = myPlayer.SelectedAvatarSkin;
                }
                
				// If either perk slot changed, both are reloaded together. This reads Ops[0] and
				// Ops[1], so Ops must hold at least two entries.
				if(lastSelectedOp1 != myPlayer.Ops[0] || lastSelectedOp2 != myPlayer.Ops[1])
				{
					lastSelectedOp1 = myPlayer.Ops[0];
					lastSelectedOp2 = myPlayer.Ops[1];
					LoadOps();
				}
                
                if(null != techTreeDropDown)
                {
                    techTreeDropDown.SetActive(false);
                }
            }
                
            // The ready label follows Ready. The picking label shows only when the player is not
            // ready and empty slots are shown. Both labels must be assigned for either to change.
            if(null != textReady && null != textPicking)
            {
                textReady.gameObject.SetActive(myPlayer.Ready);
                textPicking.gameObject.SetActive(!myPlayer.Ready && showEmptySlots);
            }
        }
        else if(!OfflineManager.IsOfflineMode() && showEmptySlots)
        {
            // This branch runs only online with showEmptySlots on. Resetting every cache to -1
            // below means that, once a player arrives, each selection differs from its cache and
            // gets loaded.
            gameObject.SetActive(true);
            RefreshShipVisibility();
            RefreshWeaponVisibility();
            
            if(lastSelectedShip != -1)
            {
                lastSelectedShip = -1;
                DestroyShipThumbnails();
            }
            if(lastSelectedWeapon != -1)
            {
                lastSelectedWeapon = -1;
                DestroyWeaponThumbnails();
            }
            if(lastSelectedAvatar != -1)
            {
                lastSelectedAvatar = -1;
                DestroyAvatarThumbnails();
            }
            if(lastSelectedOp1 != -1 || lastSelectedOp2 != -1)
            {
                lastSelectedOp1 = lastSelectedOp2 = -1;
                DestroyOpsThumbnails();
            }

            // The account name becomes a connecting placeholder, and the other names are cleared.
            Utilities.UpdateTextOnParentAndChildren(textAccountName, "(Connecting...)", false);
            Utilities.UpdateTextOnParentAndChildren(textShipName, string.Empty, false);
            Utilities.UpdateTextOnParentAndChildren(textWeaponName, string.Empty, false);
            Utilities.UpdateTextOnParentAndChildren(textAvatarName, string.Empty, false);
            
            if(null != textReady && null != textPicking)
            {
                textReady.gameObject.SetActive(false);
                textPicking.gameObject.SetActive(false);
            }
            
            if(null != techTreeDropDown)
            {
                techTreeDropDown.SetActive(false);
            }
        }
        else
        {
            // An offline session, or an empty slot with showEmptySlots off, hides the whole panel.
            gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// This is called only from Start, so changing teamID later does not update these objects.
    /// </summary>
    private void HideEnemyInfoForBlindPick()
    {
        foreach(GameObject go in elementsToHideForEnemiesInBlindPick)
        {
            if(null != go)
            {
                go.SetActive(0 == teamID);
            }
        }
    }
    
    private void RefreshShipVisibility()
    {
        // The thumbnail is hidden while its cached index is negative and shown otherwise.
        if(null != shipWebThumbnail)
        {
            shipWebThumbnail.Hide(lastSelectedShip < 0);
        }
    }
    
    private void RefreshWeaponVisibility()
    {
        if(null != weaponWebThumbnail)
        {
            weaponWebThumbnail.Hide(lastSelectedWeapon < 0);
        }
    }

    private void RefreshOpsVisibility()
    {
        if(null != spell1Thumbnail)
        {
            spell1Thumbnail.Hide(lastSelectedOp1 < 0);
        }
        if(null != spell2Thumbnail)
        {
            spell2Thumbnail.Hide(lastSelectedOp2 < 0);
        }
    }
    
    private void DestroyShipThumbnails()
    {
        // Only hides the web image. LoadImage later replaces its content.
        if(null != shipWebThumbnail)
        {
            shipWebThumbnail.Hide(true);
        }
    }
    
    private void DestroyWeaponThumbnails()
    {
        if(null != weaponWebThumbnail)
        {
            weaponWebThumbnail.Hide(true);
        }
    }
    
    private void DestroyAvatarThumbnails()
    {
        // Unlike the ship and weapon slots, the avatar holder has its child objects destroyed.
        DestroyThumbnail(avatarThumbnailHolder);
    }
    
	private void DestroyOpsThumbnails()
	{
        if(null != spell1Thumbnail)
        {
            spell1Thumbnail.Hide(true);
        }
        if(null != spell2Thumbnail)
        {
            spell2Thumbnail.Hide(true);
        }
	}

    private void DestroyThumbnail(PackedSprite holder)
    {
        if(null != holder)
        {
            // Each child is unparented before Destroy, because Unity defers the actual destruction
            // to the end of the frame.
            foreach(Transform thumbnail in holder.transform)
            {
                thumbnail.transform.parent = null;
                Destroy(thumbnail.gameObject);
            }
        }
    }

    private void CreateThumbnail(PackedSprite holder, GameObject thumbnailPrefab)
    {
        GameObject go = Instantiate(thumbnailPrefab, holder.transform.position, holder.transform.rotation) as GameObject;
        if(null != go)
        {
            go.transform.parent = holder.transform;
            go.transform.localPosition = Vector3.zero;
            
            //propagate correct size to all assets, world should be 1:1 with local
            PackedSprite[] sprites = go.GetComponentsInChildren<PackedSprite>();
            foreach(PackedSprite sprite in sprites)
            {
                sprite.width = holder.width;
                sprite.height = holder.height;
                sprite.Anchor = holder.Anchor;
                sprite.CalcSize();

                // preserve Z depth
                Vector3 vec = Vector3.zero;
                vec.z = sprite.transform.localPosition.z;
                sprite.transform.localPosition = vec;
            }
            
            //delete all trails. We don't have parent particle emitter
            ParticleSystem[] particles = go.GetComponentsInChildren<ParticleSystem>();
            foreach(ParticleSystem particle in particles)
            {
                particle.transform.parent = null;
                Destroy(particle.gameObject);
            }
        }
    }
    
    private void LoadShip()
    {
        // The thumbnail is hidden first. shipInfo stays null when the index is negative or no
        // listener fills it, and the name is then cleared.
        DestroyShipThumbnails();
        PlayerShipListUI.SShipInfo shipInfo = null;
        if (lastSelectedShip >= 0) {
            Messenger<int, PlayerShipListUI.SShipInfo>.BroadcastToAllListeners(MsgKeys.GetShipInfoFromIndex, ref lastSelectedShip, ref shipInfo);
        }
        if(shipInfo != null)
        {
            Utilities.UpdateTextOnParentAndChildren(textShipName, shipInfo.option.Name, false);
            if(null != shipWebThumbnail)
            {
                // Starts loading the image from its URL. RefreshShipVisibility below then shows
                // the thumbnail, because the index is non-negative.
                shipWebThumbnail.LoadImage(shipInfo.option.ThumbnailUrl);
            }
        }
        else
        {
            Utilities.UpdateTextOnParentAndChildren(textShipName, string.Empty, false);
        }
        RefreshShipVisibility();
    }
    
    /// <summary>
    /// Same flow as LoadShip, but it uses the weapon broadcast key and the option's ImageUrl
    /// instead of ThumbnailUrl.
    /// </summary>
    private void LoadWeapon()
    {
        DestroyWeaponThumbnails();
        PlayerShipListUI.SShipInfo weaponInfo = null;
        if(lastSelectedWeapon >= 0)
        {
            Messenger<int, PlayerShipListUI.SShipInfo>.BroadcastToAllListeners(MsgKeys.GetWeaponInfoFromIndex, ref lastSelectedWeapon, ref weaponInfo);
        }
        if(weaponInfo != null)
        {
            Utilities.UpdateTextOnParentAndChildren(textWeaponName, weaponInfo.option.Name, false);
            if(null != weaponWebThumbnail)
            {
                weaponWebThumbnail.LoadImage(weaponInfo.option.ImageUrl);
            }
        }
        else
        {
            Utilities.UpdateTextOnParentAndChildren(textWeaponName, string.Empty, false);
        }
        RefreshWeaponVisibility();
    }
    
    /// <summary>
    /// Sets only the avatar name. After the holder's children are destroyed, no avatar thumbnail is
    /// created.
    /// </summary>
    private void LoadAvatar()
    {
        DestroyAvatarThumbnails();
        PlayerShipListUI.SShipInfo avatarInfo = null;
        if (lastSelectedAvatar >= 0) {
            Messenger<int, PlayerShipListUI.SShipInfo>.BroadcastToAllListeners(MsgKeys.GetAvatarInfoFromIndex, ref lastSelectedAvatar, ref avatarInfo);
        }
        if (avatarInfo != null) {
            Utilities.UpdateTextOnParentAndChildren(textAvatarName, avatarInfo.option.Name, false);
        }
        else {
            Utilities.UpdateTextOnParentAndChildren(textAvatarName, string.Empty, false);
        }
    }

	private void LoadOps()
	{
		DestroyOpsThumbnails();
		// Unlike the other Load methods, both perk broadcasts are sent even when an index is -1.
		Messenger<int, PerkListUI.SPerkInfo>.BroadcastToAllListeners("GetPerkInfoFromIndex", ref lastSelectedOp1, ref opPrefab1);
		Messenger<int, PerkListUI.SPerkInfo>.BroadcastToAllListeners("GetPerkInfoFromIndex", ref lastSelectedOp2, ref opPrefab2);
		// A slot loads an image only when its thumbnail, info, option and a non-empty URL are all
		// present.
		if(null != spell1Thumbnail && opPrefab1 != null && opPrefab1.option != null && !string.IsNullOrEmpty(opPrefab1.option.ImageUrl) )
		{
			spell1Thumbnail.LoadImage(opPrefab1.option.ImageUrl);
		}
		if(null != spell2Thumbnail && opPrefab2 != null && opPrefab2.option != null && !string.IsNullOrEmpty(opPrefab2.option.ImageUrl) )
		{
			spell2Thumbnail.LoadImage(opPrefab2.option.ImageUrl);
		}
		// A slot with a non-negative index is shown even if no image was loaded for it.
		RefreshOpsVisibility();
	}
}
