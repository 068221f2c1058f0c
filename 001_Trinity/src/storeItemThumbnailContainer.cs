/*
 * Builds a scrolling grid of store item thumbnails from option data fetched by message broadcast,
 * filtered and sorted, then laid out one row per frame. Start, enable, the load-complete messages,
 * the filter message and filter changes all lead to ProcessOptions. ProcessOptions gathers the
 * options for every entry in m_Categories and copies each option that passes the filter into an
 * ItemValues. It sorts them with StoreItemThumbnailSortComparer and hands the list to the
 * BuildScrollList coroutine. m_Running, m_OptionsLoaded and m_BuildingScrollList gate this work:
 * the list is built once unless forced, and a build in progress is cancelled before a new one
 * starts or on disable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using QuavaVoAPIModels;

// Dynamically build a list of store items (store item thumbnails)
public class StoreItemThumbnailContainer : MonoBehaviour
{
	// sets of sorting params that can be used
	public enum ThumbnailSortOptions
	{
		OPTION_ID,                  // sort by option id
		NAME,                       // sort by option name
		IAP_COST,                   // sort by cost in real money
		IGC_COST,                   // sort by cost in gold
		PC_COST,                    // sort by cost in pocket change
		IS_ON_SALE,                 // sorts with on sale first
		PARENT_OPTION_ID,           // sort by parent option id
		IS_OWNED,                   // sort with owned first
		IS_FREE,                    // sort with free at top
		IS_OWNED_OR_FREE,           // sort with owned or free first
        CATEGORY_NAME,              // category name
        CATEGORY_INDEX              // index of category in categories list
	}
	
	// Current filter types, most will not really do anything at this point
	public enum FilterType
	{
		ALL,                // show all items
		OWNED,              // only show what they own
		PARENT_OWNED,		// only show those that are not locked because of a parent lock
		NEW,                // newly added items
		POPULAR,            // popular items
		SPECIFIC_PARENT		// only show those that are children of a specific parent
	}
	
	// Class for a sortOption paired with a direction (compose search array with these)
	[System.Serializable]
	public class ThumbnailSortParams
	{
		public ThumbnailSortOptions SortType;
		/// <summary>
		/// When true the comparer flips its signs, so larger values come first, and items that have
		/// a flag sort after those that lack it.
		/// </summary>
		public bool Descending;
	}
	
	/// <summary>
	/// Set once options and a loaded user were both found; while true, ProcessOptions does nothing
	/// unless forced. Clearing the container, or disabling it mid-build, resets it so the next call
	/// rebuilds.
	/// </summary>
	protected bool m_OptionsLoaded = false;
	/// <summary>
	/// True while BuildScrollList runs; seen from outside the coroutine it means one loading-count
	/// increment is still outstanding, which CancelBuildScrollList pays back.
	/// </summary>
	protected bool m_BuildingScrollList = false;
	
    public StoreItemThumbnail m_ThumbnailPrefab = null;
    public Vector3 m_ThumbnailOffset = new Vector3(1.5f, 0.0f, 0.0f);
    public Vector2 m_ThumbnailSpacing = new Vector2(2.5f, 3.3f);
    /// <summary>
    /// Number of thumbnails placed in each UIListItemContainer before that container is added to
    /// the scroll list.
    /// </summary>
    public int m_ThumbnailsPerRow = 2;
    public UIScrollList m_ScrollList = null;
    /// <summary>
    /// When set, options whose IAP, IGC and PC costs are all zero are left out; the check uses
    /// PcCost even for items on sale.
    /// </summary>
    public bool m_HideIfNoCost = false;
    /// <summary>
    /// Option types to query; the position of a case-insensitive match becomes each item's
    /// categoryIndex. With no entries, options stays null and nothing is built.
    /// </summary>
    public string[] m_Categories = new string[1];
    /// <summary>
    /// Starts true, so the list fills from Start; ClearThumbnailContainer sets it false and
    /// PopulateThumbnailContainer sets it back.
    /// </summary>
    public bool m_Running = true;
    /// <summary>
    /// Only a container with a non-empty ID listens for PrepareforSpecificParent, and only a
    /// message carrying the same ID acts on it.
    /// </summary>
    public string m_ContainerID = null;
    public bool m_PopulateDynamically = false;

    /// <summary>
    /// Guards against adding or removing the listeners twice.
    /// </summary>
    protected bool m_IsEnabled = false;
    protected FilterType m_Filter = FilterType.ALL;
    /// <summary>
    /// Keeps OnEnable from processing before Start has run, so the first build comes from Start.
    /// </summary>
    protected bool m_started = false;
    /// <summary>
    /// Parent option ID matched by the SPECIFIC_PARENT filter; -1 until a message sets it.
    /// </summary>
    public int m_SpecificParent = -1;
    /// <summary>
    /// Row containers created by BuildScrollList, kept so ClearScrollList can destroy them.
    /// </summary>
    protected List<UIListItemContainer> m_Containers = new List<UIListItemContainer>();

    /// <summary>
    /// Sort keys in priority order; for each pair the comparer walks them, and the first key that
    /// differs decides.
    /// </summary>
    public ThumbnailSortParams[] m_SortingOrder = null;

    public void OnEnable()
    {
        // In the editor outside play mode no listeners are registered.
        if (Application.isEditor && !Application.isPlaying)
        {
            return;
        }

		if (m_IsEnabled)
		{
			return;
		}
		
		m_IsEnabled = true;
		
		Messenger.AddListener(gameObject, "EndAPI:LoadOptionsComplete", OnLoadOptionsComplete);
		Messenger.AddListener(gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserOptionsComplete);
		Messenger.AddListener(gameObject, "FilterMine", OnFilterMine);
        
        if (!string.IsNullOrEmpty(m_ContainerID))
        {
            Messenger<int, bool, string>.AddListener(gameObject, "PrepareforSpecificParent", PrepareForSpecificParent);
        }
        
		// Runs only after Start. If a disable cancelled a build and cleared m_OptionsLoaded,
		// re-enabling rebuilds the list here.
		if (m_started && !m_OptionsLoaded)
		{
            ProcessOptions();
		}
    }

    public void OnDisable()
    {
        if (Application.isEditor && !Application.isPlaying)
        {
            return;
        }

		if (!m_IsEnabled)
		{
			return;
		}
		
		m_IsEnabled = false;
		
		Messenger.RemoveListener(gameObject, "EndAPI:LoadOptionsComplete", OnLoadOptionsComplete);
		Messenger.RemoveListener(gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserOptionsComplete);
		Messenger.RemoveListener(gameObject, "FilterMine", OnFilterMine);
        
        if (!string.IsNullOrEmpty(m_ContainerID))
        {
            Messenger<int, bool, string>.RemoveListener(gameObject, "PrepareforSpecificParent", PrepareForSpecificParent);
        }
        
        // Stopping a half-built list also clears m_OptionsLoaded, so the next enable or load
        // message starts over.
        if (m_BuildingScrollList)
        {
            CancelBuildScrollList();
            m_OptionsLoaded = false;
        }
    }
    
    public void Start()
    {
        if (Application.isEditor && !Application.isPlaying)
        {
            return;
        }

        m_started = true;
        
        ProcessOptions();
    }

    protected void OnLoadOptionsComplete()
    {
        ProcessOptions();
    }

    protected void OnLoadUserOptionsComplete()
    {
        ProcessOptions();
    }

    private void OnFilterMine()
    {
        FilterMine();
    }
    
    /// <summary>
    /// Does nothing while already running; otherwise it turns processing back on and builds the
    /// list.
    /// </summary>
    protected void PopulateThumbnailContainer()
    {
        if (m_Running)
        {
            return;
        }
        
        m_Running = true;
    
        ProcessOptions();
    }
    
    /// <summary>
    /// Stops any build in progress and removes all rows; m_OptionsLoaded is reset so a later
    /// PopulateThumbnailContainer rebuilds.
    /// </summary>
    protected void ClearThumbnailContainer()
    {
        if (!m_Running)
        {
            return;
        }
        
        m_Running = false;
        m_OptionsLoaded = false;
        
        CancelBuildScrollList();
        ClearScrollList();
    }
    
    public void PrepareForSpecificParent(ref int specificParentToShow, ref bool setFilterNow, ref string containerID)
    {
        // Ignored unless both IDs are set and equal under ordinal, case-sensitive comparison.
        if ((null == containerID) || (null == m_ContainerID) || !containerID.Equals(m_ContainerID))
        {
            return;
        }
        
        m_SpecificParent = specificParentToShow;
        
        // ChangeFilter rebuilds only if the filter changed, and the forced call here rebuilds
        // again. The list therefore reflects the new parent even when SPECIFIC_PARENT was already
        // set.
        if (setFilterNow)
        {
            ChangeFilter( FilterType.SPECIFIC_PARENT );
            
            ProcessOptions(true);
        }

        // The filter goes back to ALL right after the build. The shown list stays limited to the
        // parent until the next rebuild, and the next ChangeFilter to SPECIFIC_PARENT always
        // counts as a change.
        if (m_Filter == FilterType.SPECIFIC_PARENT)
        {
            m_Filter = FilterType.ALL;
        }
    }

    public void ProcessOptions(bool ForceRefresh = false)
    {
        if (!m_Running)
        {
            return;
        }

        if (m_OptionsLoaded && !ForceRefresh)
        {
            return;
        }

        // Asks over the messenger whether the user is loaded; the value stays false if no listener
        // answers.
        bool userLoaded = false;
        Messenger<bool>.BroadcastToAllListeners("EndAPI:IsUserLoaded", ref userLoaded);
    
        Dictionary<int, Option> options = null;
        // With several categories, each result is merged into one dictionary, and a later category
        // overwrites an earlier one on a shared option ID. With a single category the broadcast
        // fills options directly.
        if (m_Categories.Length > 0)
        {
            if (m_Categories.Length > 1)
            {
                for (int i = 0; i < m_Categories.Length; i++)
                {
                    Dictionary<int, Option> newOptions = null;
                
                    Messenger<string, Dictionary<int, Option>>.BroadcastToAllListeners("EndAPI:GetOptionsByType", ref m_Categories[i], ref newOptions);
                    
                    if (null != newOptions)
                    {
                        if (null == options)
                        {
                            options = new Dictionary<int, Option>();
                        }
                    
                        foreach (KeyValuePair<int, Option> option in newOptions)
                        {
                            options[option.Key] = option.Value;
                        }
                    }
                }
            }
            else
            {
                Messenger<string, Dictionary<int, Option>>.BroadcastToAllListeners("EndAPI:GetOptionsByType", ref m_Categories[0], ref options);
            }
        }
    
        // Nothing is built until both the options and the user are available; the load-complete
        // messages call back in here to retry.
        if ((null == options) || !userLoaded)
        {
            return;
        }

        // Marked loaded before the prefab and scroll list checks. If either is missing, this call
        // returns and later unforced calls do nothing.
        m_OptionsLoaded = true;

        if (null == m_ThumbnailPrefab || null == m_ScrollList)
        {
            return;
        }

        // Saved so the rebuilt list scrolls back to where the user was.
        float lastScrollPosition = m_ScrollList.ScrollPosition;

        ClearScrollList();

        ArrayList itemList = new ArrayList();
        
        foreach (Option option in options.Values)
        {
            if (!PassesFilter(option))
            {
                continue;
            }
            
            ItemValues values = new ItemValues();
            values.optionID      = option.OptionID;
            values.parentOptionID = option.ParentOptionID;
            values.name          = option.Name;
            values.comingSoon    = !option.Visible;
            values.free          = option.AutoSet;
            values.iapCost       = option.IapCost;
            values.igcCost       = option.IgcCost;
            // While the option is on sale, the PC cost that is shown and sorted on is the sale
            // price.
            values.pcCost      = (option.IsOnSale ? option.PcSaleCost : option.PcCost);
            values.onSale        = option.IsOnSale;
            values.category      = option.Type;
            // Set to -1 when the option's type is not in m_Categories, which sorts first under
            // ascending CATEGORY_INDEX.
            values.categoryIndex = GetCategoryIndex(option.Type);
            
            if (null != option.UserValues)
            {
                // Without user values the item counts as not owned.
                values.owned = option.UserValues.Unlocked;
            }
            
            itemList.Add(values);
        }
        
        StoreItemThumbnailSortComparer comparer = new StoreItemThumbnailSortComparer(m_SortingOrder);
        
        // ArrayList.Sort is not stable, so items that tie on every key may come out in any order.
        itemList.Sort(comparer);

        // A build still running from an earlier call is stopped first, so two coroutines never add
        // rows to the same list.
        CancelBuildScrollList();
    
        // Started by name so StopCoroutine with the same name can stop it; Unity runs the
        // coroutine within this call up to its first yield.
        StartCoroutine("BuildScrollList", new object[2]{itemList, lastScrollPosition});
    }
    
    private void ClearScrollList()
    {
        // Includes inactive thumbnails. Each one is detached before Destroy, because Destroy only
        // takes effect later in the frame and the scroll list would otherwise still hold it as a
        // child.
        StoreItemThumbnail[] items = m_ScrollList.GetComponentsInChildren<StoreItemThumbnail>(true);
        
        foreach (StoreItemThumbnail item in items)
        {
            item.transform.parent = null;
            Destroy(item.gameObject);
        }
        
        foreach (UIListItemContainer container in m_Containers)
        {
            Destroy(container.gameObject);
        }
        
        m_ScrollList.ClearList(false);
        m_Containers.Clear();
    }

    /// <summary>
    /// Plain copy of the option fields that the thumbnail and the sort comparer need.
    /// </summary>
    public class ItemValues
    {
        public int      optionID        = -1;
        public int      parentOptionID  = 0;
        public string   name            = string.Empty;
        public bool     comingSoon      = true;
        public bool     free            = false;
        public bool     owned           = false;
        public bool     onSale          = false;
        public string   category        = string.Empty;
        public int      categoryIndex   = -1;
        public double   iapCost         = 0;
        public double   igcCost         = 0;
        public double   pcCost          = 0;
    }
        
    private void CancelBuildScrollList()
    {
        if (m_BuildingScrollList)
        {
            StopCoroutine("BuildScrollList");
            
            // Pays back the increment made just before the yield where the coroutine was stopped.
            QuavaVoStartup.DecrementLoadingCount();
            
            m_BuildingScrollList = false;
        }
    }
    
    private IEnumerator BuildScrollList(object[] args)
    {
        ArrayList itemList = (ArrayList)args[0];
        float lastScrollPosition = (float)args[1];
        
        m_BuildingScrollList = true;

        UIListItemContainer row = null;
        List<IUIListObject> containerContents = null;

        int thumbnailCount = 0;
        int currentRow = 0;
        Vector3 rowOffset = Vector3.zero;

        foreach (object val in itemList)
        {
            ItemValues values = (ItemValues)val;
        
            // At the start of each row, a new UIListItemContainer is created under the scroll
            // panel and the offset is reset.
            if (0 == thumbnailCount)
            {
                currentRow = 0;
                rowOffset = Vector3.zero;
                
                GameObject container = new GameObject("StoreListUIItemContainer");
                
                container.transform.parent = m_ScrollList.Panel.cachedTransform;
                container.transform.localPosition = m_ThumbnailOffset;
                container.transform.localScale = Vector3.one;

                row = container.AddComponent<UIListItemContainer>();
                containerContents = new List<IUIListObject>();
            }
            
            ++currentRow;
            
            // An entry with a negative ID still takes a slot and moves the offset, which leaves a
            // gap in the row.
            if (values.optionID >= 0)
            {
                GameObject thumbnailObj =  (GameObject)Instantiate(m_ThumbnailPrefab.gameObject);
                StoreItemThumbnail thumbnail = thumbnailObj.GetComponent<StoreItemThumbnail>();

                thumbnail.transform.parent = row.ListPanel.cachedTransform;
                thumbnail.transform.localPosition = rowOffset;
                thumbnail.transform.localScale = Vector3.one;

                thumbnailObj.name = values.name;
                // The depth set after this is 1 + Count - (slot in row + 1): with 5 items, the
                // first slot of a row gets 5 and the second gets 4.
                thumbnail.SetValues(values.optionID,
                                    values.name,
                                    values.comingSoon,
                                    values.free,
                                    values.owned,
                                    values.onSale,
                                    values.iapCost,
                                    values.igcCost,
                                    values.pcCost);

                // appear in the order given
                thumbnail.SetDepth( 1 + (itemList.Count - (thumbnailCount+1) ) );

                containerContents.Add(thumbnailObj.GetComponent(typeof(IUIListObject)) as IUIListObject);
            }
            
            ++thumbnailCount;
            
            // With 2 per row and an x spacing of 2.5, the first thumbnail sits at x 0 and the
            // second at 2.5. When currentRow reaches the per-row count, x returns to 0 and y drops
            // by the row spacing, and the next container resets the offset to zero.
            if (currentRow < m_ThumbnailsPerRow)
            {
                rowOffset += new Vector3(m_ThumbnailSpacing.x, 0.0f, 0.0f);
            }
            else
            {
                rowOffset.x = 0.0f;
                rowOffset.y -= m_ThumbnailSpacing.y;
            }

            // A full row is initialised, added to the list without repositioning, and counted as
            // loading until the next frame.
            if (thumbnailCount >= m_ThumbnailsPerRow)
            {
                thumbnailCount = 0;
                
                row.Initialize(containerContents);
                m_ScrollList.AddItem(row, false);
                m_Containers.Add(row);
                QuavaVoStartup.IncrementLoadingCount();
                
                // Only one row is added per frame, which spreads the instantiation over several
                // frames. Each row raises the loading count until its frame has passed.
                yield return null;

                QuavaVoStartup.DecrementLoadingCount();
            }
        }
        
        // A final, partly filled row is added the same way.
        if (thumbnailCount != 0)
        {
            row.Initialize(containerContents);
            m_ScrollList.AddItem(row, false);
            m_Containers.Add(row);
            QuavaVoStartup.IncrementLoadingCount();
        
            yield return null;

            QuavaVoStartup.DecrementLoadingCount();
        }

        m_BuildingScrollList = false;

        // Positions are recalculated once, after all rows are added, and then the earlier scroll
        // position is restored.
        m_ScrollList.UpdateList();
        m_ScrollList.ScrollPosition = lastScrollPosition;
    }
    
    private bool PassesFilter(Option option)
    {
        // Options carrying the hideUnlessOwned extra show only when unlocked, whatever the filter.
        if (option.HasExtra("hideUnlessOwned") && (null == option.UserValues || !option.UserValues.Unlocked))
        {
            return false;
        }

        if (m_HideIfNoCost && option.IapCost == 0 && option.IgcCost == 0 && option.PcCost == 0)
        {
            return false;
        }

        switch (m_Filter)
        {
            // ALL, NEW, POPULAR and any unlisted value let every remaining option through.
            default:
            case FilterType.ALL:
                return true;
                
            case FilterType.NEW:
                return true;
                
            case FilterType.OWNED:
                return null != option.UserValues && option.UserValues.Unlocked;

            case FilterType.PARENT_OWNED:
                return ( null != option && option.IsParentUnlocked() );
                
            case FilterType.POPULAR:
                return true;

            case FilterType.SPECIFIC_PARENT:
                return ( ( null != option ) && ( option.ParentOptionID == m_SpecificParent ) );
        }
    }
    
    private void ChangeFilter(FilterType type)
    {
        // Setting the current filter again does nothing; a different filter forces a rebuild.
        if (m_Filter != type)
        {
            m_Filter = type;
            ProcessOptions(true);
        }
    }
    
    private int GetCategoryIndex(string cat)
    {
        // The match ignores case: for categories {"ship","weapon"}, a type of "Weapon" gives 1.
        for (int i = 0; i < m_Categories.Length; ++i)
        {
            if (String.Compare(m_Categories[i], cat, true) == 0)
            {
                return i;
            }
        }
        
        return -1;
    }
    
    private void FilterAll()
    {
        ChangeFilter( FilterType.ALL );
    }
    
    /// <summary>
    /// Reached through the FilterMine message; it shows options whose parent is unlocked, not only
    /// options the user owns.
    /// </summary>
    private void FilterMine()
    {
        ChangeFilter( FilterType.PARENT_OWNED );
    }
    
    private void FilterNew()
    {
        ChangeFilter( FilterType.NEW );
    }
    
    private void FilterPopular()
    {
        ChangeFilter( FilterType.POPULAR );
    }
}
