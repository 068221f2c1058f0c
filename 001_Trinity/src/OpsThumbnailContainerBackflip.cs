/*
 * Lays out a grid of PanelOpsThumbnailBackflip thumbnails, one for each perk that returns info,
 * and then adds the container to a scroll list as one item. ProcessList runs at Start and on each
 * LoadUserInfoComplete message. It does nothing until the IsUserLoaded query answers true, and it
 * does nothing after a build has finished, because m_ListLoaded stays set.
 */
using UnityEngine;
using QuavaVo.Localization;

public class OpsThumbnailContainerBackflip : UIListItemContainer 
{
	public PanelOpsThumbnailBackflip m_ThumbnailPrefab;
	public Vector3 m_ThumbnailOffset;
	public Vector2 m_ThumbnailSpacing;
	public int m_ThumbnailsPerRow;
	public UIScrollList m_ScrollList;
	public bool m_Running = true;
	public bool m_PopulateDynamically = false;

	/// <summary>
	/// Tracks whether the load listener is registered, so that repeated enables and disables each
	/// act once.
	/// </summary>
	protected bool m_IsEnabled = false;
	protected bool m_ListLoaded = false;

	public override void OnEnable()
    {
        base.OnEnable();
        // Edit-mode enables outside play mode skip the registration.
        if (Application.isEditor && !Application.isPlaying)
            return;

		if (m_IsEnabled)
			return;
					
		m_IsEnabled = true;

		Messenger.AddListener(gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserInfoComplete);
	}
	
	public override void OnDisable()
	{
        base.OnDisable();
        if (Application.isEditor && !Application.isPlaying)
            return;

        if (!m_IsEnabled)
			return;
			
		m_IsEnabled = false;

		Messenger.RemoveListener(gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserInfoComplete);
	}

	public override void Start()
	{
		base.Start();
		
		ProcessList();
	}

	protected void OnLoadUserInfoComplete()
	{
		ProcessList();
	}
	
	protected void ProcessList()
	{	
		if  (null == m_ThumbnailPrefab || m_ListLoaded)
			return;

			bool userLoaded = false;
			Messenger<bool>.BroadcastToAllListeners("EndAPI:IsUserLoaded", ref userLoaded);
			if (!userLoaded)
				return;

			// Destroys any existing backflip thumbnails under the scroll list and empties that
			// list before building.
			ClearScrollList();

			int perkCount = 0;
			Messenger<int>.BroadcastToAllListeners("GetPerkCount", ref perkCount);
	
			int rowNum = 0;
			int colNum = 0;
			Vector3 originPos = this.transform.position + m_ThumbnailOffset;
			for (int i = 0; i < perkCount; ++i) 
			{			
				PerkListUI.SPerkInfo sPerkInfo = null;
				Messenger<int, PerkListUI.SPerkInfo>.BroadcastToAllListeners("GetPerkInfoFromIndex", ref i, ref sPerkInfo);
				if (null != sPerkInfo)
				{
					// Thumbnails are placed from the container position plus m_ThumbnailOffset.
					// For example, with 4 per row the sixth thumbnail shown sits at column 1 of
					// row 1. Skipped perks do not take up a cell, but opIndex still records the
					// perk's own index.
					Vector3 iconPos = originPos + new Vector3(colNum * m_ThumbnailSpacing.x, rowNum  * m_ThumbnailSpacing.y, 0);
					GameObject thumbnailClone = Instantiate(m_ThumbnailPrefab.gameObject, iconPos, Quaternion.identity) as GameObject;
					thumbnailClone.transform.parent = this.transform;
					
					PanelOpsThumbnailBackflip thumbnail = thumbnailClone.GetComponent<PanelOpsThumbnailBackflip>();
					thumbnail.opIndex = i;
					// Perks whose option is not visible are marked as coming soon.
					thumbnail.isComingSoon = !sPerkInfo.option.Visible;
					
					// With a per-row value of 0 or 1, every thumbnail starts a new row.
					if (++colNum >= m_ThumbnailsPerRow)
					{
						colNum = 0;
						rowNum++;
					}
				}
			}
			
			Utilities.ScanChildrenUpward(this.transform);
			if (null != m_ScrollList)
			{
				// The scroll list receives this container as one item that holds all the
				// thumbnails.
				m_ScrollList.AddItem(this);
			}
			
			m_ListLoaded = true;
	}
	
	private void ClearScrollList()
	{
		PanelOpsThumbnailBackflip[] thumbnails = m_ScrollList.GetComponentsInChildren<PanelOpsThumbnailBackflip>(true);
	    foreach (PanelOpsThumbnailBackflip thumbnail in thumbnails)
	    {
	        // Unparenting before Destroy removes the thumbnail from the hierarchy at once, since
	        // the destruction itself is deferred.
	        thumbnail.transform.parent = null;
	        Destroy(thumbnail.gameObject);
	    }
	    
	    m_ScrollList.ClearList(false);
	}
	
	private void CancelBuildScrollList()
	{
	}
}
