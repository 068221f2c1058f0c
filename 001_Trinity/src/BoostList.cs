/*
 * Serves an inspector-set array of Loadout boosts over the messenger. Listeners answer by writing
 * into the caller's ref arguments, giving either the boost count or the Loadout at an index.
 */
using UnityEngine;

public class BoostList : MonoBehaviour
{
    public Loadout[] m_Boosts;

	private void OnEnable ()
    {
        Messenger<int, Loadout>.AddListener(gameObject, "GetBoostFromIndex", OnGetBoostFromIndex);
        Messenger<int>.AddListener(gameObject, "GetBoostCount", OnGetBoostCount);
	}

    private void OnDisable()
    {
        Messenger<int, Loadout>.RemoveListener(gameObject, "GetBoostFromIndex", OnGetBoostFromIndex);
        Messenger<int>.RemoveListener(gameObject, "GetBoostCount", OnGetBoostCount);
    }

    public void OnGetBoostFromIndex(ref int BoostIndex, ref Loadout NewLoadout)
    {
        NewLoadout = GetLoadoutByIndex(BoostIndex);
    }

    public void OnGetBoostCount(ref int count)
    {
        count = m_Boosts.Length;
    }

    protected Loadout GetLoadoutByIndex(int index)
    {
        // Indexes outside 0 to Length-1 yield null instead of throwing; for example, index 3 with
        // three boosts returns null.
        if (index >= 0 && m_Boosts.Length > index)
        {
            return m_Boosts[index];
        }

        return null;
    }
}
