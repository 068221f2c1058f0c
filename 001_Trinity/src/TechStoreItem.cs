/*
 * Shows one store option as a tech entry and lets the player hover, select, drag or combine it.
 * UpdateDisplay asks message listeners for the Tech behind m_OptionID. When one answers, it shows
 * that tech's icon, used and unused counts, Roman-numeral tier and description. Otherwise an owned
 * option gets its thumbnail and a combine button, and an unknown option is blanked. Both buttons'
 * input delegates and FixedUpdate share m_MouseIsOver, which drives the MouseOverTech broadcasts
 * and gates selection. Dropping the tech button onto an unlocked PanelTechSlot broadcasts a socket
 * request.
 */
using UnityEngine;
using QuavaVo.MiniJSON;

public class TechStoreItem : QuavaVoAPIStoreItem {
  public SpriteText m_UsedCount;
  public SpriteText m_UnusedCount;
  public SpriteText m_Description;
  public UIButton m_TechButton;
  public UIButton m_InfoButton;
  public UIButton m_DragonCombineButton;
  public PackedSprite m_TechIconHolder;
  public WebUIImage m_DragonImgHolder;
  public SpriteText m_TechTierNumeral;
  public TechIconList m_TechIconList;
  protected string m_IconName;
  protected GameObject m_Icon;
  /// <summary>
  /// Shared hover flag for both buttons; it is set on the first move event and cleared only when a
  /// raycast finds the cursor off a button.
  /// </summary>
  protected bool m_MouseIsOver=false;

	/// <summary>
	/// Delegates are attached only to buttons assigned in the inspector, so either button may be
	/// left empty.
	/// </summary>
	public override void Start () {
    base.Start();
    if(null!=m_TechButton) {
      m_TechButton.AddInputDelegate(OnInputDelegate);
      m_TechButton.AddDragDropDelegate(OnTechButtonDragDrop);
      m_TechButton.dragOffset = 10;
    }
    if(null!=m_InfoButton) {
      m_InfoButton.AddInputDelegate(OnInputDelegateInfo);
      m_InfoButton.dragOffset = 10;
    }
	}

  /// <summary>
  /// While hovered, each physics step raycasts the tech button, so the hover ends once the cursor
  /// leaves its collider whatever input events arrive.
  /// </summary>
  private void FixedUpdate() {
    if(m_MouseIsOver) {
      CheckIfMouseExited();
    }
  }

  protected override void UpdateDisplay(int parentOptionID) {
    base.UpdateDisplay(parentOptionID);
    QuavaVoAPIModels.Option userOption = null;
    // userOption stays null when the user does not hold this option, and every branch below checks
    // for that.
    QuavaVoAPIUtilities.GetHasOption(m_OptionID, out userOption);
    Tech tech = null;
    // A listener fills tech by ref; if none answers it stays null and the owned-thumbnail or blank
    // branch runs instead.
    Messenger<int, Tech>.BroadcastToAllListeners("GetTechByOptionID", ref m_OptionID, ref tech);
    if(tech!=null) {
      string techIcon = tech.m_Icon;
      // The icon is rebuilt only when its name changes, so repeated refreshes keep the existing
      // instance.
      if(m_IconName!=techIcon) {
        CreateIcon(techIcon);
      }

      int used = 0;
      int unused = 0;
      Messenger<int, int>.BroadcastToAllListeners("GetUsedTechCount", ref m_OptionID, ref used);
      if(null!=userOption && null!=userOption.UserValues) {
        // Unused is owned copies minus socketed ones, for example 5 held and 2 used gives 3; it
        // stays 0 when there are no user values.
        unused = userOption.UserValues.Count - used;
      }
      Utilities.UpdateTextOnParentAndChildren(m_UsedCount, used.ToString());
      Utilities.UpdateTextOnParentAndChildren(m_UnusedCount, unused.ToString());
      Utilities.UpdateTextOnParentAndChildren(m_TechTierNumeral, Utilities.ToRoman(tech.m_Tier));
      Utilities.UpdateTextOnParentAndChildren(m_Description, null!=userOption ? userOption.Description : string.Empty);
    } else if (null!=userOption) {
      if(null!=m_DragonImgHolder && !string.IsNullOrEmpty(userOption.ThumbnailUrl)) {
        ClearIcon();
        Utilities.HideAllRecursively(m_DragonImgHolder.gameObject,false);
        m_DragonImgHolder.LoadImage(userOption.ThumbnailUrl);
        if(null!=m_DragonCombineButton) {
          // The combine button appears only with at least three held copies, the same threshold
          // OnDragonCombinePressed checks before sending a request.
          bool hasWithdrawnEnough = null!=userOption && null!=userOption.UserValues && userOption.UserValues.Count >= 3;
          m_DragonCombineButton.gameObject.SetActive(hasWithdrawnEnough);
        }
      } else if(null!=m_DragonImgHolder) {
        Utilities.HideAllRecursively(m_DragonImgHolder.gameObject,true);
      }
      // With no held copies the text fields are left unchanged rather than cleared.
      if(null!=userOption.UserValues && userOption.UserValues.Count>0) {

        Utilities.UpdateTextOnParentAndChildren(m_UsedCount, (99).ToString());
        Utilities.UpdateTextOnParentAndChildren(m_UnusedCount, userOption.UserValues.Count.ToString());
        Utilities.UpdateTextOnParentAndChildren(m_TechTierNumeral, Utilities.ToRoman(1));
        Utilities.UpdateTextOnParentAndChildren(m_Description, userOption.Description);
      }
    } else {
      ClearIcon();
      Utilities.UpdateTextOnParentAndChildren(m_UsedCount, (0).ToString());
      Utilities.UpdateTextOnParentAndChildren(m_UnusedCount, (0).ToString());
      Utilities.UpdateTextOnParentAndChildren(m_TechTierNumeral, string.Empty);
      Utilities.UpdateTextOnParentAndChildren(m_Description, string.Empty);
    }
  }

  /// <summary>
  /// The icon is detached before DestroyObject because destruction is deferred until the end of the
  /// frame, so the rescan of the holder no longer sees it as a child.
  /// </summary>
  private void ClearIcon() {
    if(null!=m_Icon) {
      m_Icon.transform.parent=null;
      GameObject.DestroyObject(m_Icon);
      m_Icon=null;
      Utilities.ScanChildrenUpward((null!=m_TechIconHolder) ? m_TechIconHolder.transform : this.transform);
    }

    // The name is reset even when no icon existed, so the next UpdateDisplay rebuilds the icon.
    m_IconName=null;
  }

  private void CreateIcon(string name) {
    ClearIcon();
    if(null!=m_TechIconHolder && null!=m_TechIconList) {
      PackedSprite prefab = m_TechIconList.GetIconPrefab(name);
      if(null!=prefab) {
        Vector3 desiredPos = m_TechIconHolder.transform.position;
        // Nudged 0.1 units along negative z so the icon sits apart from the holder sprite.
        desiredPos.z+=-0.1f;
        m_Icon = Object.Instantiate(prefab.gameObject, desiredPos, m_TechIconHolder.transform.rotation) as GameObject;
        if(null!=m_Icon) {
          m_Icon.transform.parent=m_TechIconHolder.transform;
          // A new icon takes on the holder's hidden state so it does not appear inside a hidden
          // panel.
          if(m_TechIconHolder.IsHidden()) {
            Utilities.HideParentAndChildrenButtonsSpritesAndText(m_Icon,true);
          }
          Utilities.ScanChildrenUpward(m_TechIconHolder.transform);
        }
      }
    }

    // The name is recorded even when no prefab was found, so a missing icon is not retried on
    // every refresh.
    m_IconName=name;
  }

  private void UpdateTechTierNumeral(Tech tech) {
    if(null!=m_TechTierNumeral) {
      if (null!=tech) {
      }
    }
  }

  private void OnTechButtonDragDrop(EZDragDropParams parms) {
    switch (parms.evt) {
      // If the drag ends over an unlocked slot, the button snaps back at once and the option id
      // and slot index are broadcast as a socket request.
      case EZDragDropEvent.CancelDone : { // tech drop on slot
        if(null!=parms.dragObj.DropTarget) {
          PanelTechSlot slot = Utilities.GetComponentInParents<PanelTechSlot>(parms.dragObj.DropTarget);
          if(null!=slot && !slot.IsLocked()) {
            Utilities.CancelDragInstant(parms.dragObj);
            Messenger<int, int>.BroadcastToAllListeners("AttemptToSocketTech", ref m_OptionID, ref slot.m_SlotIndex);
          }
        }
      } break;
      case EZDragDropEvent.DragEnter : {
      } break;
      case EZDragDropEvent.DragExit : {
      } break;
    }
  }

  private void MouseOver() {
    m_MouseIsOver=true;
    SendMouseOverMessage(true);
  }

  private void MouseOff() {
    m_MouseIsOver=false;
    SendMouseOverMessage(false);
  }

  private void SendMouseOverMessage(bool MouseIsOver) {
    PanelTechDetails.MouseOverTechParams mouseOverTechParms = new PanelTechDetails.MouseOverTechParams();
    mouseOverTechParms.Enable = MouseIsOver;
    mouseOverTechParms.TechID = m_OptionID;
    Messenger<PanelTechDetails.MouseOverTechParams>.BroadcastToAllListeners("MouseOverTech", ref mouseOverTechParms);
  }

  /// <summary>
  /// Casts a ray from the stereoscopic mouse position through the button's render camera, and ends
  /// the hover if the collider is missed.
  /// </summary>
  private void CheckIfMouseExited() {
    if(null!=m_TechButton && null!=m_TechButton.collider) {
      Vector3 pos = VelsaZoUtilities.GetStereoscopicCameraMousePosition();
      Ray r = m_TechButton.RenderCamera.ScreenPointToRay(pos);
      RaycastHit rhit;
      if(!m_TechButton.collider.Raycast(r, out rhit, float.PositiveInfinity)) {
        MouseOff();
      }
    }
  }

  private void CheckIfMouseExitedInfo() {
    if(null!=m_InfoButton && null!=m_InfoButton.collider) {
      Vector3 pos = VelsaZoUtilities.GetStereoscopicCameraMousePosition();
      Ray r = m_InfoButton.RenderCamera.ScreenPointToRay(pos);
      RaycastHit rhit;
      if(!m_InfoButton.collider.Raycast(r, out rhit, float.PositiveInfinity)) {
        MouseOff();
      }
    }
  }

  /// <summary>
  /// Move or idle events start the hover once. A move-off event is confirmed by a raycast before
  /// the hover ends.
  /// </summary>
  public void OnInputDelegate(ref POINTER_INFO ptr) {
    if (ptr.evt==POINTER_INFO.INPUT_EVENT.MOVE || ptr.evt==POINTER_INFO.INPUT_EVENT.NO_CHANGE) {
      if(!m_MouseIsOver) {
        MouseOver();
      }
    } else if(ptr.evt==POINTER_INFO.INPUT_EVENT.MOVE_OFF && m_MouseIsOver) {
      CheckIfMouseExited();
    }
  }

  /// <summary>
  /// Works like the tech button's delegate but checks the exit against the info button's collider,
  /// sharing the same hover flag.
  /// </summary>
  public void OnInputDelegateInfo(ref POINTER_INFO ptr) {
    if (ptr.evt==POINTER_INFO.INPUT_EVENT.MOVE || ptr.evt==POINTER_INFO.INPUT_EVENT.NO_CHANGE) {
      if(!m_MouseIsOver) {
        MouseOver();
      }
    } else if(ptr.evt==POINTER_INFO.INPUT_EVENT.MOVE_OFF && m_MouseIsOver) {
      CheckIfMouseExitedInfo();
    }
  }

  /// <summary>
  /// Selection is broadcast only while the item is hovered.
  /// </summary>
  private void OnTechSelected() {
    if(m_MouseIsOver) {
      Messenger<int>.BroadcastToAllListeners("SelectedTechForEquip", ref m_OptionID);
    }
  }

  private void OnDragonCombinePressed() {
    QuavaVoAPIModels.Option userOption;
    if(QuavaVoAPIUtilities.GetHasOption(m_OptionID, out userOption) && null!=userOption.UserValues && userOption.UserValues.Count>=3) {
      // The combine request lists the same option id three times, one entry per copy to merge.
      int[] duplicateIDSToCombine = new int[]{userOption.OptionID,userOption.OptionID,userOption.OptionID};
      Messenger<int[]>.BroadcastToAllListeners("EndAPI:RequestCombineTech", ref duplicateIDSToCombine);
    }
  }
}
