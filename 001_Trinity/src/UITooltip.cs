using UnityEngine;

/// <summary>
/// Tooltip base class.  Can be attached to an individual tooltip
/// which covers a game item, such as a hull, or an option (loadout or perk).
/// Specialized in sub classes for hulls, loadouts, and perks, respectively.
/// </summary>
public class UITooltip : MonoBehaviour
{
	/// <summary>
	/// User can set this level at init time.  The tooltip can thus reveal the
	/// properties of a level other than the one that is currently active in the 
	/// game item (hull, loadout, perk).  Meant to support on-boarding tutorial, in
	/// which we show preview of next level by setting this level to 1 more than the
	/// current player level.
	/// </summary>
	private int m_Level;
	
	/// <summary>
	/// string literals that are the names of game object children of the tooltip
	/// </summary>
    public static string[] sStatFieldStrings = new string[] {"Text_Stats1", "Text_Stats2", "Text_Stats3", "Text_Stats4", 
                                                                                            "Text_Stats5", "Text_Stats6", "Text_Stats7", "Text_StatsEnergy", "Text_StatsMana", 
                                                                                            "Text_StatsCooldown", "Text_StatsCargo", "Text_Name", "Text_Hotkey", "Text_Description", "Text_LevelReq", "Text_LevelReqNumber" };
	
	/// <summary>
	/// same as above, except for next level stat hiliting.
	/// </summary>
    public static string[] sStatFieldNextStrings = new string[] {"Text_StatsNext1", "Text_StatsNext2", "Text_StatsNext3", "Text_StatsNext4", 
                                                                                            "Text_StatsNext5", "Text_StatsNext6", "Text_StatsNext7", "Text_StatsEnergyNext", "Text_StatsManaNext", 
                                                                                            "Text_StatsCooldownNext", "Text_StatsCargoNext", "Text_Name", "Text_Hotkey", "Text_Description", "Text_LevelReq", "Text_LevelReqNumber" };
	
	/// <summary>
	/// color tint prefixes for the upgrade levels
	/// </summary>
	public static string[] sLevelColorStrings = new string[] 
	{ string.Empty, "[#00FF00]", "[#0066FF]", "[#E20BE2]" }; //empty, and then green, blue, and purple for level 1, 2, 3

	/// <summary>
	/// no level descriptor is added for perks, but we want the tint
	/// </summary>
	public static string sPerkColorString = "[#7C3B00]";
	
	/// <summary>
	/// not very generic, but there is only one spot where we advertise level requirements, so we'll put it 
	/// in here.
	/// </summary>
	public static string sLevelRequirementString = "Upgrade requires level";


    /// <summary>
    /// Only the hull overload of UpdateTooltipValues writes m_Level, so after showing only loadouts
    /// this still returns 0.
    /// </summary>
    public int GetLevel()
    {
        return m_Level;
    }

	/// <summary>
	/// populate this tooltip with data about a hull, at the specified level
	/// </summary>
	/// <param name="HullInstance">Hull package</param>
	/// <param name="Level">level for hull (not the level requirement for the upgrade)</param>
	public virtual void UpdateTooltipValues(ShipUpgradePackage HullInstance, int Level, int OptionID)
	{
		// Stored before the null check so that subclass stat lookups made during this fill read
		// this level through GetLevel().
		m_Level = Level;

		if(null != HullInstance)
		{
			Transform fieldTransform = null;
			SpriteText textObject = null;

			//make sure we have proper references
			HullInstance.CheckComponentReferences();
			
			//cache level stats strings to allow analysis
			string[] myStats = sStatFieldStrings;
			// Indexed by StatFields and kept so the next-level pass can compare each stat with the
			// current value.
			string[] myStrings = new string[myStats.Length];

			//prepare for localization entries
			QuavaVoAPIModels.Option option;
			
			// A negative OptionID skips the lookup, and a failed lookup also leaves option null,
			// which blanks the name field.
			if (OptionID < 0 || !QuavaVoAPIUtilities.GetOption(OptionID, out option, QuavaVo.Localization.Locale.xx))
			{
				option = null;
			}

			//display name at top of tooltip
			fieldTransform = transform.Find(myStats[(int)StatFields.Text_Name]);
			if (null != fieldTransform)
			{
				textObject = fieldTransform.gameObject.GetComponent<SpriteText>();
				if (option != null)
				{
					// m_UpgradeLevel indexes sLevelColorStrings, so it must be 0 to 3; level 0
					// gets no tint and level 2 gets "[#0066FF]".
					textObject.Text = sLevelColorStrings[(int)HullInstance.m_UpgradeLevel] + option.Name;
				}
				else
				{
					textObject.Text = string.Empty;
				}
			}

			//set basic stat values from prefab hull
			for(StatFields field = StatFields.Text_Stats1; field <= StatFields.Text_StatsCargo; field++)
			{
				// Only the eleven stat children (indices 0 through 10) are walked here; a child
				// missing from the prefab is skipped and leaves myStrings null at that index.
				fieldTransform = transform.Find(myStats[(int)field]);
				if(null != fieldTransform)
				{
					textObject = fieldTransform.gameObject.GetComponent<SpriteText>();
					
					myStrings[(int)field] = GetTooltipStatString(HullInstance, field);
					textObject.Text = myStrings[(int)field];
				}
			}
			
			// Both name arrays follow StatFields order, so the same index reaches the matching
			// "Next" child; the last five entries are shared by both arrays.
			myStats = sStatFieldNextStrings;
			string[] myNextStrings = new string[myStats.Length];
			
			// With no next-level prefab the next columns are blanked, so text from an earlier call
			// does not remain.
			if(null != HullInstance.m_NextUpgradePackagePrefab)
			{
				string nextOpenColor = string.Empty;
				string nextCloseColor = string.Empty;

				//prepare string delimiters for new stats
				nextOpenColor = sLevelColorStrings[(int)HullInstance.m_NextUpgradePackagePrefab.m_UpgradeLevel] + "(";
				nextCloseColor = ")";

				// The next-level prefab's references are checked before its stats are read, as was
				// done for the current hull.
				HullInstance.m_NextUpgradePackagePrefab.CheckComponentReferences();
				
				for(StatFields field = StatFields.Text_Stats1; field <= StatFields.Text_StatsCargo; field++)
				{
                    fieldTransform = transform.Find(myStats[(int)field]);
					if(null != fieldTransform)
					{
						textObject = fieldTransform.gameObject.GetComponent<SpriteText>();
						
						myNextStrings[(int)field] = GetTooltipStatString(HullInstance.m_NextUpgradePackagePrefab, field);
						//highlight any differences
						if(null != myNextStrings[(int)field] && myNextStrings[(int)field].Length > 0)
						{
							// Unchanged stats show nothing; a change is wrapped, e.g. current
							// "120" and next "150" at level 2 gives "[#0066FF](150)". Null or
							// empty next strings are written as they are.
							if(myNextStrings[(int)field].Equals(myStrings[(int)field]))
							{
								myNextStrings[(int)field] = string.Empty;
							}
							else
							{
								myNextStrings[(int)field] = nextOpenColor + myNextStrings[(int)field] + nextCloseColor;
							}
						}
						textObject.Text = myNextStrings[(int)field];
					}
				}
			}
			else
			{
				for(StatFields field = StatFields.Text_Stats1; field <= StatFields.Text_StatsCargo; field++)
				{
                    fieldTransform = transform.Find(myStats[(int)field]);
					if(null != fieldTransform)
					{
						textObject = fieldTransform.gameObject.GetComponent<SpriteText>();
						
						textObject.Text = string.Empty;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// populate this tooltip with data about a loadout or perk item
	/// </summary>
	/// <param name="LoadoutInstance"></param>
	public virtual void UpdateTooltipValues(Loadout LoadoutInstance, PlayerNode OwnerNode = null, int HardpointSlotIndex = -1)
	{
		if(null != LoadoutInstance)
		{
			Transform fieldTransform = null;
			SpriteText textObject = null;

			//cache level stats strings to allow analysis
			string[] myStats = sStatFieldStrings;
			string[] myStrings = new string[myStats.Length];
			
			//display name at top of tooltip
			fieldTransform = transform.Find(myStats[(int)StatFields.Text_Name]);
			if (null != fieldTransform)
			{
				textObject = fieldTransform.gameObject.GetComponent<SpriteText>();
				// Same tint lookup as for hulls, so the loadout's m_UpgradeLevel must also be 0 to
				// 3.
				textObject.Text = sLevelColorStrings[(int)LoadoutInstance.m_UpgradeLevel] + LoadoutInstance.m_DisplayName;
			}
			
			//set hotkey text for loadout
			fieldTransform = transform.Find(myStats[(int)StatFields.Text_Hotkey]);
			if(null != fieldTransform)
			{
				textObject = fieldTransform.gameObject.GetComponent<SpriteText>();
				textObject.Text = LoadoutInstance.GetHotkeyDisplayString(false, HardpointSlotIndex);
			}
			
			//set static description text for loadout
			fieldTransform = transform.Find(myStats[(int)StatFields.Text_Description]);
			if(null != fieldTransform)
			{
				textObject = fieldTransform.gameObject.GetComponent<SpriteText>();
				textObject.Text = LoadoutInstance.m_DisplayDescription;
            }
			
			//set basic stat values from loadout
			for(StatFields field = StatFields.Text_Stats1; field <= StatFields.Text_StatsCargo; field++)
			{
				fieldTransform = transform.Find(myStats[(int)field]);
				if(null != fieldTransform)
				{
					textObject = fieldTransform.gameObject.GetComponent<SpriteText>();
					
					myStrings[(int)field] = GetTooltipStatString(LoadoutInstance, field);
					textObject.Text = myStrings[(int)field];
				}
			}
			
			myStats = sStatFieldNextStrings;
			string[] myNextStrings = new string[myStats.Length];
			
			if(null != LoadoutInstance.m_NextLevelLoadoutPrefab)
			{
				string nextOpenColor = string.Empty;
				string nextCloseColor = string.Empty;
				
				//prepare string delimiters for new stats
				nextOpenColor = sLevelColorStrings[(int)LoadoutInstance.m_NextLevelLoadoutPrefab.m_UpgradeLevel] + "(";
				nextCloseColor = ")";

                for (StatFields field = StatFields.Text_Stats1; field <= StatFields.Text_StatsCargo; field++)
                {
                    fieldTransform = transform.Find(myStats[(int)field]);
					if(null != fieldTransform)
					{
						textObject = fieldTransform.gameObject.GetComponent<SpriteText>();
						
						myNextStrings[(int)field] = GetTooltipStatString(LoadoutInstance.m_NextLevelLoadoutPrefab, field);
						//highlight any differences
						if(null != myNextStrings[(int)field] && myNextStrings[(int)field].Length > 0)
						{
							if(myNextStrings[(int)field].Equals(myStrings[(int)field]))
							{
								myNextStrings[(int)field] = string.Empty;
							}
							else
							{
								myNextStrings[(int)field] = nextOpenColor + myNextStrings[(int)field] + nextCloseColor;
							}
						}
						textObject.Text = myNextStrings[(int)field];
					}
				}
				
				// -1 stands for an unknown level and is below any non-negative requirement, so the
				// requirement is shown when neither the owner nor a listener on the parent
				// supplies a level.
				int level = -1;
				if(null != OwnerNode)
				{
					level = OwnerNode.Metrics.Level;
				}
				else if(null != LoadoutInstance.transform.parent)
				{
					Messenger<int>.Broadcast(LoadoutInstance.transform.parent.gameObject, MsgKeys.GetPlayerLevel, ref level);
				}

				// The requirement appears only while the level is below the next prefab's minimum;
				// e.g. level 4 against a minimum of 5 shows "Upgrade requires level" and "5".
				if(level >= LoadoutInstance.m_NextLevelLoadoutPrefab.m_MinUpgradeLevel)
				{
					//currently fits our level requirement, so hide this section of the tooltip
					HideLevelRequirement(myStats);
				}
				else
				{
					//set level requirement field
					fieldTransform = transform.Find(myStats[(int)StatFields.Text_LevelReq]);
					if(null != fieldTransform)
					{
						textObject = fieldTransform.gameObject.GetComponent<SpriteText>();
						textObject.Text = sLevelRequirementString;
					}
					fieldTransform = transform.Find(myStats[(int)StatFields.Text_LevelReqNumber]);
					if(null != fieldTransform)
					{
						textObject = fieldTransform.gameObject.GetComponent<SpriteText>();
						textObject.Text = LoadoutInstance.m_NextLevelLoadoutPrefab.m_MinUpgradeLevel.ToString();
					}
				}
			}
			else
			{
				for(StatFields field = StatFields.Text_Stats1; field <= StatFields.Text_StatsCargo; field++)
				{
                    fieldTransform = transform.Find(myStats[(int)field]);
					if(null != fieldTransform)
					{
						textObject = fieldTransform.gameObject.GetComponent<SpriteText>();
						
						textObject.Text = string.Empty;
					}
				}

				// With no next level there is nothing to unlock, so the requirement text is
				// cleared.
				HideLevelRequirement(myStats);
			}
		}
	}
	

	public void UpdateTooltipName(string name, int loadoutUpgradeLevel)
	{
		Transform fieldTransform = transform.Find(sStatFieldStrings[(int)StatFields.Text_Name]);
		if(null != fieldTransform)
		{
			SpriteText textObject = fieldTransform.gameObject.GetComponent<SpriteText>();
			// loadoutUpgradeLevel indexes the colour table directly; a value outside 0 to 3 throws
			// IndexOutOfRangeException.
			textObject.Text = sLevelColorStrings[loadoutUpgradeLevel] + name;
		}
	}
	
	public void UpdateTooltipDescription(string description)
	{
		Transform fieldTransform = transform.Find(sStatFieldStrings[(int)StatFields.Text_Description]);
		if(null != fieldTransform)
		{
			SpriteText textObject = fieldTransform.gameObject.GetComponent<SpriteText>();
			textObject.Text = description;
		}
	}
	
	/// <summary>
	/// accepts ShipUpgradePackage subclasses.  Overridden by subclass UITooltip_Hull.
	/// the specialized subclass does not change level when the tooltip loses hover focus, so as
	/// to avoid flickering of displayed numbers.  This means the ownership for level seeking
	/// moves to this base class.  This instance has GetLevel() now to support that.
	/// </summary>
	/// <returns>null without a hull, otherwise the display string for the stat.</returns>
	/// <param name="HullInstance">Hull instance.</param>
	/// <param name="EnumIndex">Enumerates the stat we ask this hull for.</param>
	protected virtual string GetTooltipStatString(ShipUpgradePackage HullInstance, StatFields EnumIndex)
	{
		// Null means no item and empty means no stat; the highlight step only rewrites non-empty
		// results. The base returns empty, so stat fields stay blank unless a subclass overrides
		// this.
		if(null == HullInstance)
		{
			return null;
		}
		return string.Empty;
    }

    /// <summary>
    /// accepts Loadout subclasses.
    /// currently, the specialized tooltip subclasses handle this calculation
    /// </summary>
    /// <returns>null without a loadout, otherwise the display string for the stat.</returns>
    /// <param name="LoadoutInstance">Loadout/Perk instance.</param>
    /// <param name="EnumIndex">Enumerates the stat we ask this loadout for.</param>
    protected virtual string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if(null == LoadoutInstance)
		{
			return null;
		}
		return string.Empty;
	}

	/// <summary>
	/// Takes the name array because the level requirement entries are the same in both arrays;
	/// callers pass the "Next" array.
	/// </summary>
	protected virtual void HideLevelRequirement(string[] FieldNames)
	{
		Transform fieldTransform = null;
		SpriteText textObject = null;

		//set level requirement field
		fieldTransform = transform.Find(FieldNames[(int)StatFields.Text_LevelReq]);
		if(null != fieldTransform)
		{
			textObject = fieldTransform.gameObject.GetComponent<SpriteText>();
			textObject.Text = string.Empty;
		}
		fieldTransform = transform.Find(FieldNames[(int)StatFields.Text_LevelReqNumber]);
		if(null != fieldTransform)
		{
			textObject = fieldTransform.gameObject.GetComponent<SpriteText>();
			textObject.Text = string.Empty;
		}
	}
	
	/// <summary>
	/// Each value is an index into both name arrays, so order must match them, and the stat loops
	/// rely on Text_Stats1 to Text_StatsCargo being contiguous from 0 to 10.
	/// </summary>
	public enum StatFields
	{
		Text_Stats1 = 0,
		Text_Stats2,
		Text_Stats3,
		Text_Stats4,
		Text_Stats5,
		Text_Stats6,
		Text_Stats7,
		Text_StatsEnergy,
		Text_StatsMana,
		Text_StatsCooldown,
		Text_StatsCargo,
		Text_Name,
		Text_Hotkey,
		Text_Description,
		Text_LevelReq,
		Text_LevelReqNumber
	};

}
