/*
 * Fills a UIScrollList with one ActStageItem per visible "stage" child of the current act's
 * option. ProcessOptions collects and sorts the children, then hands them to the BuildScrollList
 * coroutine. The coroutine instantiates one item per frame, adds them to the list, repositions
 * them and restores the earlier scroll position. m_OptionsLoaded stops repeated load events from
 * rebuilding the list; LoadAct bypasses it when the act changes. While a build runs, the startup
 * loading count is held incremented, and m_BuildingScrollList pairs each increment with exactly
 * one decrement, whether the build finishes or is cancelled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ActStageList : MonoBehaviour
{
    /// <summary>
    /// The UI Scroll list that will be populated at runtime.
    /// </summary>
    public UIScrollList m_ScrollList;
    /// <summary>
    /// The reference prefab for populating the scroll list at runtime.
    /// </summary>
    public ActStageItem m_ItemPrefab;
    /// <summary>
    /// Item offset for the first item.
    /// </summary>
    public Vector3 m_ItemOffset;
    /// <summary>
    /// Distance from one item to the next.
    /// </summary>
    public Vector2 m_ItemSpacing;
    public int m_ItemsPerRow;

    public bool m_PopulateDynamically;

    protected bool m_OptionsLoaded;
    protected bool m_BuildingScrollList;
    /// <summary>
    /// Guards against registering the listeners twice.
    /// </summary>
    protected bool m_IsEnabled;
    protected bool m_started;
    public bool m_Running = true;
    /// <summary>
    /// -1 until LoadAct picks an act, so nothing is built before that.
    /// </summary>
    protected int m_CurrentAct = -1;
    protected List<UIListItemContainer> m_Containers = new List<UIListItemContainer>();

    public void OnEnable()
    {
        if (m_IsEnabled)
            return;
        m_IsEnabled = true;

        Messenger.AddListener(gameObject, "EndAPI:LoadOptionsComplete", OnLoadOptionsComplete);
        Messenger.AddListener(gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserOptionsComplete);

        // Rebuilds on re-enable if a build was cancelled or never completed; before Start has run,
        // Start does the first pass.
        if (m_started && !m_OptionsLoaded)
            ProcessOptions();
    }

    public void OnDisable()
    {
        if (!m_IsEnabled)
            return;
        m_IsEnabled = false;

        Messenger.RemoveListener(gameObject, "EndAPI:LoadOptionsComplete", OnLoadOptionsComplete);
        Messenger.RemoveListener(gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserOptionsComplete);

        // A cancelled build leaves a partial list, so it is marked not loaded to force a rebuild
        // on the next enable.
        if (m_BuildingScrollList)
        {
            CancelBuildScrollList();
            m_OptionsLoaded = false;
        }
    }

    public void Start()
    {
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

    public void LoadAct(int actNum)
    {
        if (m_CurrentAct == actNum)
            return;
        m_CurrentAct = actNum;
        // Forced, because m_OptionsLoaded is still true from the previous act.
        ProcessOptions(true);
    }

    protected void PopulateThumbnailContainer()
    {
        if (m_Running)
            return;

        m_Running = true;
        ProcessOptions();
    }

    protected void ClearThumbnailContainer()
    {
        if (!m_Running)
            return;

        m_Running = false;
        m_OptionsLoaded = false;
        CancelBuildScrollList();
        ClearScrollList();
    }

    public void ProcessOptions(bool ForceRefresh = false)
    {
        if (!m_Running)
            return;

        // A build counts as done once it starts, so later load events are ignored unless forced.
        if (m_OptionsLoaded && !ForceRefresh)
            return;

        bool isUserLoaded = false;
        Messenger<bool>.BroadcastToAllListeners("EndAPI:IsUserLoaded", ref isUserLoaded);

        QuavaVoAPIModels.Option actOption = QuavaVoAPIUtilities.GetActOption(m_CurrentAct);
        // If the user or the act option is not loaded yet, m_OptionsLoaded stays false so a later
        // load event retries.
        if (actOption != null && isUserLoaded)
        {
            // A null child map is treated as empty, which produces an empty list.
            Dictionary<int, QuavaVoAPIModels.Option> childrenOptions = actOption.Children ?? new Dictionary<int, QuavaVoAPIModels.Option>();
            m_OptionsLoaded = true;

            if (null != m_ItemPrefab && null != m_ScrollList)
            {
                float prevScroll = m_ScrollList.ScrollPosition;
                ClearScrollList();

                ArrayList stage = new ArrayList();
                foreach (QuavaVoAPIModels.Option child in childrenOptions.Values)
                {
                    if (!child.Visible
                        || child.Type != "stage")
                    {
                        continue;
                    }

                    ItemValues thumbItem = new ItemValues();
                    thumbItem.option = child;

                    // int.Parse throws if a stage child lacks a numeric "stage" extra.
                    thumbItem.stageIndex = int.Parse(child.GetExtra("stage"));

                    stage.Add(thumbItem);
                }

                //Sort them in orded of our choice
                ActStageItemThumbnailSortComparer sortComparer = new ActStageItemThumbnailSortComparer();
                stage.Sort(sortComparer);

                // A build already running is stopped first, keeping the loading count balanced and
                // preventing two coroutines from filling the same list.
                CancelBuildScrollList();
                // The string form takes one argument, so both values are packed into an object
                // array; it also lets StopCoroutine("BuildScrollList") find it.
                StartCoroutine("BuildScrollList", new object[]{ stage, prevScroll });
            }
        }
    }

    private void ClearScrollList()
    {
        ActStageItem[] allCurrentItems = m_ScrollList.GetComponentsInChildren<ActStageItem>(true);
        foreach (ActStageItem uiItem in allCurrentItems)
        {
            // Destroy is deferred to the end of the frame, so detaching first removes the item
            // from the hierarchy at once.
            uiItem.transform.parent = null;
            Destroy(uiItem.gameObject);
        }
        foreach (UIListItemContainer cont in m_Containers)
        {
            Destroy(cont.gameObject);
        }
        m_ScrollList.ClearList(false);
        m_Containers.Clear();
    }

    private void CancelBuildScrollList()
    {
        if (m_BuildingScrollList)
        {
            StopCoroutine("BuildScrollList");
            QuavaVoStartup.DecrementLoadingCount();
            m_BuildingScrollList = false;
        }
    }

    private IEnumerator BuildScrollList(object[] args)
    {
        m_BuildingScrollList = true;
        QuavaVoStartup.IncrementLoadingCount();
        ArrayList sortedEntries = (ArrayList)args[0];
        float scrollPosition = (float)args[1];

        List<IUIListObject> itemsToAdd = new List<IUIListObject>();

        int yIndex = 0;
        int xIndex = 0;
        Vector3 basePosition = m_ItemOffset;

        foreach (ItemValues memberItem in sortedEntries)
        {
            Vector3 itemPosition = basePosition + new Vector3(xIndex * m_ItemSpacing.x, yIndex * m_ItemSpacing.y, 0.0F);

            GameObject go = (GameObject)Instantiate(m_ItemPrefab.gameObject, itemPosition, Quaternion.identity);
            ActStageItem stageItem = go.GetComponent<ActStageItem>();
            stageItem.SetFromOption(memberItem.option);
            // The item is parked at Constants.Infinity until RepositionItems lays the list out.
            go.transform.position = Constants.Infinity;
            UIListItemContainer lic = go.GetComponent<UIListItemContainer>();
            if (null == lic)
                lic = go.AddComponent<UIListItemContainer>();
            // ScanChildren lets the container pick up the controls inside the instantiated item.
            lic.ScanChildren();

            // Dynamic mode adds each item as it is made; otherwise all items are added in one
            // batch after the loop.
            if (m_PopulateDynamically)
            {
                m_ScrollList.AddItem(lic);
            }
            else
            {
                itemsToAdd.Add(lic);
            }

            // One item per frame spreads the instantiation cost across frames.
            yield return null;
        }

        if (!m_PopulateDynamically)
        {
            m_ScrollList.BeginBatch();
            foreach (IUIListObject uiObj in itemsToAdd)
            {
                m_ScrollList.AddItem(uiObj);
            }
            m_ScrollList.EndBatch();
        }
        m_ScrollList.RepositionItems();

        Utilities.ScanChildrenUpward(m_ScrollList.transform);
        // Restores the position captured before ClearScrollList, so a refresh does not jump back
        // to the top.
        m_ScrollList.ScrollPosition = scrollPosition;

        QuavaVoStartup.DecrementLoadingCount();
        m_BuildingScrollList = false;
        yield break;
    }

    /// <summary>
    /// Carries each option together with its parsed stage number into the sort.
    /// </summary>
    public class ItemValues
    {
        public QuavaVoAPIModels.Option option;

        public int stageIndex;
    }
}
