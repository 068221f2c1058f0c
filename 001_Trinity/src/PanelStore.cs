/*
 * Remembers which store tabs were on across a dismiss and the next bring-in, and turns tabs on by
 * name when asked. At the end of a dismiss, every child tab that is on is recorded and then turned
 * off. On the next bring-in, the recorded tabs are started if needed and turned back on.
 * m_BroughtIn stops a dismiss that had no prior bring-in from wiping the record. While the panel
 * is enabled, a "ToggleShopPanel" message naming a child turns that child's tab on.
 */
using UnityEngine;
using System.Collections.Generic;

public class PanelStore : PanelUtility
{
	// Inspector
	public UIPanelTab m_InitialTab;
	public UIPanelManager m_PanelManager;

	// Members
	protected bool m_BroughtIn = false;
	protected List<UIPanelTab> m_ActiveTabs = new List<UIPanelTab>();


	//-------------------------------------------------
	public override void Awake()
	{
		base.Awake();

		// Seeds the record so the first bring-in has a tab to turn on.
		if (m_InitialTab != null)
			m_ActiveTabs.Add(m_InitialTab);
	}

	//-------------------------------------------------
	public override void OnEnable()
	{
		base.OnEnable();
		Messenger<string>.AddListener(gameObject, "ToggleShopPanel", OnToggleShopPanel);
	}

	//-------------------------------------------------
	public override void OnDisable()
	{
		base.OnDisable();
		Messenger<string>.RemoveListener(gameObject, "ToggleShopPanel", OnToggleShopPanel);		
	}

	//-------------------------------------------------
	public override void OnBringInStart(EZTransition EZTFinished)
	{
		base.OnBringInStart(EZTFinished);
	
		foreach (UIPanelTab tab in m_ActiveTabs)
		{
			if (!tab.Started)
			{ // Start tabs that were inactive and didn't run their start function yet
				// Start runs before Value is set, so the tab is set up before it is switched on.
				tab.Start();
			}
			tab.Value = true;
		}

		m_BroughtIn = true;
	}

	//-------------------------------------------------
	public override void OnDismissEnd(EZTransition EZTFinished)
	{
		base.OnDismissEnd(EZTFinished);

		if (!m_BroughtIn)
			return;

		// For now just brute-force it. store which ones are currently active and reset them to the value.
		m_ActiveTabs.Clear();
		// The true argument includes inactive children, so tabs on hidden pages are recorded as
		// well.
		UIPanelTab[] tabs = GetComponentsInChildren<UIPanelTab>(true);
		for (int i = 0; i < tabs.Length; i++)
		{
			if (tabs[i] != null && tabs[i].Value)
			{
				m_ActiveTabs.Add(tabs[i]);
				tabs[i].Value = false;
			}
		}

		m_BroughtIn = false;
	}

	//-------------------------------------------------
	private void OnToggleShopPanel(ref string tabName)
	{
		UIPanelTab tab = GameObjectHelpers.GetComponentInSpecificChild<UIPanelTab>(gameObject, tabName);
		if (tab != null)
		{
			// The tab is only turned on. A tab that is already on is left as it is rather than
			// toggled off.
			if (!tab.Value)
				tab.Value = true;
		}
	}

	//-------------------------------------------------
	// This function is called by the Avatar Changer Button.
	void GotoAvatarSelect()
	{
		Messenger.BroadcastToAllListeners("ShowAvatarSelect");
	}
}
