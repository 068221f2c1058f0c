/*
 * Shows or hides this object's renderer by the ship tier given to SetUserShipTier and, when shown,
 * swaps in the material ArmorTierMaterialManager holds for that tier. Start reapplies the last
 * computed visibility, which is false until a tier has been set.
 */
using UnityEngine;

public class ArmorTierController : MonoBehaviour
{
	public int m_MinimumTierRequired = 2;
	
	protected bool m_ShouldBeVisible;
	protected Renderer m_MyRenderer;
	
	void Awake()
	{
		m_MyRenderer = renderer;
	}
	
	void Start()
	{
		SetVisible(m_ShouldBeVisible);
	}
	
	void SetUserShipTier(int Tier)
	{
		// The tier is reduced by one before comparing, so with the default minimum of 2, tier 3 is
		// the lowest visible tier.
		m_ShouldBeVisible = (Tier - 1) >= m_MinimumTierRequired;
		SetVisible(m_ShouldBeVisible);

		if(null != m_MyRenderer && m_ShouldBeVisible)
		{
			Material TierMaterial = ArmorTierMaterialManager.MaterialByTier(Tier);
			if(null != TierMaterial && m_MyRenderer.material != TierMaterial)
			{
				m_MyRenderer.material = TierMaterial;
			}
		}
	}
	
	void SetVisible(bool visible)
	{
		Renderer MyRenderer = renderer;
		if(null != MyRenderer)
		{
			if(MyRenderer.enabled != visible)
			{
				MyRenderer.enabled = visible;	
			}
		}
	}
}
