// ====================================================================
//      Panel for managing the selection of Tech pages.
// ====================================================================

using UnityEngine;
using System;
using System.Collections.Generic;
using QuavaVoAPIModels;

/// <summary>
/// Keeps one in-memory tech loadout for the selected page and saves it to GlobalSettings per page.
/// It also drives a page dropdown and purchase panel sized from an owned-option count, and a
/// three-slot rune combiner whose progress comes from user appointments. It talks to the rest of
/// the UI only through Messenger broadcasts and listeners.
/// </summary>
public class PanelTech : PanelUtility
{
	// attributes
	public TechProgression	m_TechProgressionPrefab;
	public TechIconList		m_TechIconList;
	public GameObject		m_LockedTechIcon;
    public UITextField      m_PageNumber;
    public SpriteText       m_PageNumberTextOnly;
    public string           m_PageDefaultNamePrefix = "Tech Page ";
    /// <summary>
    /// Option whose owned count, read from UserValues.Count or from an update's Count, adds pages
    /// on top of the free one.
    /// </summary>
    public int              m_AdditionalOption = 331;
    public int              m_ThreePackOption;
    public SpriteText       m_ThreePackCostText;
    /// <summary>
    /// Caps how many pages may exist before selecting past the last page stops opening the purchase
    /// panel.
    /// </summary>
    public int              _maxPagesAllowed = 7;
    /// <summary>
    /// When true, the dropdown gets one extra trailing entry that offers to buy a new page.
    /// </summary>
    public bool             _canBuyNewPages = true;
    public UIPanel          _purchasePanel;
    public PanelTechDropdownEntry m_DropdownEntryPrefab;
    public GameObject       m_DropdownParent;
    public Vector3          m_DropdownInitialOffset = Vector3.zero;
    public Vector3          m_DropdownEntrySpacing = Vector3.zero;
    public UIPanelManager   m_DropdownPanelManager;
    public UIScrollList     m_TechScrollList;
    public UIButton[]       m_CombinerSlots;
    public UIButton         m_BtnStartCombine;
    public UIButton         m_BtnFinishCombine;
    public CurrencyListener m_CombineTime;
    public SpriteText       m_FinishCost;
    public GameObject       m_PreCombineObjects;
    public GameObject       m_MidCombineObjects;
    public UIPanelManager   m_AvailableRunesPanel; // to unequip runes to send down to the combiner
    
    /// <summary>
    /// Pages every user has without buying; UpdateMaxPageCount adds the owned option count to this.
    /// </summary>
    private const int       _freePages = 1;

    // members
    protected TechLoadout m_CurrentTechLoadout = new TechLoadout();
    /// <summary>
    /// -1 means no page has been loaded yet, so the first OnLoadUserInfo_Delayed call differs from
    /// any saved page index and loads it.
    /// </summary>
    private int _currentPage = -1;
    private int _maxPages = 0;
    /// <summary>
    /// 0 means no combine appointment is known, and the finish button then sends nothing.
    /// </summary>
    private long _activeCombineAppointmentID = 0;

    /// <summary>
    /// Selections made through the equip panel wait here until both parts are known; -1 and
    /// int.MaxValue mark "not chosen yet".
    /// </summary>
    private int _techOptionID = -1;
    private int _techSlotSelected = int.MaxValue;

    /// <summary>
    /// Set by the lobby countdown while launch is imminent; it blocks socket changes and lobby
    /// broadcasts.
    /// </summary>
    private bool isLocked = false;
    private bool isInLobbyRoom = false;

    public override void Awake()
    {
        base.Awake();
        // The buttons call these handlers by method name on this script, so renaming either
        // handler silently breaks the button.
        if (null != m_BtnStartCombine)
        {
            m_BtnStartCombine.methodToInvoke = "OnBtnStartCombine";
            m_BtnStartCombine.scriptWithMethodToInvoke = this;
        }
        if (null != m_BtnFinishCombine)
        {
            m_BtnFinishCombine.methodToInvoke = "OnBtnFinishCombine";
            m_BtnFinishCombine.scriptWithMethodToInvoke = this;
        }
    }

    public override void Start()
    {
        base.Start();

        // The page name field starts read-only and is only unlocked by OnRenamePageButton.
        EnablePageEdit(false);

        Utilities.HideAllRecursively(m_PreCombineObjects, false);
        Utilities.HideAllRecursively(m_MidCombineObjects, true);


        // Listeners are registered in OnEnable, so user data or a lobby join that happened earlier
        // is caught up here by querying through ref broadcasts.
        bool hasUserInfo = false;
        Messenger<bool>.BroadcastToAllListeners("EndAPI:IsUserLoaded", ref hasUserInfo);
        if (hasUserInfo)
        {
            OnLoadUserInfo_Delayed();
        }

        bool isInLobby = false;
        Messenger<bool>.BroadcastToAllListeners("GetIsInLobby", ref isInLobby);
        if (isInLobby)
        {
            OnJoinedLobbyRoom(ref isInLobby);
        }
    }
    
	private bool objIsEnabled = false;
	
	public override void OnEnable()
	{
		// Guards against registering every listener twice if OnEnable runs again without an
		// OnDisable in between; OnDisable uses the same flag to remove them only once.
		if (objIsEnabled) { return; }
		objIsEnabled = true;
		
		base.OnEnable();
		
		Messenger<bool>.AddListener( gameObject, MsgKeys.JoinedLobbyRoom, 	OnJoinedLobbyRoom );
		Messenger<bool>.AddListener( gameObject, MsgKeys.JoinedPreRoom, 	OnJoinedPreRoom );
        Messenger.AddListener(gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserInfo);
        Messenger.AddListener(gameObject, "EndAPI:UserInfoRefreshed", OnLoadUserInfo);
        Messenger.AddListener(gameObject, "EndAPI:LoadUserOptionsComplete", OnLoadUserOptions);
        Messenger.AddListener(gameObject, "EndAPI:LoadOptionsComplete", OnLoadUserOptions);
        Messenger<int>.AddListener(gameObject, "TechPageSelected", OnTechPageSelected);
        Messenger<int, int>.AddListener(gameObject, "GetUsedTechCount", OnGetUsedTechCount);
        Messenger<int, int>.AddListener(gameObject, "AttemptToSocketTech", OnAttemptToSocketTech);
        Messenger<int, int>.AddListener(gameObject, "AttemptToSwapTech", OnAttemptToSwapTech);
        Messenger<QuavaVoAPIModels.UserOptionUpdateList>.AddListener(gameObject, "EndAPI:UserOptionsUpdated", OnOptionUpdate);
        Messenger<int[]>.AddListener(gameObject, "EndAPI:RequestCombineTech", OnRequestCombineTech);
        Messenger<int>.AddListener(gameObject, "AutoPopulateRuneCombiner", OnAutoPopulateRuneCombiner);
        Messenger<bool>.AddListener(gameObject, "GetActiveCombineInProgress", OnGetActiveCombineInProgress);
        Messenger<int>.AddListener(gameObject, "SelectedTechForEquip", OnSelectedTechForEquip);
        Messenger<int>.AddListener(gameObject, "SelectedSlotToEquip", OnSelectedSlotForEquip);
	}
	
	public override void OnDisable()
	{
		if (!objIsEnabled) { return; }
		objIsEnabled = false;
		
		base.OnDisable();
		
		Messenger<bool>.RemoveListener( gameObject, MsgKeys.JoinedLobbyRoom, 	OnJoinedLobbyRoom );
		Messenger<bool>.RemoveListener( gameObject, MsgKeys.JoinedPreRoom, 		OnJoinedPreRoom );
        Messenger.RemoveListener(gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserInfo);
        Messenger.RemoveListener(gameObject, "EndAPI:UserInfoRefreshed", OnLoadUserInfo);
        Messenger.RemoveListener(gameObject, "EndAPI:LoadUserOptionsComplete", OnLoadUserOptions);
        Messenger.RemoveListener(gameObject, "EndAPI:LoadOptionsComplete", OnLoadUserOptions);
        Messenger<int>.RemoveListener(gameObject, "TechPageSelected", OnTechPageSelected);
        Messenger<int, int>.RemoveListener(gameObject, "GetUsedTechCount", OnGetUsedTechCount);
        Messenger<int, int>.RemoveListener(gameObject, "AttemptToSocketTech", OnAttemptToSocketTech);
        Messenger<int, int>.RemoveListener(gameObject, "AttemptToSwapTech", OnAttemptToSwapTech);
        Messenger<QuavaVoAPIModels.UserOptionUpdateList>.RemoveListener(gameObject, "EndAPI:UserOptionsUpdated", OnOptionUpdate);
        Messenger<int[]>.RemoveListener(gameObject, "EndAPI:RequestCombineTech", OnRequestCombineTech);
        Messenger<int>.RemoveListener(gameObject, "AutoPopulateRuneCombiner", OnAutoPopulateRuneCombiner);
        Messenger<bool>.RemoveListener(gameObject, "GetActiveCombineInProgress", OnGetActiveCombineInProgress);
        Messenger<int>.RemoveListener(gameObject, "SelectedTechForEquip", OnSelectedTechForEquip);
        Messenger<int>.RemoveListener(gameObject, "SelectedSlotToEquip", OnSelectedSlotForEquip);
	}

    void OnOptionUpdate(ref QuavaVoAPIModels.UserOptionUpdateList optionList)
    {
        int pages = 0;
        // Only the update for m_AdditionalOption matters; when the list has none, pages stays 0
        // and the maximum falls back to the single free page.
        for (int i = 0; i < optionList.Updates.Count; ++i)
        {
            QuavaVoAPIModels.UserOption option = optionList.Updates[i].UserOption;
            if (option.OptionID == m_AdditionalOption)
            {
                pages = option.Count;
                break;
            }
        }
        UpdateMaxPageCount(pages);
    }

    void OnRequestCombineTech(ref int[] techToCombine)
    {
        // This panel also hears its own combine request from OnBtnStartCombine, so the combiner is
        // emptied locally once the request goes out.
        m_CurrentTechLoadout.ClearCombinerTech();
    }

    private void FixedUpdate()
    {
    }

    private void LateUpdate()
    {
    }

	/// <summary>
	/// Lobby and pre-game rooms are handled alike: entering clears the lock and pushes the current
	/// loadout to the room.
	/// </summary>
	private void OnJoinedLobbyRoom( ref bool entered )	{ OnJoinedPreRoom(ref entered); }
	private void OnJoinedPreRoom( ref bool entered ) 
	{
		isInLobbyRoom = entered;
		isLocked = false;
        if (entered)
        {
            BroadcastLobbyTechLoadoutUpdate();
        }
	}
	
	public void OnLobbyCountdownTimer(ref bool ImminentLaunch, ref bool Active, ref float TimeRemaining)
	{
		// Only an imminent launch changes the lock, and it follows Active, so the lock lifts again
		// if the countdown stops.
		if (ImminentLaunch && isLocked != Active)
		{
			isLocked = Active;
		}
	}

	private void OnNextPage()
	{
        // Steps forward until _currentPage reaches _maxPagesAllowed, then wraps to 0. With 3
        // pages, going forward from page 2 asks for page 3, which OnTechPageSelected turns into
        // the purchase panel.
        int newPage = (_currentPage < _maxPagesAllowed) ? _currentPage + 1 : 0;
        OnTechPageSelected(ref newPage);
	}

	private void OnPreviousPage()
	{
		// From page 0 this wraps to the last owned page, _maxPages - 1.
		int newPage = (_currentPage > 0) ? _currentPage - 1 : (_maxPages - 1);
		OnTechPageSelected(ref newPage);
	}


	private void UpdatePage()
	{
		UpdatePageText();

		FetchInitialLoadout(_currentPage);
	}

    private void UpdatePageText()
    {
        // Drops any pending retry first, so repeated calls never stack; while localization is not
        // ready it re-invokes itself on the next frame.
        CancelInvoke("UpdatePageText");
        if (!LocalizationManager.IsReady)
        {
            Invoke("UpdatePageText", 0.0f);
            return;
        }

        string page_name = GetFinalPageName(_currentPage);
        if (null != m_PageNumber && m_PageNumber.Text != page_name)
        {
            m_PageNumber.Text = page_name;
        }
        if (null != m_PageNumberTextOnly && m_PageNumberTextOnly.Text != page_name) 
        {
            m_PageNumberTextOnly.Text = page_name;
        }
    }

	private void OnGetUsedTechCount(ref int optionID, ref int usedCount)
	{
		usedCount = m_CurrentTechLoadout.GetUsedTechCount(optionID);
	}

	private void OnAttemptToSocketTech(ref int optionID, ref int slotIndex)
	{
		if (isLocked)
		{
			return; // can't change while transfering to pre-game lobby
		}

		// we are allowed to remove a tech from a socket
		bool hasLoopedTech = optionID == 0;
		// optionID 0 means emptying a socket and needs no ownership. Otherwise an owned copy must
		// be free: owning 2 copies with 2 already socketed gives 2 > 2, false, and nothing
		// changes.
		if (!hasLoopedTech)
		{
			QuavaVoAPIModels.Option option = null;
			QuavaVoAPIUtilities.GetHasOption(optionID, out option);
			int countLoopableTech = (option != null && option.UserValues != null) ? option.UserValues.Count : 0;
			int countLoopedTech = m_CurrentTechLoadout.GetUsedTechCount(optionID);
			hasLoopedTech = countLoopableTech > countLoopedTech;
		}

		if (hasLoopedTech)
		{
			// we own the tech we are trying to socket
			int oldTechInSlot = m_CurrentTechLoadout.GetSocketedTech(slotIndex);
			// The previous occupant is read before overwriting so its store item can be refreshed
			// too.
			m_CurrentTechLoadout.SetSocketedTech(optionID, slotIndex);

			// Passed to UpdateOptionStoreItem as its count argument, always 0 here.
			int socketCount = 0;

			// notify TechIcons that this tech is in use
			Messenger<int, int>.BroadcastToAllListeners("SocketTechSuccessful", ref optionID, ref slotIndex);

			// And only if this is a real loaded tech
			if (optionID != 0)
			{
				Messenger<int, int>.BroadcastToAllListeners("UpdateOptionStoreItem", ref optionID, ref socketCount);
			}

			if (oldTechInSlot != 0)
			{
				Messenger<int, int>.BroadcastToAllListeners("UpdateOptionStoreItem", ref oldTechInSlot, ref socketCount);
			}

			// Negative indices are combiner slots (-1, -2, -3 from OnBtnStartCombine), which are
			// neither saved with the page nor sent to the lobby.
			if (slotIndex >= 0) // don't send updates for change techs in the combiner
			{
				BroadcastLobbyTechLoadoutUpdate();
                StoreTechLoadout(_currentPage);
			}
		}
		else
		{
			// couldn't equip buy you don't own
		}
	}

	private void OnAttemptToSwapTech(ref int slotIndex1, ref int slotIndex2)
	{
		// Both values are read before either write, so the swap cannot overwrite one with the
		// other; no ownership or lock check applies here.
		int tech1 = m_CurrentTechLoadout.GetSocketedTech(slotIndex1);
		int tech2 = m_CurrentTechLoadout.GetSocketedTech(slotIndex2);
		
		m_CurrentTechLoadout.SetSocketedTech(tech2, slotIndex1);
		m_CurrentTechLoadout.SetSocketedTech(tech1, slotIndex2);
		
		// notify TechIcons that this tech is in use
		Messenger<int, int>.BroadcastToAllListeners("SocketTechSuccessful", ref tech2, ref slotIndex1);
		Messenger<int, int>.BroadcastToAllListeners("SocketTechSuccessful", ref tech1, ref slotIndex2);
		
		BroadcastLobbyTechLoadoutUpdate();
        StoreTechLoadout(_currentPage);
	}

    private void OnLoadUserInfo()
    {
        // Defers the reload by one Invoke so it runs after the current message dispatch finishes.
        Invoke("OnLoadUserInfo_Delayed", 0.0f);
    }

    private void OnLoadUserInfo_Delayed()
    {
        int oldPage = _currentPage;
        // Restores the last viewed page; the loadout is only reloaded when that page differs from
        // the one already shown.
        _currentPage = GlobalSettings.GetLastTechPage();
        if (_currentPage != oldPage)
        {
            UpdatePage();
        }

        OnLoadUserOptions();

        // Combiner state is read from appointments on a later frame rather than inside this call.
        Invoke("UpdateTechCombiner", 0.0f);
        if (m_TechScrollList != null)
        {
            m_TechScrollList.CalcClippingRect();
        }
    }

    private void OnLoadUserOptions()
    {
        QuavaVoAPIModels.Option option;
        // A missing option leaves the page count unchanged; a found one sets it from how many
        // values the user owns.
        QuavaVoAPIUtilities.GetOption(m_AdditionalOption, out option, QuavaVo.Localization.Locale.xx);
        if (option != null)
        {
            UpdateMaxPageCount(option.UserValues.Count);
        }
        if (null != m_ThreePackCostText)
        {
            QuavaVoAPIUtilities.GetOption(m_ThreePackOption, out option, QuavaVo.Localization.Locale.xx);
            if (option != null)
            {
                // Shows the three-pack price with digit grouping, writing the text only when it
                // changed.
                string text = option.IgcCost.ToString("N0");
                if (m_ThreePackCostText.Text != text)
                {
                    m_ThreePackCostText.Text = text;
                }
            }
        }
    }

    void OnAutoPopulateRuneCombiner(ref int combinableRuneOptionID)
    {
        // Fills the combiner from the given rune and then runs the same checks and request as the
        // start button.
        m_CurrentTechLoadout.AutoPopulateCombiner(combinableRuneOptionID);
        OnBtnStartCombine();
    }

    void UpdateTechCombiner()
    {
        bool isReady = true;

        int service = 0;
        List<QuavaVoAPIModels.UserAppointment> userAppointments = null;
        // Asks whoever answers the query to fill the list by ref; a null or empty answer leaves
        // the combiner showing as ready.
        Messenger<List<QuavaVoAPIModels.UserAppointment>, int>.BroadcastToAllListeners("EndAPI:GetUserAppointments", ref userAppointments, ref service);

        if (userAppointments != null && userAppointments.Count > 0)
        {
            foreach (QuavaVoAPIModels.UserAppointment appointment in userAppointments)
            {
                // Only appointments with ID 5, 6 or 7 are handled; the first such one found sets
                // the active appointment and hides the pre-combine controls.
                if (appointment.AppointmentID != 5 &&
                    appointment.AppointmentID != 6 &&
                    appointment.AppointmentID != 7)
                {
                    continue;
                }
                isReady = false;

                _activeCombineAppointmentID = appointment.UserAppointmentID;

                System.DateTime now = System.DateTime.UtcNow;
                if (now <= appointment.FinishTime)
                {
                    System.TimeSpan remaining = appointment.FinishTime - now;
                    // A refresh is scheduled one second after the finish time, so the reloaded
                    // appointments arrive after the combine has finished.
                    Invoke("RefreshAppointments", (float)remaining.TotalSeconds + 1.0f);
                }

                if (null != m_CombineTime)
                {
                    m_CombineTime.m_OptionValue = (int)appointment.AppointmentID;
                }
                if (null != m_FinishCost)
                {
                    // Shows the appointment ID rebased to start at 1: ID 5 gives "1", ID 7 gives
                    // "3".
                    m_FinishCost.Text = ((int)appointment.AppointmentID - 5 + 1).ToString();
                }
                break;
            }
        }

        // Exactly one of the two groups is shown: pre-combine when no matching appointment exists,
        // mid-combine otherwise.
        Utilities.HideAllRecursively(m_PreCombineObjects, !isReady);
        Utilities.HideAllRecursively(m_MidCombineObjects, isReady);
    }

    void RefreshAppointments()
    {
        long id = -1;
        Messenger<long>.BroadcastToAllListeners("EndAPI:GetLocalAccountID", ref id);
        // Requests an account reload limited to appointments and options for the local account ID
        // fetched just above.
        LoadAccountFlags flags = new LoadAccountFlags(false, false);
        flags.Appointments = true;
        flags.Options = true;
        Messenger<long, LoadAccountFlags>.BroadcastToAllListeners("EndAPI:LoadAccount", ref id, ref flags);
    }

	private void UpdateMaxPageCount(int OptionPages)
	{
        int oldMaxPages = _maxPages;
        // Total pages = 1 free + owned. Owning 2 extra gives 3 pages and, with purchases allowed,
        // 4 dropdown entries, the last one labelled as a buy entry.
        _maxPages = _freePages + OptionPages;
        // The dropdown is rebuilt only when the count grows. _maxPages starts at 0, so the first
        // call always builds it; otherwise existing entries are just renamed.
        if (oldMaxPages < _maxPages)
        {
            DismissPurchasePanel();
            if (null != m_DropdownEntryPrefab)
            {
                if (null == m_DropdownParent)
                {
                    m_DropdownParent = gameObject;
                }

                // Old entries are destroyed before new ones are made at evenly spaced positions
                // from the parent. The parent falls back to this object when none is assigned.
                PanelTechDropdownEntry[] entries = m_DropdownParent.GetComponentsInChildren<PanelTechDropdownEntry>(true);
                for (int i = 0; i < entries.Length; ++i)
                {
                    Destroy(entries[i].gameObject);
                }

                int MaxEntries = _canBuyNewPages ? _maxPages + 1 : _maxPages;
                for (int i = 0; i < MaxEntries; ++i)
                {
                    PanelTechDropdownEntry dropdown = Instantiate(m_DropdownEntryPrefab, m_DropdownParent.transform.position + m_DropdownInitialOffset + m_DropdownEntrySpacing * i, Quaternion.identity) as PanelTechDropdownEntry;
                    dropdown.transform.parent = m_DropdownParent.transform;
                    dropdown.transform.localScale = m_DropdownEntryPrefab.transform.localScale;

                    dropdown.SetPageNumber(i);
                    if (i < _maxPages)
                    {
                        dropdown.SetPageName(GetFinalPageName(i));
                    }
                    else
                    {
                        dropdown.SetPageName(string.Format("<<{0}>>", LocalizationManager.Translate("UImainmenuassets_BuyNewPage")));
                    }
                }
                DismissDropdownPanel(); // hide it under here now
            }
        }
        else if (null != m_DropdownParent)
        {
            // Renaming here relies on the order of the found children matching their page order,
            // not on each entry's m_PageNumber.
            PanelTechDropdownEntry[] entries = m_DropdownParent.GetComponentsInChildren<PanelTechDropdownEntry>(true);
            for (int i = 0; i < entries.Length; ++i)
            {
                if (i < _maxPages)
                {
                    entries[i].SetPageName(GetFinalPageName(i));
                }
            }
        }
	}

    void OnTechPageSelected(ref int newPage)
    {
        DismissDropdownPanel();

        // A page past the owned ones is treated as a request to buy; once _maxPagesAllowed pages
        // are owned, such a request only closes the dropdown.
        if (newPage >= _maxPages)
        {
            if (_maxPages < _maxPagesAllowed)
            {
                // switch to purchase panel
                BringInPurchasePanel();
            }
        }
        else
        {
            DismissPurchasePanel();

			// Reselecting the current page does nothing, so its loadout is not reloaded from
			// storage.
			if (newPage != _currentPage)
			{
	            _currentPage = newPage;

                UpdatePage();
                GlobalSettings.Save();
                BroadcastLobbyTechLoadoutUpdate();
			}
        }
    }

    void BroadcastLobbyTechLoadoutUpdate()
    {
        // Nothing is sent outside a lobby room or while the launch lock holds.
        if (isInLobbyRoom && !isLocked)
        {
            string data = m_CurrentTechLoadout.Serialize();
            Messenger<string>.BroadcastToAllListeners(MsgKeys.SetUserTech, ref data);
        }
    }

    void StoreTechLoadout(int page)
    {
        // Persists the whole loadout, combiner contents included in whatever Serialize writes,
        // under the given page index.
        string data = m_CurrentTechLoadout.Serialize();
        GlobalSettings.SetTechPage(page, data);
        GlobalSettings.Save();
    }

	public void OpenHelp()
	{
	}

    public void OnRenamePageButton()
    {
        DismissDropdownPanel();
        
        EnablePageEdit(true);
    }

    public void OnEditPageName()
    {
        if (null != m_PageNumber)
        {
            string name = m_PageNumber.Text;
            // An empty name is ignored and the stored name kept, but editing is still switched off
            // below.
            if (name.Length > 0)
            {
                string current = GlobalSettings.GetTechPageName(_currentPage);
                if (current != name)
                {
                    GlobalSettings.SetTechPageName(_currentPage, name);
                    GlobalSettings.Save();
                }

                // The dropdown entry is matched by its stored page number, so its label follows
                // the rename without a rebuild.
                PanelTechDropdownEntry entry = GetDropdownEntryByPageNumber(_currentPage);
                if (null != entry)
                {
                    entry.SetPageName(name);
                }
            }
            EnablePageEdit(false);
        }
    }

    public void DismissPurchasePanel()
    {
        if (null != _purchasePanel)
        {
            _purchasePanel.Dismiss();
        }
    }

    public void BringInPurchasePanel()
    {
        if (null != _purchasePanel)
        {
            _purchasePanel.BringIn();
        }
    }

    public void PurchaseRunePage()
    {
        DismissPurchasePanel();

        PurchaseDialogListener.Currency currency = PurchaseDialogListener.Currency.PC;
        // Sends the page option by ref in PC currency; the three-pack below uses IGC.
        Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref m_AdditionalOption, ref currency);
    }

    public void PurchaseThreePack()
    {
        PurchaseDialogListener.Currency currency = PurchaseDialogListener.Currency.IGC;
        Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref m_ThreePackOption, ref currency);
    }

    void OnGetActiveCombineInProgress(ref bool onProgress)
    {
        // Reset before the query, so it answers false when no appointment list comes back.
        onProgress = false;

        int service = 0;
        List<QuavaVoAPIModels.UserAppointment> userAppointments = null;
        Messenger<List<QuavaVoAPIModels.UserAppointment>, int>.BroadcastToAllListeners("EndAPI:GetUserAppointments", ref userAppointments, ref service);

        if (userAppointments != null && userAppointments.Count > 0)
        {
            foreach (QuavaVoAPIModels.UserAppointment appointment in userAppointments)
            {
                // Same ID test as UpdateTechCombiner, but it scans every appointment instead of
                // stopping at the first.
                if (appointment.AppointmentID == 5 ||
                    appointment.AppointmentID == 6 ||
                    appointment.AppointmentID == 7)
                {
                    onProgress = true;
                }
            }
        }
    }

    void OnSelectedTechForEquip(ref int techOptionID)
    {
        // Picking a tech closes the rune list. It only sockets when a slot was chosen earlier; a
        // slot chosen afterwards waits for the next tech pick.
        _techOptionID = techOptionID;
        if (m_AvailableRunesPanel != null)
        {
            m_AvailableRunesPanel.Dismiss(UIPanelManager.MENU_DIRECTION.Forwards);
        }
        if (_techSlotSelected != int.MaxValue &&
            _techOptionID != -1)
        {
            OnAttemptToSocketTech(ref _techOptionID, ref _techSlotSelected);
            _techSlotSelected = int.MaxValue;
            _techOptionID = -1;
        }
    }

    void OnSelectedSlotForEquip(ref int slot)
    {
        _techSlotSelected = slot;
    }

    private void FetchInitialLoadout(int page)
	{
		// A page with nothing saved keeps the loadout currently in memory.
		string sTechLoadout = GlobalSettings.GetTechPage(page);
        if (sTechLoadout == null)
        {
            return;
        }
		m_CurrentTechLoadout.ClearCombinerTech();
		m_CurrentTechLoadout.Deserialize(sTechLoadout);
		// The stored loadout is checked against the progression prefab before its socket state is
		// broadcast over several frames by the coroutine.
		m_CurrentTechLoadout.Validate(m_TechProgressionPrefab, -1);
		StartCoroutine(m_CurrentTechLoadout.BroadcastSocketStatus());

        // finally update to the tech page
        Messenger.BroadcastToAllListeners("UpdateOptionStoreItems");
        BroadcastLobbyTechLoadoutUpdate();
	}

    private void EnablePageEdit(bool enable)
    {
        if (null == m_PageNumber)
        {
            return;
        }
        // Both the control and its collider are toggled, so a locked field can neither be typed
        // into nor clicked; enabling also moves input focus to it.
        m_PageNumber.controlIsEnabled = enable;
        Collider collider = m_PageNumber.collider;
        if (null != collider)
        {
            collider.enabled = enable;
        }
        if (enable && UIManager.Exists())
        {
            UIManager.instance.FocusObject = m_PageNumber;
        }
    }

    private string GetFinalPageName(int entry)
    {
        string name = GlobalSettings.GetTechPageName(entry);
        // Only an empty stored name falls back to the translated default, which gets the 1-based
        // page number: page 0 gets 1.
        if (name == string.Empty)
        {
            name = LocalizationManager.Translate(m_PageDefaultNamePrefix, null, entry + 1);
        }
        return name;
    }

    private PanelTechDropdownEntry GetDropdownEntryByPageNumber(int index)
    {
        if (null != m_DropdownParent)
        {
            PanelTechDropdownEntry[] entries = m_DropdownParent.GetComponentsInChildren<PanelTechDropdownEntry>(true);
            for (int i = 0; i < entries.Length; ++i)
            {
                // Returns the first entry with that page number, or null when there is no parent
                // or no match.
                if (entries[i].m_PageNumber == index)
                {
                    return entries[i];
                }
            }
        }
        return null;
    }

    private void DismissDropdownPanel()
    {
        if (null != m_DropdownParent)
        {
            UIPanel panel = m_DropdownParent.GetComponent<UIPanel>();
            if (null != panel)
            {
                panel.Dismiss();
            }
        }

        // The manager is only dismissed while it is active in the hierarchy.
        if (null != m_DropdownPanelManager &&
            m_DropdownPanelManager.gameObject.activeInHierarchy)
        {
            m_DropdownPanelManager.Dismiss();
        }
    }

    void OnBtnStartCombine()
    {
        bool combinerFull = false;
        bool combinerSameTier = true;
        int tempTier = 0;

        int[] techInCombiner = m_CurrentTechLoadout.GetCombinerTech();

        // The combiner must hold exactly three non-zero runes, and every tier read must match the
        // first non-zero tier found.
        if (techInCombiner.Length == 3)
        {
            combinerFull = true;
            for (int i = 0; i < techInCombiner.Length; i++)
            {
                if (techInCombiner[i] == 0)
                {
                    combinerFull = false;
                    break;
                }
                // Reading a tier can throw when a tier extra holds a non-numeric value.
                int thisTier = GetTierFromOption(techInCombiner[i]);

                if (tempTier == 0)
                    tempTier = thisTier;
                if (tempTier != thisTier)
                    combinerSameTier = false;
            }
        }

        if (combinerFull && combinerSameTier)
        {
            // After the request, slots -1, -2 and -3 are reported empty with option 0 so their
            // icons clear, then store items refresh.
            Messenger<int[]>.BroadcastToAllListeners("EndAPI:RequestCombineTech", ref techInCombiner);
            for (int i = 0; i < techInCombiner.Length; i++)
            {
                int slotIndex = -1 - i;
                int optionID = 0;
                Messenger<int, int>.BroadcastToAllListeners("SocketTechSuccessful", ref optionID, ref slotIndex);
            }
            Messenger.BroadcastToAllListeners("UpdateOptionStoreItems");
        }
        else if (!combinerFull)
        {
            DialogOK(LocalizationManager.Translate("Error_YouNeed3RunestoCombine"));
        }
        else if (!combinerSameTier)
        {
            DialogOK(LocalizationManager.Translate("Error_All3RunesMust"));
        }
    }

    int GetTierFromOption(int techOptionID)
    {
        QuavaVoAPIModels.Option optionResult;
        if (QuavaVoAPIUtilities.GetOption(techOptionID, out optionResult, QuavaVo.Localization.Locale.xx))
        {
            foreach (string key in optionResult.Extras.Keys)
            {
                // Extras keys are read as "name@value"; a key "tier@3" returns 3, and no tier key
                // returns 0.
                string[] split = key.Split('@');

                if (split.Length > 1)
                {
                    if (split[0] == "tier")
                    {
                        return System.Int32.Parse(split[1]);
                    }
                }
            }
        }
        return 0;
    }

    protected void DialogOK(string customMessage)
    {
        MonoBehaviour sender = this;
        string title = string.Empty;
        string description = string.Empty;
        string typeName = "MessageBox_YesNo";
        // The OK text is sent as an override for the dialog's no button, prefixed with "|"; title
        // and description stay empty.
        string noOverride = "|" + LocalizationManager.Translate("UImainmenuassets_OK");
        Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref typeName, ref sender, ref title, ref description, ref customMessage, ref noOverride);
    }

    void OnBtnFinishCombine()
    {
        // Does nothing until UpdateTechCombiner has found an appointment to finish.
        if (_activeCombineAppointmentID != 0)
        {
            Messenger<long>.BroadcastToAllListeners("EndAPI:RequestFinishTechCombine", ref _activeCombineAppointmentID);
        }
    }

    void OnUnequipTech()
    {
        int optionID = 0;
        // Goes through the messenger, so this panel's own socket handler clears the slot, lock
        // check included; the selected slot is not reset afterwards.
        Messenger<int, int>.BroadcastToAllListeners("AttemptToSocketTech", ref optionID, ref _techSlotSelected);        
        if (m_AvailableRunesPanel != null)
        {
            m_AvailableRunesPanel.Dismiss(UIPanelManager.MENU_DIRECTION.Forwards);
        }
    }

    void OnCloseButtonPressed()
	{
        Debug.LogError("Trying to close Panel Tech using old method!");
	}

}
