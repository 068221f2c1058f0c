/*
 * Answers perk count and perk-by-index queries from a serialized array of perk entries. Each
 * entry's option is filled in from the API the first time that entry is requested.
 */
using UnityEngine;


// PerkList object, containing currently unused ranking information.
public class PerkListUI : MonoBehaviour
{
	public SPerkInfo[] m_PerkInfo;

	[System.Serializable]
	public class SPerkInfo
	{
		public int optionID;
		public QuavaVoAPIModels.Option option;
        public int minUpgradeLevel;
        public float cooldown;
        public float duration;
	}

	void OnEnable()
	{
		Messenger<int>.AddListener( gameObject, "GetPerkCount", OnGetPerkCount );
		Messenger<int, SPerkInfo>.AddListener( gameObject, "GetPerkInfoFromIndex", OnGetPerkFromIndex );
	}
	
	void OnDisable()
	{
		Messenger<int>.RemoveListener( gameObject, "GetPerkCount", OnGetPerkCount );
		Messenger<int, SPerkInfo>.RemoveListener( gameObject, "GetPerkInfoFromIndex", OnGetPerkFromIndex );
	}
	
	/****** EVENT HANDLERS ******/
	/********** Responder **********/
	public void OnGetPerkCount ( ref int PerkCount ) 
	{
		PerkCount = m_PerkInfo.Length;
	}

	/********** Responder **********/
	public void OnGetPerkFromIndex ( ref int PerkIndex, ref SPerkInfo Perk ) 
	{
		Perk = ByIndex(PerkIndex);
	}
	
	/****** PROTECTED MEMBER FUNCTIONS ******/
	protected SPerkInfo ByIndex( int index ) 
	{
		SPerkInfo info = null;
		if (index >= 0 && m_PerkInfo.Length > index) 
		{
			info = m_PerkInfo[index];
			// The looked-up option is written into the array's entry object, so later requests for
			// this index skip the lookup.
			if (info.option == null)
			{
				if (!QuavaVoAPIUtilities.GetOption(info.optionID, out info.option, QuavaVo.Localization.Locale.xx))
				{
					// Returns null when the index is outside the array or the option lookup fails.
					return null;
				}
			}
		}
		return info;
	}
}
