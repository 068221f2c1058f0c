/*
 * Fills one scoreboard row from a PlayerNode, tracks whether the pointer is over the row, and
 * refreshes the row when an honor request names its player. SetData stores the player and game
 * mode and rebuilds m_Cells, one slot per DataColumns member. It then calls SetCellValues, which
 * runs PopulateCellData to write the text, load the ship thumbnail, tint the row by team and
 * enable or dim the report, honor and friend buttons. Hover starts from the UIListItem input
 * delegate hooked in Awake. The exit is confirmed by raycasting against the row's collider, both
 * on MOVE_OFF and on every FixedUpdate while the row is hovered.
 */
using UnityEngine;


/// <summary>
/// Row of a table consisting of:
/// this row container game object
/// + Child cell game objects
/// + Child cell components
/// + Child cell text components
/// </summary>
public class UITableRow : MonoBehaviour 
{
	/// <summary>
	/// Each member's value is a slot index in m_Cells. The number of members must equal the number
	/// of child UITableCell components. Otherwise InitializeCellReferences fills no slot and every
	/// column is skipped.
	/// </summary>
	public enum DataColumns
	{
		  Ship			// 0
		, Level			// 1
		, Callsign		// 2
		, KillsPlayers	// 3
		, Deaths		// 4	
		, KDRatio		// 5
		, Assists		// 6
		, Score			// 7
		, ATOMs			// 8
		, AsPilot		// 9	
		, ReportButton	// 10	
		, HonorButton	// 11		
		, AddFriendButton	// 12
	};
	/// <summary>
	/// Used by the one-argument SetData. The two-argument overload overwrites it with the mode it
	/// is given.
	/// </summary>
	public GameMode.GameModeEnum m_GameTypeIndex = GameMode.GameModeEnum.DOTA;

    /// <summary>
    /// Rebuilt on every SetData. A null slot means that column is left untouched by
    /// PopulateCellData.
    /// </summary>
    UITableCell[] m_Cells; 	
	UIListItem myListItem = null;
	/// <summary>
	/// Last player passed to SetData. The honor handler matches against it, and it is sent with the
	/// hover broadcasts. OnDisable clears it.
	/// </summary>
	PlayerNode m_Player = null;
	bool m_IsMouseOver = false;
	
	/// <summary>
	/// Set once this row's player is honored. Nothing in this class sets it back to false, so the
	/// honor button stays dimmed for this row object afterwards.
	/// </summary>
	bool m_SentHonorRequest = false;


	// Use this for initialization
	void Awake ()
	{
		// Hover detection depends on this component: without it no input delegate is added, and
		// CheckIfMouseExited does nothing.
		myListItem = gameObject.GetComponent<UIListItem>();
		
		if (null != myListItem)
		{
			myListItem.AddInputDelegate(OnMainButtonInputDelegate);
		}
	}


    void OnEnable()
    {
		// Subscribed only while enabled, so inactive rows ignore honor results. The listener is
		// removed again in OnDisable.
		Messenger<long, long, int>.AddListener(gameObject, "EndAPI:RequestHonorPlayer", OnRequestHonorPlayer);
    }

    void OnDisable()
    {
		Messenger<long, long, int>.RemoveListener(gameObject, "EndAPI:RequestHonorPlayer", OnRequestHonorPlayer);
	
		// A row disabled while hovered broadcasts an exit first, so listeners do not keep a stale
		// hover. This has to run before m_Player is cleared, so the broadcast still carries the
		// player.
		if (m_IsMouseOver)
		{
			MouseExited();
		}
		
		m_Player = null;
	}
	
	//Set the data for the table using a player node
	//this function is virtual and can be overridden for custom data
	public virtual void SetData(PlayerNode PlayerToCopyFrom)
    {
		//Call the main set method
		SetData(PlayerToCopyFrom, m_GameTypeIndex);        
    }

	/// <summary>
	/// With a null player, m_Player becomes null but the cells keep whatever they showed before.
	/// </summary>
	public virtual void SetData(PlayerNode PlayerToCopyFrom, GameMode.GameModeEnum GameTypeIndex)
	{
		m_GameTypeIndex = GameTypeIndex;
		m_Player = PlayerToCopyFrom;
        if (PlayerToCopyFrom != null)
        {
            // Cell references are gathered again on every call, so cells added or removed since
            // the last call are picked up.
            InitializeCellReferences();
            SetCellValues(PlayerToCopyFrom);            
        }
        else
        {
            Debug.LogError("Passed in a null PlayerNode.");
        }
	}
			
    //Set the data for the table using a string array
    public void SetData(string[] values)
    {
        InitializeCellReferences();
        // m_Cells always has one slot per DataColumns member, so this check requires exactly that
        // many values.
        if (values.Length != m_Cells.Length)
        {
            Debug.LogError("Mismatch in array sizes for cells and child components. Verify child cells correct in scene:" + values.Length + ":" + m_Cells.Length);
            return;
        }

    }

	//Initialize the cell array to all the cells
    void InitializeCellReferences()
    {
        // With the current enum this is 13 members, numbered 0 to 12.
        int enumSize = System.Enum.GetValues(typeof(DataColumns)).Length;
        m_Cells = new UITableCell[enumSize];
		
		// gets all row components from row, #cells must match #entries in Enum
		UITableCell[] cellComponents = GetComponentsInChildren<UITableCell>(true);		
		
		// The mapping is all or nothing. Two cells reporting the same column index leave another
		// slot null, and an index outside 0 to 12 throws IndexOutOfRangeException.
		if (cellComponents.Length == m_Cells.Length) 
		{
			foreach(UITableCell cell in cellComponents)
			{
				m_Cells[cell.GetColumnIndex()] = cell;
			}
		}
		else 
		{
            Debug.LogError("Mismatch in array sizes for cells and child components. Update either Enum or children objects or both.");
        }
    }


    // Update cells with specified data, only for the enum items.
	void PopulateCellData(PlayerNode PlayerToCopyFrom)
    {
		// A team of -1 skips the tint. Otherwise the team colour replaces the row colour but the
		// existing alpha is kept: an alpha of 0.5 stays 0.5 while the hue changes.
		if (null != myListItem && PlayerToCopyFrom.Metrics.Team != -1)		// Only works for Team Deathmatch, not Standard type.
		{
            float fAlphaOn = myListItem.Color.a;
            
            Color newColor = PlayerNode.GetTeamData(PlayerToCopyFrom.Metrics.Team).color;
            newColor.a = fAlphaOn;
            myListItem.Color = newColor;
		}
		
        if (null != m_Cells[(int)DataColumns.Ship])
        {
			// Searches inactive children as well. If the option lookup fails, the image keeps
			// whatever it last loaded.
			WebUIImage shipImage = Utilities.GetComponentInChildren<WebUIImage>(m_Cells[(int)DataColumns.Ship].gameObject, true); // no searching for specific names!
			
			if (null != shipImage)
			{
				QuavaVoAPIModels.Option option = null;
				
				if (QuavaVoAPIUtilities.GetOption(PlayerToCopyFrom.Metrics.ShipOptionID, out option))
				{
					shipImage.LoadImage(option.ThumbnailUrl);
				}
			}
        }
        if (null != m_Cells[(int)DataColumns.AsPilot])
        {
			QuavaVoAPIModels.Option option = null;
			
			// The AsPilot cell shows the translated "Misc_withWeapon" text built from the weapon
			// option's name. If the lookup fails, the cell text is left unchanged.
			if (QuavaVoAPIUtilities.GetOption(PlayerToCopyFrom.Metrics.WeaponOptionID, out option))
			{
				string text = LocalizationManager.Translate("Misc_withWeapon", null, option.Name);
				m_Cells[(int)DataColumns.AsPilot].SetText(text);
			}
        }
	
        if (null != m_Cells[(int)DataColumns.Level])
        {
            m_Cells[(int)DataColumns.Level].SetText(PlayerToCopyFrom.Metrics.Level.ToString());
        }
        if (null != m_Cells[(int)DataColumns.Callsign])
        {
            m_Cells[(int)DataColumns.Callsign].SetText(PlayerToCopyFrom.Metrics.Handle);
        }
        if (null != m_Cells[(int)DataColumns.Level])
        {
            m_Cells[(int)DataColumns.Level].SetText(PlayerToCopyFrom.Metrics.Level.ToString());
        }
        if (null != m_Cells[(int)DataColumns.KillsPlayers])
        {
            m_Cells[(int)DataColumns.KillsPlayers].SetText(PlayerToCopyFrom.Metrics.Totals.GetKills(Stats.OpponentType.Player).ToString());
        }
        if (null != m_Cells[(int)DataColumns.Deaths])
        {
            m_Cells[(int)DataColumns.Deaths].SetText(PlayerToCopyFrom.Metrics.Totals.TotalDeaths.ToString());
        }
        if (null != m_Cells[(int)DataColumns.KDRatio])
        {
            // Always one decimal place: 2.345 shows as "2.3" and 1 shows as "1.0".
            string kdRatioByOnePointZero = string.Format("{0:0.0}", PlayerToCopyFrom.Metrics.Totals.KdRatio);
            m_Cells[(int)DataColumns.KDRatio].SetText(kdRatioByOnePointZero);
        }
        if (null != m_Cells[(int)DataColumns.Assists])
        {
            m_Cells[(int)DataColumns.Assists].SetText(PlayerToCopyFrom.Metrics.Totals.GetAssists(Stats.OpponentType.Player).ToString());
        }
        if (null != m_Cells[(int)DataColumns.Score])
        {
            m_Cells[(int)DataColumns.Score].SetText(PlayerToCopyFrom.Metrics.Score.ToString());
        }        
        if (null != m_Cells[(int)DataColumns.ATOMs])
        {
            m_Cells[(int)DataColumns.ATOMs].SetText(PlayerToCopyFrom.Metrics.Totals.AtomCollected.ToString());
        }
		// report button
        if (null != m_Cells[(int)DataColumns.ReportButton])
        {
            UIButton uiButton = m_Cells[(int)DataColumns.ReportButton].GetComponent<UIButton>();
			
			// Bots and the local player cannot be reported, so the button is disabled and dimmed
			// to 0.4 alpha.
			if (PlayerToCopyFrom.m_IsBot || PlayerToCopyFrom.m_IsMe)
            {
				if (null != uiButton)
				{
					uiButton.controlIsEnabled = false;

					Utilities.SetAlphaOnParentAndChildrenButtonsSpritesAndText(uiButton.gameObject, 0.4f);
				}
            }
            else
            {
				if (null != uiButton)
				{
					uiButton.controlIsEnabled = true;
					
					Utilities.SetAlphaOnParentAndChildrenButtonsSpritesAndText(uiButton.gameObject, 1.0f);
				}
				
				// Account ID and handle are handed to the report script only for players who can
				// be reported.
				ButtonReportPlayer reportBtnScript = m_Cells[(int)DataColumns.ReportButton].GetComponent<ButtonReportPlayer>();
				
				if (null != reportBtnScript)
				{
					reportBtnScript.SetAccountInfo(PlayerToCopyFrom.Metrics.EndAccountID, PlayerToCopyFrom.Metrics.Handle);
				}
            }
        }
		// honor button		
		if (null != m_Cells[(int)DataColumns.HonorButton])
        {
			UIButton uiButton = m_Cells [(int)DataColumns.HonorButton].GetComponent<UIButton>();

			bool honorComplete = false;
			// honorComplete stays false unless an "IsGameOver" listener sets it true through the
			// ref. The honor button is therefore enabled only for another human player, only after
			// that flag is set, and only before this row has sent an honor.
			Messenger<bool>.BroadcastToAllListeners ("IsGameOver", ref honorComplete);
		
			 
			if (PlayerToCopyFrom.m_IsBot || PlayerToCopyFrom.m_IsMe || !honorComplete || m_SentHonorRequest)
            {
				
				if (null != uiButton)
				{
					uiButton.controlIsEnabled = false;
					
					Utilities.SetAlphaOnParentAndChildrenButtonsSpritesAndText(uiButton.gameObject, 0.4f);
				}
            }
            else
            {
				
				if (null != uiButton)
				{

					uiButton.controlIsEnabled = true;

					Utilities.SetAlphaOnParentAndChildrenButtonsSpritesAndText(uiButton.gameObject, 1.0f);

				}
            }
        }
		// friend button		
		if (null != m_Cells[(int)DataColumns.AddFriendButton])
        {
			UIButton uiButton = m_Cells [(int)DataColumns.AddFriendButton].GetComponent<UIButton>();
			bool bIsAlreadyFriend = false;
			// A listener fills bIsAlreadyFriend through the ref, for this player's account ID.
			Messenger<long, bool>.BroadcastToAllListeners("OnGetAlreadyFriend", ref PlayerToCopyFrom.Metrics.EndAccountID, ref bIsAlreadyFriend);
		
			if (PlayerToCopyFrom.m_IsBot || PlayerToCopyFrom.m_IsMe || bIsAlreadyFriend)
            {
				if (null != uiButton)
				{
					uiButton.controlIsEnabled = false;
					
					Utilities.SetAlphaOnParentAndChildrenButtonsSpritesAndText(uiButton.gameObject, 0.4f);
				}
            }
            else
            {
				
				if (null != uiButton)
				{
					uiButton.controlIsEnabled = true;

					Utilities.SetAlphaOnParentAndChildrenButtonsSpritesAndText(uiButton.gameObject, 1.0f);

				}

				// Only players who are neither bots, the local player nor already friends get
				// their platform user ID passed to the friend script.
				ButtonFriendNeighbor addFriendScript = m_Cells[(int)DataColumns.AddFriendButton].GetComponent<ButtonFriendNeighbor>();
				
				if (null != addFriendScript)
				{
					addFriendScript.SetAccountInfo(PlayerToCopyFrom.Metrics.PlatformUserID);
				}
            }
        }
		
		// update all mastery cells.
		MasteryKeeper[] masteryCells = GetComponentsInChildren<MasteryKeeper>(true);
		
		foreach(MasteryKeeper mastery in masteryCells)
		{
			mastery.SetFromPlayerNode(PlayerToCopyFrom);
		}
	}


    void SetCellValues(PlayerNode PlayerToCopyFrom)
    {
        PopulateCellData(PlayerToCopyFrom);
    }

	
	/// <summary>
	/// Only the row whose player has the target account ID reacts. Re-running SetData with the flag
	/// now set dims and disables its honor button.
	/// </summary>
	void OnRequestHonorPlayer(ref long TargetAccountID, ref long MatchID, ref int HonorOptionID)
	{
		if (null != m_Player && m_Player.Metrics.EndAccountID == TargetAccountID)			// This row is for the player getting honored, show it as 'disabled'.
		{
			m_SentHonorRequest = true;
			SetData(m_Player);					// update to show it was honored.
		}
	}
	

    public void OnMainButtonInputDelegate(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE)
        {
			// A MOVE event starts hovering only once. MOVE_OFF does not exit directly: the raycast
			// check decides.
			if (false == m_IsMouseOver)
			{
				MouseEntered();
			}
        }
        else if (POINTER_INFO.INPUT_EVENT.MOVE_OFF == ptr.evt)
        {
			if (m_IsMouseOver)
			{
				CheckIfMouseExited();
			}
        }
    }
	
	public void MouseEntered()
	{
		m_IsMouseOver = true;
		// Listeners receive the hover flag and the row's player by ref. m_Player may be null if no
		// data has been set.
		Messenger<bool,PlayerNode>.BroadcastToAllListeners("MouseOverTableRow", ref m_IsMouseOver, ref m_Player);
	}
	
	public void MouseExited()
	{
		m_IsMouseOver = false;
		Messenger<bool,PlayerNode>.BroadcastToAllListeners("MouseOverTableRow", ref m_IsMouseOver, ref m_Player);
	}


	
	/// <summary>
	/// Keeps polling while hovered, so an exit is caught even when no MOVE_OFF event arrives.
	/// </summary>
	void FixedUpdate()
	{
		if (m_IsMouseOver)
		{
			CheckIfMouseExited();
		}
	}
	

	void CheckIfMouseExited()
	{
		if (null != myListItem)
		{
			// The pointer position is turned into a ray through the list item's render camera and
			// tested against this row's collider. A miss means the pointer has left the row.
			Vector3 vMousePos = VelsaZoUtilities.GetStereoscopicCameraMousePosition();
			Ray mouseRay = myListItem.RenderCamera.ScreenPointToRay(vMousePos);
			RaycastHit hit;
			
			if (!collider.Raycast(mouseRay, out hit, Mathf.Infinity))
			{
				MouseExited();		// failed to hit; must be out of the bound of the row
			}
		}
	}
	
	/// <summary>
	/// Does nothing when there is no player, when the player is the local one, or when no
	/// "GetLocalTeam" listener sets a team, leaving it at -1.
	/// </summary>
	protected void OnHonorButtonPressed() 
	{	
		if (null == m_Player || m_Player.m_IsMe)
		{
			return;
		}
		
		int LocalTeam = -1;
		
		Messenger<int>.BroadcastToAllListeners("GetLocalTeam", ref LocalTeam);
		
		if (-1 == LocalTeam)
		{
			return;
		}
		
		bool bIsMyTeam = (LocalTeam == m_Player.Metrics.Team);
		// The row's world y position is sent so the honor panel can be placed next to this row.
		float fRowLocation = transform.position.y;
		
		Messenger<long, bool, float>.BroadcastToAllListeners("BringInHonorPanel", ref m_Player.Metrics.EndAccountID, ref bIsMyTeam, ref fRowLocation);
	}
	
}
