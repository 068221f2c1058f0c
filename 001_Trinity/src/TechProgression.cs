using UnityEngine;

/// <summary>
/// TechProgression is a component on the 'Main' game object that contains a list of ints that define the level restrictions on tech slots.
/// </summary>
public class TechProgression : MonoBehaviour
{
    // size must match slots in TechLoadout m_LoadoutTech
    public int[] m_LoadoutTechUnlockLevels = new int[30];

    /// <summary>
    /// gets the defined level requirement or 0 (i.e. always valid) if we're out of range.
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public int GetLevelRequirementForSlot(int index)
    {
        // An index outside the array, or an entry of 0, never locks the slot.
        if (index >= 0 && index < m_LoadoutTechUnlockLevels.Length)
        {
            return m_LoadoutTechUnlockLevels[index];
        }

        return 0;
    }
}
