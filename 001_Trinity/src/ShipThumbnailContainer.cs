using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Shows one option type as thumbnails in m_ScrollList and rebuilds it when option data, user
/// unlocks, recommendations or mission progress change. A rebuild only runs while m_Running is set.
/// </summary>
public class ShipThumbnailContainer : MonoBehaviour
{
	public enum Type
	{
		SHIPS,
		WEAPONS,
		AVATARS
	}
	public Type m_Type;

	public bool m_Running = true;	// whether or not processing of available content should be initiated

	public bool m_SortContainerItems = true;		// whether or not to sort containers based on m_SortingOrder
	public ThumbnailSortParams[] m_SortingOrder;	// sorting parameters ( order of precedence )
	[Serializable]
	public class ThumbnailSortParams
	{
		public ThumbnailSortOptions SortType;
		public bool Descending;
	}
	public enum ThumbnailSortOptions
	{
		OPTION_ID,					// sort by option ID, ascending
		SHIP_LIST_PREFAB_ORDER,		// sort by order in the list prefab, ascending
		IS_FREE,					// sort by whether the ship is free ( includes: starter ship, staff, community members )
		IS_FREE_NOT_OWNED,			// sort by whether the ship is free and not yet owned
		IS_OWNED,					// sort by whether the ship is owned
		IS_OWNED_NOT_FREE,			// sort by whether the ship is owned and not free
		IS_COMING_SOON,				// sort by whether the ship is coming soon
		IS_PLAYABLE,				// sort by whether the ship is playable ( owned or free )
		IS_BUYABLE,					// sort by whether the ship is buyable ( not owned, and not coming soon )
		SHIP_NAME,					// sort by ship name, ascending
		IS_ON_SALE,					// sort by whether the option is on sale
		RECOMMENDED					// sort by whether the option is recommended (set by SetOptionForRecommendations message)
	}
	public bool m_SeparateEntriesPerRow = true;	// whether or not to separate the ship thumbnails into a linked list

	public PanelShipThumbnail m_ThumbnailPrefab;		// prefab for the instantiated ship thumbnails
	public PanelPackThumbnail m_BuyPackThumbnailPrefab;	// prefab for the instantiated purchase button thumbnail
	public Vector3 m_ShipThumbnailOffset;							// positional offset to apply per ship thumbnail
	public Vector2 m_ShipThumbnailSpacing;							// unity space spacing values
	public int m_ShipsPerRow;										// number of ships in a row before linking to next container

	public enum FilterType
	{
		ALL = 0,			// show all ships ( do not filter out any ships )(subject to hide unusable setting)
		OWNED,				// only shown owned ships of the given type
		PARENT_OWNED,		// only show ships whose parent option is unlocked
		NEW,				// new ships of the given type ( currently not filtered )
		POPULAR,			// popular ships of the given type ( currently not filtered )
	}
	public FilterType m_Filter;		// filter mode ( what content should be retrieved )
	
	public UIScrollList m_ScrollList;
	public bool m_HideUnusableEntries = false;		// whether or not we should hide unusable entries in the scroll list
	public bool m_PopulateDynamically = false;		// whether or not to rebuild containers when new options become available ( does not trigger a rebuild for duplicate data )
	
	public bool m_CenterSelectionMode = false;		// whether or not when a ship is selected we should make it our scroll list item in the center
	protected bool m_OptionsLoaded = false;
	protected bool m_BuildingScrollList = false;
	protected bool m_IsEnabled = false;
	protected bool m_started = false;
	protected bool m_StartersOnly = false;
	protected GameObject m_DummyHolder;
	
	public bool m_RefreshOnOptionUpdate = true;			// whether or not to build containers when an option update comes in, usually on new unlock transaction
	public bool m_AutoScrollOnAppear = true;			// whether or not we should autoscroll to the specified position
	public float m_AutoScrollStartPercent = 1.0f;		// position in scroll to automatically snap to (for dynamic container size)
	public bool m_AutoScrollToBeginning = true;			// autoscroll to the beginning at end of scroll duration
	public float m_AutoScrollDelay = 0.1f;				// delay before auto scrolling the scroll list
	public float m_AutoScrollDuration = 2.0f;			// duration of the auto scroll

	/// <summary>
	/// These three arrays are indexed by (int)m_Type, so their order must follow the Type enum:
	/// SHIPS, WEAPONS, AVATARS.
	/// </summary>
	protected string[] c_GetCount = { MsgKeys.GetShipCount, MsgKeys.GetWeaponCount, MsgKeys.GetAvatarCount };
	protected string[] c_OptionType = { "ship", "weapon", "avatar" };
	protected string[] c_GetIDFromIndex = { MsgKeys.GetShipIDFromIndex, MsgKeys.GetWeaponIDFromIndex, MsgKeys.GetAvatarIDFromIndex };

	public string m_WebDetailName = string.Empty;		// name of web detail tab to show on thumbnail snap

	public int m_UnlockAllAtMission = -1;				// index of mission to unlock all thumbnails
	
	public List<int> m_RecommendedOptionIDs = new List<int>();	// if this list contains an optionID we will set it as recommended
	
	protected List<UIListItemContainer> m_Containers = new List<UIListItemContainer>();
	/// <summary>
	/// ShipValues entries are matched by optionID and kept across rebuilds, so a rebuild can reuse
	/// their parked thumbnails.
	/// </summary>
	protected ArrayList m_SortedShips = new ArrayList();
	public class ShipValues
	{
		public int index = -1;
		public int optionID = -1;
		public string name = string.Empty;
		public bool comingSoon = true;
		public bool free = false;
		public bool owned = false;
		public bool onSale = false;
		public bool recommended = false;
		public bool hidden = false;
		public PanelShipThumbnail thumb;
	}
	
	/// <summary>
	/// Last item handed to OnScrollListItemSnapped, possibly null. An awaken response replays it to
	/// refresh the details.
	/// </summary>
	protected IUIListObject m_LastSnapped;
	
	public void Awake()
	{
		// The same guard in Awake, OnEnable, OnDisable and Start keeps edit mode from creating
		// objects or registering listeners.
		if (Application.isEditor && !Application.isPlaying )
		{
			return;
		}

		// Thumbnails are parked here, inactive, when the list is rebuilt without destroying
		// entries.
		m_DummyHolder = new GameObject("DummyHolder");
		m_DummyHolder.transform.parent = transform;
	
		if( null != m_ScrollList && m_CenterSelectionMode)
		{
			m_ScrollList.AddFinishedAutoscrollingDelegate( new UIScrollList.FinishedAutoscrollingDelegate( this.OnScrollListItemSnapped ) );
			m_ScrollList.snap = true;
		}
	}

	public void OnEnable()
	{
		if (Application.isEditor && !Application.isPlaying )
		{
			return;
		}

		// The flag keeps listeners from being added twice. OnDisable checks it the same way before
		// removing them.
		if( m_IsEnabled )
		{
			return;
		}
		m_IsEnabled = true;
		
		Messenger.AddListener( gameObject, "EndAPI:LoadOptionsComplete", OnLoadOptionsComplete );
		Messenger.AddListener( gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserOptionsComplete );
		Messenger< QuavaVoAPIModels.UserOptionUpdateList >.AddListener( gameObject, "EndAPI:UserOptionsUpdated", OnUserOptionsUpdated );
		
		Messenger< bool >.AddListener( gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom );
		Messenger< bool >.AddListener( gameObject, MsgKeys.JoinedPreRoom, OnJoinedPreRoom );
		
		Messenger< int >.AddListener( gameObject, MsgKeys.MissionComplete, OnMissionComplete );

		Messenger< List<int>, Type >.AddListener( gameObject, "SetOptionForRecommendations", OnSetOptionForRecommendation );
		
		Messenger< PanelShipThumbnail >.AddListener( gameObject, "ShipThumbnailClicked", OnShipThumbnailClicked );
		Messenger< PanelPackThumbnail.PackType >.AddListener( gameObject, "PackThumbnailClicked", OnPackThumbnailClicked );
		Messenger< PanelPackThumbnail.PackType >.AddListener( gameObject, "OnDoneHatching", OnDoneHatching );
		
		Messenger< QuavaVoAPIModels.AwakenOptionResponse >.AddListener( gameObject, "AwakenOptionResponse", OnAwakenResting );
		
		// Re-enabling after Start retries a load that was not ready. Before Start, Start does the
		// first attempt.
		if( m_started && !m_OptionsLoaded)
		{
			ProcessOptions();
		}
	}
	
	public void OnDisable()
	{	
		if (Application.isEditor && !Application.isPlaying )
		{
			return;
		}

		if( !m_IsEnabled )
		{
			return;
		}
		m_IsEnabled = false;
		
		// This set of RemoveListener calls must match the AddListener set in OnEnable one to one.
		Messenger.RemoveListener( gameObject, "EndAPI:LoadOptionsComplete", OnLoadOptionsComplete );
		Messenger.RemoveListener( gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserOptionsComplete );
		Messenger< QuavaVoAPIModels.UserOptionUpdateList >.RemoveListener( gameObject, "EndAPI:UserOptionsUpdated", OnUserOptionsUpdated );
		
		Messenger< bool >.RemoveListener( gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom );
		Messenger< bool >.RemoveListener( gameObject, MsgKeys.JoinedPreRoom, OnJoinedPreRoom );
		
		Messenger< int >.RemoveListener( gameObject, MsgKeys.MissionComplete, OnMissionComplete );

		Messenger< List<int>, Type >.RemoveListener( gameObject, "SetOptionForRecommendations", OnSetOptionForRecommendation );
		
		Messenger< PanelShipThumbnail >.RemoveListener( gameObject, "ShipThumbnailClicked", OnShipThumbnailClicked );
		Messenger< PanelPackThumbnail.PackType >.RemoveListener( gameObject, "PackThumbnailClicked", OnPackThumbnailClicked );
		Messenger< PanelPackThumbnail.PackType >.RemoveListener( gameObject, "OnDoneHatching", OnDoneHatching );
		
		Messenger< QuavaVoAPIModels.AwakenOptionResponse >.RemoveListener( gameObject, "AwakenOptionResponse", OnAwakenResting );
	}
	
	public void Start()
	{
		if (Application.isEditor && !Application.isPlaying )
		{
			return;
		}

		m_started = true;
		// This returns early until count, options and user data are all available. The
		// load-complete handlers then retry.
		ProcessOptions();
		
		bool isInLobby = false;
		Messenger< bool >.BroadcastToAllListeners( "GetIsInLobby", ref isInLobby );
		
		bool isInPreRoom = false;
		Messenger< bool >.BroadcastToAllListeners( "GetIsInPreRoom", ref isInPreRoom );
		
		// if we are already in the lobby, we need to trigger an initial load of the containers to populate
		if( isInLobby || isInPreRoom )
		{
			// This is always true inside this branch. It is a local only because the handler takes
			// its argument by ref.
			bool inQueue = isInLobby || isInPreRoom;
			OnJoinedLobbyRoom( ref inQueue );
		}
	}
	
	protected void OnLoadOptionsComplete()
	{
		ProcessOptions();
	}
	
	protected void OnLoadUserOptionsComplete()
	{
		ProcessOptions();
	}
	
	// fires when the user receives new unlocks/user values, we need to check options on this update and rebuild our container list if any new options are ours
	protected void OnUserOptionsUpdated( ref QuavaVoAPIModels.UserOptionUpdateList updatedOptions )
	{
		// can't build container list if no options and RefreshOnOptionUpdate is off
		if( null == updatedOptions || null == updatedOptions.Updates || !m_RefreshOnOptionUpdate )
		{
			return;
		}
		
		bool rebuild = false;
		foreach( QuavaVoAPIModels.UserOptionUpdate update in updatedOptions.Updates )
		{
			QuavaVoAPIModels.UserOption option = update.UserOption;
			QuavaVoAPIModels.Option set = null;
			// One updated option of this container's type string is enough to rebuild. Updates for
			// other types are ignored.
			if( QuavaVoAPIUtilities.GetOption( option.OptionID, out set, QuavaVo.Localization.Locale.xx ) && set.Type == c_OptionType[ (int)m_Type ] )
			{
				rebuild = true;
				break;
			}
		}
		
		if( rebuild )
		{
			// A forced rebuild is needed because m_OptionsLoaded would otherwise stop
			// ProcessOptions.
			ProcessOptions( true );
		}
	}
	
	protected void OnMissionComplete( ref int optionID )
	{
		// This forces a rebuild so CheckStarterStatus can lift the starters-only filter. The
		// argument is not used.
		ProcessOptions( true );
	}
	
	protected void OnDoneHatching( ref PanelPackThumbnail.PackType packType )
	{
		// Only SHIP and WEAPON packs are matched to a type. Any other pack type rebuilds every
		// container, avatars included.
		if( ( PanelPackThumbnail.PackType.SHIP == packType && Type.SHIPS != m_Type ) ||
			( PanelPackThumbnail.PackType.WEAPON == packType && Type.WEAPONS != m_Type ) )
		{
			return;
		}
		
		ProcessOptions( true );
	}
	
	private void OnSetOptionForRecommendation( ref List<int> recommendedOptionIDs, ref Type type )
	{
		if( m_Type != type )
		{
			return;
		}
		
		if( recommendedOptionIDs.Count > 0 )
		{
			// if our recommendations list is the same size as the incoming list and we don't find any
			// differences between the two lists, don't rebuild
			if( m_RecommendedOptionIDs.Count == recommendedOptionIDs.Count )
			{
				bool needRefresh = false;
				for( int i = 0; i < m_RecommendedOptionIDs.Count; i++ )
				{
					if( !recommendedOptionIDs.Contains( m_RecommendedOptionIDs[ i ] ) )
					{
						needRefresh = true;
						break;
					}
				}
					
				if( !needRefresh )
				{
					return;
				}
			}
			
			// A copy is stored, so later changes to the sender's list do not reach this container.
			m_RecommendedOptionIDs = new List<int>( recommendedOptionIDs );
		}
		else
		{
			// An empty incoming list clears the recommendations. It only rebuilds if some were
			// set.
			if( 0 == m_RecommendedOptionIDs.Count )
			{
				return;
			}
			m_RecommendedOptionIDs.Clear();
		}
		
		ProcessOptions( true );
	}
	
	// callback that fires when we click on a ship thumbnail
	private void OnShipThumbnailClicked( ref PanelShipThumbnail thumb )
	{
		if( !m_CenterSelectionMode )
		{
			return;
		}
		
		// Only SHIP and WEAPON thumbnails are checked against m_Type. Other thumbnail types pass
		// for every container.
		if( ( PanelShipThumbnail.Type.SHIP == thumb.m_Type && Type.SHIPS != m_Type ) ||
			( PanelShipThumbnail.Type.WEAPON == thumb.m_Type && Type.WEAPONS != m_Type ) )
		{
			return;
		}
		
		UIListItemContainer container = thumb.GetComponent<UIListItemContainer>();
		if( null != container)
		{
			// This scrolls the clicked item to the snap point over one second. The
			// finished-autoscroll delegate then reports the snap.
			m_ScrollList.ScrollToItem( container, 1.0f );
		}
	}
	
	private void OnPackThumbnailClicked( ref PanelPackThumbnail.PackType thumbType )
	{
		if( !m_CenterSelectionMode )
		{
			return;
		}
		
		if( ( PanelPackThumbnail.PackType.SHIP == thumbType && Type.SHIPS != m_Type ) ||
			( PanelPackThumbnail.PackType.WEAPON == thumbType && Type.WEAPONS != m_Type ) )
		{
			return;
		}
		
		m_ScrollList.ScrollToItem( 0, 1.0f );
	}
	
	// -- PRIMARY FUNCTIONALITY ------------------------
	protected void PopulateThumbnailContainer()
	{
		// m_Running defaults to true, so this does nothing unless ClearThumbnailContainer ran
		// first or the inspector value is false.
		if( m_Running )
		{
			return;
		}
		m_Running = true;	// toggle on we should be doing our thing
		ProcessOptions();
	}	
	protected void ClearThumbnailContainer()
	{
		if( !m_Running )
		{
			return;
		}
		m_Running = false;	// toggle off so we should not be doing our thing
		// Resetting the flag lets the next PopulateThumbnailContainer rebuild without forcing.
		m_OptionsLoaded = false;
		CancelBuildScrollList();
		ClearScrollList();
	}
	
	/// <summary>
	/// This rebuilds the list only when m_Running is set, the options are not yet loaded or
	/// ForceRefresh is true, and count, options and user data are all present.
	/// </summary>
	protected void ProcessOptions( bool ForceRefresh = false )
	{
		// only do the rebuild if we're enabled
		if( !m_Running )
		{
			return;
		}
		
		// do not rebuild if the options are already loaded unless we specify to force refresh
		if( m_OptionsLoaded && !ForceRefresh )
		{
			return;
		}
		
		// if we're starters only, check to see if we should unlock all
		CheckStarterStatus();
		
		int numShips = 0;
		Messenger< int >.BroadcastToAllListeners( c_GetCount[ (int)m_Type ], ref numShips );
		
		bool isUserLoaded = false;
		Messenger< bool >.BroadcastToAllListeners( "EndAPI:IsUserLoaded", ref isUserLoaded );
		
		string optionType = c_OptionType[ (int)m_Type ];
		Dictionary< int, QuavaVoAPIModels.Option > shipOptions = null;
		Messenger< string, Dictionary<int, QuavaVoAPIModels.Option> >.BroadcastToAllListeners( "EndAPI:GetOptionsByType", ref optionType, ref shipOptions );
		
		// can't build the ship display container if we don't have any shipcount or shipoptions
		if( null == shipOptions || numShips <= 0 || !isUserLoaded )
		{
			return;
		}
		
		// This is set before the prefab and scroll list check. A container missing either one will
		// not retry unless forced.
		m_OptionsLoaded = true;	// flag that we have all the information we need to build this container ( shipcount, options )

		// only build if we have a valid scroll list prefab & scroll list container
		if( null != m_ThumbnailPrefab && null != m_ScrollList )
		{
			// The scroll position and snap index are read before clearing and handed to the build,
			// so the view returns to the same place.
			float scrollPos = m_ScrollList.ScrollPosition;	// cache off the scroll position so we can restore after build
			int lastSnapIndex = -1;		// cache off the index of the snapped ship so we can restore snap after build
			if( m_ScrollList.snap && null != m_ScrollList.SnappedItem )
			{
				lastSnapIndex = m_ScrollList.SnappedItem.Index;	
			}
			
			// Passing false parks thumbnails inactive under m_DummyHolder instead of destroying
			// them. Row containers are still destroyed.
			ClearScrollList( false );
			
			// container list before any sorting
			for( int i = 0; i < numShips; i++)
			{
				int optionID = -1;
				// The loop index is passed by ref, so listeners must only write optionID.
				Messenger< int, int >.BroadcastToAllListeners( c_GetIDFromIndex[ (int)m_Type ], ref i, ref optionID );
				
				// IDs of zero or below, and IDs missing from shipOptions, are skipped. Any earlier
				// ShipValues for them keep their old values.
				if( optionID > 0 )
				{
					QuavaVoAPIModels.Option option = null;
					if( shipOptions.TryGetValue( optionID, out option ) )
					{
						ShipValues newShipValues = null;
						
						// find existing values in our scroll list first
						foreach( ShipValues shipValue in m_SortedShips )
						{
							if( shipValue.optionID == optionID )
							{
								newShipValues = shipValue;
								break;
							}
						}
						
						// does not yet exist, create new
						if( null == newShipValues )
						{
							newShipValues = new ShipValues();
							m_SortedShips.Add( newShipValues );
						}
						
						// set our data on this list item
						newShipValues.index = i;
						newShipValues.optionID = optionID;
						newShipValues.name = option.Name;
						newShipValues.comingSoon = !option.Visible;
						newShipValues.free = option.AutoSet;
						// Without UserValues, owned keeps its previous value, which is false for a
						// new entry.
						if( null != option.UserValues )
						{
							newShipValues.owned = QuavaVoAPIUtilities.HasAnyTier( option.UserValues );
						}
						newShipValues.onSale = option.IsOnSale;
						newShipValues.recommended = m_RecommendedOptionIDs.Contains( option.OptionID );	// any optionIDs from our recommendations list are recommended
						// && binds tighter than ||: hidden = (hide-unusable && !free && !owned &&
						// !IsDev) || !PassesFilter. For example, a developer sees unowned paid
						// entries but is still filtered by m_Filter.
						newShipValues.hidden = ( m_HideUnusableEntries && !newShipValues.free && !newShipValues.owned ) 
							&& !GlobalSettings.IsDev || !PassesFilter( option, GlobalSettings.IsDev );	// cache off to hide this way
					}
				}
			}
			
			// do sorting after getting all our values
			if( m_SortContainerItems )
			{
				ThumbnailSortComparer comparer = new ThumbnailSortComparer( m_SortingOrder );
				// ArrayList.Sort is not stable. Entries equal on every key may swap between
				// rebuilds unless a unique key such as OPTION_ID comes last.
				m_SortedShips.Sort( comparer );
			}
			
			// Only one build may run at a time. The coroutine is started by name so
			// StopCoroutine("BuildScrollList") can find it.
			CancelBuildScrollList();
			StartCoroutine( "BuildScrollList", new object[]{ m_SortedShips, scrollPos, lastSnapIndex } );
		}
	}
			
	/// <summary>
	/// With destroyEntries true, thumbnails are destroyed and their references cleared. With false,
	/// they are parked for reuse.
	/// </summary>
	private void ClearScrollList( bool destroyEntries = true)
	{
		foreach( ShipValues value in m_SortedShips )
		{
			if( null != value.thumb)
			{
				if( destroyEntries )
				{
					Destroy( value.thumb.gameObject );
					value.thumb = null;
				}
				else
				{
					value.thumb.transform.parent = m_DummyHolder.transform;
					value.thumb.gameObject.SetActive( false );
				}
			}
		}
		
			
		foreach( UIListItemContainer listItem in m_Containers )
		{
			Destroy( listItem.gameObject );
		}
		// Passing false stops the list from destroying items itself, because the containers were
		// destroyed just above.
		m_ScrollList.ClearList( false );
		m_Containers.Clear ();
	}
	
	/// <summary>
	/// Fills the scroll list from the sorted entries (args: the entries, the scroll position and snapped index to put back):
	/// the pack thumbnail first when there is one (made once), then a thumbnail per entry not hidden (kept ones are reused), each its own
	/// list item when a row holds one, else m_ShipsPerRow to a row; a row a frame. CancelBuildScrollList undoes the loading count.
	/// </summary>
	private IEnumerator BuildScrollList( object[] args )
	{
		ArrayList entries = (ArrayList)args[ 0 ];
		float scrollPos = (float)args[ 1 ];
		int lastSnapIndex = (int)args[ 2 ];
		m_BuildingScrollList = true;
		QuavaVoStartup.IncrementLoadingCount();
		
		List<Component> thumbs = new List<Component>();
		if( null != m_BuyPackThumbnailPrefab )
		{
			// The one made by an earlier build stays under the list when its items are cleared.
			PanelPackThumbnail[] made = m_ScrollList.GetComponentsInChildren<PanelPackThumbnail>( true );
			thumbs.Add( made.Length > 0 ? made[ 0 ] : (PanelPackThumbnail)Instantiate( m_BuyPackThumbnailPrefab ) );
		}
		foreach( ShipValues value in entries )
		{
			if( value.hidden )
			{
				continue;
			}
			if( null == value.thumb )
			{
				value.thumb = (PanelShipThumbnail)Instantiate( m_ThumbnailPrefab );
				value.thumb.name = value.name;
			}
			value.thumb.gameObject.SetActive( true );
			value.thumb.ChangeShipType( value.index );
			value.thumb.SetRecommended( value.recommended );
			thumbs.Add( value.thumb );
		}
		
		int perRow = Mathf.Max( 1, m_ShipsPerRow );
		for( int i = 0; i < thumbs.Count; i += perRow )
		{
			if( 1 == perRow )
			{
				thumbs[ i ].transform.parent = m_ScrollList.transform;
				m_ScrollList.AddItem( thumbs[ i ].GetComponent( typeof( IUIListObject ) ) as IUIListObject );
			}
			else
			{
				UIListItemContainer row = new GameObject( "ShipListUIItemContainer" ).AddComponent<UIListItemContainer>();
				row.transform.parent = m_ScrollList.transform;
				List<IUIListObject> contents = new List<IUIListObject>();
				for( int j = i; j < i + perRow && j < thumbs.Count; j++ )
				{
					thumbs[ j ].transform.parent = row.ListPanel.transform;
					thumbs[ j ].transform.localPosition = m_ShipThumbnailOffset + new Vector3( m_ShipThumbnailSpacing.x * ( j - i ), 0.0f, 0.0f );
					contents.Add( thumbs[ j ].GetComponent( typeof( IUIListObject ) ) as IUIListObject );
				}
				row.Initialize( contents );
				m_ScrollList.AddItem( row );
				m_Containers.Add( row );
			}
			yield return null;
		}
		
		m_BuildingScrollList = false;
		QuavaVoStartup.DecrementLoadingCount();
		m_ScrollList.ScrollPosition = scrollPos;
		if( m_ScrollList.snap && lastSnapIndex >= 0 && lastSnapIndex < m_ScrollList.Count )
		{
			m_ScrollList.ScrollToItem( lastSnapIndex, 0.0f );
		}
	}
	
	private void CancelBuildScrollList()
	{
		// The loading count is decremented only while a build is flagged as running. Clearing the
		// flag keeps a second call from decrementing again.
		if( m_BuildingScrollList )
		{
			StopCoroutine( "BuildScrollList" );
			QuavaVoStartup.DecrementLoadingCount();
			m_BuildingScrollList = false;
		}
	}
	
	protected void OnJoinedLobbyRoom( ref bool joined )
	{
		// Nothing happens on an empty list, so the first fill comes from the load-complete
		// handlers.
		if( joined && null != m_ScrollList && m_ScrollList.Count > 0 )
		{
			if( m_AutoScrollOnAppear )
			{
				// The list jumps to the start percent at once. The delayed call then animates it
				// to the first or last item.
				m_ScrollList.ScrollPosition = m_AutoScrollStartPercent;
				Invoke ("DelayedScrollToBegin", m_AutoScrollDelay);
			}
			
			ProcessOptions( true );
		}
	}
	
	private void OnJoinedPreRoom( ref bool joined )
	{
		// The joined value is ignored. The handler is called directly so details open for the
		// first item.
		if( null != m_ScrollList && null != m_ScrollList.GetItem( 0 ) )
		{
			m_ScrollList.ScrollToItem( 0, 0 );
			OnScrollListItemSnapped( m_ScrollList.GetItem( 0 ) );
		}
	}
	
	private void OnAwakenResting( ref QuavaVoAPIModels.AwakenOptionResponse response )
	{
		if( response.success && null != m_ScrollList )
		{
			// This refreshes the details of the last snapped item. A null item returns at once.
			OnScrollListItemSnapped( m_LastSnapped );
		}
	}
	
	private void DelayedScrollToBegin()
	{
		// DelayedScrollToBegin is scheduled only while Count > 0, so Count-1 is at least 0 at that
		// point.
		m_ScrollList.ScrollToItem( ( m_AutoScrollToBeginning ) ? 0 : m_ScrollList.Count-1, m_AutoScrollDuration );
	}
	
	// Determines whether an option should be shown or hidden in this container, based on the type of filter this container is using
	private bool PassesFilter( QuavaVoAPIModels.Option option, bool playerIsDeveloper )
	{
		// hide all the nonstarter options while we determine the number of mission wins
		if( m_StartersOnly && !option.HasExtra( "starter" ) )
		{
			return false;
		}
		
		// hide any option flagged hideAlways
		if( option.HasExtra( "hideAlways" ) )
		{
			return false;
		}

		// unless the player is a developer, hide any weapon flagged hideUnlessOwned that isn't owned
		if( !playerIsDeveloper && option.HasExtra( "hideUnlessOwned" ) && !option.AutoSet
			&& !QuavaVoAPIUtilities.HasAnyTier( option.UserValues ) )
		{
			return false;
		}
		
		switch( m_Filter )
		{
			case FilterType.ALL:
				return true;
				
			case FilterType.NEW:
				return true;
			
			case FilterType.OWNED:
			{
				return QuavaVoAPIUtilities.HasAnyTier( option.UserValues );
			}
			
			case FilterType.PARENT_OWNED:
			{
				return option.IsParentUnlocked();
			}
			
			case FilterType.POPULAR:
				return true;
		}

		return true;
	}
	
	// We need to know how many missions a player has won to determine if we should unlock ships early
	private void CheckStarterStatus()
	{
		// A value of zero or below leaves m_StartersOnly as it is, false by default.
		if( m_UnlockAllAtMission > 0 )
		{
			m_StartersOnly = !MissionManager.IsMissionComplete( m_UnlockAllAtMission );
		}
	}
	
	/// <summary>
	/// A ship thumbnail and a pack thumbnail on the same item each run their own branch. Avatar
	/// thumbnails hide the SHIP pack panels.
	/// </summary>
	private void OnScrollListItemSnapped( IUIListObject item )
	{
		m_LastSnapped = item;
		if( null == item )
		{
			return;
		}
		
		PanelShipThumbnail thumb = item.gameObject.GetComponent<PanelShipThumbnail>();
		if( null != thumb )
		{
			int optionID = thumb.GetShipID();
			Messenger< string, int >.BroadcastToAllListeners( "OpenWebDetailsByName", ref m_WebDetailName, ref optionID );
			bool mode = true;
			Messenger< int, bool, string >.BroadcastToAllListeners( "PrepareforSpecificParent", ref optionID, ref mode, ref m_WebDetailName );
			PanelPackThumbnail.PackType type = ( thumb.m_Type == PanelShipThumbnail.Type.WEAPON ) ?
				PanelPackThumbnail.PackType.WEAPON : PanelPackThumbnail.PackType.SHIP;
			Messenger< PanelPackThumbnail.PackType >.BroadcastToAllListeners( "HideAllPackPanels", ref type );
			
			bool isInLobby = false;
			Messenger< bool >.BroadcastToAllListeners( "GetIsInLobby", ref isInLobby );
			
			bool isInPreRoom = false;
			Messenger< bool >.BroadcastToAllListeners( "GetIsInPreRoom", ref isInPreRoom );
			
			// Details open anywhere, but the thumbnail is selected only in the lobby or pre-room.
			if( isInLobby  || isInPreRoom )
			{
				thumb.OnShipSelectedBySnapping();
			}
		}
		
		PanelPackThumbnail packThumb = item.gameObject.GetComponent<PanelPackThumbnail>();
		if( null != packThumb )
		{			
			PanelPackThumbnail.PackType type = packThumb.m_Type;
			Messenger< PanelPackThumbnail.PackType >.BroadcastToAllListeners( "HideAllPackPanels", ref type );
			// A pack has no option, so -1 is sent as the option ID.
			int nullID = -1;
			Messenger< string, int >.BroadcastToAllListeners( "OpenWebDetailsByName", ref m_WebDetailName, ref nullID );
			Messenger< PanelPackThumbnail.PackType >.BroadcastToAllListeners( "ShowPackPanel", ref type );
		}
	}
}
