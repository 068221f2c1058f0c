/*
 * Inspector list pairing a default material with a mobile material, each entry named.
 */
using UnityEngine;

public class PlatformMaterials : MonoBehaviour
{
	[System.Serializable]
	public class MaterialSwap
	{
		public string name;
		public Material m_DefaultMaterial;
		public Material m_MobileMaterial;
	}

	
	public MaterialSwap[] m_Materials;
}
