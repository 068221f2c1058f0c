/*
 * Shows or hides a notification object in the main menu, based on the forge visit list, whether
 * the forge menu has opened and whether the player is in a lobby. Start pulls the current visit
 * list from ForgeManager, and the three Messenger listeners update the flags afterwards. Every
 * change goes through UpdateVisibility, which creates or destroys a single prefab instance.
 */
using UnityEngine;

/// <summary>
/// For use in the main menu along side the "Forge" notification; in order to provide
/// the user with tailored alerts about what updates they need to preform in this menu.
/// </summary>
public class ForgeUpdateNotification : MonoBehaviour
{
	public GameObject m_UpdateNotificationPrefab;
	public GameObject m_NotificationHolderObj;
	public bool m_HideOnForgeOpen = true;
	public bool m_HideInLobby = true;

	protected bool m_ForgeOpened = false;
	protected bool m_ForgeRequiresVisit = false;
	protected bool m_IsInLobby = false;

	protected GameObject m_UpdateNotificationInstance;

	public void OnEnable()
	{
		Messenger<int[]>.AddListener(gameObject, "SetForgeRequiresVisitList", OnSetForgeRequiresVisitList);
		Messenger.AddListener(gameObject, "ForgeMenuOpened", OnForgeMenuOpened);
		Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
	}

	public void OnDisable()
	{
		Messenger<int[]>.RemoveListener(gameObject, "SetForgeRequiresVisitList", OnSetForgeRequiresVisitList);
		Messenger.RemoveListener(gameObject, "ForgeMenuOpened", OnForgeMenuOpened);
		Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
	}

	public void Start()
	{
		int[] requiresVisitList = null;
		Messenger<int[]>.BroadcastToAllListeners("GetForgeRequiresVisitList", ref requiresVisitList);
		// Pulling the list here covers a visit list that was set before this component started
		// listening.
		m_ForgeRequiresVisit = null != requiresVisitList && requiresVisitList.Length > 0;

		UpdateVisibility();
	}

	protected void OnSetForgeRequiresVisitList(ref int[] requiresVisitList)
	{
		m_ForgeRequiresVisit = null != requiresVisitList && requiresVisitList.Length > 0;

		UpdateVisibility();
	}

	protected void OnForgeMenuOpened()
	{
		// Nothing in this class resets this flag, so once the menu has opened it stays set for the
		// life of the component.
		m_ForgeOpened = true;

		UpdateVisibility();
	}

	protected void OnJoinedLobbyRoom(ref bool isInLobby)
	{
		m_IsInLobby = isInLobby;

		UpdateVisibility();
	}

	protected void UpdateVisibility()
	{
		// Shown only when a visit is required and neither hide rule applies. Example: with a visit
		// required, the player in a lobby and m_HideInLobby true, the notification is hidden.
		bool ShowIt = m_ForgeRequiresVisit &&
					 (!m_ForgeOpened || !m_HideOnForgeOpen) && 
					 (!m_IsInLobby || !m_HideInLobby);

		SetNotificationVisible(ShowIt);
	}

	private void SetNotificationVisible ( bool visible )
	{
		if (visible)
		{
			// Repeated calls with the same value do nothing, so only one instance exists at a
			// time.
			if (null != m_UpdateNotificationInstance) { return; }

			Transform holder = null != this.m_NotificationHolderObj ? this.m_NotificationHolderObj.transform : this.transform;
			// The prefab's own position serves as an offset from the holder, which falls back to
			// this object's transform.
			m_UpdateNotificationInstance = Instantiate(m_UpdateNotificationPrefab, holder.position + m_UpdateNotificationPrefab.transform.position, m_UpdateNotificationPrefab.transform.rotation) as GameObject;
			m_UpdateNotificationInstance.transform.parent = holder;
		}
		else
		{
			if (null == m_UpdateNotificationInstance) { return; }

			Destroy(m_UpdateNotificationInstance);
			m_UpdateNotificationInstance = null;
		}
	}
}
