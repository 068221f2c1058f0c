/*
 * A loadout that, when fired, plays m_EffectHeal, adds energy of m_EnergyHealType to its owner,
 * and then runs the base fire. The amount combines a fixed part and a share of the pool's maximum,
 * both scaled by the owner's heal increase. It is sent as an "AlterEnergy" message, followed by
 * "ConsumableFired".
 */
using System;
using UnityEngine;

public class LoadoutHeal : Loadout
{
    public BasicEffect m_EffectHeal;
    public EnergyPool.Type m_EnergyHealType;
    public float m_PercentageHeal;
    public float m_StaticHeal;
    public bool m_AllowFireWhenEnergyFull = true;
	public bool m_FullCheckForPotion = false;
	public float m_PotionFullCheckPercent = 0.9f;

    public override void DoActualFire()
    {
        PlayEffect(m_EffectHeal);
        Heal();
        base.DoActualFire();
    }

    protected void Heal()
    {
        if (null != m_Owner && null != m_EnergyPool)
        {
            float healIncreasePercent = 0.0f;
            // NOTE: This is a normal message that must be handled on the server.  The owner of this gameobject is the role, so
            // as long as we query on the owning object, we'll get the same on the client and server.
            Messenger<float>.Broadcast(m_Owner, "GetHealIncrease", ref healIncreasePercent, true);
            
            // With static 20, percentage 0.1, a maximum of 200 and a heal increase of 0.5, the two
            // parts give 30 + 30 = 60. Each part is clamped at zero, so neither can subtract
            // energy.
            float healAmount = Mathf.Max(0.0f, (m_StaticHeal + m_StaticHeal * healIncreasePercent));										// Static first
            float energyAmount = Mathf.Max(0.0f, (m_EnergyPool.GetMaxWithBonus() * (m_PercentageHeal + m_PercentageHeal * healIncreasePercent)));			// Percentage
            float totalAmount = healAmount + energyAmount;
			
			EnergyPool.AlterEnergyParams alterEnergyParams = new EnergyPool.AlterEnergyParams();
			alterEnergyParams.EnergyType = m_EnergyHealType;
			alterEnergyParams.EnergyDelta = totalAmount;
			alterEnergyParams.Instigator = null;
			alterEnergyParams.DamageDisplay = string.Empty;
			alterEnergyParams.ProjectileRef = null;
			alterEnergyParams.Team = -1;            
			alterEnergyParams.IsAOE = false;
			
			Messenger<EnergyPool.AlterEnergyParams>.Broadcast(m_Owner, "AlterEnergy", ref alterEnergyParams, true);
			Messenger<int>.BroadcastToAllListeners("ConsumableFired", ref m_HardpointSlotIndex);
        }
    }

    protected override bool CanFire()
    {
		if(!m_AllowFireWhenEnergyFull && IsEnergyFull())
		{
			return false;
		}

        return base.CanFire();
    }
	
	/// <summary>
	/// With no owner, the pool counts as full, which blocks firing when m_AllowFireWhenEnergyFull
	/// is off. With no responder, percentFull stays 0 and the pool is not full.
	/// </summary>
	bool IsEnergyFull()
	{
		if(null == m_Owner)
		{
			return true;
		}
		
		float percentFull = 0.0f;
		Messenger<EnergyPool.Type, float>.Broadcast(m_Owner, "GetEnergyPercent", ref m_EnergyHealType, ref percentFull, true);
		
		// The threshold is 1 unless m_FullCheckForPotion lowers it to m_PotionFullCheckPercent.
		// With 0.9, a pool at 0.95 already counts as full.
		float checkForFullPercent = 1.0f;
		
		//special case
		if(m_FullCheckForPotion)
		{
			checkForFullPercent = m_PotionFullCheckPercent;
		}
		
		if(percentFull < checkForFullPercent)
		{
			return false;
		}
		return true;
	}
}
