using UnityEngine;

/// <summary>
/// One gear slot. It is locked until the user's level reaches the slot's required level and shows a
/// lock icon until then. Once unlocked it shows the socketed tech's icon, or a dragon thumbnail.
/// Changes only set a dirty flag and are applied in LateUpdate.
/// </summary>
public class PanelTechSlot : MonoBehaviour
{
	protected int		m_CurrentTech = 0;
	protected int		m_SocketedTech = 0;
	protected bool		m_CanUse = false;
	protected int		m_RequiredLevel;
	protected bool		m_ControlsAreDirty = true;
	protected bool		m_MouseIsOver = false;
	
	public int			m_SlotIndex = 0; // For tech panel to determine data
	
	public PanelTech	m_TechPanel = null;
	
	public WebUIImage	m_DragonImage = null;
	
	protected UIButton	m_ThisButton = null;
	protected GameObject m_LockedIcon = null;
	protected GameObject m_TechIcon = null;
	
	/// <summary>
	/// Shared by every slot, so several slots rebuilding in the same frame cause a single child
	/// rescan. The first CheckScanChildren to run clears it for all.
	/// </summary>
	protected static bool sm_RequiresScanChildren = false;
	
	void OnEnable()
	{
		// Listeners live only while enabled, so a disabled slot receives none of these updates.
		Messenger.AddListener(gameObject, "EndAPI:UserInfoRefreshed", OnLoadUserInfo);
		Messenger.AddListener(gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserInfo);
		Messenger<int, int>.AddListener(gameObject, "SocketTechSuccessful", OnSocketTechSuccessful);
		Messenger.AddListener(gameObject, "TechLoaded", OnTechLoaded);
	}
	
	void OnDisable()
	{
		Messenger.RemoveListener(gameObject, "EndAPI:UserInfoRefreshed", OnLoadUserInfo);
		Messenger.RemoveListener(gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserInfo);
		Messenger<int, int>.RemoveListener(gameObject, "SocketTechSuccessful", OnSocketTechSuccessful);
		Messenger.RemoveListener(gameObject, "TechLoaded", OnTechLoaded);
	}
	
	// Use this for initialization
	void Start ()
	{
		if (m_TechPanel != null && m_TechPanel.m_TechProgressionPrefab != null)
		{
			// Without a tech panel or progression prefab the required level stays 0, so any user
			// of level 0 or above can use the slot.
			m_RequiredLevel = m_TechPanel.m_TechProgressionPrefab.GetLevelRequirementForSlot(m_SlotIndex);
		}
		
		// Determine if the user is logged in yet
		bool bLoaded = false;
		// A listener answers through the ref bool. If nothing answers it stays false, and the slot
		// waits for the user-info messages instead.
		Messenger<bool>.BroadcastToAllListeners("EndAPI:IsUserLoaded", ref bLoaded);
		if (bLoaded == true)
		{
			RefreshStatus();
		}
		
		m_ThisButton = GetComponent<UIButton>();
		if (m_ThisButton != null)
		{
			m_ThisButton.AddInputDelegate(OnInputDelegate);
		}
	}
	
	void FixedUpdate()
	{
		// Exit is polled only while hovered; entry comes through the input delegate.
		if (m_MouseIsOver == true)
		{
			CheckIfMouseExited();
		}
	}
	
    void LateUpdate()
    {
		if (m_ControlsAreDirty == true)
		{
			// Cleared first, so anything that dirties the slot later in this frame is handled on
			// the next LateUpdate.
			m_ControlsAreDirty = false;
			// May have new controls, so we could have deleted one that had mouse pointer on it
			if (m_MouseIsOver == true)
			{
				CheckIfMouseExited();
			}
			
			RefreshControls();
		}
		
		// We can hit some pretty bizarre setups with drag and drop, so allow updating at all times to ensure we don't miss enabling the colliders as expected
		CheckIfMouseOver();
    }
	
	void OnLoadUserInfo()
	{
		RefreshStatus();
	}
	
	public void RefreshStatus()
	{
		// With no user record the slot is treated as locked.
		bool CanUse = false;
		
		// Fetch the user info
		QuavaVoAPIModels.UserRecord UserData = null;
		Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref UserData);
		if (UserData != null)
		{
			// Level must be LTE to the user's level
			CanUse = (UserData.Lvl >= m_RequiredLevel);
		}
		
		// Flag for update
		if (CanUse != m_CanUse)
		{
			m_CanUse = CanUse;
			// Only a change in lock state triggers a rebuild, so repeated user-info refreshes are
			// cheap.
			m_ControlsAreDirty = true;
		}
	}
	
	// Refreshes what we show based on our current data
	public void RefreshControls()
	{
		// Each helper returns true when it changed the hierarchy. OR-ing them means any change
		// schedules one rescan.
		bool bChangedStructure = false;
		if (m_CanUse == true)
		{
			bChangedStructure |= DestroyLockIcon();
			// An unlocked slot whose icon already matches the socketed tech is left untouched.
			if (m_SocketedTech != m_CurrentTech)
			{
				bChangedStructure |= DestroyTechIcon();
				bChangedStructure |= CreateTechIcon();
			}
		}
		else
		{
			// A locked slot never shows its tech, even if one is socketed.
			bChangedStructure |= DestroyTechIcon();
			bChangedStructure |= CreateLockIcon();
		}
		
		if (bChangedStructure == true)
		{
			sm_RequiresScanChildren = true;
			
			// We need to allow the GUI engine to update before we scan
			Invoke("CheckScanChildren", 0);
		}
	}
	
	void CheckScanChildren()
	{
		if (sm_RequiresScanChildren == true)
		{
			Utilities.ScanChildrenUpward(transform);
		}
		
		sm_RequiresScanChildren = false;
	}
	
	// To be called BEFORE we destroy our button, in case it has any outstanding pointer state
	private bool DestroyTechIcon()
	{
		if (m_TechIcon != null)
		{
			// If we have a lock icon destroyed in the scene via the frame, we get warnings thrown at us for a destroyed object referenced
			// Remove it so that it doesn't get told of input updates etc
			TechButton TechButton = m_TechIcon.GetComponent<TechButton>();
			TechButton.RemoveInputDelegate(OnInputDelegate);
			TechButton.RemoveDragDropDelegate(OnTechButtonDragDrop);
			
			Destroy(m_TechIcon);
			// Resetting to 0 makes IsEmpty true and forces CreateTechIcon on the next refresh.
			m_CurrentTech = 0;
			
			return true;
		}
		return false;
	}
	
	private bool CreateTechIcon()
	{
		// The icon-list path takes priority. The dragon image is used only when no tech panel or
		// icon list is assigned.
		if ((m_SocketedTech != 0) && (m_TechPanel != null) && (m_TechPanel.m_TechIconList != null))
		{
			TechButton TechButton = m_TechPanel.m_TechIconList.CreateTechButton(m_SocketedTech);
			if (TechButton != null)
			{
				// Set only on success. If the button cannot be created yet, the mismatch remains
				// and OnTechLoaded marks the slot dirty again.
				m_CurrentTech = m_SocketedTech;
				
				// We can only use the QD version ourselves from within the frame
				TechButton.m_IsStoreItem = false;
				TechButton.AddInputDelegate(OnInputDelegate);
				TechButton.AddDragDropDelegate(OnTechButtonDragDrop);
				TechButton.dragOffset = 10;
				
				// Attach it under us (snap to us)
				m_TechIcon = TechButton.gameObject;
				// The prefab's own position is treated as an offset from the slot, pulled 0.01
				// toward the camera. Example: a prefab at (0,0,0) lands at the slot's position
				// minus 0.01 in z.
				Vector3 LocalOffset = m_TechIcon.transform.position - new Vector3(0,0,0.01f); // Slightly closer to the lens than the pane itself
				m_TechIcon.transform.position = transform.position + LocalOffset;
				m_TechIcon.transform.parent = transform;
				
				return true;
			}
		}
		else if ((m_DragonImage != null) && (m_SocketedTech != 0))
		{
			QuavaVoAPIModels.Option DragonOption = null;
			Messenger<int, QuavaVoAPIModels.Option>.BroadcastToAllListeners("EndAPI:GetOption", ref m_SocketedTech, ref DragonOption);
			
			// If no listener supplies the option the image is left as it was, but the branch still
			// reports a change.
			if (DragonOption != null)
			{
				m_DragonImage.LoadImage(DragonOption.ThumbnailUrl);
			}
		
			return true;
		}
		
		// No change
		return false;
	}
	
	private bool DestroyLockIcon()
	{
		if (m_LockedIcon != null)
		{
			Destroy(m_LockedIcon);
			m_LockedIcon = null;
			
			return true;
		}
		return false;
	}
	
	private bool CreateLockIcon()
	{
		if ((m_LockedIcon == null) && (m_TechPanel != null) && (m_TechPanel.m_LockedTechIcon != null))
		{
			m_LockedIcon = Instantiate(m_TechPanel.m_LockedTechIcon) as GameObject;
			
			if (m_LockedIcon != null)
			{
				// As with tech icons, the prefab's position is an offset from the slot.
				Vector3 LocalOffset = m_LockedIcon.transform.position;
				m_LockedIcon.transform.position = transform.position + LocalOffset;
				m_LockedIcon.transform.parent = transform;
				SpriteText Text = m_LockedIcon.GetComponentInChildren<SpriteText>();
				if (Text != null)
				{
					// The lock label shows the level needed to unlock this slot.
					Utilities.UpdateTextOnParentAndChildren(Text, m_RequiredLevel.ToString(), false);
				}
				
				return true;
			}
		}
		
		// No change
		return false;
	}
	
	/// <summary>
	/// Actions to take when the mouse enters this button
	/// </summary>
	private void MouseOver()
	{
		m_MouseIsOver = true;
		SendMouseOverMessage(true);
	}
	
	/// <summary>
	/// Actions to take when the mouse leaves this button
	/// </summary>
	private void MouseOff()
	{
		m_MouseIsOver = false;
		SendMouseOverMessage(false);
	}

	private void SendMouseOverMessage(bool MouseIsOver)
	{
		PanelTechDetails.MouseOverTechParams Params = new PanelTechDetails.MouseOverTechParams();
		Params.Enable = MouseIsOver;
		Params.TechID = m_SocketedTech;
		// The details panel receives the slot's lock state and required level along with the tech
		// ID. Enable carries whether the pointer entered or left.
		Params.Locked = !m_CanUse;
		Params.RequiredLevel = m_RequiredLevel;
		Params.SlotIndex = m_SlotIndex;
		Messenger<PanelTechDetails.MouseOverTechParams>.BroadcastToAllListeners("MouseOverTech", ref Params);
	}
	
	/// <summary>
	/// Checks if the mouse is no longer over the collider that it is supposed to be
	/// This should be called from FixedUpdate if we are currently aware of the mouse being over us
	/// </summary>
	private void CheckIfMouseExited()
	{
		if ((m_ThisButton != null) && (m_ThisButton.collider != null))
		{
			Vector3 MousePosition = VelsaZoUtilities.GetStereoscopicCameraMousePosition();
			Ray MouseRay = m_ThisButton.RenderCamera.ScreenPointToRay(MousePosition);
			RaycastHit Hit;
			// Only this button's own collider is tested; a miss means the pointer has left.
			if (m_ThisButton.collider.Raycast(MouseRay, out Hit, Mathf.Infinity) == false)
			{
				MouseOff();
			}
		}
	}
	
	/// <summary>
	/// Checks if the mouse IS over the collider that it is supposed to be
	/// This should be called from LateUpdate, to update the colliders and such in the same frame that they were either spawned in the frame or otherwise updated
	/// </summary>
	private void CheckIfMouseOver()
	{
		if ((m_ThisButton != null) && (m_ThisButton.collider != null))
		{
			Vector3 MousePosition = VelsaZoUtilities.GetStereoscopicCameraMousePosition();
			Ray MouseRay = m_ThisButton.RenderCamera.ScreenPointToRay(MousePosition);
			RaycastHit Hit;
			// The state is forced every LateUpdate from the actual ray, so hover highlighting
			// stays correct even during drag and drop.
			if (m_ThisButton.collider.Raycast(MouseRay, out Hit, Mathf.Infinity) == false)
			{
				m_ThisButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
			}
			else
			{
				m_ThisButton.SetControlState(UIButton.CONTROL_STATE.OVER);
			}
		}
	}
	
	/// <summary>
	/// Returns whether or not this slot is locked due to user level
	/// </summary>
	public bool IsLocked()
	{
		return (!m_CanUse);
	}
	
	/// <summary>
	/// Returns whether or not this slot currently has a tech in it
	/// </summary>
	public bool IsEmpty()
	{
		// This reflects the displayed icon, not m_SocketedTech. A slot whose tech is still loading
		// reports empty.
		return (m_CurrentTech == 0);
	}
	
	/// <summary>
	/// EZGUI callback for use with the button component
	/// </summary>
	public void OnInputDelegate(ref POINTER_INFO ptr)
	{
		// Mouse is over us
		if ((ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE) ||
			(ptr.evt == POINTER_INFO.INPUT_EVENT.NO_CHANGE))
		{
			// MOVE and NO_CHANGE arrive repeatedly. The guard sends the mouse-over message once
			// per entry.
			if (m_MouseIsOver == false)
			{
				MouseOver();
			}
		}
		// Mouse is gone
		else if (ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF)
		{
			if (m_MouseIsOver == true)
			{
				// MOVE_OFF is confirmed by a raycast before the pointer is treated as gone.
				CheckIfMouseExited();
			}
		}
	}
	
	public void OnTechButtonDragDrop(EZDragDropParams parms)
	{
		switch (parms.evt)
		{
			// The outcome depends on where the drag ends. On an unlocked slot the techs swap. On a
			// locked slot nothing is sent and the drag returns normally. Anywhere else the tech is
			// unsocketed.
			case EZDragDropEvent.CancelDone:
			{
				// Thou shalt not remove the tech from thy slot
				bool DroppedEmpty = false;
				if (parms.dragObj.DropTarget != null)
				{
					// Did we drop it on a target
					PanelTechSlot TechSlot = Utilities.GetComponentInParents<PanelTechSlot>(parms.dragObj.DropTarget);
					if (TechSlot != null)
					{
						// We dropped it on a slot frame
						DroppedEmpty = true;
						if (TechSlot.m_CanUse == true)
						{
							// Stop that awful snapping motion
							Utilities.CancelDragInstant(parms.dragObj);
							
							// Swap the tech
							Messenger<int, int>.BroadcastToAllListeners("AttemptToSwapTech", ref m_SlotIndex, ref TechSlot.m_SlotIndex);
						}
					}
				}
				
				// We didn't land on a slot frame, go back
				if (DroppedEmpty == false)
				{
					// Stop that awful snapping motion
					Utilities.CancelDragInstant(parms.dragObj);
					
					// Unsocket the tech
					int TechSlotZero = 0;
					// Option 0 is the empty value, matching m_SocketedTech == 0 meaning no tech.
					Messenger<int, int>.BroadcastToAllListeners("AttemptToSocketTech", ref TechSlotZero, ref m_SlotIndex);			
				}
				
				break;
			}
		}
	}
	
	private void OnTapTechSlot()
	{
		Messenger<int>.BroadcastToAllListeners("SelectedSlotToEquip", ref m_SlotIndex);
	}
	
	public void OnSocketTechSuccessful(ref int optionID, ref int slotIndex)
	{
		// Is this our frame?
		if (m_SlotIndex != slotIndex)
		{
			// The broadcast reaches every slot; only the slot with the matching index reacts.
			return;
		}
		
		// Re-socketing the same option does not rebuild the icon.
		if (m_SocketedTech != optionID)
		{
			// Socket this tech
			m_SocketedTech = optionID;
			m_ControlsAreDirty = true;
		}
	}
	
	public void OnTechLoaded()
	{
		if (m_SocketedTech != m_CurrentTech)
		{
			// May have just failed to attach because we were still loading
			m_ControlsAreDirty = true;
		}
	}
}
