/*
 * Keeps one persistent instance whose material array is read by 1-based tier; any later instance
 * destroys its own game object in Awake.
 */
using UnityEngine;

public class ArmorTierMaterialManager : MonoBehaviour
{
	protected static ArmorTierMaterialManager sm_This = null;

	public Material[] m_MaterialByTier;

	public static Material MaterialByTier(int tier)
	{
		// Tier 1 reads element 0; a tier below 1 or above the array length, or no live instance,
		// gives null.
		if(null != sm_This && tier <= sm_This.m_MaterialByTier.Length && tier >= 1)
		{
			return sm_This.m_MaterialByTier[tier - 1];
		}
		return null;
	}
	
	void Awake()
	{
		if(null == sm_This)
		{
			sm_This = this;
			DontDestroyOnLoad(gameObject);
		}
		else
		{
			DestroyImmediate(gameObject);
		}
	}
}
