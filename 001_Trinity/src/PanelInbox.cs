/*
 * Keeps a scroll list of social inbox requests grouped under per-type headers, merging each inbox
 * message into a keyed request store and rebuilding the list from that store. On start it clears
 * the list and polls for the inbox every 120 seconds, and each reply adds request IDs not yet
 * stored before calling RefreshInbox. RefreshInbox removes thumbnails whose IDs are gone, then
 * walks the five request types in a fixed order, inserting headers and missing thumbnails at a
 * running cursor, m_RefreshIdx, so each group stays together. Size queries that arrive before the
 * first reply are queued on m_SizeCallbacks and answered at the next refresh. Pressing an item's
 * button drops its request and refreshes, and an empty store broadcasts CloseInbox.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using QuavaVo.Localization;
using JavaScriptMessageBoxes;

public class PanelInbox : PanelUtility
{
	public delegate void InboxSizeDelegate( int size );

	/// <summary>
	/// Option ID passed to GetSocialRequest for the placeholder ask entry; zero or less turns that
	/// entry off.
	/// </summary>
	public int                      m_AskRequestOptionID = 189;
	public UIScrollList             m_InboxScrollList    = null;
	public GameObject               m_ItemHeader         = null;
	public InboxItemThumbnail       m_ItemEmpty          = null;
	public InboxItemThumbnail       m_ItemGeneric        = null;
	public InboxItemThumbnail       m_ItemOrderGiftWarMark = null;
	/// <summary>
	/// Holds the count given to size callbacks and broadcast on InboxCount.
	/// </summary>
	protected int                   m_InboxItemCount     = 0;
	/// <summary>
	/// Insertion cursor into the scroll list, reset to 0 on each refresh and advanced by
	/// PopulateRequests.
	/// </summary>
	protected int                   m_RefreshIdx         = 0;
	/// <summary>
	/// Set by the first inbox reply; until then OnGetInboxSize queues callbacks instead of
	/// answering them.
	/// </summary>
	protected bool                  m_InboxFetched       = false;
	protected InboxSizeDelegate     m_SizeCallbacks;

	protected JavaScriptCommunicator.SocialInbox             m_InboxRequests = new JavaScriptCommunicator.SocialInbox();
	/// <summary>
	/// One header object per request type, created once and reused so GetHeaderItemIndex can find
	/// it in the list by reference.
	/// </summary>
	protected Dictionary< Constants.SocialRequestType, GameObject > m_Headers = new Dictionary< Constants.SocialRequestType, GameObject >();


	public override void OnEnable()
	{
		base.OnEnable();
		Messenger< JavaScriptCommunicator.SocialInbox >.AddListener( this.gameObject, MsgKeys.SocialInbox, OnSocialInbox );
		Messenger< InboxSizeDelegate >.AddListener( this.gameObject, "GetInboxSize", OnGetInboxSize );
	}
	
	public override void OnDisable()
	{
		base.OnDisable();
		Messenger< JavaScriptCommunicator.SocialInbox >.RemoveListener( this.gameObject, MsgKeys.SocialInbox, OnSocialInbox );
		Messenger< InboxSizeDelegate >.RemoveListener( this.gameObject, "GetInboxSize", OnGetInboxSize );
	}

	public override void Start()
	{
		if( null != m_InboxScrollList )
		{
			m_InboxScrollList.ClearList( true );
		}
		base.Start();
        StartRepeatingRequest();
	}

	/// <summary>
	/// Keys already stored keep their old value, and keys missing from this message stay stored;
	/// entries leave only through ItemButtonPressDelegate.
	/// </summary>
	private void OnSocialInbox( ref JavaScriptCommunicator.SocialInbox socialInbox )
	{
		m_InboxFetched = true;
		foreach( KeyValuePair< string, JavaScriptCommunicator.SocialRequest > request in socialInbox )
		{
			if( !m_InboxRequests.ContainsKey( request.Key ) )
			{
				m_InboxRequests.Add( request.Key, request.Value );
			}
		}

		RefreshInbox();
	}

	/// <summary>
	/// Answers at once after the first reply; before it, chains the callback so RefreshInbox can
	/// call every queued one with the count.
	/// </summary>
	private void OnGetInboxSize( ref InboxSizeDelegate callback )
	{
		if( null == callback )
		{
			return;
		}

		if( m_InboxFetched )
		{
			callback( m_InboxItemCount );
		}
		else
		{
			m_SizeCallbacks += callback;
		}
	}

	private void RefreshInbox()
	{
		if( null == m_InboxScrollList || null == m_InboxRequests )
		{
			return;
		}

		// Counted before the placeholder is added below, so a placeholder ask entry is not part of
		// the reported size.
		m_InboxItemCount = m_InboxRequests.Count;

		// The placeholder is only tried when the store is empty and the panel is hidden;
		// AddAskRequest also skips it if an ask request exists.
		if( ( m_InboxRequests.Count == 0 ) && !m_IsVisible )
		{
			AddAskRequest();
		}

		// Queued callbacks run once and are cleared; later queries are answered directly because
		// m_InboxFetched is now set.
		if( null != m_SizeCallbacks )
		{
			m_SizeCallbacks( m_InboxItemCount );
			m_SizeCallbacks = null;
		}

		// Walks backward so a removal cannot shift indices still to be visited; headers have no
		// InboxItemThumbnail and are left to PopulateRequests.
		for( int i = m_InboxScrollList.Count - 1; i >= 0; --i )
		{
			IUIListObject item = m_InboxScrollList.GetItem( i );
			if( null != item )
			{
				InboxItemThumbnail thumbnail = item.gameObject.GetComponent<InboxItemThumbnail>();
				if( null != thumbnail && !m_InboxRequests.ContainsKey( thumbnail.GetRequestID() ) )
				{
					m_InboxScrollList.RemoveItem( i, true );
				}
			}
		}

		// Cursor restarts at the top, and the order of the five calls below fixes the order of the
		// groups in the list.
		m_RefreshIdx = 0;

		PopulateRequests( Constants.SocialRequestType.ask,  "UImainmenuassets_InboxAskFriends" );
		PopulateRequests( Constants.SocialRequestType.gift, "UImainmenuassets_InboxGifts"      );
		PopulateRequests( Constants.SocialRequestType.help, "UImainmenuassets_InboxHelpRequest" );
		PopulateRequests( Constants.SocialRequestType.invite, "UImainmenuassets_InboxInvitation" );
		PopulateRequests( Constants.SocialRequestType.other, "UImainmenuassets_InboxOther" );

		Messenger< int >.BroadcastToAllListeners( MsgKeys.InboxCount, ref m_InboxItemCount );
	}

	private void AddAskRequest()
	{
		if( m_AskRequestOptionID <= 0 || m_InboxRequests.GetRequestsByType( Constants.SocialRequestType.ask ).Count > 0 )
		{
			return;
		}

		JavaScriptCommunicator.SocialRequest newRequest = JavaScriptCommunicator.GetSocialRequest( m_AskRequestOptionID, null, QuavaVo.Localization.Locale.xx );
		if( null == newRequest )
		{
			return;
		}
		
		// Stored under a fixed key; its thumbnail button removes it like any other request.
		m_InboxRequests.Add( "askfriend", newRequest );
	}

	/// <summary>
	/// titleFormat is a localization key, translated with the group's request count.
	/// </summary>
	private void PopulateRequests( Constants.SocialRequestType type, string titleFormat )
	{
		Dictionary< string, JavaScriptCommunicator.SocialRequest > requests = m_InboxRequests.GetRequestsByType( type );

		if( null != m_ItemHeader )
		{
			GameObject header;

			if( m_Headers.ContainsKey( type ) )
			{
				header = m_Headers[ type ];
			}
			else
			{
				header = GameObject.Instantiate( m_ItemHeader ) as GameObject;
				m_Headers.Add( type, header );
			}

			UIListItemContainer headerContainer = header.GetComponent<UIListItemContainer>();
			int headerIndex = GetHeaderItemIndex( headerContainer );

			// Three cases: requests but no header listed inserts one at the cursor; a listed
			// header with no requests is removed and the cursor left at its old slot; otherwise
			// the cursor moves just past it, e.g. gift header at index 3 gives cursor 4, so new
			// gifts go directly under it.
			if( requests.Count > 0 && headerIndex < 0 )
			{
				m_InboxScrollList.InsertItem( headerContainer, m_RefreshIdx );
				++m_RefreshIdx;
			}
			else if( headerIndex > -1 && requests.Count == 0 )
			{
				m_InboxScrollList.RemoveItem( headerIndex, false );
				m_RefreshIdx = headerIndex;
			}
			else if( headerIndex > -1 )
			{
				m_RefreshIdx = headerIndex + 1;
			}

			SpriteText text = header.GetComponentInChildren<SpriteText>();
			if( null != text )
			{
				text.Text = LocalizationManager.Translate( titleFormat, null, requests.Count );
			}
		}

		// Thumbnails already listed are not updated; the cursor jumps past each one, so new items
		// land after the last existing item met in this group.
		foreach( KeyValuePair< string, JavaScriptCommunicator.SocialRequest > request in requests )
		{
			if( null != m_ItemGeneric && null != m_InboxScrollList )
			{
				int requestIndex = GetRequestItemIndex( request.Key );

				if( requestIndex < 0 )
				{
					// New thumbnail gets its request data and a delegate that sends presses back
					// to ItemButtonPressDelegate.
					InboxItemThumbnail item = GameObject.Instantiate( m_ItemGeneric ) as InboxItemThumbnail;
					item.SetFromSocialRequest( request.Key, request.Value );
					item.SetButtonDelegate( new InboxItemThumbnail.ButtonPressDelegate( ItemButtonPressDelegate ) );
					m_InboxScrollList.InsertItem( item.GetComponent<UIListItemContainer>(), m_RefreshIdx );
					++m_RefreshIdx;
				}
				else
				{
					m_RefreshIdx = requestIndex + 1;
				}
			}
		}
	}

	private void StartRepeatingRequest()
	{
		// Cancelling first keeps repeated calls from stacking polls; the zero delay makes the
		// first request immediate.
		CancelInvoke( "RequestUpdate" );
		InvokeRepeating( "RequestUpdate", 0.0f, 120.0f ); // update every two minutes
	}

	private void RequestUpdate()
	{
		// The reply arrives later as the SocialInbox message handled by OnSocialInbox.
		JavaScriptCommunicator.GetSocialInbox();
	}

	private void ItemButtonPressDelegate( string requestID )
	{
		if( null == m_InboxRequests || null == m_InboxScrollList )
		{
			return;
		}

		// Removing and then refreshing makes RefreshInbox drop this thumbnail, and its header too
		// if the group becomes empty.
		m_InboxRequests.Remove( requestID );
		
		RefreshInbox();
		
		if( m_InboxRequests.Count == 0 )
		{
			Messenger.BroadcastToAllListeners( MsgKeys.CloseInbox );
		}
	}

	/// <summary>
	/// Linear search matching the container by reference; returns -1 when the header is not listed
	/// or there is no list.
	/// </summary>
	private int GetHeaderItemIndex( UIListItemContainer header )
	{
		if( null == m_InboxScrollList )
		{
			return -1;
		}

		int returnValue = -1;

		for( int i = 0, count = m_InboxScrollList.Count; i < count; ++i )
		{
			IUIListObject item = m_InboxScrollList.GetItem( i );
			if( null != item )
			{
				UIListItemContainer container = item.gameObject.GetComponent<UIListItemContainer>();
				if( null != container && container == header )
				{
					return i;
				}
			}
		}

		return returnValue;
	}

	/// <summary>
	/// Same search, keyed by the request ID of each InboxItemThumbnail; -1 when not found.
	/// </summary>
	private int GetRequestItemIndex( string requestID )
	{
		if( null == m_InboxScrollList )
		{
			return -1;
		}

		int returnValue = -1;

		for( int i = 0, count = m_InboxScrollList.Count; i < count; ++i )
		{
			IUIListObject item = m_InboxScrollList.GetItem( i );
			if( null != item )
			{
				InboxItemThumbnail container = item.gameObject.GetComponent<InboxItemThumbnail>();
				if( null != container && container.GetRequestID() == requestID )
				{
					return i;
				}
			}
		}

		return returnValue;
	}
}
