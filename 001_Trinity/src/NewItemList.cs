/*
 * Shows a scroll list of newly gained items, and on dismissal can share their names to a Facebook
 * feed. Three messages feed it: option updates, purchase responses whose unlocks are passed on,
 * and direct unlock dictionaries. Each handler turns its input into ToAdd entries and picks a
 * prefab either by icon option ID or by option type. RefreshList then starts one UpdateListItem
 * coroutine per entry, which reuses or creates a list item keyed by option and parent ID, and it
 * collects the names used for the share text. A hidden panel is cleared before each new batch and
 * is brought in only when no pack-contents dialog is waiting.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class NewItemList : PanelUtility
{
	private UIScrollList _scrollList;
	/// <summary>
	/// Share toggle, which may be null. State 0 means the items are posted to the feed on
	/// dismissal.
	/// </summary>
	public UIStateToggleBtn m_SendToFacebookCheck;
	/// <summary>
	/// Feed option passed to PostToFeed and to the can-post check. A value of 0 turns posting off.
	/// </summary>
	public int m_FacebookFeedOptionID;
	/// <summary>
	/// When true, options that carry the bundle extra are left out of the list.
	/// </summary>
	public bool m_HideBundleOptions = true;
	
	[System.Serializable]
	public class Icon
	{
		public GameObject prefab;
		public int optionID;
	};
	public Icon[] _icons;
	
	[System.Serializable]
	public class SCategory
	{
		public string key;
		public GameObject prefab;
	}
	public SCategory[] _categories;
	/// <summary>
	/// Prefab that GetPrefab returns when no category key matches.
	/// </summary>
	public GameObject _defaultPrefab;
	
	/// <summary>
	/// Names of the items in the current batch, joined with ", " for the feed post.
	/// </summary>
	private List<string> _ItemTitles = new List<string>();
	
	/// <summary>
	/// One pending list entry, gathered by a handler before RefreshList creates or updates its list
	/// item.
	/// </summary>
	protected class ToAdd
	{
		public GameObject prefab;
		public int optionID;
		public int parentOptionID;
		public string name;
		public int count;
	}
	
	public class Item
	{
		public IUIListObject ListItem;
		public QuavaVoAPIStoreItem StoreItem;
	}
	
	/// <summary>
	/// List items already shown, keyed by "optionID:parentOptionID" as UpdateListItem builds it, so
	/// a repeated item updates its existing entry instead of adding a new one.
	/// </summary>
	private Dictionary<string, Item> _items = new Dictionary<string, Item>(); 
	
	public override void Awake()
	{
		base.Awake();
		
		_scrollList = GetComponentInChildren<UIScrollList>();
	}

	public override void OnEnable()
	{
		base.OnEnable();
		
		Messenger<QuavaVoAPIModels.UserOptionUpdateList>.AddListener(gameObject, "EndAPI:UserOptionsUpdated", OnOptionUpdate);
		Messenger<int, QuavaVoAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.AddListener(gameObject, "EndAPI:PurchaseResponse", OnPurchaseResponse);
		Messenger<Dictionary<string, int>>.AddListener(gameObject, "ShowItemsUnlocked", OnItemsUnlocked);
	}
	
	public override void OnDisable()
	{
		base.OnDisable();
		
		Messenger<QuavaVoAPIModels.UserOptionUpdateList>.RemoveListener(gameObject, "EndAPI:UserOptionsUpdated", OnOptionUpdate);
		Messenger<int, QuavaVoAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.RemoveListener(gameObject, "EndAPI:PurchaseResponse", OnPurchaseResponse);
		Messenger<Dictionary<string, int>>.RemoveListener(gameObject, "ShowItemsUnlocked", OnItemsUnlocked);
	}

	private void UpdateClipping()
	{
		_scrollList.CalcClippingRect();
	}
	
	private void OnDismiss()
	{
		// Posts only when the toggle exists, is in state 0 and a feed option is set. The panel is
		// dismissed either way.
		if (null != m_SendToFacebookCheck && 0 == m_SendToFacebookCheck.StateNum && 0 != m_FacebookFeedOptionID)
		{
			Hashtable optionParams = new Hashtable();
			optionParams.Add("item", string.Join(", ", _ItemTitles.ToArray()));
			JavaScriptCommunicator.PostToFeed( m_FacebookFeedOptionID, optionParams );
		}
		Dismiss();
	}

	/// <summary>
	/// Keys are option IDs, either plain or in the form "optionID:parentOptionID" with ':' or '#'
	/// as the separator. Values are counts, and entries with a count of zero or less are skipped.
	/// </summary>
	private void OnItemsUnlocked(ref Dictionary<string, int> items)
	{
		List<ToAdd> itemsToAdd = new List<ToAdd>();
	
		foreach( KeyValuePair<string, int> pair in items )
		{
			if (pair.Value <= 0)
				continue;
				
			QuavaVoAPIModels.Option option = null;
			int optionID = 0;
			int parentOptionID = 0;
			// Example: "12:5" gives optionID 12 and parentOptionID 5. A plain "12" splits into one
			// part and falls through to the plain branch below.
			string[] key = pair.Key.Contains(":") ? pair.Key.Split(new char[] {':'}) : pair.Key.Split(new char[] {'#'});
			if (key.Length >= 2) 
			{
				// A non-numeric part makes int.Parse throw, which ends this handler before
				// RefreshList runs.
				optionID = int.Parse(key[0]);
				parentOptionID = int.Parse(key[1]);
				// A parent ID of 0 means there is no parent, so the option itself is looked up.
				// With "12:5" option 5 is looked up; with "12:0" option 12 is.
				int unlockOptionID = parentOptionID == 0 ? optionID : parentOptionID;
				
				QuavaVoAPIModels.Option parentOption = null;
				if (QuavaVoAPIUtilities.GetOption(unlockOptionID, out parentOption))
				{		
					QuavaVoAPIModels.Option subOption = parentOption;
					// If the sub-option is unknown, the parent takes its place in the bundle
					// check.
					if (!QuavaVoAPIUtilities.GetOption(optionID, out subOption))
						subOption = parentOption;
					
					if (m_HideBundleOptions && subOption.HasExtra("bundle"))
						continue;
					
					if (parentOption.HasExtra("hideUnlock"))
						continue;
						
					// Name and prefab come from the parent option, so a sub-item is shown with its
					// parent's type.
					GameObject prefab = GetPrefab(parentOption.Type);
					if(null == prefab)
						continue;
					
					itemsToAdd.Add(new ToAdd { optionID = optionID, parentOptionID = parentOptionID, prefab = prefab, name = parentOption.Name, count = pair.Value});
				}
			}
			else if (int.TryParse(pair.Key, out optionID) && QuavaVoAPIUtilities.GetOption(optionID, out option))
			{
				if (m_HideBundleOptions && option.HasExtra("bundle"))
					continue;
					
				if (option.HasExtra("hideUnlock"))
					continue;
					
				GameObject prefab = GetPrefab(option.Type);
				if(null == prefab)
					continue;

				itemsToAdd.Add(new ToAdd { optionID = option.OptionID, prefab = prefab, name = option.Name, count = pair.Value});
			}
		}
		
		RefreshList(itemsToAdd);
	}

	private void OnPurchaseResponse(ref int optionID, ref QuavaVoAPI.PurchaseResponse response, ref string message, ref QuavaVoAPIModels.TransactionResult result)
	{
		// Only successful purchases with at least one unlock are shown. Their Unlocked dictionary
		// is then handled like a ShowItemsUnlocked message.
		if (response != QuavaVoAPI.PurchaseResponse.SUCCESS || result == null || result.Unlocks == null || result.Unlocks.Count == 0)
			return;
			
		OnItemsUnlocked(ref result.Unlocked);
	}
	
	private void OnOptionUpdate(ref QuavaVoAPIModels.UserOptionUpdateList newOptions)
	{
		bool doRefresh = false;

		Debug.Log("Found new items:" + newOptions.Updates.Count);
		Dictionary<int, QuavaVoAPIModels.Option> allOptions = null;
		// Another listener fills allOptions by ref. If none answers, it stays null and the whole
		// update is ignored.
		Messenger<Dictionary<int, QuavaVoAPIModels.Option>>.BroadcastToAllListeners("EndAPI:GetAllOptions", ref allOptions);
		if (null != allOptions)
		{
			List<ToAdd> itemsToAdd = new List<ToAdd>();

			foreach (QuavaVoAPIModels.UserOptionUpdate update in newOptions.Updates)
			{
				// Only gains are shown; losses and zero deltas are skipped.
				if (0 >= update.CountDelta)
					continue;

				QuavaVoAPIModels.UserOption newOption = update.UserOption;

				bool newItem = false;
				// Icon entries take priority. A match uses the icon's prefab and an empty name, so
				// the item adds nothing to the share text.
				for (int j = 0; j < _icons.Length; j++) 
				{
					if (_icons[j].optionID == newOption.OptionID)
					{
						QuavaVoAPIModels.Option thisOption = null;
						if (allOptions.TryGetValue(_icons[j].optionID, out thisOption))
						{
							// This continue only moves on to the next icon. newItem stays false,
							// and the category check below also skips hideUnlock options.
							if (thisOption.HasExtra("hideUnlock"))
								continue;
							
							newItem = true;
							ToAdd toAdd = new ToAdd();
							toAdd.optionID = thisOption.OptionID;
							toAdd.prefab = _icons[j].prefab;
							toAdd.name = string.Empty;
							toAdd.count = update.CountDelta;
							itemsToAdd.Add(toAdd);
							break;
						}
						else
							Debug.LogWarning("Have icon for option (" + _icons[j].optionID + ") but no such option exists!");
					}
				}
				
				QuavaVoAPIModels.Option option;
				if (!newItem && allOptions.TryGetValue(newOption.OptionID, out option))
				{
					if (m_HideBundleOptions && option.HasExtra("bundle"))
						continue;
						
					// The option type must equal a category key exactly, and the first matching
					// key supplies the prefab.
					foreach (SCategory sCategory in _categories)
					{
						string testKey = sCategory.key;
						if (option.Type != testKey)
							continue;

						if (option.HasExtra("hideUnlock"))
							continue;
						
						newItem = true;
						ToAdd toAdd = new ToAdd();
						toAdd.optionID = newOption.OptionID;
						toAdd.prefab = sCategory.prefab;
						toAdd.name = option.Name;
						toAdd.count = update.CountDelta;
						itemsToAdd.Add(toAdd);
						break;
					}
				}

				if (newItem)
					doRefresh = true;
			}

			if (doRefresh)
				RefreshList(itemsToAdd);
		}
	}
	
	/// <summary>
	/// Returns the prefab of the first category whose key equals the lowercased type, or
	/// _defaultPrefab when none matches.
	/// </summary>
	private GameObject GetPrefab(string key)
	{
		if (null != _categories)
		{
			for (int i = 0, max = _categories.Length; i < max; i++)
				if (_categories[i].key == key.ToLower())
					return _categories[i].prefab;
		}

		return _defaultPrefab;
	}

	private void RefreshList(List<ToAdd> itemsToAdd)
	{
		if (null == itemsToAdd || 0 == itemsToAdd.Count)
			return;

		// A hidden panel starts a fresh batch and drops earlier entries and titles. A visible
		// panel merges the new items into what it already shows.
		if (!m_IsVisible)
		{
			_items.Clear();
			_scrollList.ClearList(true);
			_ItemTitles.Clear();
		}
		
		foreach (ToAdd toAdd in itemsToAdd)
		{
			// Each coroutine runs up to its first yield at once, so an entry stored in _items here
			// is found by a later entry with the same key in this loop.
			StartCoroutine(UpdateListItem(toAdd.optionID, toAdd.parentOptionID, toAdd.count, toAdd.prefab));			

			if (!string.IsNullOrEmpty(toAdd.name))
				_ItemTitles.Add(toAdd.name);
		}

		SetShareState();

		// The panel is brought in only if no pack-contents dialog reports that it is waiting.
		// Otherwise the list is filled but stays hidden.
		if (!m_IsVisible)
		{
			int dialoguesWaiting = 0;
			Messenger<int>.BroadcastToAllListeners("IsWaitingForOpenPackContents", ref dialoguesWaiting);
			if (0 == dialoguesWaiting)
				BringIn();
		}
	}
	
	/// <summary>
	/// When posting is not allowed, the toggle is hidden and set to state 1, meaning no post.
	/// Otherwise it is shown and defaults to state 0 only in the web player.
	/// </summary>
	void SetShareState()
	{
		if (null != m_SendToFacebookCheck)
		{
			int state = 0;
			if (!QuavaVoAPIUtilities.GetCanPostStream(-1L, m_FacebookFeedOptionID))
			{
				state = 1;
				Utilities.HideAllRecursively(m_SendToFacebookCheck.gameObject, true);
			}
			else
			{
				state = Application.isWebPlayer ? 0 : 1;
				Utilities.HideAllRecursively(m_SendToFacebookCheck.gameObject, false);
			}			
				
			m_SendToFacebookCheck.SetToggleState(state);
		}
	}

	IEnumerator UpdateListItem(int optionID, int parentOptionID, int count, GameObject prefab)
	{
		bool newItem = false;
		// Uses the same key format as _items. parentOptionID is 0 for plain option keys.
		string itemKey = string.Format("{0}:{1}", optionID, parentOptionID);
		
		Item thisItem;
		if (_items.ContainsKey(itemKey))
		{
			thisItem = _items[itemKey];
		}
		else
		{
			GameObject go = (GameObject)GameObject.Instantiate(prefab);

			thisItem = new Item();
			thisItem.ListItem = go.GetComponent(typeof(IUIListObject)) as IUIListObject;
			
			// A prefab without a list-object component gets a UIListItemContainer so the scroll
			// list can hold it.
			if (null == thisItem.ListItem)
				thisItem.ListItem = go.AddComponent<UIListItemContainer>() as UIListItemContainer;
				
			thisItem.StoreItem = thisItem.ListItem.gameObject.GetComponent<QuavaVoAPIStoreItem>();
			
			newItem = true;
		}
		
		if (null != thisItem.StoreItem)
		{
			thisItem.StoreItem.m_OptionID = optionID;
			thisItem.StoreItem.m_ParentOptionID = parentOptionID;

			// The count override only grows. With 2 shown and a new count of 5 it becomes 5, and a
			// later count of 1 leaves it at 5.
			if (thisItem.StoreItem.m_CountOverride < count)
				thisItem.StoreItem.m_CountOverride = count;
		}
		// Lets the components on the item refresh themselves for this option and parent ID.
		Messenger<int, int>.Broadcast(thisItem.ListItem.gameObject, "UpdateOptionStoreItem", ref optionID, ref parentOptionID);

		if (newItem)
		{
			// New items go at the end of the list. They are stored before the yield so that
			// repeats in the same batch reuse them.
			_scrollList.InsertItem(thisItem.ListItem, _scrollList.Count, null, false);
			_items.Add(itemKey, thisItem);
		}
		
		yield return null; // allow one frame for destruction of parent
		
		Utilities.ScanChildrenUpward(_scrollList.transform);
	}
}
