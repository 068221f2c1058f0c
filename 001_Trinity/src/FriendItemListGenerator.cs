/*
 * Builds and maintains a scrollable friends list from the friend data returned by a
 * "GetAllFriendInfo" broadcast, and drives a text field and add button used for party invites.
 * Every rebuild goes through PopulateFriendsList, which is called from Start, friend status
 * updates, filter changes and the empty-state toggle. A FriendInfo per friend key is cached across
 * rebuilds, so each list object is created once and is then hidden, reused or destroyed as friends
 * appear and disappear. Visible entries are filtered, sorted by FriendListSortComparer, capped by
 * _MaxFriendsInList and followed by an optional add-friend row. Messenger listeners are registered
 * only while the component is enabled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FriendItemListGenerator : MonoBehaviour
{
    /// <summary>
    /// Cached state for one friend key. ListObj survives rebuilds, while Added is reset on each
    /// rebuild and set again once the object is re-inserted into the scroll list.
    /// </summary>
    public class FriendInfo
    {
        public FriendsManager.FriendInfo Info;
        public bool Added = false;
        public IUIListObject ListObj = null;
        /// <summary>
        /// Stays null unless _OverrideNameText is set. In that case it points at the item's name
        /// label, and SetDefaultHandleText rewrites it with status suffixes and colors.
        /// </summary>
        public SpriteText Text = null;
    }

    public UIScrollList _ScrollList = null;
    public FriendItem _FriendItemPrefab = null;
    public GameObject _AddFriendItemPrefab = null;
    public bool _OverrideNameText = false;
    public UITextField _TextField = null;
    public bool _TextFieldIsUserEditable = false; //make the text field non-editable if false
    public UIButton _AddButton = null;
    public bool _SendInviteWhenClicked = false;
    public bool _CloseOnInvite = false;
    public UIPanel _MyPanel = null;

    public Color _OnlineColor = Color.green;
    public Color _OfflineColor = new Color(0.25f, 0.25f, 0.25f, 1.0f);
    public Color _BusyColor = new Color(0.0f, 0.30f, 0.51f, 1.0f);
    public bool _ShowTeammates = true;
    /// <summary>
    /// A value of zero or less disables the cap. With 50, at most 50 friend rows are added before
    /// the add-friend row.
    /// </summary>
    public int _MaxFriendsInList = 50;
    /// <summary>
    /// Lowercased by SetFilter. An empty value turns off handle filtering in PassesCurrentFilter.
    /// </summary>
    protected string _HandleFilter = string.Empty;

    protected SpriteText _TextAdd = null;
    /// <summary>
    /// Captured in Awake from the button's starting appearance so that SetAddButtonEnabled can
    /// restore it after dimming.
    /// </summary>
    protected Color _EnabledAddButtonColor;
    public Color _DisabledAddButtonColor = new Color(0.25f, 0.25f, 0.25f, 1.0f);
    protected Color _EnabledAddTextColor;
    public Color _DisabledAddTextColor = new Color(0.25f, 0.25f, 0.25f, 1.0f);
    protected bool _PanelVisible = false;

    /// <summary>
    /// Filled by FriendSelect and handed out through OnGetPartyInviteRequestID. It stays 0 until an
    /// invitable friend is selected.
    /// </summary>
    protected long _SelectedPlayerID = 0;

    /// <summary>
    /// Guards against registering or removing the Messenger listeners twice.
    /// </summary>
    protected bool _Enabled = false;
    protected GameObject _AddFriendItemInstance = null;
    /// <summary>
    /// Keyed by the same keys as the friend data's List. The invite-status handler looks entries up
    /// by Record.PlatformUserID.
    /// </summary>
    protected Dictionary<string, FriendInfo> _CachedFriendsList = new Dictionary<string, FriendInfo>();
    protected bool _ListShouldBeEmpty = false;

    void Awake()
    {
        if (null != _TextField)
        {
            _TextField.AddValueChangedDelegate(new EZValueChangedDelegate(TextFieldChangedDelegate));
        }

        if (null != _AddButton)
        {
            // The enabled colors are read here, before any call to SetAddButtonEnabled can replace
            // them with the disabled colors.
            _EnabledAddButtonColor = _AddButton.Color;

            _TextAdd = _AddButton.GetComponentInChildren<SpriteText>();

            if(null != _TextAdd)
            {
                _EnabledAddTextColor = _TextAdd.Color;
            }
        }
    }

    void OnEnable()
    {
        if (_Enabled)
        {
            return;
        }
        _Enabled = true;
        Messenger<long[]>.AddListener(gameObject, "FriendStatusUpdate", OnFriendStatusUpdate);
        Messenger<long>.AddListener(gameObject, "GetPartyInviteRequestID", OnGetPartyInviteRequestID);
        Messenger<bool>.AddListener(gameObject, "MessageBoxPanelChange", OnMessageBoxPanelChange);
        Messenger<long>.AddListener(gameObject, "RequestInviteToParty", OnRequestInviteToParty);
        Messenger<long>.AddListener(gameObject, "OnRemoveFriend", OnRemoveFriend);
    }

    void OnDisable()
    {
        if (!_Enabled)
        {
            return;
        }
        _Enabled = false;
        Messenger<long[]>.RemoveListener(gameObject, "FriendStatusUpdate", OnFriendStatusUpdate);
        Messenger<long>.RemoveListener(gameObject, "GetPartyInviteRequestID", OnGetPartyInviteRequestID);
        Messenger<bool>.RemoveListener(gameObject, "MessageBoxPanelChange", OnMessageBoxPanelChange);
        Messenger<long>.RemoveListener(gameObject, "RequestInviteToParty", OnRequestInviteToParty);
        Messenger<long>.RemoveListener(gameObject, "OnRemoveFriend", OnRemoveFriend);
    }

    // Use this for initialization
    void Start()
    {
        // Since we're going to be populating this list from a separate Clan info request, we want to
        // explicitly clear any items that may have been set up in the scroll list already
        _ScrollList.prefabItems = new PrefabListItem[0];
        _ScrollList.ScrollPosition = 0;

        PopulateFriendsList();
    }

    /// <summary>
    /// The updated IDs are ignored, so any status change triggers a full rebuild.
    /// </summary>
    void OnFriendStatusUpdate(ref long[] friendIDs)
    {
        PopulateFriendsList();
    }

    public void SetListEmptyState(bool empty)
    {
        // Only a real change triggers a rebuild, so repeated calls with the same value do nothing.
        if (_ListShouldBeEmpty != empty)
        {
            _ListShouldBeEmpty = empty;
            PopulateFriendsList();
        }
    }

    /// <summary>
    /// Fetches fresh friend data, reconciles the cache with it, then rebuilds the scroll list from
    /// the cached entries in sorted order. Cached list objects are reused, so a friend seen before
    /// keeps its instance.
    /// </summary>
    private void PopulateFriendsList()
    {
        FriendsManager.AllFriendInfo CurrentClanInfo = null;
        Messenger<FriendsManager.AllFriendInfo>.BroadcastToAllListeners("GetAllFriendInfo", ref CurrentClanInfo);

        // If no listener supplies data, the list is left untouched. The method returns before the
        // loading count is incremented, so the increment and decrement stay paired.
        if (null == CurrentClanInfo)
        {
            return;
        }
        QuavaVoStartup.IncrementLoadingCount();

        // SCROLL:
        float savedScrollPosition = _ScrollList.ScrollPosition;

        // The scroll position saved above is restored after the rebuild so the view does not jump.
        // Cached list objects stay referenced in _CachedFriendsList and are re-added below; only
        // friends dropped from the data are destroyed.
        _ScrollList.ClearList(false);

        //remove entries that are no longer in the friends list
        var removeIDs = new List<string>();
        // Keys are collected first because removing from the dictionary while enumerating its keys
        // would throw.
        foreach (var item in _CachedFriendsList.Keys)
        {
            if (!CurrentClanInfo.List.ContainsKey(item))
            {
                removeIDs.Add(item);
            }
        }

        foreach (var ID in removeIDs)
        {
            FriendInfo info;
            if (_CachedFriendsList.TryGetValue(ID, out info))
            {
                if (null != info.ListObj)
                {
                    Destroy(info.ListObj.gameObject);
                    info.ListObj = null;
                }

                _CachedFriendsList.Remove(ID);
            }
        }

        foreach (var listItem in CurrentClanInfo.List)
        {
            //only app users that aren't cached yet get added
            if (listItem.Value.Record.IsAppUser && !_CachedFriendsList.ContainsKey(listItem.Key))
            {
                // New entries start without a list object. AddFriendToList instantiates one only
                // when the entry first becomes visible.
                FriendInfo info = new FriendInfo();
                info.Info = listItem.Value;
                info.Added = false;
                info.ListObj = null;
                info.Text = null;

                _CachedFriendsList.Add(listItem.Key, info);
            }
        }

        //gather the visible entries
        ArrayList visibleEntries = new ArrayList();
        foreach (var item in _CachedFriendsList.Values)
        {
            // Every cached object is hidden and marked not added first. Only entries that pass the
            // checks below are shown again by AddFriendToList, so filtered-out friends stay hidden
            // but keep their objects.
            item.Added = false;            
            if (null != item.ListObj) 
            {
                item.ListObj.gameObject.SetActive(false);
            }

            if (!_ShowTeammates && item.Info.OnTeam)
            {
                continue;
            }
            if (!PassesCurrentFilter(item))
            {
                continue;
            }
            
            // These entries are skipped until a later rebuild finds their status set.
            if (item.Info.NeedsStatus)
            {	// status hasn't been set yet
                continue;
            }

            visibleEntries.Add(item);
        }

        // sort the entries
        FriendListSortComparer comparer = new FriendListSortComparer();
        // Sorted with online friends first, then teammates, then invitable friends.
        visibleEntries.Sort(comparer);

        // add to the UI up to the max
        int added = 0;
        foreach (var entry in visibleEntries)
        {
            AddFriendToList((FriendInfo)entry);
            // Example: with _MaxFriendsInList at 3 and five visible entries, the third
            // AddFriendToList call raises added to 3 and the loop stops. The other two entries
            // stay hidden.
            if (_MaxFriendsInList > 0)
            {
                if (++added >= _MaxFriendsInList)
                {
                    break;
                }
            }
        }

        // The add-friend row is instantiated only once and never on the standalone client. It is
        // added after the friends on each rebuild, so it sits at the end of the list.
        if (null != _AddFriendItemPrefab && null == _AddFriendItemInstance && !PlatformExtraInfo.IsStandaloneClient())
        {
            _AddFriendItemInstance = Instantiate(_AddFriendItemPrefab) as GameObject;
        }
        if (null != _AddFriendItemInstance)
        {
            _ScrollList.AddItem(_AddFriendItemInstance);
        }

        // SCROLL:
        _ScrollList.ScrollPosition = savedScrollPosition;

        QuavaVoStartup.DecrementLoadingCount();
    }

    /// <summary>
    /// Creates the list object on first use, then shows it and inserts it into the scroll list once
    /// per rebuild. It then refreshes the row's player data and updates the name label's text and
    /// color.
    /// </summary>
    private void AddFriendToList(FriendInfo info)
    {
        if (null == _FriendItemPrefab)
        {
            return;
        }
        // If the item doesn't have a list object, create one
        if (null == info.ListObj)
        {
            GameObject ListObject = Instantiate(_FriendItemPrefab.gameObject) as GameObject;
            info.ListObj = ListObject.GetComponent(typeof(IUIListObject)) as IUIListObject;

            // Click and invite-status callbacks are wired only when the object is first created,
            // so changing _SendInviteWhenClicked later does not affect existing rows.
            if (_SendInviteWhenClicked)
            {
                FriendItem fItem = info.ListObj.gameObject.GetComponent<FriendItem>();
                fItem.SetCallback(OnFriendItemClicked);
                fItem.SetInviteStatusCallback(OnFriendItemInviteStatusUpdate);
            }
        }

        // Added stops the same object from being inserted twice in one rebuild.
        if (!info.Added && null != info.ListObj)
        {
            info.ListObj.gameObject.SetActive(true);
            _ScrollList.AddItem(info.ListObj);

            // Reset the local position so that the text->font in the control doesn't shift all over the place.
            Vector3 pos = info.ListObj.transform.localPosition;
            // Only the cross-axis coordinate is zeroed: x in a vertical list, y in a horizontal
            // one. The scroll-axis coordinate set by AddItem is kept.
            if (_ScrollList.orientation == UIScrollList.ORIENTATION.VERTICAL)
            {
                pos.x = 0;
            }
            else if (_ScrollList.orientation == UIScrollList.ORIENTATION.HORIZONTAL)
            {
                pos.y = 0;
            }

            info.ListObj.transform.localPosition = pos;

            FriendItem item = info.ListObj.gameObject.GetComponent<FriendItem>();

            // Update the player info
            item.SetFromFriendInfo(info.Info);

            // Without _OverrideNameText, Text stays null and SetDefaultHandleText leaves the label
            // as SetFromFriendInfo wrote it.
            if (_OverrideNameText && info.Text != item.m_FriendName)
            {
                info.Text = item.m_FriendName;
            }

            info.Added = true;
        }

        // Update the display of a player's name, based on whether he's online & joinable
        SetDefaultHandleText(info.Text, info.Info);
    }

    /// <summary>
    /// Does nothing when the label is null. Text and color are assigned only when they differ from
    /// the current values.
    /// </summary>
    private void SetDefaultHandleText(SpriteText Text, FriendsManager.FriendInfo Info)
    {
        if(null != Text)
        {
            // The handle falls back to the first name when it is null or empty.
            string HandleText = string.IsNullOrEmpty(Info.Record.Handle) ? Info.Record.FirstName : Info.Record.Handle;
            // Example: an online friend who cannot be invited shows "Name (Busy)" in _BusyColor.
            // An offline friend shows "Name (Offline)" in _OfflineColor, whatever CanBeInvited
            // says. An online, invitable friend shows the bare name in _OnlineColor.
            string TextToSet = HandleText + (Info.Online ? (Info.CanBeInvited ? string.Empty : " (Busy)") : " (Offline)");
            Color ColorToSet = Info.Online ? (Info.CanBeInvited ? _OnlineColor : _BusyColor) : _OfflineColor;
            
            if(Text.Text != TextToSet)
            {
                Text.Text = TextToSet;
            }
            if(Text.Color != ColorToSet)
            {
                Text.Color = ColorToSet;
            }
        }
    }
    
    /// <summary>
    /// Maps the scroll list's last clicked control back to a cached friend by comparing its
    /// container with each ListObj. Only an invitable friend is accepted; that friend's handle goes
    /// into the text field and their EndAccountID becomes the selection.
    /// </summary>
    private void FriendSelect()
    {
        if(null != _ScrollList.LastClickedControl && null != _ScrollList.LastClickedControl.Container)
        {
            IUIContainer container = _ScrollList.LastClickedControl.Container;

            foreach(KeyValuePair<string, FriendInfo> player in _CachedFriendsList)
            {
                FriendInfo val = player.Value;
                if (null != val.ListObj && container == val.ListObj && val.Info.CanBeInvited)
                {
                    if (null != _TextField && _TextField.Text != val.Info.Record.Handle)
                    {
                        _TextField.Text = val.Info.Record.Handle;
                    }

                    _SelectedPlayerID = player.Value.Info.Record.EndAccountID;

                    break;
                }
            }
        }
    }

    void OnGetPartyInviteRequestID(ref long playerID)
    {
        playerID = _SelectedPlayerID;
    }

    /// <summary>
    /// When the panel is shown, this asks for a friend refresh, empties the text field, and enables
    /// the field only if user editing is allowed. The add button is disabled in both branches, and
    /// when shown this matches the field starting empty.
    /// </summary>
    void OnMessageBoxPanelChange(ref bool bringIn)
    {
        _PanelVisible = bringIn;
        if (_PanelVisible)
        {
            Messenger.BroadcastToAllListeners("RequestFriendRefresh"); // a message from Matchmaker lobby clears the cache, so we might have to refresh

            if (null != _TextField)
            {
                _TextField.Text = string.Empty;
                _TextField.controlIsEnabled = _TextFieldIsUserEditable; // disable for non-PC versions so there is no keyboard
                if (_TextFieldIsUserEditable)
                {
                    UIManager.instance.FocusObject = _TextField; // set focus on the text field so we can just type things into it
                }
            }

            SetAddButtonEnabled(false);
        }
        else
        {
            if (null != _TextField)
            {
                _TextField.controlIsEnabled = false;
            }

            SetAddButtonEnabled(false);
        }
    }

    /// <summary>
    /// Runs for every invite request, including the one this component broadcasts from
    /// OnFriendItemClicked. After any invite, the text field is emptied and the add button
    /// disabled.
    /// </summary>
    void OnRequestInviteToParty(ref long invitee)
    {
        if (null != _TextField)
        {
            _TextField.Text = string.Empty;
        }

        SetAddButtonEnabled(false);
    }

    /// <summary>
    /// This delegate is registered only when _TextField exists, so it needs no null check on the
    /// field. Any non-empty text enables the add button.
    /// </summary>
    void TextFieldChangedDelegate(IUIObject obj)
    {
        if (null != _AddButton)
        {
            bool enable = _TextField.Text.Length > 0;
            SetAddButtonEnabled(enable);
        }
    }

    private void SetAddButtonEnabled(bool enable)
    {
        // Nothing changes when the button is already in the requested state, so colors are swapped
        // only on an actual transition.
        if (null != _AddButton && _AddButton.controlIsEnabled != enable)
        {
            _AddButton.controlIsEnabled = enable;
            _AddButton.Color = enable ? _EnabledAddButtonColor : _DisabledAddButtonColor;
            if (null != _TextAdd)
            {
                _TextAdd.Color = enable ? _EnabledAddTextColor : _DisabledAddTextColor;
            }
        }
    }

    private void OnFriendItemClicked(FriendItem item, FriendsManager.FriendInfo info)
    {
        // Only friends who are online, invitable and not teammates can be invited. Other clicks
        // are ignored.
        if (info.Online && info.CanBeInvited && !info.OnTeam)
        {
            Messenger<long>.BroadcastToAllListeners("RequestInviteToParty", ref info.Record.EndAccountID);
            item.SetInviteStatus(true);

            // close the panel after inviting, if requested
            if (_CloseOnInvite && null != _MyPanel)
            {
                _MyPanel.Dismiss();
            }
        }
    }

    private void OnFriendItemInviteStatusUpdate(FriendItem item, FriendsManager.FriendInfo info)
    {
        FriendInfo cachedInfo;
        // Acts only when the entry has a label, which requires _OverrideNameText. An invited
        // friend shows the handle plus " (Invited)" in _BusyColor; otherwise the normal status
        // text is restored.
        if (_CachedFriendsList.TryGetValue(info.Record.PlatformUserID, out cachedInfo) && null != cachedInfo.Text)
        {
            if (item.GetInviteStatus())
            {
                cachedInfo.Text.Text = info.Record.Handle + " (Invited)";
                cachedInfo.Text.SetColor(_BusyColor);
            }
            else
            {
                SetDefaultHandleText(cachedInfo.Text, cachedInfo.Info);
            }
        }
    }

    /// <summary>
    /// The empty state rejects every entry. Otherwise the filter is a case-insensitive substring
    /// test against the handle, with a null handle treated as empty. Example: the filter "ab"
    /// accepts "CrAbby" because the handle is lowered to "crabby".
    /// </summary>
    bool PassesCurrentFilter(FriendInfo fInfo)
    {
        if (_ListShouldBeEmpty)
        {
            return false;
        }
        if (!string.IsNullOrEmpty(_HandleFilter) && !(fInfo.Info.Record.Handle ?? string.Empty).ToLower().Contains(_HandleFilter))
        {
            return false;
        }
        return true;
    }

    public void SetFilter(string filter)
    { 
        // The filter is lowered once here, so PassesCurrentFilter only has to lower each handle.
        _HandleFilter = filter.ToLower();
        PopulateFriendsList();
    }

    void OnRemoveFriend(ref long endIDToRemove)
    {

    }
}

/// <summary>
/// Orders friends by three keys in turn: online before offline, teammates before others, then
/// invitable before not. Entries equal on all three compare as 0, so this comparer does not fix
/// their order relative to each other.
/// </summary>
public class FriendListSortComparer : IComparer
{
    public int Compare(System.Object x, System.Object y)
    {
        FriendItemListGenerator.FriendInfo fInfoX = (FriendItemListGenerator.FriendInfo)x;
        FriendItemListGenerator.FriendInfo fInfoY = (FriendItemListGenerator.FriendInfo)y;

        // #1
        if (fInfoX.Info.Online && !fInfoY.Info.Online) { return -1; }
        if (fInfoY.Info.Online && !fInfoX.Info.Online) { return 1; }

        // #2
        if (fInfoX.Info.OnTeam && !fInfoY.Info.OnTeam) { return -1; }
        if (fInfoY.Info.OnTeam && !fInfoX.Info.OnTeam) { return 1; }

        // #3
        if (fInfoX.Info.CanBeInvited && !fInfoY.Info.CanBeInvited) { return -1; }
        if (fInfoY.Info.CanBeInvited && !fInfoX.Info.CanBeInvited) { return 1; }

        return 0;
    }
}
