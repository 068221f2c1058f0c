/*
 * Shows a match loading screen listing each player's ship, weapon, status and name in a friendly
 * or enemy scroll list as UpdateLoadingShip messages arrive. Only the first instance is kept: a
 * static flag makes later copies destroy themselves in Awake, and the kept one detaches from its
 * parent and persists across scene loads with its lists. Players are tracked in _loadingShips by
 * team and then player ID; the first update for a pair builds a list item from four prefabs, and
 * later ones only rewrite the status text. ShowLoading or any update brings the panel in,
 * HideLoading dismisses it, and the end of the dismiss clears the lists, destroys the object and
 * resets the flag so a new instance can start.
 */
using UnityEngine;
using System.Collections.Generic;

public class PanelLoading : PanelUtility
{
	/// <summary>
	/// Message payload for UpdateLoadingShip, unpacked field by field in OnUpdateLoadingShip.
	/// </summary>
	public class Parameters 
	{
		public string name;
		public int team;
		public long playerID;
		public int shipIndex;
		public int shipSkinIndex;
		public int weaponIndex;
		public int shipMasteryLevel;
		public int weaponMasteryLevel;
		public LoadingStatus curStatus;
	}

	/// <summary>
	/// Guards OnEnable and OnDisable so listener registration and list activation happen once per
	/// enable cycle even if called repeatedly.
	/// </summary>
	private bool _isEnabled = false;
    public class Pair< T, U >
    {
        public Pair()
        {
        }
 
        public Pair( T first, U second )
        {
            this.First = first;
            this.Second = second;
        }
 
        public T First { get; set; }
        public U Second { get; set; }
    };
	
	public UIScrollList _friendlies;
	public UIScrollList _enemies;
	
	public GameObject _shipPrefab;
	public GameObject _weaponPrefab;
	public GameObject _infoPrefab;
	public GameObject _namePrefab;

	public SpriteText _localPlayerName;
	
	public Vector3 _weaponOffset;
	public Vector3 _infoOffset;
	public Vector3 _nameOffset;
	public float _shipScale = 1.0f;
	public float _weaponScale = 1.0f;
	public bool m_DestroyOnDismiss = true;

    /// <summary>
    /// On item creation the first three values get colored texts; BOT falls through to the default
    /// and shows its enum name.
    /// </summary>
    public enum LoadingStatus
    {
        DISCONNECTED,
        LOADING,
        READY,
        BOT
    };
    
    /// <summary>
    /// Per-player handles kept so later updates can rewrite the status without searching the list;
    /// nameText is written only when the item is built.
    /// </summary>
    private struct PlayerInfo
    {
        public LoadingStatus status;
        public SpriteText    statusText;
        public SpriteText    nameText;
    };
	
	/// <summary>
	/// Outer key is the team, inner key the player ID; one ID seen on two teams gets two entries.
	/// </summary>
	private Dictionary<int, Dictionary<long, PlayerInfo>> _loadingShips = new Dictionary<int, Dictionary<long, PlayerInfo>>();

	/// <summary>
	/// Static across instances and true while a kept panel exists, so every later Awake destroys
	/// its copy.
	/// </summary>
	private static bool m_Init = false;
		
	public override void Awake()
	{
		if( m_Init )
		{
			Destroy( this.gameObject );
		}
		else
		{
			// Detached first because DontDestroyOnLoad only works on root objects.
			transform.parent = null;
			DontDestroyOnLoad(gameObject);
            m_Init = true;
			// The scroll lists are marked separately so they persist along with the panel.
			if( null != _friendlies )
			{
				DontDestroyOnLoad(_friendlies);
			}
			if( null != _enemies )
			{
				DontDestroyOnLoad(_enemies);
			}
			
			// Only the kept instance runs the base Awake.
			base.Awake();
		}
	}

	public override void Start () 
	{
		base.Start();
	}
	
	public override void OnEnable()
	{
		if(!this._isEnabled ) 
		{
			this._isEnabled = true;
			
			Messenger<Parameters>.AddListener(gameObject, "UpdateLoadingShip", OnUpdateLoadingShip);
			Messenger.AddListener(gameObject, "ShowLoading", OnShowLoading);
			Messenger.AddListener(gameObject, "HideLoading", OnHideLoading);
			base.OnEnable();
		
			if (null != _friendlies)
			{
				_friendlies.repositionOnEnable = false;
				_friendlies.gameObject.SetActive(true);
			}
			
			if (null != _enemies)
			{
				_enemies.repositionOnEnable = false;
				_enemies.gameObject.SetActive(true);
			}
		}
	}
	
	public override void OnDisable()
	{
		if( this._isEnabled )
		{
			this._isEnabled = false;

			
			Messenger<Parameters>.RemoveListener(gameObject, "UpdateLoadingShip", OnUpdateLoadingShip);
			Messenger.RemoveListener(gameObject, "ShowLoading", OnShowLoading);
			Messenger.RemoveListener(gameObject, "HideLoading", OnHideLoading);
			base.OnDisable();
			
			if (null != _friendlies)
			{
				_friendlies.gameObject.SetActive(false);
			}
			
			if (null != _enemies)
			{
				_enemies.gameObject.SetActive(false);
			}
		}
	}

	public override void OnBringInStart( EZTransition EZTFinished )
	{
		base.OnBringInStart( EZTFinished );
		JavaScriptCommunicator.OnInGame();
	}
	
	public override void OnDismissEnd( EZTransition EZTFinished )
	{
		base.OnDismissEnd( EZTFinished );
		// A fresh dictionary drops every player handle, matching the ClearList calls on both
		// lists.
		_loadingShips = new Dictionary<int, Dictionary<long, PlayerInfo>>();
		if( null != _friendlies )
		{
			_friendlies.ClearList( true );
		}
		if( null != _enemies ) 
		{
			_enemies.ClearList( true );
		}
		Destroy( this.gameObject );
		// Reset after Destroy is requested so the next instance's Awake is accepted.
		m_Init = false;
	}
		
	private void OnShowLoading()
	{
		if(!m_IsVisible) {
			BringIn();
		}
	}
	
	private void OnHideLoading()
	{
		Dismiss();
	}

    /// <summary>
    /// Unpacks the payload; p must not be null.
    /// </summary>
    private void OnUpdateLoadingShip(ref Parameters p) 
    { 
        UpdateLoadingShip(p.name, p.team, p.playerID, p.shipIndex, p.shipSkinIndex, p.weaponIndex, p.shipMasteryLevel, p.weaponMasteryLevel, p.curStatus);
    }
	
	
	private void UpdateLoadingShip(string 			name, 
									int 			team, 
									long 			playerID, 
									int 			shipIndex, 
									int 			shipSkinIndex, 
									int 			weaponIndex, 
									int 			shipMasteryLevel, 
									int 			weaponMasteryLevel, 
									LoadingStatus 	curStatus)
	{
		// Any update shows the panel, so an update alone can bring it in without ShowLoading.
		if(!m_IsVisible) {
			BringIn();
		}
		
		if( null != _localPlayerName )
		{
			// Fetched by broadcast; if no listener answers it stays 0 and only matches a player ID
			// of 0.
			long accountID = 0L;
			Messenger<long>.BroadcastToAllListeners("EndAPI:GetLocalAccountID", ref accountID);
			bool isLocalPlayer = ( playerID == accountID );
			if( isLocalPlayer && _localPlayerName.Text != name )
			{
				_localPlayerName.Text = name;
			}
		}

		// At least one list is needed to place items; the local name above is still updated
		// without them.
		if (null == _friendlies && null == _enemies)
		{
			return;
		}
		
		Dictionary<long, PlayerInfo>	_teamList = null;
		// Team groups are created on first sight.
		if (!_loadingShips.TryGetValue(team, out _teamList))
		{	// no team list is available, add it
			_teamList = new Dictionary<long, PlayerInfo>();
			_loadingShips[team] = _teamList;
		}
				
		PlayerInfo reference;
		// An unseen player gets a full item built; a known player only gets a status update in the
		// else branch.
		if (!_teamList.TryGetValue(playerID, out reference))
		{
			// Container object at the origin that parents the ship, weapon, info and name pieces.
			GameObject gameObj = new GameObject("PlayerLoadingObject");
			gameObj.transform.position = new Vector3(0f, 0f, 0f);
			UIListItemContainer container = gameObj.AddComponent<UIListItemContainer>();
			//Add the ship thumbnail
			GameObject ship = GameObject.Instantiate(_shipPrefab) as GameObject;

			PanelShipThumbnail shipSS = ship.GetComponent<PanelShipThumbnail>();
			shipSS.SetSelectedSkin(shipSkinIndex);
			shipSS.ChangeShipType(shipIndex);
			shipSS.SetPortraitOnlyMode();
			shipSS.SetMasteryLevel(shipMasteryLevel);

			// ensure loadout position is proper
			ship.transform.position = new Vector3(0f, 0f, 0f);

			// Skips the scale write when the setting is effectively 1, leaving the prefab's own
			// scale.
			if( !Mathf.Approximately( _shipScale, 1.0f ) )
			{
				ship.transform.localScale = new Vector3( _shipScale, _shipScale, _shipScale );
			}

			ship.transform.parent = gameObj.transform;
			Utilities.ScanChildrenUpward(ship.transform);

			//Add the weapon thumbnail
			GameObject weapon = GameObject.Instantiate(_weaponPrefab) as GameObject;
			container.AddChild(weapon);
			PanelShipThumbnail weaponSS = weapon.GetComponent<PanelShipThumbnail>();
			weaponSS.ChangeShipType(weaponIndex);
			weaponSS.SetPortraitOnlyMode();
			weaponSS.SetMasteryLevel(weaponMasteryLevel);
			

			if( !Mathf.Approximately( _weaponScale, 1.0f ) )
			{
				weapon.transform.localScale = new Vector3( _weaponScale, _weaponScale, _weaponScale );
			}

			weapon.transform.parent = gameObj.transform;
			// Offsets are local to the container, so they are set after parenting.
			weapon.transform.localPosition = _weaponOffset;
			Utilities.ScanChildrenUpward(weapon.transform);
			
			//Add the player info
			GameObject info = GameObject.Instantiate(_infoPrefab) as GameObject;
			container.AddChild(info);
			info.transform.parent = gameObj.transform;
			info.transform.localPosition = _infoOffset;
			Utilities.ScanChildrenUpward(info.transform);
			
			//Add the player name
			GameObject pname = GameObject.Instantiate(_namePrefab) as GameObject;
			container.AddChild(pname);
			pname.transform.parent = gameObj.transform;
			pname.transform.localPosition = _nameOffset;
			Utilities.ScanChildrenUpward(pname.transform);
			
			reference = new PlayerInfo(); 
			reference.status = curStatus;
			reference.statusText = info.GetComponentInChildren<SpriteText>(); 
			reference.nameText = pname.GetComponentInChildren<SpriteText>();
			// Stored before the texts below are written; PlayerInfo is a struct, but the copy
			// holds the same SpriteText objects, so those writes still show.
			_teamList[playerID] = reference;

            switch (curStatus)
            {
            case LoadingStatus.DISCONNECTED:
                reference.statusText.Text = "[#db7d7d]Disconnected";
                break;
            case LoadingStatus.LOADING:
                reference.statusText.Text = "[#959595]Loading";
                break;
            case LoadingStatus.READY:
                reference.statusText.Text = "[#cdff7f]Ready";
                break;
            default:
                reference.statusText.Text = curStatus.ToString();
                break;
            }
            reference.nameText.Text = name;

			// Team 0 goes to friendlies; every other team number goes to enemies.
			if (team == 0)
			{
				if( null != _friendlies )
				{
					_friendlies.AddItem(gameObj);
				}
			}
			else
			{
				if( null != _enemies )
				{
					_enemies.AddItem(gameObj);
				}
			}
		}
		else
		{
            // only update if the status has changed
            if (curStatus != reference.status)
			{
                // Later updates show the bare enum name, e.g. READY shows as READY without the
                // colored text used at creation.
                reference.statusText.Text = curStatus.ToString();
				reference.status = curStatus;
				// PlayerInfo is a struct, so the changed copy must be written back or the stored
				// status would stay old and the same status would rewrite the text again next
				// time.
				_teamList[playerID] = reference;
			}
		}
	}
}
