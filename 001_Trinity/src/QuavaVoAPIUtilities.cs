using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using QuavaVo.Localization;

/// <summary>
/// This class contains some utilities to help out with API management.
/// </summary>
/// 
// Keeping with other common naming convention, even though it's all stat methods.  I can make multiple files of these for using with other parts of the API
public static class QuavaVoAPIUtilities
{
	#region MEMBER VARIABLES
	#region EXTERNALLY VISIBLE
    /// <summary>
    /// Determines how a button treats invalids buttons
    /// </summary>
    public enum InvalidButtonBehavior
    {

        /// <summary>
        /// Hide the invalid buttons.
        /// </summary>
        Hide,

        
        /// <summary>
        /// Disable the invalid buttons.
        /// </summary>
        Disable,
    };
	#endregion EXTERNALLY VISIBLE

    #region INTERNAL MEMBERS
    /// <summary>
    /// Holds visual display sort order on a per-option type basis.
    /// </summary>
    private static Dictionary<string, int> s_TypeFilterSortOrder = new Dictionary<string, int>
    {
        {"skin", 1},
        {"base", 2},
        {"ship", 3}
    };

    /// <summary>
    /// Holds visual display sort order on a per-option subtype basis.
    /// </summary>
    private static Dictionary<string, int> s_SubTypeFilterSortOrder = new Dictionary<string, int>
	{
		{"stock", 1},
		{"upgraded", 2},
		{"rival", 3}
	};
    #endregion INTERNAL MEMBERS
	#endregion MEMBER VARIABLES
	
	#region GUI UTILITIES	
	/// <summary>
	/// Sets the alpha of a GameObject and all children to the specified value [0, 255]
	/// </summary>
	public static void SetControlAlpha(GameObject Control, int Alpha)
	{
		//nice input validation
		if(null != Control)
		{
			//ensure check
			Alpha = Mathf.Clamp(Alpha, 0, 255);
			
			//sprites
			SpriteRoot[] sprites = Control.GetComponentsInChildren<SpriteRoot>();
			foreach(SpriteRoot sprite in sprites)
			{
				Color c = sprite.Color;
				// Only alpha changes; RGB is kept from the current colour.
				c.a = ColorRGBAToScalar(Alpha);
				sprite.SetColor(c);
			}
			
			//text
			SpriteText[] texts = Control.GetComponentsInChildren<SpriteText>();
			foreach(SpriteText txt in texts)
			{
				Color c = txt.Color;
				c.a = ColorRGBAToScalar(Alpha);
				txt.SetColor(c);
			}
		}
	}
	
	/// <summary>
	/// Converts an RGBA value (0 - 255) to a scalar.
	/// </summary>
	public static float ColorRGBAToScalar(int RGBA)
	{
		// Out-of-range input is clamped first, so 300 gives 1 and -5 gives 0; 51 gives 0.2.
		return Mathf.Clamp(RGBA, 0, 255) / 255f;
	}
	
	/// <summary>
	/// Converts an scalar to RGBA (0 - 255).
	/// </summary>
	public static float ColorScalarToRGBA(float Scalar)
	{
		// The result is not rounded: 0.5 gives 127.5.
		return Mathf.Clamp(Scalar, 0f, 1f) * 255f;
	}
	
	/// <summary>
	/// Hides a hierarchy of controls.  Any autocontrol's collider will be disabled, and its configured sprites become hidden as well.
	/// </summary>
	public static void HideControl(GameObject Control, bool DoHide)
	{
		//nice input validation
		if(null != Control)
		{
			//process any relevant controls and their children
			AutoSpriteControlBase[] controls = Control.GetComponentsInChildren<AutoSpriteControlBase>();
			foreach(AutoSpriteControlBase ctrl in controls)
			{
				ctrl.Hide(DoHide);
			}
			
			//process rest of generic controls
			SpriteBase[] sprites = Control.GetComponentsInChildren<SpriteBase>();
			foreach(SpriteBase sprite in sprites)
			{
				sprite.Hide(DoHide);
			}
			
			SpriteText[] texts = Control.GetComponentsInChildren<SpriteText>();
			foreach(SpriteText text in texts)
			{
				text.Hide(DoHide);
			}
			
            // Hide should force display of text
			SetControlAlpha(Control, DoHide ? 0 : 255);

			//3D renderers
			Renderer[] renderers = Control.GetComponentsInChildren<Renderer>();
			// This runs after the sprite and text passes, so every renderer under Control ends up
			// enabled exactly when DoHide is false.
			foreach(Renderer rend in renderers)
			{
				rend.enabled = !DoHide;
			}
		}
	}
	#endregion GUI UTILITIES
	
	#region USER OPTIONS
	/// <summary>
	/// Saves the options.
	/// </summary>
	public static void SaveOptions()
	{
		// Saving is only a broadcast; nothing here waits for or confirms it.
		Messenger.BroadcastToAllListeners ("EndAPI:SaveUserOptions");
	}

	/// <summary>
	/// Deprecated. Use one of the other GetOption methods instead.
	/// 
	/// This method with the HasOption out parameter is used to get an option and user option, return the option, and also return whether the user has the x
	/// option or not. If the user option exists, HasOption will be true. If it doesn't exist, this method will return false
	/// and HasOption will return false.
	/// </summary>
	/// <returns><c>true</c>, if option was gotten, <c>false</c> otherwise.</returns>
	/// <param name="OptionID">Option I.</param>
	/// <param name="Option">Option.</param>
	/// <param name="HasOption">If set to <c>true</c> has option.</param>
	public static bool GetOption(int OptionID, out QuavaVoAPIModels.Option Option, out bool HasOption)
	{
		// HasOption stays false when the lookup fails and also when no listener answers the
		// HasOption query.
		HasOption = false;
		
		if (GetOption(OptionID, out Option, QuavaVo.Localization.Locale.xx)) 
		{
			int userId = -1;
			Messenger<int, int, bool>.BroadcastToAllListeners ("EndAPI:HasOption", ref OptionID, ref userId, ref HasOption);
			
			// True means the option exists, not that the user owns it; callers must also read
			// HasOption.
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// This method is used to get an option, localized for the specified locale when available
	/// </summary>
	/// <returns><c>true</c>, if option was gotten, <c>false</c> otherwise.</returns>
	/// <param name="OptionID">Option I.</param>
	/// <param name="Option">Option.</param>
	/// <param name="locale">Locale.</param>
	public static bool GetOption(int OptionID, out QuavaVoAPIModels.Option Option, Locale locale = Locale.xx) 
	{	
		Option = null;

		// -1 is the unset id, so no lookup is broadcast and the method returns false.
		if (OptionID != -1)
		{
			// Get Regular Option
			Messenger<int, QuavaVoAPIModels.Option>.BroadcastToAllListeners("EndAPI:GetOption", ref OptionID, ref Option);

			// Check to see if we need to switch Text to a localized option
			if(Option != null && QuavaVoAPI.m_OptionsLocal != null)
			{
				// The localized copy replaces the regular option only when both the locale and
				// this id are cached. Otherwise the regular option is returned.
				if(QuavaVoAPI.m_OptionsLocal.ContainsKey(locale) && QuavaVoAPI.m_OptionsLocal[locale].ContainsKey(OptionID))
				{
					// The cached localized option gets the regular option's UserValues on every
					// call, so user data comes from the latest lookup.
					QuavaVoAPIModels.Option localizedOption = QuavaVoAPI.m_OptionsLocal[locale][OptionID];
					
					// Make sure we have the latest option data!
					localizedOption.UserValues = Option.UserValues;
					
					Option = localizedOption;
				}
			}
		}

		return null != Option;
	}

	/// <summary>
	/// Returns all options of the specified type.
	/// </summary>
	/// <param name="type">The Option type.</param>
	public static QuavaVoAPIModels.Option[] GetOptionsByType(string type)
	{
		List<QuavaVoAPIModels.Option> retVal = new List<QuavaVoAPIModels.Option>();
		Dictionary<int, QuavaVoAPIModels.Option> options = null;
		Messenger<string, Dictionary<int, QuavaVoAPIModels.Option>>.BroadcastToAllListeners("EndAPI:GetOptionsByType", ref type, ref options);
		
		if(null != options)
		{
			retVal.AddRange(options.Values);
		}
		
		// Never null: with no listener or no matches this is an empty array. Order follows the
		// dictionary's enumeration.
		return retVal.ToArray();
	}
	
	/// <summary>
	/// Returns true if the option exists. This is different than GetHasOption because it only checks to see if the option exists
	/// not if the logged-in user has the option
	/// </summary>
	/// <returns><c>true</c>, if option exists was doesed, <c>false</c> otherwise.</returns>
	/// <param name="OptionID">Option I.</param>
	public static bool DoesOptionExist(int OptionID) 
	{	
		QuavaVoAPIModels.Option option = null;
	
		if (OptionID != -1) 
		{
			Messenger<int, QuavaVoAPIModels.Option>.BroadcastToAllListeners("EndAPI:GetOption", ref OptionID, ref option);
		}

		// Unlike GetOption, no localization is applied here; only existence matters.
		return null != option;
	}
	
	/// <summary>
	/// Returns true if the api has said that the user has the option specified.  Also, returns the 
	/// API option associated with the OptionID in the out parameter.
	/// </summary>
	public static bool GetHasOption(int OptionID, out QuavaVoAPIModels.Option Option)
	{
		bool hasOption = false;
		
		//get the option and user option
		if(GetOption(OptionID, out Option, out hasOption)
		   && (Option != null && hasOption)) //it's a valid api option and the user has it
		{
			return true;
		}
		
		// Option can still be set here when it exists but the user lacks it.
		return false;
	}

	
	/// <summary>
	/// Returns true if the api has said that the user has the option specified
	/// </summary>
	/// <returns><c>true</c>, if option was gotten, <c>false</c> otherwise.</returns>
	/// <param name="OptionID">Option I.</param>
	public static bool GetHasOption(int OptionID)
	{
		QuavaVoAPIModels.Option option = null;
		return GetHasOption(OptionID, out option);
	}
	
	/// <summary>
	/// Returns true if the user is able to use the specified option.
	///
	/// This method can optionally take in a string that is sent as a broadcast message and condition check
	/// </summary>
	/// <param name="OptionID">Option I.</param>
	/// <param name="ConditionCheckMessage">Condition check message.</param>
	/// <param name="Option">Out QuavaVoAPIModels.Option. This will be set if the user has the option.</param>
	public static bool GetCanUseOption(int OptionID, string ConditionCheckMessage, out QuavaVoAPIModels.Option Option)
	{
		//check to see if we have the option
		if(!GetHasOption(OptionID, out Option)) { return false; }
		
		//broadcast a message that will check for more conditions that block item usage
		if(ConditionCheckMessage != string.Empty)
		{
			bool canUseOption = false;
			// canUseOption starts false, so an answering listener must set it true. If no listener
			// handles the message, use is allowed.
			if(Messenger<bool>.BroadcastToAllListeners(ConditionCheckMessage, ref canUseOption))
			{
				if(!canUseOption) { return false; } //response handler received - check the condition
			}
		}
		
		//success !
		return true;
	}
	
	/// <summary>
	/// Returns true if the user is able to use the specified option.
	///
	/// This method can optionally take in a string that is sent as a broadcast message and condition check
	/// </summary>
	/// <returns><c>true</c>, if use option was gotten, <c>false</c> otherwise.</returns>
	/// <param name="OptionID">Option I.</param>
	/// <param name="ConditionCheckMessage">Condition check message.</param>
	public static bool GetCanUseOption(int OptionID, string ConditionCheckMessage)
	{
		QuavaVoAPIModels.Option option = null;
		return GetCanUseOption(OptionID, ConditionCheckMessage, out option);
	}
	
	/// <summary>
	/// Returns true if the user has unlocked the specified option
	/// </summary>
	/// <returns><c>true</c>, if option has been unlocked, <c>false</c> otherwise.</returns>
	/// <param name="OptionID">Option I.</param>
	public static bool GetOptionUnlocked(int OptionID)
	{
		bool ospUnlocked = false;
		
		//check for UserOptionAsset
		QuavaVoAPIModels.UserOption userOption = null;
		
		Messenger<int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("EndAPI:GetUserOption", ref OptionID, ref userOption);
		
		//valid
		if(null != userOption)
		{
			// A missing user option record reads as locked.
			ospUnlocked = userOption.Unlocked;
		}
		
		return ospUnlocked;
	}
	
	/// <summary>
	/// Returns how many of the specified option the user has
	/// </summary>
	/// <returns>The option count.</returns>
	/// <param name="OptionID">Option I.</param>
	public static int GetOptionCount(int OptionID)
	{
		int retVal = 0;
		
		//check for UserOptionAsset
		QuavaVoAPIModels.UserOption userOption = null;
		
		Messenger<int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("EndAPI:GetUserOption", ref OptionID, ref userOption);
		
		//valid
		if(null != userOption && userOption.Count > 0)
		{
			// A missing record and a count of zero or below both report 0.
			retVal = userOption.Count;
		}
		
		return retVal;
	}
	
	/// <summary>
	/// Returns how many of the specified option the other user has remotely (the local user for a negative AccountID)
	/// </summary>
	/// <param name="OptionID">Option I.</param>
	/// <param name="AccountID">Account ID</param>
	public static int GetOptionCount(long AccountID, int OptionID)
	{
		int retVal = 0;
		
		//check for UserOptionAsset
		QuavaVoAPIModels.UserOption userOption = null;
		
		// A negative AccountID reads the local user; zero and above query that account.
		if(AccountID < 0)
		{
			Messenger<int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("EndAPI:GetUserOption", ref OptionID, ref userOption);
		}
		else
		{
			Messenger<long, int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("EndAPI:GetSpecificUserOption", ref AccountID, ref OptionID, ref userOption);
		}
		
		//valid
		if(null != userOption && userOption.Count > 0)
		{
			retVal = userOption.Count;
		}
		
		return retVal;
	}
	
	/// <summary>
	/// Returns true if the other user has unlocked the specified option remotely
	/// </summary>
	/// <returns><c>true</c>, if option has been unlocked, <c>false</c> otherwise.</returns>
	/// <param name="AccountID">Account ID.</param>
	/// <param name="OptionID">Option I.</param>
	public static bool GetOptionUnlocked(long AccountID, int OptionID)
	{
		bool ospUnlocked = false;
		
		//check for UserOptionAsset
		QuavaVoAPIModels.UserOption userOption = null;
		
		if(AccountID < 0)
		{
			Messenger<int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("EndAPI:GetUserOption", ref OptionID, ref userOption);
		}
		else
		{
			Messenger<long, int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("EndAPI:GetSpecificUserOption", ref AccountID, ref OptionID, ref userOption);
		}
		
		//valid
		if(null != userOption)
		{
			ospUnlocked = userOption.Unlocked;
		}
		
		return ospUnlocked;
	}
	
	/// <summary>
	/// Increments the specified option's count
	/// </summary>
	/// <param name="OptionID">Option I.</param>
	/// <param name="Count">Count.</param>
	public static void IncrementOptionCount(int OptionID, int Count)
	{
		QuavaVoAPIModels.Option opt;
        // The option is read before the SetOption broadcasts and its count after them. The
        // announced count is whatever that object holds once all handlers have run.
        GetOption(OptionID, out opt);
		//compile and save count changes to main API
		for(int i = 0; i < Count; i++)
		{
			// One SetOption goes out per unit, so Count 3 sends three. A Count of zero or less
			// sends none, yet OptionCountIncremented still fires.
			string data = null;
			int id = 0; //this updates the count
			float progress = QuavaVoAPIModels.UserOption.s_ProgressPurchased;
			
			//save changes and update the userID
			Messenger<int, int, float, string>.BroadcastToAllListeners("EndAPI:SetOption", ref OptionID, ref id, ref progress, ref data);
		}

		int newCount = (opt != null && opt.UserValues != null) ? opt.UserValues.Count : GetOptionCount(OptionID);
		Messenger<int, int>.BroadcastToAllListeners("OptionCountIncremented", ref OptionID, ref newCount);
	}
	
	/// <summary>
	/// Increments the specified option's count by 1.
	/// </summary>
	/// <param name="OptionID">Option I.</param>
	public static void IncrementOptionCount(int OptionID)
	{
		QuavaVoAPIUtilities.IncrementOptionCount(OptionID, 1);
	}
	
	/// <summary>
	/// Decrements the specified option's count by 1.
	/// </summary>
	/// <param name="OptionID">Option I.</param>
	public static void DecrementOptionCount(int OptionID)
	{
        QuavaVoAPIModels.Option opt;
        GetOption(OptionID, out opt);
		//compile and save count changes to main API
		int id = 0; //this updates the count
		// Used progress marks one unit consumed, the counterpart of the purchased progress in
		// IncrementOptionCount.
		float progress = QuavaVoAPIModels.UserOption.s_ProgressUsed;
		string data = null;
			
		//save changes and update the userID
		Messenger<int, int, float, string>.BroadcastToAllListeners("EndAPI:SetOption", ref OptionID, ref id, ref progress, ref data);

		// As in IncrementOptionCount, the count is read from the option fetched before the
		// broadcast.
		int newCount = (opt != null && opt.UserValues != null) ? opt.UserValues.Count : GetOptionCount(OptionID);
        Messenger<int, int>.BroadcastToAllListeners("OptionCountDecremented", ref OptionID, ref newCount);
	}
	#endregion USER OPTIONS
	
	
	#region HASH TABLE UTILITIES
	/// <summary>
	/// Converts a Hashtable into a URL query string.
	/// </summary>
	public static string GetQueryString(Hashtable query)
	{
		string retVal = string.Empty;
		foreach(string key in query.Keys)
		{
			// Only values are escaped; keys go in as written. Pair order follows Hashtable
			// enumeration and is not fixed. For q = a&b this adds q=a%26b&.
			retVal += string.Format("{0}={1}&", key, WWW.EscapeURL(query[key].ToString()));
		}
		
		//remove trailing "&"
		if(retVal.Length > 0) { retVal = retVal.Remove(retVal.Length - 1, 1); }
		
		return retVal;
	}
	#endregion HASH TABLE UTILITIES
	
	
	#region MASTERY UTILITIES
	/// <summary>
	/// Gets a mastery Level, previous XP step amount, and next XP step amount from a raw XP.
	/// </summary>
	public static void GetMasteryInfo(int XP, out int Level, out int PrevXP, out int NextXP)
	{
		//defaults
		Level = PrevXP = NextXP = 0;
		
		//check for mastery ratings
		Dictionary<short, QuavaVoAPIModels.GameLevel> masteryLevels = null;
		Messenger<Dictionary<short, QuavaVoAPIModels.GameLevel>>.BroadcastToAllListeners ("EndAPI:GetMasteryLevels", ref masteryLevels);
		if(null != masteryLevels)
		{
			//deterimine prev XP amount and Level
			foreach(QuavaVoAPIModels.GameLevel masteryLevel in masteryLevels.Values)
			{
				// Keeps the highest level whose threshold is at or below XP, whatever the
				// dictionary order. With thresholds 1:0, 2:100, 3:250 and XP 180 this gives Level
				// 2 and PrevXP 100. XP below every threshold leaves Level and PrevXP at 0.
				if(masteryLevel.XP <= XP
				   && masteryLevel.Lvl >= Level)
				{
					//valid
					Level = masteryLevel.Lvl;
					PrevXP = masteryLevel.XP;
				}
			}
			
			//determine next XP amount
			QuavaVoAPIModels.GameLevel nextMasteryRating = null;
			// This lookup uses the dictionary key, while the loop used each entry's Lvl; the two
			// must agree. In the example NextXP is 250; at the top level nothing is found and
			// NextXP stays 0.
			if(masteryLevels.TryGetValue((short)(Level + 1), out nextMasteryRating))
			{
				//valid
				NextXP = nextMasteryRating.XP;
			}
		}
	}
	
	/// <summary>
	/// Gets the mastery info for a UserOption.
	/// </summary>
	public static void GetMasteryInfo(int OptionID, out int XP, out int Level, out int PrevXP, out int NextXP)
	{
		//defaults
		XP = Level = PrevXP = NextXP = 0;
		
		//check for UserMastery
		QuavaVoAPIModels.UserMastery userMastery = null;
		Messenger<int, QuavaVoAPIModels.UserMastery>.BroadcastToAllListeners ("EndAPI:GetUserMastery", ref OptionID, ref userMastery);
        if (null != userMastery)
		{
			XP = userMastery.XP;
			// With no mastery record, XP and all level values stay 0.
			QuavaVoAPIUtilities.GetMasteryInfo(userMastery.XP, out Level, out PrevXP, out NextXP);
		}
	}
	

    /// <summary>
    /// Returns 0 when the user has no mastery for the option.
    /// </summary>
    public static int GetMasteryLevel(int OptionID)
    {
        int xp, level, prevxp, nextxp;
        GetMasteryInfo(OptionID, out xp, out level, out prevxp, out nextxp);
        return level;
    }
    
    /// <summary>
	/// Gets the mastery Level, XP, prev and next XP levels of a specific option for a user online
	/// </summary>
	public static void GetMasteryInfo(long EndAccountID, int OptionID, out int XP, out int Level, out int PrevXP, out int NextXP)
	{
		//defaults
		Level = XP = PrevXP = NextXP = 0;
		
		//check for UserMastery
		QuavaVoAPIModels.UserMastery userMastery = null;
		Messenger<long, int, QuavaVoAPIModels.UserMastery>.BroadcastToAllListeners ("EndAPI:GetSpecificUserMastery", ref EndAccountID, ref OptionID, ref userMastery);
		if (null != userMastery)
		{
			XP = userMastery.XP;
			QuavaVoAPIUtilities.GetMasteryInfo(userMastery.XP, out Level, out PrevXP, out NextXP);
		}
	}

    public static int GetMasteryLevel(long EndAccountID, int OptionID)
    {
        int xp, level, prevxp, nextxp;
        GetMasteryInfo(EndAccountID, OptionID, out xp, out level, out prevxp, out nextxp);
        return level;
    }
 	#endregion MASTERY UTILITIES

    #region TIERED STUFF
    /// <summary>
    /// Gets the tier of a class type option, expecting it to have an OptionID with type "dragontier".
    /// </summary>
    public static int GetHighestTier(int OptionID)
    {
        QuavaVoAPIModels.UserOption shipOption = null;
        Messenger<int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("EndAPI:GetUserOption", ref OptionID, ref shipOption);

        int retVal = CalculateHighestTier(shipOption);

        return retVal;
    }
    public static int GetHighestTier(long EndAccountID, int OptionID)
    {
        QuavaVoAPIModels.UserOption shipOption = null;
        Messenger<long, int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("EndAPI:GetSpecificUserOption", ref EndAccountID, ref OptionID, ref shipOption);

        int retVal = CalculateHighestTier(shipOption);

        return retVal;
    }

    public static int CalculateHighestTier(QuavaVoAPIModels.UserOption shipOption)
    {
        // The tier floor is 1. A missing ship option, no children or no owned tier child all give
        // 1.
        int retVal = 1;

        if (shipOption != null)
        {
            //get all child types of "dragontier"
            Dictionary<int, QuavaVoAPIModels.Option> tierOptions = null;
            string optionType = "dragontier";
            Messenger<string, Dictionary<int, QuavaVoAPIModels.Option>>.BroadcastToAllListeners("EndAPI:GetOptionsByType", ref optionType, ref tierOptions);

            if (tierOptions != null && shipOption.Children != null)
            {

                foreach (QuavaVoAPIModels.UserOption child in shipOption.Children.Values)
                {
                    // Only children the user owns and that are dragontier options can raise the
                    // tier.
                    if (child.Count > 0 && tierOptions.ContainsKey(child.OptionID))
                    {
                        QuavaVoAPIModels.Option ro = null;
                        if (tierOptions.TryGetValue(child.OptionID, out ro))
                        {
                            string strTierExtra = ro.GetExtra("tier");
                            if (strTierExtra != null)
                            {
                                // The tier extra must be an integer string, or int.Parse throws.
                                int tierExtra = int.Parse(strTierExtra);
                                // Owned tiers 2 and 4 give 4.
                                if (tierExtra > retVal)
                                {
                                    retVal = tierExtra;
                                }
                            }
                        }
                    }
                }
            }

        }

        return retVal;
    }

    public static int GetTierFromOptionID(int tierOptionID)
    {
        QuavaVoAPIModels.Option tierOption;
        if (GetOption(tierOptionID, out tierOption))
        {
            return GetTierFromOption(tierOption);
        }
        // An option that can't be found reports tier 1.
        return 1;
    }

    public static int GetTierFromOption(QuavaVoAPIModels.Option tierOption)
    {
        if (tierOption != null)
        {
            // Precondition: the option carries an integer tier extra.
            return int.Parse(tierOption.GetExtra("tier"));
        }
        return 1;
    }

    public static int GetOptionIDFromTier(int tier)
    {
        //get all child types of "dragontier"
        string optionType = "dragontier";
        Dictionary<int, QuavaVoAPIModels.Option> tierOptions = null;
        Messenger<string, Dictionary<int, QuavaVoAPIModels.Option>>.BroadcastToAllListeners("EndAPI:GetOptionsByType", ref optionType, ref tierOptions);
        if (tierOptions != null)
        {
            foreach (QuavaVoAPIModels.Option opt in tierOptions.Values)
            {
                string tierExtra = opt.GetExtra("tier");
                // Options with a missing or empty tier extra are skipped. The first match in
                // enumeration order wins.
                if (!string.IsNullOrEmpty(tierExtra) && int.Parse(tierExtra) == tier)
                {
                    return opt.OptionID;
                }
            }
        }

        // -1 is the unset id, so passing it back to GetOption finds nothing.
        return -1;
    }

    public static string GetTieredName(int shipOptionID, int tier, Locale locale = Locale.xx)
    {
        string retVal = string.Empty;

        QuavaVoAPIModels.Option option = null;
        if (GetOption(shipOptionID, out option, locale))
        {
            // Tier 3 appends " III" to the option name. An unknown option gives an empty string.
            retVal = option.Name + " " + Utilities.ToRoman(tier);
        }
        return retVal;
    }

    public static bool HasAnyTier(int shipOptionID)
    {
        //check to see if we have any battlecasts that include the tier
        QuavaVoAPIModels.UserOption shipOption = null;
        Messenger<int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("EndAPI:GetUserOption", ref shipOptionID, ref shipOption);

        return HasAnyTier(shipOption);
    }

    public static bool HasAnyTier(long endAccountID, int shipOptionID)
    {
        //check to see if we have any battlecasts that include the tier
        QuavaVoAPIModels.UserOption shipOption = null;
        Messenger<long, int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("EndAPI:GetSpecificUserOption", ref endAccountID, ref shipOptionID, ref shipOption);

        return HasAnyTier(shipOption);
    }

    public static bool HasAnyTier(QuavaVoAPIModels.UserOption shipOption)
    {
        //check to see if we have any battlecasts that include the tier
        if (shipOption == null) { return false; }

        // Owning the ship itself counts. Otherwise any owned tier above 1 counts.
        if (shipOption.Count > 0)
        {
            return true;
        }

        int highestTier = CalculateHighestTier(shipOption);
        if (highestTier > 1)
        {
            return true;
        }

        return false;
    }
	#endregion
	
	
	#region APPOINTMENT UTILITIES
	/// <summary>
	/// Gets the time until any given appointment is finished.  If the appointment is not started, or the API is not initialized, this returns a zero time span
	/// </summary>
	public static System.TimeSpan GetTimeUntilAppointmentFinish(int appointmentID)
	{
		System.TimeSpan retVal = new System.TimeSpan(0);
		
		List<QuavaVoAPIModels.UserAppointment> appointments = null;
		Messenger<List<QuavaVoAPIModels.UserAppointment>, int>.BroadcastToAllListeners("EndAPI:GetUserAppointments", ref appointments, ref appointmentID);
        if(null != appointments && appointments.Count > 0)
		{
            // Only the first appointment returned is used.
            QuavaVoAPIModels.UserAppointment app = appointments[0];
            DateTime utcNow = DateTime.UtcNow;
            // A finish time already past yields zero, never a negative span.
            if (app.FinishTime > utcNow)
			{
				retVal = app.FinishTime - utcNow;
			}
		}
		
		return retVal;
	}
	#endregion
	
	
	#region LOCKOUT UTILITIES
	/// <summary>
	/// Get whether the specified user is restricted from posting streams about certain options.
	/// </summary>
	public static bool GetCanPostStream(long EndAccountID, int OptionID)
	{
		QuavaVoAPIModels.UserStreamLockouts lockoutOption = null;
		Messenger<long, QuavaVoAPIModels.UserStreamLockouts>.BroadcastToAllListeners("EndAPI:GetUserStreamLockouts", ref EndAccountID, ref lockoutOption);
		// No lockout record means posting is allowed.
		return (null == lockoutOption || !lockoutOption.Contains(OptionID));
	}
	#endregion LOCKOUT UTILITIES
	
	
	#region SOCIAL UTILITIES
    /// <summary>
    /// Replaces social tags in the specifeid messages.
    /// </summary>
    public static string ParseSocialTags(string str, Hashtable extras = null)
    {
        Dictionary<string, string> replacements;
        return ParseSocialTags(str, out replacements, extras);
    }

    /// <summary>
    /// Replaces social tags in the specifeid messages.
    /// </summary>
	public static string ParseSocialTags(string str, out Dictionary<string, string> replacements, Hashtable extras = null)
	{
        // Always a new dictionary, left empty when str is null or empty.
        replacements = new Dictionary<string,string>();

		if(string.IsNullOrEmpty(str)) { return string.Empty; }
		
		//replace any 'extra' values in the message
		if(null != extras)
		{
			foreach(string key in extras.Keys)
			{
				// Extras run first, so an extra keyed handle, rank or name overrides the user
				// values below. Its tag is then already gone when those checks run.
				if(str.Contains("{" + key + "}")) //don't do a string replace because of inefficiences - just a contains check
				{
					str = str.Replace("{" + key + "}", extras[key].ToString());
                    replacements.Add(key, extras[key].ToString());
				}
			}
		}
		
		QuavaVoAPIModels.UserRecord user = null;
		Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref user);
		// Without user info, {handle} and {rank} stay in the text.
		if(null != user)
		{
            if (str.Contains("{handle}"))
            {
                str = str.Replace("{handle}", user.Handle);
                replacements.Add("handle", user.Handle);
            }

            if (str.Contains("{rank}"))
            {
                str = str.Replace("{rank}", user.Lvl.ToString());
                replacements.Add("rank", user.Lvl.ToString());
            }
		}
		
		//check global for name
		if(str.Contains("{name}"))
        {
            // The name comes from JavaScriptCommunicator, not the API user record. With both parts
            // empty it becomes a single space.
            str = str.Replace("{name}", JavaScriptCommunicator.m_UserInfo.FirstName + " " + JavaScriptCommunicator.m_UserInfo.LastName);
            replacements.Add("name", JavaScriptCommunicator.m_UserInfo.FirstName + " " + JavaScriptCommunicator.m_UserInfo.LastName);
        }

        // Parsing could be done more efficiently in one pass with streams, but this is a nice method.
        str = System.Text.RegularExpressions.Regex.Replace(str, @"{gender:([^}]*)}", new System.Text.RegularExpressions.MatchEvaluator((System.Text.RegularExpressions.Match _match) => {
            // {gender:his|her|their} yields his for a sex starting with m or M, her for f or F,
            // and their otherwise.
            string[] options = _match.Groups[1].ToString().Split('|');
            // A gender tag without exactly three choices is left as written.
            string result = _match.ToString();
            // Do basic error checking - must have exactly three options.
            if (options.Length == 3)
            {
                string strSex = JavaScriptCommunicator.m_UserInfo.Sex;

                // This happens sometimes if we have a guest account that does not have information initialized.
                if (string.IsNullOrEmpty(strSex))
                {
                    // "?" falls through to the third choice.
                    strSex = "?";
                }

                switch (strSex.Substring(0, 1).ToLower())
                {
                    // Choose wisely...
                    case "m":
                        result = options[0];
                        break;
                    case "f":
                        result = options[1];
                        break;
                    default:
                        result = options[2];
                        break;
                }
            }
            return result;
        }));
		
		// Trim acts only on the whole result, not around each replaced tag.
		return str.Trim();
	}
	#endregion SOCIAL UTILITIES
	
	#region DISCIPLINE UTILITIES
    /// <summary>
    /// Returns whether a user is disciplined or not.
    /// </summary>
    public static bool GetUserDisciplined(long userID, QuavaVoAPIModels.UserDiscipline.Action action, out QuavaVoAPIModels.UserDiscipline discipline)
    {
        discipline = null;

        //get lockouts
        List<QuavaVoAPIModels.UserDiscipline> disciplines = null;
        Messenger<long, List<QuavaVoAPIModels.UserDiscipline>>.BroadcastToAllListeners("EndAPI:GetUserDisciplines", ref userID, ref disciplines);

        //valid
        if (null != disciplines && disciplines.Count > 0)
        {
            //find any matching discipline that expires last
            foreach (QuavaVoAPIModels.UserDiscipline disc in disciplines)
            {
                // Only unexpired entries of the requested action count, and of those the one
                // ending last is returned. The action is compared as a byte, so Action values must
                // fit one.
                if (disc.DisciplineAction == (byte)action && disc.DisciplineEndDate > DateTime.UtcNow)
                {
                    //valid - check against last added
                    if (discipline == null || disc.DisciplineEndDate > discipline.DisciplineEndDate)
                    {
                        discipline = disc;
                    }
                }
            }
        }

        return null != discipline;
    }
	#endregion DISCIPLINE UTILITIES
	
	#region TIMEZONE UTILITIES
	/// <summary>
	/// Determines whether a user can play the daily mini-game.
	/// </summary>
	public static bool CanUserPlayDailyMinigame(QuavaVoAPIModels.UserRecord userInfo)
	{
		if(userInfo.LastDailyPlay.HasValue == false)
		{
			// A user who has never played may always play.
			return true;
		}
		
		// Both times are shifted by the offset in minutes, so days are counted in the user's local
		// time. With offset 300, 03:00 UTC counts as 22:00 of the previous day.
		int currentDay = Utilities.GetTimeSinceCentury(System.DateTime.UtcNow.AddMinutes(-userInfo.TimezoneOffset)).Days;
		int lastPlayDay = Utilities.GetTimeSinceCentury(((DateTime)userInfo.LastDailyPlay).AddMinutes(-userInfo.TimezoneOffset)).Days;
	
		// Strictly greater: a second play on the same local day is refused, while one just after
		// local midnight is allowed.
		bool result = currentDay > lastPlayDay;
		
		return result;
	}
	#endregion TIMEZONE UTILITIES
	
	#region GUEST UTILITIES
	public static QuavaVoAPIModels.UserRecord GetCurrentUser()
	{
		QuavaVoAPIModels.UserRecord me = null;
		Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners ("EndAPI:GetUserInfo", ref me);
		return me;
	}
	
	/// <summary>
	/// Determines whether the current user is anonymous (i.e. not logged in)
	/// </summary>
	public static bool IsUserAnonymous()
	{
		// -999 is the account id for an anonymous user.
		QuavaVoAPIModels.UserRecord me = GetCurrentUser();
		return (null == me || me.EndAccountID == -999);
	}
	#endregion
	
	#region OPENGRAPH
	/// <summary>
	/// Gets the open graph product URL.
	/// </summary>
	public static string GetOpenGraphProductUrl(string id)
	{
		// No separator is added after m_Url, so it must end with '/'. The platform name is
		// lowercased.
		return string.Format("{0}opengraph/product/{1}/{2}/{3}", QuavaVoAPI.m_Url, 
									PlatformExtraInfo.GetPlatform(true).ToString().ToLower(),
									QuavaVoAPI.m_GameInfo.GameID, id);
	}
	#endregion OPENGRAPH
	
	#region API OPTION CONVIENIENCE FUNCTIONS
	public static QuavaVoAPIModels.Option GetActOption(int ActNum)
	{
		string optionType = "act";
		Dictionary<int, QuavaVoAPIModels.Option> actOptions = null;
		
		Messenger<string, Dictionary<int, QuavaVoAPIModels.Option>>.BroadcastToAllListeners("EndAPI:GetOptionsByType", ref optionType, ref actOptions);
	
		if(null != actOptions)
		{	
			// Act extras are compared as strings, so "01" does not match act 1. The first matching
			// option wins.
			string actNum = ActNum.ToString();
			foreach(QuavaVoAPIModels.Option op in actOptions.Values)
			{
				if(op.GetExtra("act") == actNum)
				{
					//valid 
					return op;
				}
			}
		}
		
		return null;
	}
	
	public static QuavaVoAPIModels.Option GetStageOption(int ActNum, int StageNum)
	{
		QuavaVoAPIModels.Option actOption = GetActOption(ActNum);
		
		if(null != actOption)
		{
            if (actOption.Children != null)
            {
                foreach (QuavaVoAPIModels.Option option in actOption.Children.Values)
                {
                    if (option.Type == "stage")
                    {
                        // Stages are also matched by string, and only among children typed stage.
                        if (option.GetExtra("stage") == StageNum.ToString())
                        {
                            return option;
                        }
                    }
                }
            }
		}
		
		return null;
	}
    public static int GetNumChallenges(int actIndex)
    {
        // Act 0 has one challenge and one difficulty; every other act has 5 and 3.
        if (actIndex == 0)
            return 1;
        return 5;
    }

    public static int GetNumDifficulties(int actIndex)
    {

        if (actIndex == 0)
            return 1;
        return 3;
    }

    public static bool IsActComplete(int actIndex)
    {
        bool healthyAct = true;
        QuavaVoAPIModels.Option actOption = GetActOption(actIndex);
        if (actOption == null) { healthyAct = false; }

        if (healthyAct && actOption.Children != null)
        {

            // Every stage child needs user data with a nonzero total, and a missing act is not
            // complete. An act with no stage children counts as complete.
            foreach (QuavaVoAPIModels.Option option in actOption.Children.Values)
            {
                if (option.Type.Equals("stage"))
                {
                    QuavaVoAPIModels.UserOption userOption = option.GetSiblingValues(option.OptionID);

                    if (userOption == null) { healthyAct = false; break; }

                    StageProgress stageProgress = userOption.DeserializeData<StageProgress>();

                    if (stageProgress == null || stageProgress.TotalCount() == 0)
                    {
                        healthyAct = false;
                        break;
                    }
                }
            }
        }

        return healthyAct;
    }
	#endregion API OPTION CONVIENIENCE FUNCTIONS

    #region SUBSCRIPTIONS
    /// <summary>
    /// Gets whether the user has a subscription for an option ID
    /// </summary>
    public static bool HasSubscription(int subscriptionOptionID)
    {
        QuavaVoAPIModels.UserOption subscriptionOption = null;
        Messenger<int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("EndAPI:GetUserOption", ref subscriptionOptionID, ref subscriptionOption);

        return HasSubscription(subscriptionOption);
    }

    /// <summary>
    /// Gets whether a user has a subscription for an option ID remotely
    /// </summary>
    public static bool HasSubscription(long endAccountID, int subscriptionOptionID)
    {
        QuavaVoAPIModels.UserOption subscriptionOption = null;
        Messenger<long, int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("EndAPI:GetSpecificUserOption", ref endAccountID, ref subscriptionOptionID, ref subscriptionOption);

        return HasSubscription(subscriptionOption);
    }

    /// <summary>
    /// Gets whether a user has an subscription expiring after this moment, based on a UserOption.
    /// </summary>
    public static bool HasSubscription(QuavaVoAPIModels.UserOption subscriptionOption)
    {
        // A subscription counts only if it is unlocked, carries data that deserializes and expires
        // in the future.
        if (subscriptionOption == null || !subscriptionOption.Unlocked) { return false; }

        QuavaVoAPIModels.SubscriptionData subData = QuavaVoAPIModels.SubscriptionData.Deserialize(subscriptionOption.Data, false);
        if (subData == null) { return false; }

        DateTime now = DateTime.UtcNow;
        // An expiry exactly at now counts as expired.
        if (subData.Expires > now) //valid - all checks before were quick
        {
            return true;
        }

        return false;
    }
    #endregion SUBSCRIPTIONS

    #region REWARD MULTIPLIERS

    /// <summary>
    /// Returns a reward multipliers object based on the specified OptionID.
    /// </summary>
    public static QuavaVoAPIModels.RewardMultipliers GetRewardMultipliers(int optionID)
    {
        // When the option is missing or has no reward extras, the constructor's values are
        // returned.
        QuavaVoAPIModels.RewardMultipliers multipliers = new QuavaVoAPIModels.RewardMultipliers();

        QuavaVoAPIModels.Option option;
        GetOption(optionID, out option);

        if (option != null)
        {
            // Order matters: reward sets both values, then xpreward and igcreward override their
            // own. Reward 2 with xpreward 3 gives XP 3 and IGC 2.
            if (option.HasExtra("reward")) // Older colloquially named option is still there for backwards compat
            {
                multipliers.XP = multipliers.IGC = float.Parse(option.GetExtra("reward"), System.Globalization.CultureInfo.InvariantCulture);
            }

            if (option.HasExtra("xpreward"))
            {
                multipliers.XP = float.Parse(option.GetExtra("xpreward"), System.Globalization.CultureInfo.InvariantCulture);
            }

            if (option.HasExtra("igcreward"))
            {
                multipliers.IGC = float.Parse(option.GetExtra("igcreward"), System.Globalization.CultureInfo.InvariantCulture);
            }

        }
        return multipliers;
    }

    #endregion

}
