/*
 * Broadcasts the selected scroll-list item's index as the user's new ship type, or 0 when there is
 * no list.
 */
using UnityEngine;

public class UserPressedShip : MonoBehaviour
{
	protected UIScrollList m_UIScrollList;
	
	private void Start()
	{
		m_UIScrollList = GetComponent<UIScrollList>();
	}

    private void ClickedShipFromList()
    {
        int userShipType = 0;
		if(null != m_UIScrollList)
		{
			userShipType = m_UIScrollList.SelectedItem.Index;
		}
		Messenger<int>.BroadcastToAllListeners(MsgKeys.SetUserShipType, ref userShipType);
    }
}
