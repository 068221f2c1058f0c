/*
 * A status effect that changes a target's movement by broadcasting deltas: top speed, rotation,
 * rotation and thruster lock factors, AOE pulse frequency, and on/off flags for rotation,
 * thrusters and single loadouts. Apply sends each nonzero value or set flag. UnApply sends the
 * negated value or false, so listeners that sum adjustments return to where they were. Init may
 * flip the sign of the lock-rotation factor at random. CompareToOther checks the fields in a fixed
 * order and lets the first field pushing the same way in both effects decide.
 */
using UnityEngine;

/// <summary>
/// StatusEffectMovementAdjust is a status that adjust ones topspeed/maxrotation
/// </summary>
public class StatusEffectMovementAdjust : StatusEffect 
{
    public float  m_TopSpeedAdjust;
    public bool   m_DisableRotation;
	public float  m_RotateAdjust;
	public float   m_LockRotationFactor;
    public bool   m_DisableThrusters;
    public float  m_LockThrustersFactor;
    /// <summary>
    /// Indexed by loadout number; each true entry sends DisableLoadout with that index on Apply,
    /// and the matching re-enable on UnApply.
    /// </summary>
    public bool  [] m_DisableLoadouts;
    public float  m_AOEPulseFrequencyAdjust;

    // Indicate if the effect should be applied if the source is the same team as the target.
    public bool m_AllowApplyToFriendly = true;

    /// <summary>
    /// To determine CompareEffect, we first need to know the value.
    /// </summary>
    public override void Init() 
    {
        base.Init();

		if ( m_LockRotationFactor != 0f )
		{
			// Coin flip: below 0.5 keeps the configured sign, otherwise negates it, so 0.3 becomes
			// 0.3 or -0.3. A zero factor stays zero and is never broadcast.
			m_LockRotationFactor = Random.Range(0f,1f) < 0.5f ? m_LockRotationFactor : -m_LockRotationFactor;
		}
    }

    public override StatusEffect.CompareResult CompareToOther(StatusEffect OtherEffect)
    {
        // With no other effect, or when either effect stacks, the two always coexist instead of
        // competing.
        if (null == OtherEffect || OtherEffect.m_Stacks || this.m_Stacks)
        {
            return CompareResult.Add;
        }

        if ( OtherEffect is StatusEffectMovementAdjust )
        {
            StatusEffectMovementAdjust OtherAdjust = (StatusEffectMovementAdjust) OtherEffect;

            // only an issue for enemies in depot who dont know they are there
            if ((this.m_TopSpeedAdjust > 0f && OtherAdjust.m_TopSpeedAdjust > 0f) ||
                (this.m_TopSpeedAdjust < 0f && OtherAdjust.m_TopSpeedAdjust < 0f))
            {
                return CompareToOtherValues(OtherEffect, this.m_TopSpeedAdjust, OtherAdjust.m_TopSpeedAdjust);
            }

			if ( (this.m_LockRotationFactor > 0f && OtherAdjust.m_LockRotationFactor > 0f) ||
				 (this.m_LockRotationFactor < 0f && OtherAdjust.m_LockRotationFactor < 0f) )
			{
				return CompareToOtherValues(OtherEffect,this.m_LockRotationFactor,OtherAdjust.m_LockRotationFactor);
			}

            if ( (this.m_RotateAdjust > 0f && OtherAdjust.m_RotateAdjust > 0f) ||
                 (this.m_RotateAdjust < 0f && OtherAdjust.m_RotateAdjust < 0f) )
            {
                return CompareToOtherValues(OtherEffect,this.m_RotateAdjust,OtherAdjust.m_RotateAdjust);
            }

            if ( (this.m_LockThrustersFactor > 0f && OtherAdjust.m_LockThrustersFactor > 0f) ||
                 (this.m_LockThrustersFactor < 0f && OtherAdjust.m_LockThrustersFactor < 0f) )
            {
                return CompareToOtherValues(OtherEffect,this.m_LockThrustersFactor,OtherAdjust.m_LockThrustersFactor);
            }

            // The disable flags compete only when this effect disables something and both effects
            // have the same two flags. The remaining-timer comparison then decides.
            if ( this.m_DisableRotation || this.m_DisableThrusters )
            {
                if ( this.m_DisableRotation == OtherAdjust.m_DisableRotation &&
                     this.m_DisableThrusters == OtherAdjust.m_DisableThrusters )
                {
                    return CompareToOtherTimer(OtherEffect);
                }
            }

            if ( (this.m_AOEPulseFrequencyAdjust > 0f && OtherAdjust.m_AOEPulseFrequencyAdjust > 0f )||
                 (this.m_AOEPulseFrequencyAdjust < 0f && OtherAdjust.m_AOEPulseFrequencyAdjust < 0f ))
            {
                return CompareToOtherValues(OtherEffect,this.m_AOEPulseFrequencyAdjust,OtherAdjust.m_AOEPulseFrequencyAdjust);
            }

            // With 2 entries here and 3 on the other effect, the result is Replace. An equal or
            // smaller count falls through to Add.
            if ( this.m_DisableLoadouts.Length > 0 )
            {
                // say its a replacement if there are more disables that we have (i.e. the other effect is [possibly] worse)
                if ( OtherAdjust.m_DisableLoadouts.Length > this.m_DisableLoadouts.Length )
                {
                    return CompareResult.Replace;
                }
            }
        }
        return CompareResult.Add;
    }

    public override string GetDescriptor(string separator)
    {
        string res = base.GetDescriptor(separator);

        // Only a speed boost adds to the descriptor: 0.25 gives "+25% " followed by the translated
        // speed label. Slows and the other adjustments add nothing.
        if (m_TopSpeedAdjust > 0)
        {
            AddToStringWithSeparator(ref res, separator, "+" + (m_TopSpeedAdjust * 100).ToString("F0") + "% " + LocalizationManager.Translate("Tooltip_Speed"));
        }
        return res;
    }


    protected override void Apply()
    {
        if (!this.m_AllowApplyToFriendly)
        {
            // Both team IDs start at -1 and stay -1 when an object is missing or no listener
            // answers. In that case the effect still applies.
            int SourceTeamID = -1;
            int TargetTeamID = -1;
            if (m_TargetGameObject != null)
            {
                Messenger<int>.Broadcast(m_TargetGameObject, "GetTeam", ref TargetTeamID, true);
            }
            if (m_OriginatingObject != null)
            {
                Messenger<int>.Broadcast(m_OriginatingObject, "GetTeam", ref SourceTeamID, true);
            }

            if (SourceTeamID != -1 && TargetTeamID != -1)
            {
                // Only two known, equal teams skip the application entirely, including base.Apply.
                if (SourceTeamID == TargetTeamID)
                {
                    return;
                }
            }
        }

        base.Apply();

        // set topspeed first, then disablerotation overrides it if 0
        if (this.m_TopSpeedAdjust != 0)
        {
            Messenger<float>.Broadcast(m_TargetGameObject, MsgKeys.SetSpeedAdjust, ref this.m_TopSpeedAdjust, true);
        }

        if ( this.m_LockRotationFactor != 0f )
        {
            Messenger<float>.Broadcast(m_TargetGameObject, MsgKeys.SetLockRotationFactor, ref this.m_LockRotationFactor, true);
        }

		if ( this.m_RotateAdjust != 0f )
		{
			Messenger<float>.Broadcast(m_TargetGameObject, MsgKeys.SetRotateAdjust, ref this.m_RotateAdjust, true);
		}

        if ( this.m_LockThrustersFactor != 0f )
        {
            Messenger<float>.Broadcast(m_TargetGameObject, MsgKeys.SetLockThrustersFactor, ref this.m_LockThrustersFactor, true);
        }

        if (this.m_DisableRotation)
        {
            Messenger<bool>.Broadcast(m_TargetGameObject, MsgKeys.DisableRotation, ref this.m_DisableRotation, true);
        }

        if (this.m_DisableThrusters)
        {
            Messenger<bool>.Broadcast(m_TargetGameObject, MsgKeys.DisableThrusters, ref this.m_DisableThrusters, true);
        }

        if ( this.m_AOEPulseFrequencyAdjust != 0f )
        {
            Messenger<float>.Broadcast(m_TargetGameObject, MsgKeys.SetAOEPulseAdjust, ref this.m_AOEPulseFrequencyAdjust, true);
        }

        // The loop counter goes out as the loadout index. val is a fresh local, so the broadcast
        // never touches the m_DisableLoadouts array.
        if (m_DisableLoadouts.Length > 0)
        {
            for (int i = 0; i < m_DisableLoadouts.Length; i++)
            {
                if (m_DisableLoadouts[i])
                {
                    bool val = true;
                    Messenger<bool, int>.Broadcast(m_TargetGameObject, MsgKeys.DisableLoadout, ref val, ref i, true);
                }
            }
        }
    }

    protected override void UnApply()
    {
        base.UnApply();

        // tmp carries the negated delta, so +0.3 speed applied earlier is undone by sending -0.3.
        // disableVal sends false for every disable flag that was set.
        float tmp;
        bool  disableVal = false;

        // Without a target, nothing is reverted, including the base UnApply having already run
        // above.
        if (m_TargetGameObject != null)
        {
            if (this.m_TopSpeedAdjust != 0)
            {
                tmp = -this.m_TopSpeedAdjust;
                Messenger<float>.Broadcast(m_TargetGameObject, MsgKeys.SetSpeedAdjust, ref tmp, true);
            }

			if ( this.m_RotateAdjust != 0f )
			{
				tmp = -this.m_RotateAdjust;
				Messenger<float>.Broadcast(m_TargetGameObject, MsgKeys.SetRotateAdjust, ref tmp, true);
			}

            if ( this.m_LockRotationFactor != 0f )
            {
                tmp = -this.m_LockRotationFactor;
                Messenger<float>.Broadcast(m_TargetGameObject, MsgKeys.SetLockRotationFactor, ref tmp, true);
            }

            if ( this.m_LockThrustersFactor != 0f )
            {
                tmp = -this.m_LockThrustersFactor;
                Messenger<float>.Broadcast(m_TargetGameObject, MsgKeys.SetLockThrustersFactor, ref tmp, true);
            }

            if (this.m_DisableRotation)
            {
                Messenger<bool>.Broadcast(m_TargetGameObject, MsgKeys.DisableRotation, ref disableVal, true);
            }

            if (this.m_DisableThrusters)
            {
                Messenger<bool>.Broadcast(m_TargetGameObject, MsgKeys.DisableThrusters, ref disableVal, true);
            }

            if (this.m_AOEPulseFrequencyAdjust != 0f)
            {
                tmp = -this.m_AOEPulseFrequencyAdjust;
                Messenger<float>.Broadcast(m_TargetGameObject, MsgKeys.SetAOEPulseAdjust, ref tmp, true);
            }

            if (m_DisableLoadouts.Length > 0)
            {
                for (int i = 0; i < m_DisableLoadouts.Length; i++)
                {
                    if (m_DisableLoadouts[i])
                    {
                        bool val = false;
                        Messenger<bool, int>.Broadcast(m_TargetGameObject, MsgKeys.DisableLoadout, ref val, ref i, true);
                    }
                }
            }
        }
    }
}
