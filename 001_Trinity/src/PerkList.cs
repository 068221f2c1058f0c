using UnityEngine;


/* Does not contain ranking info - see PerkListUI for ranking info on the perks. */
// An array of Loadout objects with a HomePerk for the NetherGate.
public class PerkList : MonoBehaviour
{
	public Loadout[] m_Perks;
	public Loadout m_HomePerk = null;

	void OnEnable()
	{
		Messenger<int>.AddListener( gameObject, "GetPerkCount", OnGetPerkCount );
		Messenger<int, Loadout>.AddListener( gameObject, "GetPerkFromIndex", OnGetPerkFromIndex );
	}
	
	void OnDisable()
	{
		Messenger<int>.RemoveListener( gameObject, "GetPerkCount", OnGetPerkCount );
		Messenger<int, Loadout>.RemoveListener( gameObject, "GetPerkFromIndex", OnGetPerkFromIndex );
	}
	
	/****** EVENT HANDLERS ******/
	/********** Responder **********/
	public void OnGetPerkCount ( ref int PerkCount ) 
	{
		// The count excludes m_HomePerk. Valid indices are 0 to Length-1, plus -1 for the home
		// perk.
		PerkCount = m_Perks.Length;
	}

	/********** Responder **********/
	public void OnGetPerkFromIndex ( ref int PerkIndex, ref Loadout NewLoadout ) 
	{
		NewLoadout = GetLoadoutByIndex( PerkIndex );
	}

	/****** PROTECTED MEMBER FUNCTIONS ******/
	protected Loadout GetLoadoutByIndex( int index ) 
	{
		// Record -1 is the Nether Gate
		if (index == -1)
		{
			return m_HomePerk;
		}
		else if (index >= 0 && m_Perks.Length > index) 
		{
			return m_Perks[index];
		}
		
		return null;
	}
}
