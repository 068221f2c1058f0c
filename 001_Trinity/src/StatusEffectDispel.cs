using UnityEngine;

public class StatusEffectDispel : StatusEffect
{
    public bool                             m_DispelPositive;
    public bool                             m_DispelNegative;
    public bool                             m_DispelNeutral;

    /// <summary>
    /// Both branches return Add. As the existing effect, a dispel never pushes out or blocks an
    /// incoming effect.
    /// </summary>
    public override CompareResult CompareToOther(StatusEffect OtherEffect)
    {
        // If there is another status effect here, and it's short lived, then add the new one
        if (null == OtherEffect || OtherEffect.m_Stacks || this.m_Stacks)
        {
            return CompareResult.Add;
        }

        return CompareResult.Add;
    }

    protected override void Apply()
    {
        base.Apply();

        // If there is something to dispel
        if (m_DispelPositive || m_DispelNegative || m_DispelNeutral)
        {
            // Dispell
            int count = 0;
            // count comes back filled by the target's listeners. Notifications go out only when it
            // is above zero.
            Messenger<bool, bool, bool, int>.Broadcast(m_TargetGameObject, "DispelStatus", ref m_DispelPositive, ref m_DispelNegative, ref m_DispelNeutral, ref count, false);

            // Notify the player about activity
            if (count > 0)
            {
                if (null != m_OriginatingObject || null != m_OriginatingPlayer)
                {
                    // This is null when there is no originating player or that player has no
                    // spawned ship.
                    GameObject playerInstance = (null != m_OriginatingPlayer && null != m_OriginatingPlayer.m_SpawnedObject && null != m_OriginatingPlayer.m_SpawnedObject.m_ShipInstance) ? m_OriginatingPlayer.m_SpawnedObject.m_ShipInstance.gameObject : null;

                    // Update the player
                    if (null != playerInstance)
                    {
                        Messenger<GameObject, int>.Broadcast(playerInstance, "DispelActivityUpdate", ref m_TargetGameObject, ref count, true);
                    }

                    // Update the originating instance
                    if (null != m_OriginatingObject)
                    {
                        // ...as long as we are not originating from the player
                        if (null == playerInstance || playerInstance != m_OriginatingObject)
                        {
                            Messenger<GameObject, int>.Broadcast(m_OriginatingObject, "DispelActivityUpdate", ref m_TargetGameObject, ref count, true);
                        }
                    }
                }
            }
        }
    }

    protected override void UnApply()
    {
        base.UnApply();
    }
}
