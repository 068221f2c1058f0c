/*
 * Builds a dropdown of screen resolutions and applies the chosen one. PanelResolutions.Start
 * destroys any existing entries under the dropdown parent, then creates one
 * PanelResolutionDropdownEntry per resolution, wrapped into the scroll list or parented directly,
 * and dismisses the dropdown. Each entry keeps its index and label; selecting it sets that
 * resolution, keeps the current fullscreen mode and writes its label into the shared selected
 * text.
 */
using UnityEngine;

public class PanelResolutionDropdownEntry : PanelUtility
{
	public int m_PageNumber = 0;
	public SpriteText m_PageName;
	public string m_PageCustomName = string.Empty;
	public SpriteText m_Selected;
		
	private void OnSelect() 
	{
		Resolution[] res = Screen.resolutions;
		// The index is checked against the live resolutions list, which may differ from the list
		// the entries were built from (in the editor it is a fake list); out of range, only the
		// label changes.
		if (res.Length > m_PageNumber) {
			Screen.SetResolution(res[m_PageNumber].width, res[m_PageNumber].height, Screen.fullScreen);
		}
		
		if (null != m_Selected) {
			m_Selected.Text = m_PageCustomName;
		}
	}
	
	public void SetPageNumber(int number) {
		m_PageNumber = number;
	}
	
	public void SetPageName(string name) {
		m_PageCustomName = name;
		
		// Skips the update when the label already matches.
		if (null != m_PageName && m_PageName.Text != m_PageCustomName) {
			Utilities.UpdateTextOnParentAndChildren(m_PageName, m_PageCustomName, false);
		}
	}
}



public class PanelResolutions : PanelUtility
{
	public PanelResolutionDropdownEntry m_DropdownEntryPrefab = null;
	public GameObject m_DropdownParent = null;
	public Vector3 m_DropdownInitialOffset = Vector3.zero;
	public Vector3 m_DropdownEntrySpacing = Vector3.zero;
	
	public UIScrollList m_DropdownScrollList = null;
	public UIPanelManager m_DropdownPanelManager = null;
	
	public SpriteText m_Selected;
		
	#region UNITY_EVENTS

	public override void Awake()
	{
		base.Awake();	
	}
	
	public override void Start()
	{
		base.Start();
		
		CreateDropDownElements();
	}

	public override void OnEnable()
	{
	}
	
	public override void OnDisable()
	{
	}
	
	#endregion UNITY_EVENTS
	

	private void CreateDropDownElements()
	{
		if (null != m_DropdownEntryPrefab)
		{
			if (null == m_DropdownParent)
			{
				// With no parent set, entries are searched for and placed under this panel's own
				// object.
				m_DropdownParent = gameObject;
			}

			// show the current resolution
			if (null != m_Selected) {
				m_Selected.Text = Screen.width.ToString() + "x" + Screen.height.ToString();
			}
			
			// delete all existing pages
			PanelResolutionDropdownEntry[] entries = m_DropdownParent.GetComponentsInChildren<PanelResolutionDropdownEntry>(true);
			
			for (int i = 0; i < entries.Length; ++i)
			{
				Destroy(entries[i].gameObject);
			}
			
			Resolution[] res = Screen.resolutions;
			if (Application.isEditor)	// fill in some fake resolutions if running in the editor
			{
				// Editor list: 15 entries from 0x0 up to 14*160 by 14*120 = 2240x1680, in steps of
				// 160x120.
				res = new Resolution[15];
				for (int i = 0; i < res.Length; ++i) {
					res[i] = new Resolution();
					res[i].width = (i)*160;
					res[i].height = (i)*120;
					res[i].refreshRate = 60;
				}
			}

			int count = res.Length;
		
			// create the pages and add them to the to scroll list
			for (int i=0; i<count; ++i)
			{
				// Entry i sits at parent position + initial offset + i * spacing; with spacing
				// (0,-30,0) the entry with i = 2 lies 60 units below the first.
				PanelResolutionDropdownEntry newEntry = Instantiate(m_DropdownEntryPrefab, m_DropdownParent.transform.position + m_DropdownInitialOffset + m_DropdownEntrySpacing*(float)i, Quaternion.identity) as PanelResolutionDropdownEntry;

				if ( m_DropdownScrollList != null ) {
					UIListItemContainer item = newEntry.gameObject.GetComponent<UIListItemContainer>();
					if (null == item)
					{
						// An entry without its own UIListItemContainer is wrapped in a new object
						// at the same position and rotation, and the container goes on the
						// wrapper.
						GameObject parentContainer = new GameObject("parent-container");
						parentContainer.transform.position = newEntry.transform.position;
						parentContainer.transform.rotation = newEntry.transform.rotation;
						newEntry.transform.parent = parentContainer.transform;
						item = parentContainer.AddComponent<UIListItemContainer>();
					}
					item.ScanChildren();
					m_DropdownScrollList.AddItem(item);
				}
				else if (null != m_DropdownParent)
				{
					newEntry.transform.parent = m_DropdownParent.transform;
				}
				
				// initialize
				newEntry.SetPageNumber(i);
				newEntry.SetPageName(res[i].width.ToString() + "x" +res[i].height.ToString());
				// All entries share the panel's selected-text label, so selecting any of them
				// overwrites the same text.
				newEntry.m_Selected = m_Selected;
			}
			
			if ( null != m_DropdownScrollList ) {
				Utilities.ScanChildrenUpward(m_DropdownScrollList.transform);
			}
			
			DismissDropdownPanel();
		}
		else Debug.LogError("PanelResolutions:: Cannot instantiate dropdown object because the entry prefab is null.");
	}
	
	
	/// <summary>
	/// The page number is ignored; any selection just closes the dropdown.
	/// </summary>
	private void OnDropDownItemSelected(ref int newPage)
	{
	    DismissDropdownPanel();
	}
	
	
	private void DismissDropdownPanel()
	{
	    if (null != m_DropdownParent)
	    {
	        UIPanel panel = m_DropdownParent.GetComponent<UIPanel>();
	        if (null != panel) {
	            panel.Dismiss();
	        }
	    }

	    // The manager is dismissed only while its object is active in the hierarchy.
	    if (null != m_DropdownPanelManager && m_DropdownPanelManager.gameObject.activeInHierarchy )
	    {
	        m_DropdownPanelManager.Dismiss();
	    }
	}	
}
