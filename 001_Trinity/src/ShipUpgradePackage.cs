/*
 * One level of a ship upgrade, held on a prefab whose own Thruster, EnergyPool, ScrapPool and mesh
 * components carry the upgraded values. InstallUpgrades copies those values onto the matching
 * components of a ship, and m_NextUpgradePackagePrefab links to the next level. The same cached
 * components feed the tooltip text, so CheckComponentReferences must have run, directly or through
 * InstallUpgrades, before tooltip stats are read.
 */
using System;
using UnityEngine;

public class ShipUpgradePackage : MonoBehaviour
{
	public GameObject m_Icon;
	public UITooltip m_TooltipPrefab;
	public ShipUpgradePackage m_NextUpgradePackagePrefab;
	public BasicEffect m_EquipEffect;
	public int m_UpgradeLevel = 1;
	public int m_MaxUpgradeLevel = 3;
	protected Thruster m_MyThrusters;
	protected EnergyPool[] m_MyEnergyPools;
	protected EnergyPool m_MyHealthPool;
	protected EnergyPool m_MyManaPool;
	protected ScrapPool m_MyScrapPool;
	protected MeshRenderer m_MyMeshRenderer;
	protected MeshFilter m_MyMeshFilter;

	//Make sure all our components, which would allow upgradeability, are here
	public void CheckComponentReferences()
	{
		if(null == m_MyThrusters)
		{
			m_MyThrusters = GetComponent<Thruster>();
		}
		
		// Pools are refetched only when none are cached, and the health and mana references end up
		// on the last pool of each type.
		if(null == m_MyEnergyPools || 0 == m_MyEnergyPools.Length)
		{
			m_MyEnergyPools = GetComponents<EnergyPool>();
			foreach(EnergyPool pool in m_MyEnergyPools)
			{
				if(EnergyPool.Type.HEALTH == pool.m_EnergyType)
				{
					m_MyHealthPool = pool;
				}
				else if(EnergyPool.Type.MANA == pool.m_EnergyType)
				{
					m_MyManaPool = pool;
				}
			}
		}
		
		if(null == m_MyScrapPool)
		{
			m_MyScrapPool = GetComponent<ScrapPool>();
		}

		if(null == m_MyMeshRenderer)
		{
			m_MyMeshRenderer = GetComponent<MeshRenderer>();
		}

		if(null == m_MyMeshFilter)
		{
			m_MyMeshFilter = GetComponent<MeshFilter>();
		}
	}

	//How upgraded are we?
	public virtual int GetUpgradeLevel()
	{
		return m_UpgradeLevel;
	}
	
	public virtual bool CanBeUpgraded()
	{
		// For example, level 2 of 3 with a next prefab can be upgraded, but level 3, or a package
		// with no next prefab, cannot.
		return m_UpgradeLevel < m_MaxUpgradeLevel && null != m_NextUpgradePackagePrefab;
	}
	
	public virtual ShipUpgradePackage GetNextUpgradePrefab()
	{
		return m_NextUpgradePackagePrefab;
	}
	
	//Apply our upgrades to the given Ship
	public virtual void InstallUpgrades(GameObject ShipGameObject, bool Initial)
	{
		if(null != ShipGameObject)
		{
			CheckComponentReferences();
			
			Thruster thruster = ShipGameObject.GetComponent<Thruster>();
			if(null != thruster && null != m_MyThrusters)
			{
				thruster.InstallUpgrade(m_MyThrusters);
			}
			
			EnergyPool[] energyPools = ShipGameObject.GetComponents<EnergyPool>();
			if(0 < energyPools.Length && null != m_MyEnergyPools && 0 < m_MyEnergyPools.Length)
			{
				// Each ship pool takes the first package pool of the same type, and ship pools
				// with no match are left as they are.
				foreach(EnergyPool srcPool in energyPools)
				{
					foreach(EnergyPool dstPool in m_MyEnergyPools)
					{
						if(srcPool.m_EnergyType == dstPool.m_EnergyType)
						{
							// Only the energy pools receive the Initial flag.
							srcPool.InstallUpgrade(dstPool, Initial);
							break;
						}
					}
				}
			}
			
			ScrapPool scrapPool = ShipGameObject.GetComponent<ScrapPool>();
			if(null != scrapPool && null != m_MyScrapPool)
			{
				scrapPool.InstallUpgrade(m_MyScrapPool);
			}

			MeshRenderer mr = ShipGameObject.GetComponent<MeshRenderer>();
			if(null != mr && null != m_MyMeshRenderer)
			{
				mr.material = m_MyMeshRenderer.sharedMaterial;
				// Assigning the materials array after the single material replaces it, giving the
				// ship all of the package's shared materials.
				mr.materials = m_MyMeshRenderer.sharedMaterials;
			}

			MeshFilter mf = ShipGameObject.GetComponent<MeshFilter>();
			if(null != mf && null != m_MyMeshFilter)
			{
				mf.mesh = m_MyMeshFilter.sharedMesh;
			}
			
			bool isLocalPlayer = false;
			// The ship's own components answer through the ref flag, and the equip effect plays
			// only for the local player.
			Messenger<bool>.Broadcast(ShipGameObject, "GetIsLocalPlayer", ref isLocalPlayer);
			if(isLocalPlayer)
			{
				BasicEffect.PlayEffect(ShipGameObject, m_EquipEffect);
			}
		}
	}
	
	public virtual GameObject GetIconPrefab()
	{
		return m_Icon;
	}
	
	public virtual UITooltip GetTooltipPrefab()
	{
		return m_TooltipPrefab;
	}
	
	//Get some stat information in the form of a string
	public virtual string GetTooltipStatString(UITooltip.StatFields EnumIndex, int Level)
	{
		switch(EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats2: //Thruster speed
			return m_MyThrusters.m_MaxNormalSpeed.ToString("F0") + "/" + LocalizationManager.Translate("Tooltip_s");
		case UITooltip.StatFields.Text_Stats3: //Health regen
			if(null != m_MyHealthPool)
			{
				// The per-second rate is amount times 1/interval, so 5 every 0.5 seconds shows as
				// 10.
				return (m_MyHealthPool.m_RegenerationAmount * (1.0f/m_MyHealthPool.m_RegenerationInterval)).ToString("F0") + "/" + LocalizationManager.Translate("Tooltip_s");
			}
			else
			{
				return "---";
			}
		case UITooltip.StatFields.Text_Stats5: //Scrap range multiplier
			// F1 keeps one decimal, so a multiplier of 1.5 shows as x1.5.
			return "x" + m_MyScrapPool.m_LevelThresholdMultiplier.ToString("F1");
		case UITooltip.StatFields.Text_Stats6: //Afterburner overheat / restore
			// Shows the overheat level, then the restore energy level, rounded to whole numbers.
			return m_MyThrusters.m_AfterburnerOverheatEnergyLevel.ToString("F0") + "/" + m_MyThrusters.m_AfterburnerRestoredEnergyLevel.ToString("F0");
		case UITooltip.StatFields.Text_Stats7: //Mana regen
			if(null != m_MyManaPool)
			{
				return (m_MyManaPool.m_RegenerationAmount * (1.0f/m_MyManaPool.m_RegenerationInterval)).ToString("F0") + "/" + LocalizationManager.Translate("Tooltip_s");
			}
			else
			{
				return "---";
			}
		case UITooltip.StatFields.Text_StatsEnergy: //Shield stats
			// Level 1 or below adds no bonus: with Max 100 and 20 per level, level 3 shows 140 and
			// level 1 shows 100.
			int currentLevel = Mathf.Max(Level-1,0);
			return (null != m_MyHealthPool) ? (m_MyHealthPool.m_Max + currentLevel * m_MyHealthPool.m_BonusPerLevel).ToString("F0") : "---";
		case UITooltip.StatFields.Text_StatsMana: //Mana stats
			currentLevel = Mathf.Max(Level-1,0);
			return (null != m_MyManaPool) ? (m_MyManaPool.m_Max + currentLevel * m_MyManaPool.m_BonusPerLevel).ToString("F0") : "---";
		case UITooltip.StatFields.Text_StatsCargo: //Cargo capacity
			return m_MyScrapPool.m_Capacity.ToString("F0");
		}
		
		// Fields not handled above produce an empty string.
		return string.Empty;
	}
}
