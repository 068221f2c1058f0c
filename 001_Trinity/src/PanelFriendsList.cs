/*
 * Holds a reference to a scroll list and has no behaviour of its own.
 */
using UnityEngine;

public class PanelFriendsList : MonoBehaviour
{

	public UIScrollList m_FriendsList = null;
}
