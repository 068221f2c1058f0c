/*
 * A tech item holds a message name and a value. It sends them to a target object on Apply, and
 * sends the value again negated on UnApply. Names listed in a shared static table are rerouted to
 * a generic energy message, together with an energy pool type taken from the table's number. Any
 * other name is broadcast directly as a single float.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tech objects are the primitive of an item that can be socketed in a loadout or the combiner.
/// </summary>
public class Tech
{
    public int m_Tier = 1;
    public int m_OptionID = -1;
    public float m_Value = 0f;
    public string m_Name = string.Empty;
    public string m_Description = string.Empty;
    /// <summary>
    /// When this is null or m_Value is zero, Apply and UnApply send nothing.
    /// </summary>
    public string m_Message = null;
    public string m_Icon = null;

    /// <summary>
    /// Maps messages to correct parameter.
    /// </summary>
    protected static Dictionary<string, MessageMapInfo> sm_EnergyMessageMappings = null;
    /// <summary>
    /// Pairs the message name that is actually broadcast with the number that is cast to
    /// EnergyPool.Type.
    /// </summary>
    protected class MessageMapInfo
    {
        public MessageMapInfo(string s, int i)
        {
            Message = s;
            Param = i;
        }

        public string Message;
        public int Param;
    }
    /// <summary>
    /// Builds the static table once on first use; later calls return at once. Health and generic
    /// energy names map to 0 and mana names to 1, so AddManaRegen sends AddEnergyRegen with pool
    /// type 1.
    /// </summary>
    protected void CheckMappings()
    {
        if (sm_EnergyMessageMappings != null)
        {
            return;
        }

        sm_EnergyMessageMappings = new Dictionary<string,MessageMapInfo>();

        sm_EnergyMessageMappings["AddMaxEnergy"]            = new MessageMapInfo("AddMaxEnergy",    0);
        sm_EnergyMessageMappings["AddMaxHealth"]            = new MessageMapInfo("AddMaxEnergy",    0);
        sm_EnergyMessageMappings["AddMaxMana"]              = new MessageMapInfo("AddMaxEnergy",    1);

        sm_EnergyMessageMappings["AddEnergyRegen"]          = new MessageMapInfo("AddEnergyRegen",  0);
        sm_EnergyMessageMappings["AddHealthRegen"]          = new MessageMapInfo("AddEnergyRegen",  0);
        sm_EnergyMessageMappings["AddManaRegen"]            = new MessageMapInfo("AddEnergyRegen",  1);

        sm_EnergyMessageMappings["AddDamageReduce"]         = new MessageMapInfo("AddDamageReduce", 0);
        sm_EnergyMessageMappings["AddManaDamageReduce"]     = new MessageMapInfo("AddDamageReduce", 1);

        sm_EnergyMessageMappings["AddEnergySteal"]          = new MessageMapInfo("AddEnergySteal",  0);
        sm_EnergyMessageMappings["AddHealthSteal"]          = new MessageMapInfo("AddEnergySteal",  0);
        sm_EnergyMessageMappings["AddManaSteal"]            = new MessageMapInfo("AddEnergySteal",  1);

        sm_EnergyMessageMappings["AddEnergyCollectableBoost"]   = new MessageMapInfo("AddEnergyCollectableBoost",  0);
        sm_EnergyMessageMappings["AddHealthCollectableBoost"]   = new MessageMapInfo("AddEnergyCollectableBoost",  0);
        sm_EnergyMessageMappings["AddManaCollectableBoost"]     = new MessageMapInfo("AddEnergyCollectableBoost",  1);
    }

    public void Apply(GameObject TargetGameObject)
    {
        if (null != TargetGameObject && m_Value != 0 && m_Message != null)
        {
            BroadcastMessage(TargetGameObject, m_Value);
        }
    }

    public void UnApply(GameObject TargetGameObject)
    {
        if (null != TargetGameObject && m_Value != 0 && m_Message != null)
        {
            // Sending the negated value lets listeners that sum values cancel the earlier Apply:
            // +25 is undone by -25.
            BroadcastMessage(TargetGameObject, -m_Value);
        }
    }

    protected void BroadcastMessage(GameObject TargetGameObject, float Value)
    {
        // reverse lookup the messages for energy pools into their respective mapped versions
        CheckMappings();
        MessageMapInfo mapping;
        if (sm_EnergyMessageMappings.TryGetValue(m_Message, out mapping))
        {
            // EnergyPool energy target specified in the parameter with an added suffix
            EnergyPool.Type EnergyTarget = (EnergyPool.Type)mapping.Param;
            Messenger<EnergyPool.Type, float>.Broadcast(TargetGameObject, mapping.Message, ref EnergyTarget, ref Value, true);
        }
        else
        {
            // just send a direct message
            Messenger<float>.Broadcast(TargetGameObject, m_Message, ref Value, true);
        }
    }
}
