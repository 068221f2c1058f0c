/*
 * Broadcasts its configured index under a configurable message name when the entry is selected.
 */
using UnityEngine;

public class UIComboBoxEntry : MonoBehaviour
{
    public int m_Index = 0;

    public string m_SelectMessage = "ComboBoxEntrySelected";

    private void OnSelect()
    {
        Messenger<int>.BroadcastToAllListeners(m_SelectMessage, ref m_Index);
    }
}
