/*
 * When collection succeeds, grants the main energy amount and each additional entry to the
 * collector through AlterEnergy broadcasts. Each grant includes any per-type boost the collector
 * reports. TestifFull counts the collector as full only when every listed energy type reports at
 * least 100 percent.
 */
using UnityEngine;

public class EnergyCollectable : Collectable {
	
	public float m_Worth;
	public EnergyPool.Type m_EnergyType;
	public AdditionalValues[] m_AdditionalEnergy;

	protected override bool Collect(GameObject Collector) {
		if(base.Collect(Collector)) {
			// Index -1 stands for the main m_Worth and m_EnergyType; 0 upward reads
			// m_AdditionalEnergy, so one loop handles all entries.
			for(int EnergyTypeCounter = -1; EnergyTypeCounter < m_AdditionalEnergy.Length; EnergyTypeCounter++) {
				float EnergyWorth = (EnergyTypeCounter == -1 ? m_Worth : m_AdditionalEnergy[EnergyTypeCounter].worth);
				EnergyPool.Type EnergyWorthType = (EnergyTypeCounter == -1 ? m_EnergyType : m_AdditionalEnergy[EnergyTypeCounter].type);

				// Stays 0 when no listener answers. Example: a worth of 10 with a boost of 2 gives
				// a delta of 12.
				float ExtraEnergy = 0.0f;
				Messenger<EnergyPool.Type, float>.Broadcast(Collector, "GetEnergyCollectableBoost", 
															ref EnergyWorthType, ref ExtraEnergy,
															true);

				EnergyPool.AlterEnergyParams AlterEnergyParams = new EnergyPool.AlterEnergyParams();
				AlterEnergyParams.EnergyType = EnergyWorthType;
				AlterEnergyParams.EnergyDelta = EnergyWorth + ExtraEnergy;
				AlterEnergyParams.Instigator = this.gameObject;
				AlterEnergyParams.DamageDisplay = string.Empty;
				AlterEnergyParams.ProjectileRef = null;
				AlterEnergyParams.Team = -1;
				AlterEnergyParams.IsAOE = false;
				AlterEnergyParams.Destroyed = false;

				Messenger<EnergyPool.AlterEnergyParams>.Broadcast(Collector, "AlterEnergy", ref AlterEnergyParams, true);
			}
			return true;
		}

		return false;
	}
		
	protected override bool TestifFull(GameObject Collector) {
		{
			int EnergyTypeCounter = -1;
			for(;EnergyTypeCounter < m_AdditionalEnergy.Length; EnergyTypeCounter++) {
				EnergyPool.Type EnergyWorthType = (EnergyTypeCounter == -1 ? m_EnergyType : m_AdditionalEnergy[EnergyTypeCounter].type);

				float CurrentPercent = 0.0f;
				Messenger<EnergyPool.Type, float>.Broadcast(Collector, "GetEnergyPercent", ref EnergyWorthType, ref CurrentPercent, true);
				// One type below full is enough to report the collector as not full.
				if(CurrentPercent < 1.0f) {
					return false;
				}
			}
		}
		
		return true;
	}

	[System.Serializable]
	public class AdditionalValues {
		public float worth;
		public EnergyPool.Type type;
	}

}
