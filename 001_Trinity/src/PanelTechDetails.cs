/*
 * Shows the name and description of whichever tech tile the mouse is over, using hover notices
 * broadcast as "MouseOverTech". Notices are kept in a list keyed by slot index, and the most
 * recently added one is shown. The panel is brought in only while that entry yields text, and it
 * is dismissed otherwise.
 */
using UnityEngine;
using System.Collections.Generic;

//Class to show the Tech Information
//like Name and Description
//when the mouse is over each tech tile.
public class PanelTechDetails : PanelUtility
{
	// attributes
	public SpriteText textName;
	public SpriteText textDescription;

    /// <summary>
    /// The entry last shown, compared by reference so an unchanged top entry does not redraw.
    /// </summary>
    protected MouseOverTechParams curMouseOverParam = null;

	private bool objIsEnabled = false;
	private bool panelActive = false;
    /// <summary>
    /// Hover stack with at most one entry per slot index; the newest entry sits at the end.
    /// </summary>
    protected List<MouseOverTechParams> mouseOverList = new List<MouseOverTechParams>();
    /// <summary>
    /// Payload of a hover notice: Enable false means the mouse left, and Locked shows the rank
    /// requirement instead of a tech.
    /// </summary>
    public class MouseOverTechParams
    {
        public int TechID = 0;
        public bool Enable = true;
        public int SlotIndex = -1;
        public bool Locked = false;
        public int RequiredLevel = 0;

        public MouseOverTechParams() { }
    }
	
	public override void OnEnable()
	{
		if (objIsEnabled) { return; }
		objIsEnabled = true;
		
		base.OnEnable();

        Messenger<MouseOverTechParams>.AddListener( gameObject, "MouseOverTech",		OnMouseOverTech );		
	}
	
	public override void OnDisable()
	{
		if (!objIsEnabled) { return; }
		objIsEnabled = false;
		
		base.OnDisable();

        Messenger<MouseOverTechParams>.RemoveListener(gameObject, "MouseOverTech", OnMouseOverTech);
	}


    public void OnMouseOverTech(ref MouseOverTechParams param)
    {
        MouseOverTechParams paramFound = null;
        // Any earlier notice for the same slot is removed first, so moving onto slot 2, then 3,
        // then leaving 3 shows slot 2 again.
        foreach (MouseOverTechParams curItem in mouseOverList)
        {
            if (curItem.SlotIndex == param.SlotIndex)
            {
                paramFound = curItem;
                break;
            }
        }
        if (paramFound != null)
        {
            mouseOverList.Remove(paramFound);
        }
        if (param.Enable)
        {
            mouseOverList.Add(param);
        }

        // The last entry, or null when nothing is hovered, becomes the one to display.
        MouseOverTechParams newParam = (mouseOverList.Count > 0) ? mouseOverList[mouseOverList.Count - 1] : null;
        if (newParam != curMouseOverParam)
        {
            UpdateMouseOver(newParam);
        }
    }

    public void UpdateMouseOver(MouseOverTechParams param)
    {
        bool tempActive = false;
        if (param != null &&
            param.Enable)
        {
            // Locked sockets take priority over any tech, and show the required level in the
            // description.
            if (param.Locked)
            {
                Utilities.UpdateTextOnParentAndChildren(textName, LocalizationManager.Translate("UImainmenuassets_LockedRuneSocket"));
                Utilities.UpdateTextOnParentAndChildren(textDescription, LocalizationManager.Translate("UImainmenuassets_YourDragonLordRank", null, param.RequiredLevel));
                tempActive = true;
            }
            else
            {
                Tech tech = null;
                // Tech IDs of 0 or below skip the lookup and are treated as no tech.
                if (param.TechID > 0)
                {
                    Messenger<int, Tech>.BroadcastToAllListeners( "GetTechByOptionID", ref param.TechID, ref tech );
                }
                if (tech != null)
                {
                    Utilities.UpdateTextOnParentAndChildren(textName, tech.m_Name);
                    Utilities.UpdateTextOnParentAndChildren(textDescription, tech.m_Description);
                    tempActive = true;
                }
                else if (param.SlotIndex >= 0)
                {
                    // An empty real socket gets a hint text; negative slot indices with no tech
                    // leave the panel hidden.
                    Utilities.UpdateTextOnParentAndChildren(textName, LocalizationManager.Translate("UImainmenuassets_EmptyRuneSocket"));
                    Utilities.UpdateTextOnParentAndChildren(textDescription, LocalizationManager.Translate("UImainmenuassets_Dragrunesherefromthelist"));
                    tempActive = true;
                }
            }
        }

        curMouseOverParam = param;

        // BringIn or Dismiss runs only when visibility actually changes.
        if(panelActive != tempActive)
        {
            if(tempActive)
                BringIn();
            else
                Dismiss();
            panelActive = tempActive;
        }
    }
}
