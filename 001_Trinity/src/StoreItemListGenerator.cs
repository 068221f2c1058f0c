/*
 * Builds a scrolling store list from option data each time options finish loading. Enabling the
 * object either schedules a first rebuild or a clipping recalculation, and subscribes to the
 * load-complete message until disabled. A rebuild clears the list, asks other listeners over
 * Messenger for the options whose IDs have icons and for the options of each configured category,
 * and merges them by option ID. A coroutine then sorts them and creates one list entry per active
 * option, spreading the work over frames.
 */
using UnityEngine;
using QuavaVoAPIModels;
using System.Collections;
using System.Collections.Generic;

public partial class StoreItemListGenerator : MonoBehaviour
{
    [System.Serializable]
    public class Icon
    {
        public GameObject prefab;
        public int optionID;
    }

    public class Item
    {
        public int index;
        public int optionID;
        public Transform iconHolder;
		public QuavaVoAPIStoreItem goody;
        public GameObject icon;
    }

    public GameObject _listEntryPrefab;
    public string _prefabItemIconHolder = "Item-Icon-Holder";

    /// <summary>
    /// Keyed by each entry component added to _scrollList, and emptied with the list on every
    /// rebuild.
    /// </summary>
    Dictionary<IUIListObject, Item> _items = new Dictionary<IUIListObject, Item>();
    UIScrollList _scrollList;
    int _itemCount;
    bool _initialized;
    int _lastRef;

    public Icon[] _icons;
    public string[] _categories;

    void Awake()
    {
        _scrollList = GetComponent<UIScrollList>();
    }

    void OnEnable()
    {
        // Only the first enable rebuilds; later enables only recompute clipping. Both calls are
        // deferred through Invoke.
        if (!_initialized)
            Invoke("OnOptionsLoaded", 0.001f);
        else
            Invoke("UpdateClipping", 0.001f);
        Messenger.AddListener(gameObject, "EndAPI:LoadOptionsComplete", OnOptionsLoaded);
    }

    void OnDisable()
    {
        Messenger.RemoveListener(gameObject, "EndAPI:LoadOptionsComplete", OnOptionsLoaded);
    }

    void UpdateClipping()
    {
        _scrollList.CalcClippingRect();
    }

    void OnOptionsLoaded()
    {
        // Halts any AddNewOptions still running so it does not keep adding entries to the list
        // cleared below.
        StopAllCoroutines();
        _items.Clear();
        _itemCount = 0;
        _scrollList.ClearList(true);
        var options = (Dictionary<int, Option>)null;
        Messenger<Dictionary<int, Option>>.BroadcastToAllListeners("EndAPI:GetAllOptions", ref options);
		if (options == null) return;
		// An empty result leaves _initialized false, so the next enable tries the rebuild again.
		if (options.Count > 0) _initialized = true;

		var optionIDs = new Dictionary<int, Option>();
		for (var i = 0; i < _icons.Length; ++i)
		{
			var opt = (Option)null;
			if (options.TryGetValue(_icons[i].optionID, out opt))
				optionIDs.Add(opt.OptionID, opt);
			else
				Debug.LogWarning("Have icon for option (" + _icons[i].optionID + ") but no such option exists!");
		}
		foreach (var type in _categories)
		{
			var args = type;
			options = null;
			Messenger<string, Dictionary<int, Option>>.BroadcastToAllListeners("EndAPI:GetOptionsByType", ref args, ref options);
			// A category nobody answers for is skipped; options already gathered through an icon
			// are not added a second time.
			if (options == null) continue;
			foreach (var kv in options)
				if (!optionIDs.ContainsKey(kv.Value.OptionID)) optionIDs.Add(kv.Value.OptionID, kv.Value);
		}
		if (optionIDs.Count > 0) StartCoroutine(AddNewOptions(optionIDs));
    }

    // Options with an icon come first, in icon order; the rest follow by category order, then option ID.
    int OptionSorting(Option a, Option b)
    {
        // With icons [7, 3], option 3 ranks 1 and comes before any option without an icon, which
        // ranks int.MaxValue; two options without icons fall back to category index, then to
        // ascending ID.
        int result = IconRank(a).CompareTo(IconRank(b));
        if (result == 0) result = CategoryRank(a).CompareTo(CategoryRank(b));
        return (result != 0) ? result : a.OptionID.CompareTo(b.OptionID);
    }

    int IconRank(Option option)
    {
        for (var i = 0; i < _icons.Length; ++i)
            if (_icons[i].optionID == option.OptionID) return i;
        return int.MaxValue;
    }

    int CategoryRank(Option option)
    {
        var rank = System.Array.IndexOf(_categories, option.Type);
        return rank < 0 ? int.MaxValue : rank;
    }

    IEnumerator AddNewOptions(Dictionary<int, Option> optionIDs)
    {
        var sortedOptionIDs = new List<Option>();
        foreach (var kv in optionIDs) sortedOptionIDs.Add(kv.Value);
		sortedOptionIDs.Sort(OptionSorting);
		var itemPosition = Vector3.zero;
		foreach (var optionID in sortedOptionIDs)
        {
            var itemTemplate = (GameObject)null;
            foreach (var icon in _icons)
            {
                if (icon.optionID != optionID.OptionID) continue;
                itemTemplate = icon.prefab;
                break;
            }
			// An inactive option still gets the template search but never gets a list entry.
			if (!optionID.IsActive)
			{
				Debug.Log("Option Item Is Inactive: " + optionID.Name);
				continue;
			}
            if (itemTemplate == null)
                Debug.LogWarning("Unable to get icon for option (" + optionID.OptionID + "), it will appear in the generic list");
			var itemGO = (GameObject)Instantiate(_listEntryPrefab, itemPosition, _listEntryPrefab.transform.rotation);
            var li = itemGO.GetComponent<IUIListObject>();
            li.ParentList = _scrollList;
            _scrollList.AddItem(li);
            _items.Add(li, new Item { index = _itemCount, optionID = optionID.OptionID });
			// The next entry goes to the right by this entry's pixel width on a horizontal list,
			// or below it by its height otherwise.
			itemPosition += _scrollList.scrollAxis == UIScrollList.ScrollAxis.Horizontal ? new Vector3(itemGO.GetComponent<UIManualTable>().pixelSize.x, 0, 0) : new Vector3(0, -itemGO.GetComponent<UIManualTable>().pixelSize.y, 0);
            var jc = 0;
            // While the list root's x scale is zero, the content pivot is reset, up to 49 times.
            while (_scrollList.relativeRoot.transform.localScale.x == 0f && ++jc < 50)
                _scrollList.ResetContentPivot();
			// Only the first 49 entries wait for the end of a frame each; later entries are all
			// added without waiting.
			if (++_itemCount < 50) yield return new WaitForEndOfFrame();
        }
		// Vertical dragging is locked only on horizontal lists.
		_scrollList.lockY = _scrollList.scrollAxis == UIScrollList.ScrollAxis.Horizontal;
    }
}
