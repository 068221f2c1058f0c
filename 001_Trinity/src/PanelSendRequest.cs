/*
 * Shows a two-column friend picker for sending a social request: friends start in the source list,
 * the player moves them to the send list, and sending passes the chosen IDs with their locales to
 * the JavaScript bridge. A "SetSendRequestType" message drives Reset, loads the request text and
 * fetches a blacklist of recent recipients. Each friend becomes one RequestListEntry that owns a
 * source item and a send item; while the entry is in neither list, its items are parked under a
 * hidden holder. MoveEntryToList is the one place that moves items and keeps m_SendToIDList in
 * step with the send list, so callers refresh the send buttons after it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using QuavaVoAPIModels;
using QuavaVo.Localization;

public class PanelSendRequest : PanelUtility 
{
	public UIScrollList m_SourceList;
	public UIScrollList m_SendList;
	
	public SendRequestItem m_SourceItemPrefab;
	public SendRequestItem m_SendItemPrefab;
	
	public SpriteText m_Prompt;
	public SpriteText m_Title;
	public SpriteText m_Message;
	public WebUIImage m_Image;
	
	public UIButton m_SendAllButton;
	public UIButton m_SendButton;
	public UIButton m_CloseButton;
	
	public UIPanelManager m_PanelManager;
	
	public UITextField m_FilterTextField;
	public SpriteText m_FilterTextFieldLabel;
	public UIRadioBtn m_FilterAll;
	public UIRadioBtn m_FilterGameFriends;
	
	/// <summary>
	/// Request type from the last SetSendRequestType message; PassesCurrentFilter reads it.
	/// </summary>
	protected int m_CurrentType = 0;
	protected int m_PendingType = 0;

	public bool m_UseMainMenuManager = true;
	
	protected List<RequestListEntry> m_RequestEntries = new List<RequestListEntry>();
	/// <summary>
	/// Platform user IDs of entries now in the send list, mapped to each friend's locale; its count
	/// decides the send buttons' state.
	/// </summary>
	protected Dictionary<string, Locale> m_SendToIDList = new Dictionary<string, Locale>();
	/// <summary>
	/// Parent for items that sit in neither scroll list; Awake creates it under this panel.
	/// </summary>
	protected Transform m_UnassignedListItemHolder;
	
	protected JavaScriptCommunicator.SocialRequest m_Request;
	/// <summary>
	/// Platform user IDs that the filter hides; null means no blacklist. Reset clears it, and the
	/// recent-requests reply and OnSend fill it.
	/// </summary>
	protected List<string> m_Blacklist;
	
	/// <summary>
	/// One per friend, matched across refreshes by GetRequestEntry. List is m_SourceList,
	/// m_SendList or null, and Index is the friend's position in the friend info order, used to
	/// keep both lists sorted.
	/// </summary>
	protected class RequestListEntry
	{
		public FriendRecord Record;
		public SendRequestItem SourceItem;
		public SendRequestItem SendItem;
		public UIScrollList List;
		public int Index;
	}
	
	public override void Awake() 
	{
		base.Awake();
		
		// Buttons call back by method name, so renaming OnSend, OnClose or the filter handlers
		// breaks them silently.
		if(null != m_SendAllButton) 
		{
			m_SendAllButton.scriptWithMethodToInvoke = this;
			m_SendAllButton.methodToInvoke = "OnSendAll";
		}
		if(null != m_SendButton) 
		{
			m_SendButton.scriptWithMethodToInvoke = this;
			m_SendButton.methodToInvoke = "OnSend";
		}
		if(null != m_CloseButton) 
		{
			m_CloseButton.scriptWithMethodToInvoke = this;
			m_CloseButton.methodToInvoke = "OnClose";
		}
		if(null != m_FilterAll) 
		{
			m_FilterAll.scriptWithMethodToInvoke = this;
			m_FilterAll.methodToInvoke = "OnFilterAll";
		}
		if(null != m_FilterGameFriends) 
		{
			m_FilterGameFriends.scriptWithMethodToInvoke = this;
			m_FilterGameFriends.methodToInvoke = "OnFilterGameFriends";
		}
		if(null != m_FilterTextField) 
		{
			m_FilterTextField.AddValueChangedDelegate(OnFilterTextChanged);
		}
		
		GameObject unassignedList = new GameObject("Unassigned List Items");
		m_UnassignedListItemHolder = unassignedList.transform;
		m_UnassignedListItemHolder.parent = this.transform;
		
		if(null != m_SourceList) 
		{
			// Empty prefab arrays and cleared lists mean only items added through MoveEntryToList
			// appear.
			m_SourceList.prefabItems = new PrefabListItem[0];
			m_SourceList.ClearList(true);
		}
		if(null != m_SendList) 
		{
			m_SendList.prefabItems = new PrefabListItem[0];
			m_SendList.ClearList(true);
		}
	}
	
	public override void OnEnable() 
	{
		base.OnEnable();
		// Listeners follow enable state, so the panel reacts to type and target messages only
		// while shown.
		Messenger<int>.AddListener(gameObject, "SetSendRequestType", OnSetSendRequestType);
		Messenger<string>.AddListener(gameObject, "SetSendRequestTarget", OnSetSendRequestTarget);
	}
	
	public override void OnDisable() 
	{
		base.OnDisable();
		Messenger<int>.RemoveListener(gameObject, "SetSendRequestType", OnSetSendRequestType);
		Messenger<string>.RemoveListener(gameObject, "SetSendRequestTarget", OnSetSendRequestTarget);
	}
	
	/// <summary>
	/// Reset clears the blacklist and rebuilds the lists before the new blacklist is fetched, so
	/// the RecheckFilter at the end is what hides blacklisted friends.
	/// </summary>
	private void OnSetSendRequestType(ref int type) 
	{
		m_CurrentType = type;
		Reset();
		
		m_Request = JavaScriptCommunicator.GetSocialRequest(type, null, Locale.xx);
		
		// Get the recent request list from API
		long requestID = -1;
		UserRecentRequests recentList = null;
		// Both values go by ref and are filled by whichever listener answers; if none answers,
		// recentList stays null and no blacklist is set.
		Messenger<long, UserRecentRequests>.BroadcastToAllListeners( "EndAPI:GetUserRecentRequests", ref requestID, ref recentList );
		if( null != recentList && null != m_Request && recentList.ContainsKey( m_Request.OptionID.ToString() ) )
		{
			// We found a list for this optionID, and the resulting array of strings are the blacklisted PlatformUserIDs.
			m_Blacklist = new List<string>( recentList[ m_Request.OptionID.ToString() ] );
		}
		
		if(null != m_Request) 
		{
			if(null != m_Prompt) m_Prompt.Text = m_Request.prompt;
			if(null != m_Title) m_Title.Text = m_Request.title;
			if(null != m_Message) m_Message.Text = m_Request.message;
			if(null != m_Image) m_Image.LoadImage(m_Request.image);
		}
		
		RecheckFilter();
	}
	
	/// <summary>
	/// Preselects one friend, but only if it is visible under the current filter; the first entry
	/// with a matching PlatformUserID wins.
	/// </summary>
	private void OnSetSendRequestTarget(ref string targetID) 
	{
		foreach(RequestListEntry entry in m_RequestEntries) 
		{
			if(entry.Record.PlatformUserID == targetID 
				&& PassesCurrentFilter(entry))
			{
				MoveEntryToList(entry, m_SendList);
				UpdateSendAllButtonVisibility();
				break;
			}
		}
	}
	
	/// <summary>
	/// Empties the filter, rebuilds entries from the latest friend info, then places every entry in
	/// the source list or the holder, so nothing stays selected.
	/// </summary>
	private void Reset() 
	{
		m_FilterTextField.Text = string.Empty;
		m_FilterAll.Value = true;
		m_Blacklist = null;
		
		UpdateFriends();
		foreach(RequestListEntry entry in m_RequestEntries) 
		{
			if(PassesCurrentFilter(entry)) 
			{
				MoveEntryToList(entry, m_SourceList);
			}
			else 
			{
				MoveEntryToList(entry, null);
			}
		}
		
		m_SendToIDList.Clear();
		UpdateSendAllButtonVisibility();
	}
	
	/// <summary>
	/// Index restarts at 0 on each call and follows the friend list's enumeration order. An
	/// existing entry may get a new Index; its items are renumbered but not re-sorted inside a list
	/// they already sit in.
	/// </summary>
	private void UpdateFriends() 
	{
		FriendsManager.AllFriendInfo all = null;
		Messenger<FriendsManager.AllFriendInfo>.BroadcastToAllListeners( "GetAllFriendInfo", ref all );
		// If no listener answers, existing entries stay as they are.
		if(null == all) return;
	
		int index = 0;
		foreach(KeyValuePair<string, FriendsManager.FriendInfo> info in all.List) 
		{
			RequestListEntry entry = null;
			if(GetRequestEntry(info.Value.Record, out entry)) 
			{
				entry.Index = index++;
				entry.Record = info.Value.Record;
				
				entry.SourceItem.Index = entry.Index;
				entry.SourceItem.SetFromFriendRecord(info.Value.Record);
				
				entry.SendItem.Index = entry.Index;
				entry.SendItem.SetFromFriendRecord(info.Value.Record);
			}
			else 
			{
				entry = new RequestListEntry();
				entry.Record = info.Value.Record;
				entry.Index = index++;
				
				// New items start inactive under the holder; only entries that pass the filter
				// join the source list here, and the rest wait for RecheckFilter.
				entry.SourceItem = UnityEngine.Object.Instantiate(m_SourceItemPrefab) as SendRequestItem;
				entry.SourceItem.transform.parent = m_UnassignedListItemHolder;
				entry.SourceItem.SetFromFriendRecord(info.Value.Record);
				entry.SourceItem.Index = entry.Index;
				entry.SourceItem.gameObject.SetActive(false);
				entry.SourceItem.SetListButtonDelegate(OnSourceItemButton);

				entry.SendItem = UnityEngine.Object.Instantiate(m_SendItemPrefab) as SendRequestItem;
				entry.SendItem.transform.parent = m_UnassignedListItemHolder;
				entry.SendItem.SetFromFriendRecord(info.Value.Record);
				entry.SendItem.Index = entry.Index;
				entry.SendItem.gameObject.SetActive(false);
				entry.SendItem.SetListButtonDelegate(OnSendItemButton);
				
				m_RequestEntries.Add(entry);
				
				if(PassesCurrentFilter(entry)) 
				{
					MoveEntryToList(entry, m_SourceList);
				}
			}
		}
		
		UpdateSendAllButtonVisibility();
	}
	
	/// <summary>
	/// Two records match on any of three keys: the same EndAccountID unless it is -1, or an equal
	/// non-empty PlatformUserID or PlatformUserID2. The first match in list order is returned.
	/// </summary>
	private bool GetRequestEntry(FriendRecord record, out RequestListEntry entry) 
	{
		foreach(RequestListEntry request in m_RequestEntries) 
		{
			if(	(request.Record.EndAccountID != -1 && request.Record.EndAccountID == record.EndAccountID)
				|| (false == string.IsNullOrEmpty(request.Record.PlatformUserID) && request.Record.PlatformUserID == record.PlatformUserID) 
				|| (false == string.IsNullOrEmpty(request.Record.PlatformUserID2) && request.Record.PlatformUserID2 == record.PlatformUserID2))
			{
				entry = request;
				return true;
			}
		}
		
		entry = null;
		return false;
	}
	
	// Passing in a null list sends the item back to the unassigned bin
	private void MoveEntryToList(RequestListEntry entry, UIScrollList list) 
	{
		// Moving an entry to the list it already has does nothing, so m_SendToIDList is left
		// unchanged as well.
		if(entry.List == list) return;
		
		// Remove this item from its current list/deactive it
		if(null != entry.List) 
		{
			if(entry.List == m_SourceList) 
			{
				entry.List.RemoveItem(entry.SourceItem.GetComponent(typeof(IUIListObject)) as IUIListObject, false);
				entry.SourceItem.gameObject.SetActive(false);
				entry.SourceItem.transform.parent = m_UnassignedListItemHolder;
			}
			else if(entry.List == m_SendList) 
			{
				entry.List.RemoveItem(entry.SendItem.GetComponent(typeof(IUIListObject)) as IUIListObject, false);
				entry.SendItem.gameObject.SetActive(false);
				entry.SendItem.transform.parent = m_UnassignedListItemHolder;
			}
		}
		
		// Remove this player ID from the sendToID list
		m_SendToIDList.Remove(entry.Record.PlatformUserID);
		
		// Add this item to the new list
		entry.List = list;
		if(entry.List == m_SourceList) 
		{
			entry.SourceItem.transform.parent = null;
			entry.SourceItem.gameObject.SetActive(true);
			AddItemToScrollListInOrder(entry.SourceItem.gameObject, entry.Index, list);
		}
		else if(entry.List == m_SendList) 
		{
			// Only the send list adds to m_SendToIDList, keyed by PlatformUserID, with the locale
			// parsed from the record.
			entry.SendItem.transform.parent = null;
			entry.SendItem.gameObject.SetActive(true);
			AddItemToScrollListInOrder(entry.SendItem.gameObject, entry.Index, list);
			
			// Add this user to the sendToID list
			m_SendToIDList.Add(entry.Record.PlatformUserID, LocalizationManager.GetLocaleFromString(entry.Record.Locale));
		}
	}
	
	/// <summary>
	/// Inserts before the first item whose SendRequestItem Index is greater than position,
	/// otherwise appends. Example: with indices 1, 4, 7, position 5 inserts at slot 2 before 7, and
	/// position 9 appends. Slots without a container or a SendRequestItem are skipped.
	/// </summary>
	private void AddItemToScrollListInOrder(GameObject item, int position, UIScrollList list)
	{
		bool added = false;
		for(int i = 0; i < list.Count; i++)
		{
			UIListItemContainer container = (UIListItemContainer)list.GetItem(i);
			if(null == container)
			{
				continue;
			}
			SendRequestItem top = container.GetComponent<SendRequestItem>();
			if(null == top)
			{
				continue;
			}
			
			if(position < top.Index)
			{
				list.InsertItem(item.GetComponent(typeof(IUIListObject)) as IUIListObject, i) ;
				added = true;
				break;
			}
		}
		if(!added)
		{
			list.AddItem(item);
		}
	}
	
	/// <summary>
	/// An entry shows only if it passes all four checks: the app-users-only radio, a
	/// case-insensitive name substring from the text field, type 175 allowing only non-app users,
	/// and absence from the blacklist. Example: filter text "an" matches the name "Dana".
	/// </summary>
	private bool PassesCurrentFilter(RequestListEntry entry) 
	{
		if(null != m_FilterGameFriends && m_FilterGameFriends.Value && !entry.Record.IsAppUser) return false;
		if(null != m_FilterTextField 
			&& ((false == string.IsNullOrEmpty(m_FilterTextField.Text)) && !SendRequestItem.GetName(entry.Record).ToLower().Contains(m_FilterTextField.Text.ToLower()))) 
			return false;
		if( m_CurrentType == 175 
			&& entry.Record.IsAppUser )
			return false;
		if( m_Blacklist != null && m_Blacklist.Contains( entry.Record.PlatformUserID ) )
			return false;
		return true;
	}
	
	/// <summary>
	/// Only moves entries between the source list and the holder; entries in the send list stay
	/// there even if they no longer pass. Buttons refresh only when something moved.
	/// </summary>
	private void RecheckFilter() 
	{
		bool changed = false;
		foreach(RequestListEntry entry in m_RequestEntries) 
		{
			if(entry.List == m_SourceList && !PassesCurrentFilter(entry)) 
			{
				MoveEntryToList(entry, null);
				changed = true;
			}
			else if(null == entry.List && PassesCurrentFilter(entry)) 
			{
				MoveEntryToList(entry, m_SourceList);
				changed = true;
			}
		}
		
		if(changed) UpdateSendAllButtonVisibility();
	}
	
	/// <summary>
	/// With nobody selected, Send All is shown and Send is disabled; once any ID is selected, Send
	/// All hides and Send is enabled.
	/// </summary>
	private void UpdateSendAllButtonVisibility() 
	{
		bool empty = (0 == m_SendToIDList.Count);
		if(null != m_SendAllButton) m_SendAllButton.Hide(!empty);
			
		if(null != m_SendButton) m_SendButton.controlIsEnabled = !empty;
	}
	
	/// <summary>
	/// Moves every visible entry to the send list without refreshing the buttons, since OnSendAll
	/// closes the panel right after.
	/// </summary>
	private void OnSelectAll() 
	{
		foreach(RequestListEntry entry in m_RequestEntries) 
		{
			if(PassesCurrentFilter(entry)) 
			{
				MoveEntryToList(entry, m_SendList);
			}
		}
	}
	
	private void OnSendAll() 
	{
		OnSelectAll();
		OnSend();
	}
	
	/// <summary>
	/// Sends only when someone is selected, then adds every recipient to the blacklist and
	/// broadcasts the whole blacklist under the request's OptionID for storage. The panel closes
	/// either way.
	/// </summary>
	private void OnSend() 
	{
		if(m_SendToIDList.Count > 0) 
		{
			JavaScriptCommunicator.SendRequest(m_Request, m_SendToIDList, QuavaVoAPI.SocialRequestSource.MFS);
			
			//Store off this recipient so they cannot be resent this request for the rest of the game load
			if( m_Blacklist == null )
				m_Blacklist = new List<string>();
			foreach( string platformUserID in m_SendToIDList.Keys )
				if( !m_Blacklist.Contains( platformUserID ) )
					m_Blacklist.Add( platformUserID );

			if( m_Request != null )
			{
				// Add to the recent request lists...
				long requestID = -1;
				string optionID = m_Request.OptionID.ToString();
				string[] platformUserIDs = m_Blacklist.ToArray();
				// Send a Message to Send Out via API.
				Messenger<long, string, string[]>.BroadcastToAllListeners( "EndAPI:SetUserRecentRequests", ref requestID, ref optionID, ref platformUserIDs );
			}
			
			m_SendToIDList.Clear();
		}
		OnClose();
	}
	
	/// <summary>
	/// With m_UseMainMenuManager set, asks the menu system to show no menu. Otherwise it pops the
	/// panel manager's stack only when this panel is on top by name, and dismisses the panel
	/// directly when there is no manager or no current panel.
	/// </summary>
	private void OnClose() 
	{
		if(m_UseMainMenuManager) 
		{
			MainMenuManager.Menu none = MainMenuManager.Menu.None;
			Messenger<MainMenuManager.Menu>.BroadcastToAllListeners( MsgKeys.DisplayMenu, ref none );	
		}
		else if(null != m_MyUIPanel) 
		{
			if(null != m_PanelManager && null != m_PanelManager.CurrentPanel) 
			{
				if(string.Equals(m_PanelManager.CurrentPanel.name, m_MyUIPanel.name, System.StringComparison.CurrentCultureIgnoreCase))
				{
					// If m_MyUIPanel is at the top of the stack then we need to pop it off
					m_PanelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Auto);
				}
			}
			else 
			{
				m_MyUIPanel.Dismiss();
			}
		}
	}

	private void OnFilterAll() 
	{
		RecheckFilter();
	}

	private void OnFilterGameFriends() 
	{
		RecheckFilter();
	}

	private void OnFilterTextChanged(IUIObject obj) 
	{
		if(null != m_FilterTextField && obj == m_FilterTextField) 
		{
			// The placeholder label hides while the field has text; events from other controls are
			// ignored.
			if(null != m_FilterTextFieldLabel) m_FilterTextFieldLabel.Hide(!string.IsNullOrEmpty(m_FilterTextField.Text));
			RecheckFilter();
		}
	}
	
	/// <summary>
	/// A click on a source item moves its entry to the send list.
	/// </summary>
	private void OnSourceItemButton(SendRequestItem item) 
	{
		foreach(RequestListEntry entry in m_RequestEntries) 
		{
			if(entry.SourceItem == item) 
			{
				MoveEntryToList(entry, m_SendList);
				UpdateSendAllButtonVisibility();
				break;
			}
		}
	}
	
	/// <summary>
	/// A click on a send item returns its entry to the source list.
	/// </summary>
	private void OnSendItemButton(SendRequestItem item) 
	{
		foreach(RequestListEntry entry in m_RequestEntries) 
		{
			if(entry.SendItem == item) 
			{
				MoveEntryToList(entry, m_SourceList);
				UpdateSendAllButtonVisibility();
				break;
			}
		}
	}
}
