/*
 * Builds a grid of boost thumbnails inside a scroll list item: owned boosts first, each with its
 * owned count, then unowned boosts with a count of zero, in rows of m_ThumbnailsPerRow.
 * ProcessList runs at Start and again after a user-info load or refresh, a purchase or a user
 * option update. Each of those clears m_ListLoaded so the rebuild is not skipped. The build also
 * fills m_OwnedBoosts, which AutoSelectBoost draws from when DoAutoSelectBoost arrives.
 */
using UnityEngine;
using System.Collections.Generic;

public class BoostThumbnailContainer : UIListItemContainer
{
	public Vector3 m_ThumbnailOffset;
	public Vector2 m_ThumbnailSpacing;
	public int m_ThumbnailsPerRow;
	public UIScrollList m_ScrollList;
	public bool m_PopulateDynamically;

	public PanelBoostThumbnail m_ThumbnailPrefab;
	
	public bool m_Running = true;
	/// <summary>
	/// Holds a boost index once per owned copy, so boosts owned in larger numbers are more likely
	/// to be picked at random.
	/// </summary>
	protected List<int> m_OwnedBoosts = new List<int>();
	
	/// <summary>
	/// Stops listeners being added or removed twice when OnEnable or OnDisable run repeatedly.
	/// </summary>
	protected bool m_IsEnabled = false;

	/// <summary>
	/// Set once a build completes; ProcessList returns early while it is true.
	/// </summary>
	protected bool m_ListLoaded = false;
	
	public override void OnEnable()
	{
		base.OnEnable();

		// No listeners are registered in edit mode.
		if (Application.isEditor && !Application.isPlaying) 
		{
			return;
		}
		
		if (m_IsEnabled)
			return;
		
		m_IsEnabled = true;		
		
		Messenger.AddListener(gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserInfoComplete);
		Messenger.AddListener(gameObject, "EndAPI:UserInfoRefreshed", OnLoadUserInfoComplete);
		
		Messenger<int, QuavaVoAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.AddListener(gameObject, "EndAPI:PurchaseResponse", OnPurchaseResponse);
		
		Messenger<QuavaVoAPIModels.UserOptionUpdateList>.AddListener(gameObject, "EndAPI:UserOptionsUpdated", OnOptionUpdate);
		
		Messenger.AddListener(gameObject, "DoAutoSelectBoost", OnDoAutoSelectBoost);
	}

	public override void OnDisable()
	{
		base.OnDisable();

		if (Application.isEditor && !Application.isPlaying) 
		{
			return;
		}
		
		if (!m_IsEnabled)
			return;
		
		m_IsEnabled = false;
		
		Messenger.RemoveListener(gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserInfoComplete);
		Messenger.RemoveListener(gameObject, "EndAPI:UserInfoRefreshed", OnLoadUserInfoComplete);

		Messenger<int, QuavaVoAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.RemoveListener(gameObject, "EndAPI:PurchaseResponse", OnPurchaseResponse);

		Messenger<QuavaVoAPIModels.UserOptionUpdateList>.RemoveListener(gameObject, "EndAPI:UserOptionsUpdated", OnOptionUpdate);

		Messenger.RemoveListener(gameObject, "DoAutoSelectBoost", OnDoAutoSelectBoost);
	}

	public override void Start() 
	{
		base.Start();

		bool actStarted = true;
		// Asks for a refresh before the first build; if the user is not loaded yet, ProcessList
		// returns and a later load message triggers the build.
		Messenger<bool>.BroadcastToAllListeners("EndAPI:Refresh", ref actStarted);
		
		ProcessList();
	}
	
	protected void OnLoadUserInfoComplete() 
	{
		m_ListLoaded = false;
		ProcessList();
	}

	protected void OnPurchaseResponse( ref int optionID, ref QuavaVoAPI.PurchaseResponse response, ref string message, ref QuavaVoAPIModels.TransactionResult result)
	{
		m_ListLoaded = false;
		ProcessList();
	}
	
	private void OnOptionUpdate(ref QuavaVoAPIModels.UserOptionUpdateList optionList)
	{
		m_ListLoaded = false;
		ProcessList();
	}

	private void OnDoAutoSelectBoost()
	{
		AutoSelectBoost( m_OwnedBoosts );
	}
	
	protected void ProcessList() 
	{
		// With no prefab, or a list already built, nothing is rebuilt.
		if (null == m_ThumbnailPrefab || m_ListLoaded) 
		{
			return;
		}
		
		bool isUserLoaded = false;
		Messenger<bool>.BroadcastToAllListeners("EndAPI:IsUserLoaded",ref isUserLoaded);
		// m_ListLoaded stays false, so the next load or refresh message builds the list.
		if (!isUserLoaded) 
		{
			return;
		}

		//we want to remove all elements from the list
		ClearScrollList();
		
		// we want to get the number of boosts we have, and boosts we dont have
		// then loop through the boosts we do have, showing the boost thumbnail panel
		
		//then loop through he number of boosts we dont have
		int boostCount = 0;
		// The count and each boost's info come back from listeners through ref arguments; a count
		// of 0 builds an empty list.
		Messenger<int>.BroadcastToAllListeners("GetBoostCount", ref boostCount);
		int curRow = 0;
		int curCol = 0;
		
		// Positions are computed in world space from this object's position before each thumbnail
		// is parented here.
		Vector3 curOrigin = transform.position + m_ThumbnailOffset;
		
		List<int> notOwnedBoosts = new List<int>();
		m_OwnedBoosts.Clear();
		
		for (int boostIndex = 0; boostIndex < boostCount; boostIndex++) 
		{
			BoostListUI.SBoostInfo boostInfo = null;
			Messenger<int, BoostListUI.SBoostInfo>.BroadcastToAllListeners("GetBoostInfoFromIndex", ref boostIndex, ref boostInfo);
			
			if (null != boostInfo) 
			{
				int count = QuavaVoAPIUtilities.GetOptionCount(boostInfo.optionID);

				if (count > 0) // we own some of this item
				{
					// Columns step by spacing.x and rows by spacing.y; with 3 per row, the fourth
					// thumbnail lands at column 0, row 1.
					Vector3 pos = curOrigin + new Vector3(curCol*m_ThumbnailSpacing.x,curRow*m_ThumbnailSpacing.y,0);
					GameObject obj = (GameObject)Instantiate(m_ThumbnailPrefab.gameObject,pos,Quaternion.identity) as GameObject;
					obj.transform.parent = transform;
					PanelBoostThumbnail thumb = obj.GetComponent<PanelBoostThumbnail>();
						
					if (thumb != null)
					{
						thumb.boostIndex = boostIndex;
						
						thumb.textSelectedSlotNumber.Text = "x" + count.ToString();
						thumb.numOwned = count;
						
						if (thumb.m_BoostDescriptionText != null)
						{
							thumb.m_BoostDescriptionText.Text = "[#ffffff]" + boostInfo.option.Name + "\n" + "[#be814a]" + boostInfo.option.Description;
						}

						if (thumb.m_BuyCostText != null)
						{
							thumb.SetPCCost((int)boostInfo.option.PcCost);
						}
					}
						
					for (int i = 0; i < count; ++i)
					{
						m_OwnedBoosts.Add(boostIndex);
					}
				}
				else
				{
					notOwnedBoosts.Add(boostIndex);
					// Unowned boosts do not advance the column here; they are placed after all
					// owned ones.
					continue;
				}


				if (++curCol>=m_ThumbnailsPerRow)
				{
					curCol=0;
					++curRow;
				}
				
				
			}
		}
		
		//now go through the list of non owned boosts and display so they can be bought
		for (int i = 0; i < notOwnedBoosts.Count; ++i)
		{
			BoostListUI.SBoostInfo boostInfo = null;
			int boostIndex = notOwnedBoosts[i];
			Messenger<int, BoostListUI.SBoostInfo>.BroadcastToAllListeners("GetBoostInfoFromIndex", ref boostIndex, ref boostInfo);
			
			Vector3 pos = curOrigin + new Vector3(curCol*m_ThumbnailSpacing.x,curRow*m_ThumbnailSpacing.y,0);
			GameObject obj = (GameObject)Instantiate(m_ThumbnailPrefab.gameObject,pos,Quaternion.identity) as GameObject;
			obj.transform.parent = transform;
			
			PanelBoostThumbnail thumb = obj.GetComponent<PanelBoostThumbnail>();
			if (thumb != null)
			{
				thumb.boostIndex = boostIndex;
				
				thumb.textSelectedSlotNumber.Text = "x0";
				thumb.numOwned = 0;

				if (thumb.m_BuyCostText != null)
				{
					thumb.SetPCCost((int)boostInfo.option.PcCost);
				}

				if (thumb.m_BoostDescriptionText != null)
				{
					thumb.m_BoostDescriptionText.Text = "[#ffffff]" + boostInfo.option.Name + "\n" + "[#be814Aff]" + boostInfo.option.Description;
				}

				// In this loop the column advances only when the clone has a PanelBoostThumbnail
				// component.
				if (++curCol>=m_ThumbnailsPerRow)
				{
					curCol=0;
					++curRow;
				}
			}
		}
		
		Utilities.ScanChildrenUpward(transform);
		
		if (null != m_ScrollList) 
		{
			// The whole grid goes into the scroll list as a single item.
			m_ScrollList.AddItem(this);
		}
		
		m_ListLoaded = true;
	}

	private void ClearScrollList() 
	{
		// Searches the whole scroll list, not just this container, so every thumbnail under it is
		// removed.
		PanelBoostThumbnail[] list = m_ScrollList.GetComponentsInChildren<PanelBoostThumbnail>(true);
		foreach (PanelBoostThumbnail thumb in list) 
		{
			// Detached and put to sleep before Destroy because Destroy only takes effect at the end
			// of the frame. Without this, a rebuild in the same frame would still find the old
			// thumbnails under the list, and the message that asked for the rebuild would still
			// reach them (one made by a rebuild earlier in the frame has not started: no boost).
			thumb.transform.parent = null;
			thumb.gameObject.SetActive(false);
			Destroy(thumb.gameObject);
		}
		m_ScrollList.ClearList(false);
	}

	private void CancelBuildScrollList() 
	{
	}	
	
	public void AutoSelectBoost(List<int> ownedBoosts)
	{
		// Works on a copy, so m_OwnedBoosts keeps all its entries for later calls.
		List<int> localOwnedBoosts = new List<int>();
		localOwnedBoosts.AddRange(ownedBoosts);

		// Fills at most two slots; with a single owned copy only slot 0 is set.
		for (int slotCount = 0; slotCount < 2; ++slotCount)
		{

			if (localOwnedBoosts.Count > 0)
			{
				PanelBoostThumbnail.SetCurrentSlot(slotCount);
				
				// The integer Random.Range excludes its upper bound, so every index in the list
				// can be chosen.
				int randIndex = UnityEngine.Random.Range(0, localOwnedBoosts.Count);
				int boostIndex = localOwnedBoosts[randIndex];
				// Removing the picked entry stops one copy being used twice, but another copy of
				// the same boost can still fill the second slot.
				localOwnedBoosts.RemoveAt( randIndex );
				
				Messenger<int>.BroadcastToAllListeners("AutoSelectedBoost", ref boostIndex);
			}
		}
	}
}
