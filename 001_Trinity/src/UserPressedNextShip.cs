/*
 * Cycles the user's ship type forward or backward through m_NumberAvailableShipTypes entries,
 * wrapping at both ends, and broadcasts the new index.
 */
using UnityEngine;

public class UserPressedNextShip : MonoBehaviour
{
	public int m_NumberAvailableShipTypes = 2;
	
    private void ClickedNextShip()
    {
		int userShipType = 0;
		Messenger<int>.BroadcastToAllListeners("GetUserShipType", ref userShipType);

		userShipType = (userShipType + 1) % m_NumberAvailableShipTypes;
		
		Messenger<int>.BroadcastToAllListeners(MsgKeys.SetUserShipType, ref userShipType);
    }

    private void ClickedPreviousShip()
    {
        int userShipType = 0;
		Messenger<int>.BroadcastToAllListeners("GetUserShipType", ref userShipType);
		
        // Adding the count before the modulo keeps the result non-negative: with 2 types, index 0
        // becomes 1.
        userShipType = (userShipType + m_NumberAvailableShipTypes - 1) % m_NumberAvailableShipTypes;

        Messenger<int>.BroadcastToAllListeners(MsgKeys.SetUserShipType, ref userShipType);
    }
}
