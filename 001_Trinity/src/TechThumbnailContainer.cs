/*
 * Fills a scroll list with thumbnails for every option of one category (optionally only owned
 * ones), ordered by a configurable chain of sort keys. Start, the options and user-info load
 * events, and a newly owned option in this category all funnel into ProcessList. ProcessList gives
 * up until the prefab is set, the user is loaded and options are returned. m_ListLoaded then
 * blocks further builds until ClearList resets it. Sorting goes through ThumbnailSortComparer over
 * m_SortingOrder, and building runs as a coroutine that holds a loading count until it finishes or
 * is cancelled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuavaVoAPIModels;
using QuavaVo.Localization;

public class TechThumbnailContainer : UnityEngine.MonoBehaviour
{
	public enum ThumbnailSortOptions
	{
		/// <summary>
		/// Each value names the key compared first; the following keys actually used for ties come
		/// from m_SortingOrder, not from the enum.
		/// </summary>
		OPTION_ID,		//optionID > all other values
		TECH_TIER,		//tier > tech type > name
		TECH_TYPE,		//tech type > tier > name
		NAME,			//name > tier > optionID
	}

	//keeps the sort type in the proper sort order and sets whether items should be sorted in reverse order (descending)
	//for the particular parameter
	[System.Serializable]
	public class ThumbnailSortParams
	{
		public ThumbnailSortOptions SortType;
		public bool Descending;
	}

	public UnityEngine.GameObject m_ThumbnailPrefab;
	public bool m_OnlyShowIfOwned = true;
	public UnityEngine.Vector3 m_ThumbnailOffset;
	public UnityEngine.Vector2 m_ThumbnailSpacing;
	public int m_ThumbnailsPerRow;
	public string m_OptionCategory = "tech";
	public UIScrollList m_ScrollList;

	protected bool m_IsEnabled = false;
	protected bool m_ListLoaded = false;
	protected bool m_BuildingScrollList = false;
	protected bool m_started = false;

	/// <summary>
	/// Compared in array order; an empty array makes every pair tie, and the comparer needs the
	/// array to be non-null.
	/// </summary>
	public ThumbnailSortParams[] m_SortingOrder = null;

	protected List<UIListItemContainer> m_Containers = new List<UIListItemContainer>();

	public void OnEnable()
	{
		// Skips listener registration while the editor is not in play mode.
		if(UnityEngine.Application.isEditor && !UnityEngine.Application.isPlaying)
		{
			return;
		}	

		// The m_IsEnabled flag keeps listeners from being added twice and pairs each add with one
		// remove.
		if(m_IsEnabled)
		{
			return;
		}
		m_IsEnabled = true;

		Messenger.AddListener(this.gameObject, "EndAPI:LoadOptionsComplete", OnLoadOptionsComplete);
		Messenger.AddListener(this.gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserInfoComplete);
		Messenger<UserOptionUpdateList>.AddListener(this.gameObject, "EndAPI:UserOptionsUpdated", OnUserOptionsUpdated);

		// Retries on re-enable after Start, for example when a disable cleared a half-built list.
		if(m_started && !m_ListLoaded)
		{
			ProcessList();
		}
	}

	public void OnDisable()
	{
		if(UnityEngine.Application.isEditor && !UnityEngine.Application.isPlaying)
		{
			return;
		}	

		if(!m_IsEnabled)
		{
			return;
		}
		m_IsEnabled = false;

		Messenger.RemoveListener(this.gameObject, "EndAPI:LoadOptionsComplete", OnLoadOptionsComplete);
		Messenger.RemoveListener(this.gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserInfoComplete);
		Messenger<UserOptionUpdateList>.RemoveListener(this.gameObject, "EndAPI:UserOptionsUpdated", OnUserOptionsUpdated);

		// A disable during a build stops it and discards the partial rows, so the next enable
		// rebuilds from scratch.
		if(m_BuildingScrollList)
		{
			ClearList();
		}
	}

	public void Start()
	{
		m_started = true;
		ProcessList();
	}

	protected void OnLoadOptionsComplete()
	{
		ProcessList();
	}

	protected void OnLoadUserInfoComplete()
	{
		ProcessList();
	}

	private void OnUserOptionsUpdated(ref QuavaVoAPIModels.UserOptionUpdateList optionList)
	{
		// When unowned options are already shown, a purchase cannot change the list.
		if(!m_OnlyShowIfOwned)
		{
			return;
		}

		for(int i = 0; i < optionList.Updates.Count; i++)
		{
			QuavaVoAPIModels.UserOptionUpdate update = optionList.Updates[i];
			QuavaVoAPIModels.UserOption current = update.UserOption;

			QuavaVoAPIModels.Option option = null;
			
			// A count equal to its delta means the count was zero before, e.g. count 1 with delta
			// 1 is a first purchase. Only the first such match rebuilds.
			if(update.CountDelta > 0 &&		//delta is positive, meaning the option was purchased
				current.Count == update.CountDelta &&		//old count is 0, meaning they didn't already own it
				QuavaVoAPIUtilities.GetOption(current.OptionID, out option, Locale.xx) &&		//grab the option
				option.Type == m_OptionCategory)		//we only care about the options for this category
			{
				//this option is in our list, rebuild the scroll list
				ClearList();
				ProcessList();
				return;
			}
		}
	}

	protected void ProcessList()
	{
		if(null == m_ThumbnailPrefab || m_ListLoaded)
		{
			return;
		}
		{
			bool isUserLoaded = false;
			// Stays false if no listener answers, so nothing is built.
			Messenger<bool>.BroadcastToAllListeners("EndAPI:IsUserLoaded", ref isUserLoaded);
			if(!isUserLoaded)
			{
				return;
			}
		}

		Dictionary<int, Option> optionList = null;
		Messenger<string, Dictionary<int, Option>>.BroadcastToAllListeners("EndAPI:GetOptionsByType", ref m_OptionCategory, ref optionList);
		if(optionList == null)
		{
			return;
		}

		// Set before the build starts, so load events arriving during it do not start a second
		// build.
		m_ListLoaded = true;

		ArrayList sortableList = new ArrayList();
		//move the options to the array list for sorting
		foreach(Option option in optionList.Values)
		{
			SortValues sortable = new SortValues();
			sortable.optionID = option.OptionID;
			sortable.name = option.Name;

			if(option.Extras != null)
			{
				foreach(string key in option.Extras.Keys)
				{
					// A key such as "tier@3" sets tier 3, and "msg@x" sets type "x". Keys without
					// '@' are skipped, a later key with the same prefix overwrites an earlier one,
					// and int.Parse throws on a non-numeric tier.
					string[] splitKey = key.Split('@');
					if(splitKey.Length < 2)
					{
						continue;
					}

					if(splitKey[0] == "tier")
					{
						sortable.tier = int.Parse(splitKey[1]);
					}
					else if(splitKey[0] == "msg")
					{
						sortable.type = splitKey[1];
					}
				}
			}

			if(!m_OnlyShowIfOwned || QuavaVoAPIUtilities.GetOptionCount(option.OptionID) > 0)
			{
				sortableList.Add(sortable);
			}
		}



		ThumbnailSortComparer tsc = new ThumbnailSortComparer(m_SortingOrder);
		// ArrayList.Sort is not stable, so items tying on every configured key may come out in any
		// order.
		sortableList.Sort(tsc);

		CancelBuildScrollList();
		// Started by name so that StopCoroutine("BuildScrollList") in CancelBuildScrollList can
		// stop it.
		StartCoroutine("BuildScrollList", new object[] { sortableList });
	}

	// wait a frame before updating the store item
	IEnumerator UpdateStoreItem(UnityEngine.GameObject obj,int OptionID)
	{
		// Yielding null delays the update to the next frame.
		yield return null;
		
		UpdateStoreItemImmediate(obj,OptionID);
	}

	void UpdateStoreItemImmediate(UnityEngine.GameObject obj,int OptionID)
	{
		int detOptionID = 0;
		// Sent only to the thumbnail object, with a zero second value.
		Messenger<int, int>.Broadcast(obj, "UpdateOptionStoreItem", ref OptionID, ref detOptionID);
	}

	/// <summary>
	/// Lays the sorted runes out as m_ThumbnailsPerRow thumbnails a row (a row a frame), each an instance of
	/// m_ThumbnailPrefab showing its option; CancelBuildScrollList undoes the loading count taken here.
	/// </summary>
	private IEnumerator BuildScrollList(object[] args)
	{
		ArrayList itemList = (ArrayList)args[0];
		m_BuildingScrollList = true;
		QuavaVoStartup.IncrementLoadingCount();
		// A per-row setting of zero or less is treated as one thumbnail per row.
		int perRow = Math.Max(1, m_ThumbnailsPerRow);
		UIListItemContainer row = null;
		List<IUIListObject> contents = null;
		for(int i = 0; i < itemList.Count; i++)
		{
			// With 3 per row and 7 items, rows start at i = 0, 3 and 6 and close at i = 2, 5 and
			// 6, the last index. The thumbnail x offsets are 0, 1 and 2 times the spacing.
			if(i % perRow == 0)
			{
				UnityEngine.GameObject container = new UnityEngine.GameObject("TechListUIItemContainer");
				container.transform.parent = m_ScrollList.Panel.cachedTransform;
				container.transform.localPosition = m_ThumbnailOffset;
				row = container.AddComponent<UIListItemContainer>();
				contents = new List<IUIListObject>();
			}
			SortValues values = (SortValues)itemList[i];
			UnityEngine.GameObject thumb = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(m_ThumbnailPrefab);
			thumb.name = values.name;
			thumb.transform.parent = row.ListPanel.cachedTransform;
			thumb.transform.localPosition = new UnityEngine.Vector3(m_ThumbnailSpacing.x * (i % perRow), 0.0f, 0.0f);
			thumb.GetComponent<QuavaVoAPIStoreItem>().m_OptionID = values.optionID;
			contents.Add(thumb.GetComponent(typeof(IUIListObject)) as IUIListObject);
			StartCoroutine(UpdateStoreItem(thumb, values.optionID));
			if(i % perRow == perRow - 1 || i == itemList.Count - 1)
			{
				row.Initialize(contents);
				m_ScrollList.AddItem(row, false);
				m_Containers.Add(row);
				// Yields once per finished row, spreading the build across frames.
				yield return null;
			}
		}
		m_BuildingScrollList = false;
		QuavaVoStartup.DecrementLoadingCount();
		m_ScrollList.UpdateList();
	}

	private void CancelBuildScrollList()
	{
		if(m_BuildingScrollList)
		{
			StopCoroutine("BuildScrollList");
			// A stopped coroutine never reaches its own decrement, so the count taken when it
			// started is released here; the flag makes this happen once.
			QuavaVoStartup.DecrementLoadingCount();
			m_BuildingScrollList = false;
		}
	}
	
	private void ClearList()
	{
		CancelBuildScrollList();
		// Includes inactive children, so hidden thumbnails are destroyed too.
		QuavaVoAPIStoreItem[] items = m_ScrollList.GetComponentsInChildren<QuavaVoAPIStoreItem>(true);
		for(int i = 0; i < items.Length; i++)
		{
			UnityEngine.Object.Destroy(items[i].gameObject);
		}
		for(int i = 0; i < m_Containers.Count; i++)
		{
			UnityEngine.Object.Destroy(m_Containers[i].gameObject);
		}

		m_ScrollList.ClearList(false);
		m_Containers.Clear();
		// Clearing this lets the next ProcessList build again.
		m_ListLoaded = false;
	}

	protected class SortValues
	{
		public int optionID = -1;
		public int tier = -1;
		public string type = string.Empty;
		public string name = string.Empty;
	}



	public class ThumbnailSortComparer : IComparer
	{

		public ThumbnailSortParams[] SortingOrder;

		public ThumbnailSortComparer(ThumbnailSortParams[] parms)
		{
			SortingOrder = parms;
		}

		
		public int Compare(object x, object y)
		{
			SortValues valX = (SortValues)x;
			SortValues valY = (SortValues)y;

			int descendingMultipilerX;
			int descendingMultipilerY;

			foreach(ThumbnailSortParams v in SortingOrder)
			{
				// With ascending order, x below y returns -1 and x sorts first; Descending flips
				// both signs. For example, tiers 1 and 3 sort 1 before 3 ascending and 3 before 1
				// descending.
				descendingMultipilerX = (v.Descending ? 1 : -1);
				descendingMultipilerY = (v.Descending ? -1 : 1);

				int result;

				switch(v.SortType)
				{
				case ThumbnailSortOptions.OPTION_ID:
					if(valX.optionID < valY.optionID)
					{
						return descendingMultipilerX;
					}
					if(valY.optionID < valX.optionID)
					{
						return descendingMultipilerY;
					}
					// Equal values fall through to the next configured key.
					break;
					
				case ThumbnailSortOptions.TECH_TIER:
					if(valX.tier < valY.tier)
					{
						return descendingMultipilerX;
					}
					if(valY.tier < valX.tier)
					{
						return descendingMultipilerY;
					}
					break;
					
				case ThumbnailSortOptions.TECH_TYPE:
					// string.CompareTo compares culture-sensitively.
					result = valX.type.CompareTo(valY.type);
					if(result < 0)
					{
						return descendingMultipilerX;
					}
					if(result > 0)
					{
						return descendingMultipilerY;
					}
					break;
					
				case ThumbnailSortOptions.NAME:
					result = valX.name.CompareTo(valY.name);
					if(result < 0)
					{
						return descendingMultipilerX;
					}
					if(result > 0)
					{
						return descendingMultipilerY;
					}
					break;
				}
			}

			//a tie was found, return 0
			return 0;
		}
	}
}
