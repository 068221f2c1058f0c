/*
 * Keeps the ship's equipped Loadout instances in a nine-entry slot array: four weapon slots (0-3),
 * three perk slots (4-6) and two boost slots (7-8). Each instance is parented to this object, and
 * messages for a slot index are routed to it. Awake equips the weapon prefabs and Start installs
 * the ship upgrade package. On spawn, OnRestoreStats adds perks, the home perk, tier loadouts and
 * boosts from a PlayerNode. Handlers registered in OnEnable fire, disable, upgrade and adjust
 * cooldowns by slot index, and the server pushes cooldown changes to other peers through the SCDR
 * RPC. m_PlayerNode comes from the SetPlayerNode message, must arrive before the methods that read
 * it, and receives perk cooldowns back in OnDestroy.
 */
using UnityEngine;
using System;

public class Hardpoints : uLink.MonoBehaviour
{
	/// <summary>
	/// Values 0-3 are used directly as indices into both m_LoadoutPrefabs and m_LoadoutGameObjects.
	/// </summary>
	public enum Slot
	{		
		Primary = 0,
		Secondary = 1,
		Special = 2,
		Ultimate = 3
	}

    [NonSerialized]
    public const int NumSlots = 4;

    public ShipUpgradePackage m_ShipUpgradePackagePrefab = null;
	
	/// <summary>
	/// Sized by the Slot count, so it has four entries; Awake instantiates entry i into slot i, and
	/// empty entries leave that slot empty.
	/// </summary>
	public Loadout[] m_LoadoutPrefabs = new Loadout[Enum.GetValues( typeof( Hardpoints.Slot ) ).Length];

    /// <summary>
    /// Threshold for OnHasCoolDownRemaining: a cooldown counts only when strictly greater than
    /// this, so exactly 0.5 seconds left does not count.
    /// </summary>
    public float m_MinimumCooldownForPotion = 0.5f;

    private PlayerNode m_PlayerNode = null;
    /// <summary>
    /// Set by EquipShipUpgrade; Start skips the initial install when it is already true, and
    /// UpgradeShipUpgradePackage passes its negation as the Initial flag.
    /// </summary>
    private bool m_AppliedUpgrade = false;


    /// <summary>
    /// Numbering continues after Slot so these values index m_LoadoutGameObjects directly; Third
    /// (6) is where AddHomeLoadout puts the home perk.
    /// </summary>
    public enum PerkSlot
    {
        First   = 4,
        Second  = 5,
        Third   = 6
    }

    /// <summary>
    /// Boost slots follow the perk slots as indices 7 and 8, the last two entries of
    /// m_LoadoutGameObjects.
    /// </summary>
    public enum BoostSlot
    {
        First = 7,
        Second = 8
    }

    /// <summary>
    /// Values 9 and 10 lie past the end of the nine-entry m_LoadoutGameObjects; they serve only as
    /// the hardpoint slot index given to tier loadouts.
    /// </summary>
    public enum TierSlot
    {
        Tier2 = 9,
        Tier3 = 10
    }

    /// <summary>
    /// Tier loadout prefabs: index 0 is used from ship tier 2 and index 1 from tier 3.
    /// </summary>
    public Loadout[] m_TierLoadouts = new Loadout[2];

    /// <summary>
    /// Instances created by EquipTierLoadout; they are outside m_LoadoutGameObjects, so the
    /// cooldown, visibility, material, cloak and firing loops never reach them.
    /// </summary>
    private Loadout[] m_ActiveTierLoadout = new Loadout[2];

    /// <summary>
    /// When loadouts are added, that aren't equiped at config, they go into a spare slot
    /// we don't have to keep track of these ourselves I don't think, but could prove useful to keep the arrays in line
    /// so I'm going to sortta embrace being redundant
    /// 0-3 = The Big 4 Mods
    /// 4-6 = The PerkSlots above
    /// 7-8 = BoostSlots 
    /// </summary>
    Loadout[] m_LoadoutGameObjects = new Loadout[Enum.GetValues(typeof(Hardpoints.Slot)).Length + Enum.GetValues(typeof(Hardpoints.PerkSlot)).Length + Enum.GetValues(typeof(Hardpoints.BoostSlot)).Length];

    /// <summary>
    /// This keeps track of if a loadout is disabled
    /// 0 is default
    /// 1+ mean its disabled
    /// </summary>
    short[] m_DisabledLoadouts = new short[Enum.GetValues(typeof(Hardpoints.Slot)).Length + Enum.GetValues(typeof(Hardpoints.PerkSlot)).Length + Enum.GetValues(typeof(Hardpoints.BoostSlot)).Length];
	
	/// <summary>
	/// IsStartingEquip is true for these initial weapons, unlike upgrades done by UpgradeLoadout.
	/// </summary>
	public virtual void Awake()
	{
		foreach ( int loadoutIndex in Enum.GetValues( typeof( Hardpoints.Slot ) ) )
		{
			// The length check lets the inspector array be shorter than four without throwing.
			if ( m_LoadoutPrefabs.Length > loadoutIndex && null != m_LoadoutPrefabs[ loadoutIndex ] )
			{
				Loadout loadoutInstanceGameObject = (Loadout)GameObject.Instantiate( m_LoadoutPrefabs[ loadoutIndex ] );
				EquipLoadout( loadoutIndex, ref loadoutInstanceGameObject, true );
			}
		}
	}
	
	/// <summary>
	/// Requires an upgrade package prefab; Initial is true because this is the first install.
	/// </summary>
	public virtual void Start()
	{	
		if ( null != m_ShipUpgradePackagePrefab && false == m_AppliedUpgrade )
		{
			EquipShipUpgrade( true );
		}
	}

    public void OnSetPlayerNode( ref PlayerNode Node )
    {
        m_PlayerNode = Node;
    }

    /// <summary>
    /// This being run on the server when a player is spawning. we use it to equip extra loadouts. 
    /// </summary>
    public void OnRestoreStats(ref PlayerNode Node)
    {
        // Perks fill only PerkSlot.First and Second, leaving Third for the home perk added after
        // them.
        if (null != Node)
        {
            // Equip the loadout
            PerkSlot slot = PerkSlot.First;
            // The slot advances with i even when a perk is skipped, so perk position i always maps
            // to slot 4+i. Example: m_Perks {5, -1, 7} puts perk 5 in slot 4, leaves slot 5 as it
            // was, and stops before perk 7 because the slot would reach Third.
            for (int i = 0; i < Node.m_Perks.Length && slot <= PerkSlot.Second; ++i, slot = (PerkSlot)((int)slot + 1))
            {
                PlayerNode.PerkData perk = Node.m_Perks[i];
                // An Index of -1 marks an empty perk entry.
                if (perk.Index != -1)
                {
                    AddPerkLoadout(perk.Index, slot);
                    // set cooldown...
                    if (null != m_LoadoutGameObjects[(int)slot])
                    {
                        // Restores the cooldown saved into the PlayerNode, the counterpart of what
                        // OnDestroy writes.
                        m_LoadoutGameObjects[(int)slot].SetCooldownRemaining(perk.CoolDown);
                    }
                }
            }

            // Equip the home loadout
            AddHomeLoadout();

            // if we have upgraded the node to a higher HP shipo that will level equip this
            EquipTierLoadout(Node.Metrics.ShipTier);

            // Same fixed position mapping as the perk loop: boost i goes to slot 7+i, at most two
            // boosts.
            BoostSlot boostSlot = BoostSlot.First;
            for (int i = 0; i < Node.m_Boosts.Length && boostSlot <= BoostSlot.Second; ++i, boostSlot = (BoostSlot)((int)boostSlot + 1))
            {
                PlayerNode.BoostData boost = Node.m_Boosts[i];
                if (boost.Index != -1)
                {
                    AddBoostLoadout(boost.Index, boostSlot);
                }
            }

            // Reads the field m_PlayerNode, not the Node argument, so SetPlayerNode must have been
            // received before RestoreStats.
            if(m_PlayerNode.m_IsMe)
                Messenger.BroadcastToAllListeners("UpdateUpgradeButtons");
        } 
    }
    /// <summary>
    /// This it the best shot we'll have at saving out the CDRs in when the player logs off. All this does is store what the cd is. 
    /// </summary>
    private void OnDestroy()
    {
        // Mirrors OnRestoreStats: perkindex 0 pairs with slot 4 and perkindex 1 with slot 5, so
        // the remaining cooldown is saved back into the same perk entry it was restored from.
        if (null != m_PlayerNode) // this would occur if the disconnect happened before a selectplayer
        {
            int perkindex = 0;
            for (int i = (int)PerkSlot.First; i <= (int)PerkSlot.Second; ++i, ++perkindex)
            {
                if (null != m_LoadoutGameObjects[i] && m_PlayerNode.m_Perks.Length > perkindex && null != m_PlayerNode.m_Perks[perkindex])
                {
                    m_PlayerNode.m_Perks[perkindex].CoolDown = m_LoadoutGameObjects[i].GetCooldownRemaining();
                }
            }
        }
    }


	public virtual void OnEnable()
	{
		// Listeners are scoped to this gameObject; OnDisable removes exactly the same set, so any
		// handler added here needs a matching removal there.
		Messenger<int, bool, bool>.AddListener( gameObject, "FireLoadoutTrigger", OnFireLoadoutTrigger );
		Messenger<bool>.AddListener( gameObject, "IsAnyLoadoutFiring", OnIsAnyLoadoutFiring );
		Messenger<Loadout>.AddListener( gameObject, "LoadoutFired", OnLoadoutFired );
        Messenger<PlayerNode>.AddListener( gameObject, "SetPlayerNode", OnSetPlayerNode );
        Messenger<PlayerNode>.AddListener( gameObject, "RestoreStats", OnRestoreStats );
        Messenger<int, float>.AddListener(gameObject, "SetCooldownRemaining", OnSetCooldownRemaining);
        Messenger<bool>.AddListener(gameObject, "ResetCooldowns", OnResetCooldowns);
        Messenger<float, bool>.AddListener(gameObject, "ReduceCooldowns", OnReduceCooldowns);
        Messenger<float>.AddListener(gameObject, "AddCooldownReduce", OnAddCooldownReduce);
        Messenger<float, int>.AddListener(gameObject, "AddSlotCooldownReduce", OnAddSlotCooldownReduce);
        Messenger<float>.AddListener(gameObject, "AddOpCooldownReduce", OnAddOpCooldownReduce);
		Messenger<float>.AddListener(gameObject, "AddEnergyCostReduce", OnAddEnergyCostReduce);
		Messenger<bool, int>.AddListener(gameObject, MsgKeys.DisableLoadout, OnDisableLoadout);
		Messenger<int>.AddListener(gameObject, "SetUserWeaponType", OnSetUserWeaponType);
        Messenger<bool>.AddListener(gameObject, "HasCooldownRemaining", OnHasCoolDownRemaining);
        Messenger.AddListener(gameObject, "Cloak", OnCloak);
    }

    public virtual void OnDisable()
	{
		Messenger<int, bool, bool>.RemoveListener( gameObject, "FireLoadoutTrigger", OnFireLoadoutTrigger );
		Messenger<bool>.RemoveListener( gameObject, "IsAnyLoadoutFiring", OnIsAnyLoadoutFiring );
		Messenger<Loadout>.RemoveListener( gameObject, "LoadoutFired", OnLoadoutFired );
		Messenger<PlayerNode>.RemoveListener( gameObject, "SetPlayerNode", OnSetPlayerNode );
        Messenger<PlayerNode>.RemoveListener( gameObject, "RestoreStats", OnRestoreStats );        
        Messenger<int, float>.RemoveListener(gameObject, "SetCooldownRemaining", OnSetCooldownRemaining);
        Messenger<bool>.RemoveListener(gameObject, "ResetCooldowns", OnResetCooldowns);
        Messenger<float, bool>.RemoveListener(gameObject, "ReduceCooldowns", OnReduceCooldowns);
        Messenger<float>.RemoveListener(gameObject, "AddCooldownReduce", OnAddCooldownReduce);
        Messenger<float, int>.RemoveListener(gameObject, "AddSlotCooldownReduce", OnAddSlotCooldownReduce);
        Messenger<float>.RemoveListener(gameObject, "AddOpCooldownReduce", OnAddOpCooldownReduce);
		Messenger<float>.RemoveListener(gameObject, "AddEnergyCostReduce", OnAddEnergyCostReduce);
		Messenger<bool, int>.RemoveListener(gameObject, MsgKeys.DisableLoadout, OnDisableLoadout);
		Messenger<int>.RemoveListener(gameObject, "SetUserWeaponType", OnSetUserWeaponType);
        Messenger<bool>.RemoveListener(gameObject, "HasCooldownRemaining", OnHasCoolDownRemaining);
        Messenger.RemoveListener(gameObject, "Cloak", OnCloak);
    }

	/// <summary>
	/// m_DisabledLoadouts is a counter: a true flag adds one and a false flag removes one. Example:
	/// two sources disable slot 2 (count 2) and one releases it (count 1), so the slot stays
	/// disabled until the other releases too.
	/// </summary>
	void OnDisableLoadout (ref bool enabled, ref int index)
	{
		// Indices past the nine slots, such as the tier slot values, are ignored.
		if(index >= m_DisabledLoadouts.Length) return;
		m_DisabledLoadouts[index] += (enabled) ? (short)1 : (short)-1;
		// Clamping stops an unmatched release from leaving a negative count that would absorb a
		// later disable.
		if(m_DisabledLoadouts[index] < 0) m_DisabledLoadouts[index] = 0; // this would occur if something else disables something unexpected.
		// Reset Loadouts that were firing
		if(m_DisabledLoadouts[index] > 0 && m_LoadoutGameObjects.Length > index && null != m_LoadoutGameObjects[index])
		{
			// While the slot stays disabled, a loadout that is currently firing is told to stop.
			Messenger.Broadcast(m_LoadoutGameObjects[index].gameObject, "CeaseFire", true);
		}
	}

    private void OnSetUserWeaponType( ref int Type )
    {
        // Find weapon with the specified index
        GameObject WeaponGO = null;
        // A listener fills WeaponGO with the weapon for this index; if nobody answers, it stays
        // null and nothing is equipped.
        Messenger<int, GameObject>.BroadcastToAllListeners( MsgKeys.GetWeaponFromIndex, ref Type, ref WeaponGO );
        if( null != WeaponGO )
        {
            Weapon WeaponComp = WeaponGO.GetComponent<Weapon>();
            if( null != WeaponComp )
            {
                // Equip the two weapons
                Loadout WeaponInstanceGameObject = (Loadout)GameObject.Instantiate( WeaponComp.m_Loadouts[0] );
                // The weapon's first two loadouts replace Special and Ultimate; EquipLoadout hands
                // each old occupant to the new one and destroys it.
                EquipLoadout( (int)Hardpoints.Slot.Special, ref WeaponInstanceGameObject, true );
                WeaponInstanceGameObject = (Loadout)GameObject.Instantiate( WeaponComp.m_Loadouts[1] );
                EquipLoadout( (int)Hardpoints.Slot.Ultimate, ref WeaponInstanceGameObject, true );
                if (null != m_PlayerNode && m_PlayerNode.m_IsMe)
                    Messenger.BroadcastToAllListeners("UpdateUpgradeButtons");
            }
        }
    }

    public void AddPerkLoadout( int PerkIndex, PerkSlot NewSlot )
    {
        Loadout PerkGO = null;
        // A listener fills PerkGO with the perk prefab; a null result equips nothing.
        Messenger<int, Loadout>.BroadcastToAllListeners( "GetPerkFromIndex", ref PerkIndex, ref PerkGO );
        if( null != PerkGO )
        {
            Loadout PerkInstanceGO = (Loadout)GameObject.Instantiate( PerkGO );
            // The bang cost is copied from the prefab onto the new instance.
            PerkInstanceGO.SetBangCost( PerkGO.GetBangCost() );
            EquipLoadout( (int)NewSlot, ref PerkInstanceGO, true );
        }
    }

    public void AddBoostLoadout( int BoostIndex, BoostSlot NewSlot )
    {
        Loadout BoostGO = null;
        Messenger<int, Loadout>.BroadcastToAllListeners( "GetBoostFromIndex", ref BoostIndex, ref BoostGO );
        if( null != BoostGO )
        {
            Loadout BoostInstanceGO = (Loadout)GameObject.Instantiate( BoostGO );
            EquipLoadout( (int)NewSlot, ref BoostInstanceGO, true );
        }
    }

    public void AddHomeLoadout()
    {
        Loadout HomeGO = null;
        // -1 is the ID for the home perk
        int iD = -1;
        // Looks up the home perk through the same perk lookup as AddPerkLoadout, using id -1.
        Messenger<int, Loadout>.BroadcastToAllListeners("GetPerkFromIndex", ref iD, ref HomeGO);
        if (null != HomeGO)
        {
            Loadout HomeInstanceGO = (Loadout)GameObject.Instantiate(HomeGO);
            HomeInstanceGO.SetBangCost(HomeGO.GetBangCost());
            // 6 is PerkSlot.Third.
            EquipLoadout(6, ref HomeInstanceGO, true);
        }
    }

    /// <summary>
    /// Out-of-range indices are ignored. An existing occupant is first passed to the new loadout's
    /// InstallUpgrade and then destroyed, so the new instance can take over what it needs from the
    /// one it replaces.
    /// </summary>
    public void EquipLoadout( int LoadoutSlotIndex, ref Loadout LoadoutToEquip, bool IsStartingEquip )
	{
		if( LoadoutSlotIndex >= 0 && LoadoutSlotIndex < m_LoadoutGameObjects.Length )
		{
			if( null != m_LoadoutGameObjects[LoadoutSlotIndex])
			{
				LoadoutToEquip.InstallUpgrade( m_LoadoutGameObjects[LoadoutSlotIndex], false );
				GameObject.Destroy( m_LoadoutGameObjects[LoadoutSlotIndex].gameObject );
			}

			// The slot now owns this instance; the next EquipLoadout for the slot destroys it.
			m_LoadoutGameObjects[LoadoutSlotIndex] = LoadoutToEquip;

			if( null != m_LoadoutGameObjects[LoadoutSlotIndex] ) // safety
			{
				// Setting transform.parent keeps the world position, so the prefab's local offset
				// and rotation are saved here and restored after parenting. This places the
				// loadout at its designed position on this ship.
				Vector3 OriginalPosition = m_LoadoutGameObjects[LoadoutSlotIndex].transform.localPosition;
				Quaternion OriginalRotation = m_LoadoutGameObjects[LoadoutSlotIndex].transform.localRotation;
			
				m_LoadoutGameObjects[LoadoutSlotIndex].transform.parent = gameObject.transform;
			
				m_LoadoutGameObjects[LoadoutSlotIndex].transform.localPosition = OriginalPosition;
				m_LoadoutGameObjects[LoadoutSlotIndex].transform.localRotation = OriginalRotation;
				
				m_LoadoutGameObjects[LoadoutSlotIndex].OnEquip( IsStartingEquip );
                m_LoadoutGameObjects[LoadoutSlotIndex].SetHardpointSlotIndex( LoadoutSlotIndex );
			}
		}
	}

    /// <summary>
    /// Equips every tier loadout up to the given tier. Example: tier 3 gives maxTierEquip 1, and
    /// the loop instantiates index 1 and then index 0; tier 2 instantiates only index 0.
    /// </summary>
    public void EquipTierLoadout(int shipTier)
    {
        if( 1 == shipTier )
        {
            // do nothing. Just come back, tier 1 you go nowhere! 
            return;
        }
        // when shipTier is > 1
        int maxTierEquip = shipTier - 2;
        
        for (int i = maxTierEquip; i >= 0; --i)
        {
            // The bound test uses maxTierEquip, not i, so a tier above 3 (maxTierEquip 2 with two
            // prefabs) equips nothing. Tier 0 or below makes maxTierEquip negative and the loop
            // does not run.
            if (maxTierEquip < m_TierLoadouts.Length && null != m_TierLoadouts[i])
            {
                m_ActiveTierLoadout[i] = (Loadout)GameObject.Instantiate(m_TierLoadouts[i]) as Loadout;
                m_ActiveTierLoadout[i].transform.parent = gameObject.transform;
                // Maps position i to the i-th TierSlot value: 0 becomes 9 and 1 becomes 10.
                int slotValue = (int)(TierSlot)Enum.GetValues(typeof(TierSlot)).GetValue(i);
                m_ActiveTierLoadout[i].SetHardpointSlotIndex(slotValue);
            }
        }
    }


	/// <summary>
	/// Returns true only when the slot holds a loadout that has a next upgrade prefab and the
	/// player's level meets it. Example: level 5 against m_MinUpgradeLevel 6 returns false and
	/// changes nothing. m_PlayerNode must be set before calling.
	/// </summary>
	public bool UpgradeLoadout( int LoadoutSlotIndex , bool SendNotification)
	{
		if( LoadoutSlotIndex >= 0 && LoadoutSlotIndex < m_LoadoutGameObjects.Length && null != m_LoadoutGameObjects[LoadoutSlotIndex] )
		{
			Loadout NextUpgrade = m_LoadoutGameObjects[LoadoutSlotIndex].GetNextUpgradePrefab();
			if( null != NextUpgrade )
			{
                if( m_PlayerNode.Metrics.Level >= NextUpgrade.m_MinUpgradeLevel )
                {
				    Loadout NewUpgradeInstanceGO = (Loadout)GameObject.Instantiate( NextUpgrade );
				    // False marks an upgrade rather than a starting equip.
				    EquipLoadout( LoadoutSlotIndex , ref NewUpgradeInstanceGO, false );

                    if( SendNotification )
				    {
					    Messenger<int>.Broadcast(gameObject, "LoadoutUpgraded", ref LoadoutSlotIndex );
                        if( m_PlayerNode.m_IsMe )
                        {
                            Messenger.BroadcastToAllListeners("UpdateUpgradeButtons");
                            if( TutorialManager.IsTutorialActive() )
                            {
                                Messenger.BroadcastToAllListeners("TutorialUpgradePointSpent");
                            }
                        }
                        // The achievement gets the new upgrade level and the weapon slot index.
                        SendUpgradeAchievementNotification(NextUpgrade.m_UpgradeLevel, LoadoutSlotIndex);
				    }
                    return true;
                }
			}
		}
		
		return false;
	}

	public void EquipShipUpgrade( bool Initial )
	{
		// Requires m_ShipUpgradePackagePrefab to be non-null.
		m_ShipUpgradePackagePrefab.InstallUpgrades( gameObject, Initial);
		m_AppliedUpgrade = true;
	}

    public bool UpgradeShipUpgradePackage( bool SendNotification )
    {
        if( null != m_ShipUpgradePackagePrefab && null != m_PlayerNode )
        {
            ShipUpgradePackage NextUpgrade = m_ShipUpgradePackagePrefab.GetNextUpgradePrefab();
            if( null != NextUpgrade )
            {
                // The field now holds the next package, so the following call moves one step
                // further along the chain.
                m_ShipUpgradePackagePrefab = NextUpgrade;
                // Initial is true only if no package has been installed yet.
                EquipShipUpgrade( !m_AppliedUpgrade );

                if( SendNotification )
                {
                    Messenger.Broadcast( gameObject, "ShipUpgraded" );
                    if( m_PlayerNode.m_IsMe )
                    {
                        Messenger.BroadcastToAllListeners("UpdateUpgradeButtons");
                        if( TutorialManager.IsTutorialActive() )
                        {
                            Messenger.BroadcastToAllListeners("TutorialUpgradePointSpent");
                        }
                    }
                    // Passes 4, the Slot count, as the index, placing the ship package just after
                    // the weapon slots.
                    SendUpgradeAchievementNotification(NextUpgrade.m_UpgradeLevel, Enum.GetValues(typeof(Hardpoints.Slot)).Length);
                }

                return true;
            }
        }
        return false;
    }

    public int GetLoadoutCount()
	{
		// Always nine, the slot capacity, whether or not the slots are filled.
		return m_LoadoutGameObjects.Length;
	}

	public Loadout GetLoadout( int LoadoutSlotIndex )
	{
		if( LoadoutSlotIndex >= 0 && LoadoutSlotIndex < m_LoadoutGameObjects.Length )
		{
			// May return null for an empty slot.
			return m_LoadoutGameObjects[LoadoutSlotIndex];
		}
		
		return null;
	}

	public Loadout GetPrefabLoadout( int LoadoutSlotIndex )
	{
		if( LoadoutSlotIndex >= 0 && LoadoutSlotIndex < m_LoadoutPrefabs.Length )
		{
			// Only indices 0-3 can return a prefab; perk and boost slots have no prefabs here.
			return m_LoadoutPrefabs[LoadoutSlotIndex];
		}
		
		return null;
	}

    public ShipUpgradePackage GetUpgradePackage()
    {
        return m_ShipUpgradePackagePrefab;
    }

    public void SendDecloakToAllHardpoints()
	{
		for ( int loadoutIndex = 0; loadoutIndex < m_LoadoutGameObjects.Length; ++loadoutIndex )
		{
			if( null != m_LoadoutGameObjects[loadoutIndex] )
			{
				// Every loadout gets the CHAIN decloak type; DontRequireReceiver lets loadouts
				// without an OnDecloak handler pass silently.
				LoadoutCloak.ECloakType CloakType = LoadoutCloak.ECloakType.CHAIN;
				m_LoadoutGameObjects[loadoutIndex].BroadcastMessage( "OnDecloak", CloakType, SendMessageOptions.DontRequireReceiver );
			}
		}
	}

    public void SetAllHardpointsVisible(bool Visible)
    {
        for (int loadoutIndex = 0; loadoutIndex < m_LoadoutGameObjects.Length; ++loadoutIndex)
        {
            // Slots that are empty or have no renderer are skipped.
            if (null != m_LoadoutGameObjects[loadoutIndex] && null != m_LoadoutGameObjects[loadoutIndex].renderer)
            {
                m_LoadoutGameObjects[loadoutIndex].renderer.enabled = Visible;
            }
        }
    }

    public void SetAllHardpointsMaterial(ref Material HPMaterial)
    {
        for (int loadoutIndex = 0; loadoutIndex < m_LoadoutGameObjects.Length; ++loadoutIndex)
        {
            if (null != m_LoadoutGameObjects[loadoutIndex] && null != m_LoadoutGameObjects[loadoutIndex].renderer)
            {
                m_LoadoutGameObjects[loadoutIndex].renderer.material = HPMaterial;
            }
        }
    }
	
	void OnLoadoutFired( ref Loadout LoadoutBeingFired )
	{
		// The fired loadout is matched by instance ID, first against slot occupants and then
		// against their child loadouts; the search stops at the first hit.
		int InstanceID = LoadoutBeingFired.gameObject.GetInstanceID();

		int LoadoutIndex = -1;
		bool InChildLoadout = false;
        bool OwnerIsPlayer = true;

        for (int Index = 0; Index < m_LoadoutGameObjects.Length; ++Index)
		{
			if( null != m_LoadoutGameObjects[Index] )
			{
				if( InstanceID == m_LoadoutGameObjects[Index].gameObject.GetInstanceID() )
				{
					LoadoutIndex = Index;
					break;
				}
				else if( m_LoadoutGameObjects[Index].IsChildLoadout( InstanceID ) )
				{
					InChildLoadout = true;
					break;
				}
			}
		}
		
		if( -1 != LoadoutIndex )
		{
			// Only a direct slot occupant is sent over the network, by slot index; OwnerIsPlayer
			// is always true here.
			Messenger<int, bool>.Broadcast( gameObject, "FireLoadoutOverNetwork", ref LoadoutIndex, ref OwnerIsPlayer );
		}
		else if ( false == InChildLoadout )
		{
			// A child loadout match is left alone; only an unmatched loadout is logged, together
			// with every occupied slot.
			Debug.Log( "Loadout not found in hardpoints (" + LoadoutBeingFired.name + ")" );
			//log all current hardpoints....
			for( int i=0; i < m_LoadoutGameObjects.Length; i++) 
			{
				if( null != m_LoadoutGameObjects[i] )
				{
					Debug.Log( "Printing " + i + ", " + m_LoadoutGameObjects[i] ) ;
				}
			}
		}
	}
	
	void OnFireLoadoutTrigger( ref int LoadoutSlotIndex, ref bool TriggeringOn, ref bool IgnoreFireCheck )
	{
		// Disabling blocks only turning a trigger on, so a release still reaches a disabled
		// loadout and it can stop firing.
		if ( TriggeringOn == true && m_DisabledLoadouts[ LoadoutSlotIndex ] > 0 )
		{
			return;
		}
		
		if( null != m_LoadoutGameObjects[LoadoutSlotIndex] )
		{
			// Each loadout is asked directly on its own GameObject.
			Messenger<bool, bool>.Broadcast( m_LoadoutGameObjects[LoadoutSlotIndex].gameObject, "FireLoadout", ref TriggeringOn, ref IgnoreFireCheck, true );
		}
		else
		{
			Debug.LogError( "Tried to fire a Loadout that does not exist:" + LoadoutSlotIndex + "," + gameObject.name );
		}
	}

	void OnIsAnyLoadoutFiring( ref bool IsFiring )
	{
		IsFiring = false;
		for( int loadoutIndex=0; loadoutIndex < m_LoadoutGameObjects.Length; ++loadoutIndex )
		{
			// Disabled slots are not asked, so a disabled loadout never counts as firing.
			if( m_DisabledLoadouts[ loadoutIndex ] <= 0 && null != m_LoadoutGameObjects[loadoutIndex] )
			{
				bool LoadoutFiring = false;
				Messenger<bool>.Broadcast( m_LoadoutGameObjects[loadoutIndex].gameObject, "IsLoadoutFiring", ref LoadoutFiring, true );
				if( true == LoadoutFiring )
				{
					IsFiring = true;
					break;
				}
			}
		}
	}

    /// <summary>
    /// Used to send an achievement message that we should upgrade... it's here because it relies on the Loadout arrays. It is a private function.
    /// </summary>
    private void SendUpgradeAchievementNotification( int LoadoutLevel, int LoadoutIndex )
    {
        // The achievement listener gets the slot index, the level and the whole slot array.
        Messenger<int, int, Loadout[]>.Broadcast(m_PlayerNode.Achievements.GetListener(gameObject), "AchieveUpgradeLoadout", ref LoadoutIndex, ref LoadoutLevel, ref m_LoadoutGameObjects);
    }

	void OnSetCooldownRemaining(ref int slot, ref float cooldown )
	{
		// Acts only when the value changes, which avoids sending an RPC for an unchanged cooldown.
		if( slot < m_LoadoutGameObjects.Length && null != m_LoadoutGameObjects[ slot ] && cooldown != m_LoadoutGameObjects[ slot ].GetCooldownRemaining() )
		{
			m_LoadoutGameObjects[ slot ].SetCooldownRemaining( cooldown );
            // Only the server or cell server sends the change to other peers; SCDR applies it
            // there.
            if ( uLink.Network.isServerOrCellServer && null != networkView )
            {
                NetworkManager.RPC( networkView, "SCDR", uLink.RPCMode.Others, slot, cooldown );
            }
		}
	}
	
	void OnResetCooldowns(ref bool includeOps)
	{
		// s is 4 without ops (weapon slots only) and 7 with them (adding the three perk slots);
		// boost slots 7-8 are never reset.
		int s = Enum.GetValues( typeof( Hardpoints.Slot ) ).Length;
		if(includeOps) s += Enum.GetValues( typeof( Hardpoints.PerkSlot ) ).Length;
		for( int i=0; i < m_LoadoutGameObjects.Length && i<s; ++i ) 
		{
			// Only running cooldowns are cleared and sent, so idle slots cause no network traffic.
			if( null != m_LoadoutGameObjects[ i ] && m_LoadoutGameObjects[ i ].GetCooldownRemaining() > 0f )
			{
				m_LoadoutGameObjects[ i ].SetCooldownRemaining( 0f );
                if( uLink.Network.isServerOrCellServer && null != networkView )
                {
                    NetworkManager.RPC( networkView, "SCDR", uLink.RPCMode.Others, i, 0f );
                }
			}
		}
	}

	void OnReduceCooldowns(ref float reduction, ref bool includeOps)
	{
		int s = Enum.GetValues( typeof( Hardpoints.Slot ) ).Length;
		if(includeOps) s += Enum.GetValues( typeof( Hardpoints.PerkSlot ) ).Length;
		for( int i=0; i < m_LoadoutGameObjects.Length && i<s; ++i ) 
		{
			if( null != m_LoadoutGameObjects[ i ] && m_LoadoutGameObjects[ i ].GetCooldownRemaining() > 0f )
			{
				// Clamped at zero. Example: 3 seconds left minus a reduction of 5 gives 0, not -2.
				float cd = Mathf.Max(0f, m_LoadoutGameObjects[ i ].GetCooldownRemaining() - reduction);
				m_LoadoutGameObjects[ i ].SetCooldownRemaining( cd );
                if( uLink.Network.isServerOrCellServer && null != networkView )
                {
                    NetworkManager.RPC( networkView, "SCDR", uLink.RPCMode.Others, i, cd );
                }
			}
		}
	}

    [RPC]
	void SCDR(int LoadoutSlotIndex, float CooldownRemaining )
	{
		// Runs only on a connected client; on the server, where the RPC originates, it does
		// nothing.
		if( false == uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected )
		{
			return;
		}
		
		if( LoadoutSlotIndex < m_LoadoutGameObjects.Length && null != m_LoadoutGameObjects[ LoadoutSlotIndex ] )
		{
			m_LoadoutGameObjects[ LoadoutSlotIndex ].SetCooldownRemaining( CooldownRemaining );
		}
	}
	
	void OnAddCooldownReduce(ref float reduction)
	{
		// Weapon slots 0 through 3, inclusive.
		ApplyCooldownReductionToLoadoutRange( 0, 3, reduction );
	}

	void OnAddSlotCooldownReduce(ref float reduction, ref int slot)
	{
        // A single slot as a one-element range; an index past the array is skipped.
        ApplyCooldownReductionToLoadoutRange(slot, slot, reduction);
	}

	void OnAddOpCooldownReduce(ref float reduction)
	{
		// Perk slots 4 and 5 only, so the home perk in slot 6 gets no reduction.
		ApplyCooldownReductionToLoadoutRange( 4, 5, reduction );
	}
	
	// Assumes first is smaller than last!!
	private void ApplyCooldownReductionToLoadoutRange( int first, int last, float reduction )
	{
		// Inclusive at both ends; when first is greater than last, the loop does nothing.
		for( int i=first; i <= last; ++i )
		{
			if( i < m_LoadoutGameObjects.Length && null != m_LoadoutGameObjects[i] )
			{
				m_LoadoutGameObjects[i].AddCooldownReduction( reduction );
			}
		}
	}
	
	void OnAddEnergyCostReduce(ref float reduction)
	{
		// Energy cost reduction applies only to the four weapon slots.
		for( int i=(int)Slot.Primary; i <= (int)Slot.Ultimate; ++i )
		{
			if( i < m_LoadoutGameObjects.Length && null != m_LoadoutGameObjects[i] )
			{
				m_LoadoutGameObjects[i].AddEnergyCostReduction( reduction );
			}
		}
	}

    private void OnHasCoolDownRemaining( ref bool hasCooldowns )
    {
        // Checks the weapon and perk slots (0-6); boosts are excluded.
        int s = Enum.GetValues(typeof(Hardpoints.Slot)).Length + Enum.GetValues(typeof(Hardpoints.PerkSlot)).Length;
        for (int i = 0; i < m_LoadoutGameObjects.Length && i < s; ++i)
        {
            if (null != m_LoadoutGameObjects[i] && m_LoadoutGameObjects[i].GetCooldownRemaining() > m_MinimumCooldownForPotion)
            {
                // Only ever sets true and never clears it, so the caller must pass false in.
                hasCooldowns = true;
                return;
            }
        }
    }

    void OnCloak()
    {
        // Every occupied slot is cloaked; the tier loadouts are not included.
        for (int Index = 0; Index < m_LoadoutGameObjects.Length; ++Index)
        {
            if (m_LoadoutGameObjects[Index] != null)
            {
                m_LoadoutGameObjects[Index].OnCloak();
            }
        }
    }
}
