// Stand-in for EZ GUI UIScrollList: creates (from prefabs), holds, orders, removes and selects its items; scrolling jumps to the target.
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PrefabListItem
{
    public GameObject item;
    public string itemText;
}

public class UIScrollList : MonoBehaviour, IUIObject
{
    public enum ORIENTATION { HORIZONTAL, VERTICAL }
    public enum ScrollAxis { Horizontal, Vertical }

    public delegate void FinishedAutoscrollingDelegate(IUIListObject item);

    public ORIENTATION orientation = ORIENTATION.VERTICAL;
    public Vector2 viewableArea;
    public float itemSpacing;
    public bool snap;
    public bool lockY;
    public bool repositionOnEnable = true;
    public Camera renderCamera;
    public PrefabListItem[] prefabItems = new PrefabListItem[0];
    public GameObject[] sceneItems = new GameObject[0];
    public MonoBehaviour scriptWithMethodToInvoke;
    public string methodToInvoke = "";
    protected List<IUIListObject> items = new List<IUIListObject>();
    protected IUIListObject selectedItem;
    protected IUIListObject snappedItem;
    protected IUIObject lastClickedControl;
    protected float scrollPos;
    protected float contentExtents;
    protected bool m_controlIsEnabled = true;
    protected bool m_batching;
    protected bool m_started;
    protected IUIContainer container;
    protected FinishedAutoscrollingDelegate autoscrollDelegate;

    public ScrollAxis scrollAxis
    {
        get { return orientation == ORIENTATION.HORIZONTAL ? ScrollAxis.Horizontal : ScrollAxis.Vertical; }
    }

    protected virtual void Start()
    {
        if (m_started)
            return;
        m_started = true;
        BeginBatch();
        foreach (GameObject go in sceneItems)
            if (go != null)
                AddItem(go);
        foreach (PrefabListItem p in prefabItems)
            if (p != null && p.item != null)
                CreateItem(p.item, p.itemText);
        EndBatch();
    }

    protected virtual void OnEnable()
    {
        if (repositionOnEnable)
            RepositionItems();
    }

    // The object the items are parented to (the list itself).
    public UIScrollList Panel
    {
        get { return this; }
    }

    public Transform cachedTransform
    {
        get { return transform; }
    }

    public Transform relativeRoot
    {
        get { return transform; }
    }

    public GameObject DropTarget { get; }

    public void CancelDrag() { }

    public int Count
    {
        get { return items.Count; }
    }

    public float ContentExtents
    {
        get { return contentExtents; }
    }

    public IUIListObject SelectedItem
    {
        get { return selectedItem; }
        set { selectedItem = value; }
    }

    public IUIListObject SnappedItem
    {
        get { return snappedItem; }
    }

    public IUIObject LastClickedControl
    {
        get { return lastClickedControl; }
    }

    public float ScrollPosition
    {
        get { return scrollPos; }
        set { scrollPos = Mathf.Clamp01(value); }
    }

    public bool controlIsEnabled
    {
        get { return m_controlIsEnabled; }
        set { m_controlIsEnabled = value; }
    }

    public IUIContainer Container
    {
        get { return container; }
        set { container = value; }
    }

    public IUIListObject GetItem(int index)
    {
        return index >= 0 && index < items.Count ? items[index] : null;
    }

    public IUIListObject CreateItem(GameObject prefab)
    {
        return CreateItem(prefab, items.Count, null);
    }

    public IUIListObject CreateItem(GameObject prefab, string text)
    {
        return CreateItem(prefab, items.Count, text);
    }

    public IUIListObject CreateItem(GameObject prefab, int position, string text)
    {
        if (prefab == null)
            return null;
        GameObject go = (GameObject)Instantiate(prefab);
        IUIListObject item = go.GetComponent(typeof(IUIListObject)) as IUIListObject;
        if (item == null)
        {
            Debug.LogError("Prefab \"" + prefab.name + "\" has no list item component.");
            Destroy(go);
            return null;
        }
        InsertItem(item, position, text, false);
        return item;
    }

    public void AddItem(GameObject itemGO)
    {
        IUIListObject item = itemGO != null ? itemGO.GetComponent(typeof(IUIListObject)) as IUIListObject : null;
        if (item == null)
        {
            Debug.LogError("GameObject has no list item component.");
            return;
        }
        AddItem(item);
    }

    public void AddItem(IUIListObject item, bool doEasing = false)
    {
        InsertItem(item, items.Count, null, doEasing);
    }

    public void InsertItem(IUIListObject item, int position)
    {
        InsertItem(item, position, null, false);
    }

    public void InsertItem(IUIListObject item, int position, string text, bool doEasing)
    {
        if (item == null)
            return;
        if (item.ParentList != null && item.ParentList != this)
            item.ParentList.RemoveItem(item, false);
        items.Remove(item);
        position = Mathf.Clamp(position, 0, items.Count);
        items.Insert(position, item);
        item.ParentList = this;
        if (text != null)
            item.Text = text;
        item.transform.parent = transform;
        if (!item.gameObject.activeSelf)
            item.gameObject.SetActive(true);
        RepositionItems();
    }

    public void RemoveItem(int index, bool destroy = true)
    {
        if (index < 0 || index >= items.Count)
            return;
        IUIListObject item = items[index];
        items.RemoveAt(index);
        if (selectedItem == item)
            selectedItem = null;
        if (snappedItem == item)
            snappedItem = null;
        if (lastClickedControl == (IUIObject)item)
            lastClickedControl = null;
        if (item.ParentList == this)
            item.ParentList = null;
        if (item is Component && (Component)item == null)
        {
            // already destroyed
        }
        else if (destroy)
        {
            if (item is AutoSpriteControlBase)
                ((AutoSpriteControlBase)item).Delete();
            Destroy(item.gameObject);
        }
        else
        {
            item.transform.parent = null;
            item.gameObject.SetActive(false);
        }
        RepositionItems();
    }

    public void RemoveItem(IUIListObject item, bool destroy = true)
    {
        RemoveItem(items.IndexOf(item), destroy);
    }

    public void ClearList(bool destroy)
    {
        BeginBatch();
        while (items.Count > 0)
            RemoveItem(items.Count - 1, destroy);
        scrollPos = 0f;
        EndBatch();
    }

    public void BeginBatch()
    {
        m_batching = true;
    }

    public void EndBatch()
    {
        m_batching = false;
        RepositionItems();
    }

    // Numbers the items and lays them out one after the other along the scroll axis.
    public void RepositionItems()
    {
        if (m_batching)
            return;
        bool horizontal = orientation == ORIENTATION.HORIZONTAL;
        float pos = 0f;
        for (int i = 0; i < items.Count; ++i)
        {
            IUIListObject item = items[i];
            item.Index = i;
            if (item is Component && (Component)item == null)
                continue;
            Vector3 lp = item.transform.localPosition;
            if (horizontal)
                lp.x = pos;
            else
                lp.y = -pos;
            item.transform.localPosition = lp;
            pos += ItemExtent(item, horizontal) + (i < items.Count - 1 ? itemSpacing : 0f);
        }
        contentExtents = pos;
    }

    static float ItemExtent(IUIListObject item, bool horizontal)
    {
        UIListItemContainer c = item as UIListItemContainer;
        if (c != null)
        {
            c.FindOuterEdges();
            return horizontal ? c.BottomRightEdge.x - c.TopLeftEdge.x : c.TopLeftEdge.y - c.BottomRightEdge.y;
        }
        SpriteRoot s = item.gameObject.GetComponent<SpriteRoot>();
        return s == null ? 0f : (horizontal ? s.width : s.height);
    }

    public void PositionItems()
    {
        RepositionItems();
    }

    public void UpdateList()
    {
        RepositionItems();
    }

    public void ResetContentPivot()
    {
        RepositionItems();
    }

    /// <summary>
    /// The body is empty, so nothing is clipped in this stub; EZ GUI clips the items to the
    /// viewable area.
    /// </summary>
    public void CalcClippingRect()
    {
    }

    public void ScrollToItem(int index, float scrollTime, EZAnimation.EASING_TYPE easing)
    {
        if (items.Count == 0)
            return;
        index = Mathf.Clamp(index, 0, items.Count - 1);
        ScrollPosition = items.Count > 1 ? (float)index / (items.Count - 1) : 0f;
        snappedItem = items[index];
        // The delegate runs inside this call in this stub, because scrollTime and easing are
        // ignored; EZ GUI runs it when the timed scroll ends.
        if (autoscrollDelegate != null)
            autoscrollDelegate(snappedItem);
    }

    public void ScrollToItem(int index, float scrollTime)
    {
        ScrollToItem(index, scrollTime, EZAnimation.EASING_TYPE.ExponentialOut);
    }

    public void ScrollToItem(IUIListObject item, float scrollTime, EZAnimation.EASING_TYPE easing)
    {
        int i = items.IndexOf(item);
        if (i >= 0)
            ScrollToItem(i, scrollTime, easing);
    }

    public void ScrollToItem(IUIListObject item, float scrollTime)
    {
        ScrollToItem(item, scrollTime, EZAnimation.EASING_TYPE.ExponentialOut);
    }

    public void ScrollToPos(float pos, float scrollTime, EZAnimation.EASING_TYPE easing)
    {
        ScrollPosition = pos;
        if (items.Count > 0)
        {
            snappedItem = items[Mathf.RoundToInt(scrollPos * (items.Count - 1))];
            if (autoscrollDelegate != null)
                autoscrollDelegate(snappedItem);
        }
    }

    public void AddFinishedAutoscrollingDelegate(FinishedAutoscrollingDelegate del) { autoscrollDelegate += del; }

    // A control of the list (an item, or a control inside an item) was clicked: it becomes the selection.
    public void DidClick(IUIObject control)
    {
        if (!m_controlIsEnabled)
            return;
        lastClickedControl = control;
        IUIListObject item = control as IUIListObject;
        if (item == null && control != null)
            item = control.Container as IUIListObject;
        if (item != null && items.Contains(item))
            selectedItem = item;
        if (scriptWithMethodToInvoke != null && !string.IsNullOrEmpty(methodToInvoke))
            scriptWithMethodToInvoke.Invoke(methodToInvoke, 0f);
    }

    public void OnInput(POINTER_INFO ptr)
    {
    }
}
