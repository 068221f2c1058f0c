/*
 * Drives the lobby status panel: the ready button's enabled look, the next-map labels, and a
 * countdown shown by a gauge, a label and animated clock sprites. Lobby messages arrive through
 * Messenger listeners added in OnEnable. Init runs once, from Start or from whichever handler
 * comes first, and caches the ready button, the texts and their original colors. Each countdown
 * message starts LobbyCountdownTimer, which one frame later replaces _CountdownTimer and sets the
 * label text and colors. Update then advances that timer and refreshes the gauge every frame.
 */
using System.Collections;

using UnityEngine;

public class PanelInLobby : PanelUtility
{
    /// <summary>
    /// Colors for the ready button and its text while disabled; the enabled colors are read from
    /// the button in Init.
    /// </summary>
    public UnityEngine.Color _disabledReadyButtonColor = new UnityEngine.Color(0.25f, 0.25f, 0.25f, 1f);
    public UnityEngine.Color _disabledReadyTextColor = new UnityEngine.Color(0.25f, 0.25f, 0.25f, 1f);
    public bool _ActiveAtStart = false;
    protected bool _IsActive = false;

    public UIGaugeTime _gaugeTime = null;
    public SpriteText _textLabel = null;
    public SpriteText _textLabelShadow = null;
    public UIButton _readyButton;
    public SpriteText _nextMapLabel = null;
    public SpriteText _nextMapTitle = null;

    protected SpriteText _textReady = null;
    protected UnityEngine.Color _enabledReadyButtonColor;
    protected UnityEngine.Color _enabledReadyTextColor;
    protected SpriteText _textTime = null;

    protected Timer _CountdownTimer = null;

    /// <summary>
    /// The gauge's original countdown start, captured in Init so it can be restored for imminent
    /// launches after being set to -1 otherwise.
    /// </summary>
    protected float _CountdownTimerEffectStart;

    /// <summary>
    /// Localization keys for the label: a waiting key (online or offline) when no countdown runs,
    /// and a default or imminent key while one does.
    /// </summary>
    public string MessageKey_NoTimer = "Misc_Waitingformore";
    public string MessageKey_NoTimer_Offline = string.Empty;
    public string MessageKey_DefaultCountdown = "UImainmenuassets_Matchbeginsin";
    public string MessageKey_ImminentCountdown = "UImainmenuassets_HeadingtoBattle";

    protected SimpleSprite[] _ClockSprites = null;
    
    private bool _initialized = false;
    public override void OnEnable()
    {
        Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
        Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedPreRoom, OnJoinedPreRoom);
        Messenger.AddListener(gameObject, MsgKeys.CancelledLobbyQueue, OnCancelledLobbyQueue);
        Messenger.AddListener(gameObject, MsgKeys.DisconnectedFromLobby, OnDisconnectedFromLobby);
        Messenger<NetworkLobby_Client.PlayerInfo>.AddListener(gameObject, MsgKeys.LobbyPlayerUpdated, OnLobbyPlayerUpdated);
        Messenger<bool, bool, float>.AddListener(gameObject, MsgKeys.LobbyCountdownTimer, OnLobbyCountdownTimer);
        Messenger<int>.AddListener(gameObject, MsgKeys.NextMapUpdated, OnNextMapUpdated);
        Messenger.AddListener(gameObject, "LeaveCharacterSelect", OnLeaveCharacterSelect);
        base.OnEnable();

        // Clock sprites are gathered again on each enable and include every SimpleSprite under
        // this object.
        _ClockSprites = GetComponentsInChildren<SimpleSprite>();
    }

    public override void OnDisable()
    {
        Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
        Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedPreRoom, OnJoinedPreRoom);
        Messenger.RemoveListener(gameObject, MsgKeys.CancelledLobbyQueue, OnCancelledLobbyQueue);
        Messenger.RemoveListener(gameObject, MsgKeys.DisconnectedFromLobby, OnDisconnectedFromLobby);
        Messenger<NetworkLobby_Client.PlayerInfo>.RemoveListener(gameObject, MsgKeys.LobbyPlayerUpdated, OnLobbyPlayerUpdated);
        Messenger<bool, bool, float>.RemoveListener(gameObject, MsgKeys.LobbyCountdownTimer, OnLobbyCountdownTimer);
        Messenger<int>.RemoveListener(gameObject, MsgKeys.NextMapUpdated, OnNextMapUpdated);
        Messenger.RemoveListener(gameObject, "LeaveCharacterSelect", OnLeaveCharacterSelect);
        base.OnDisable();
    }
    
    private void Init()
    {
        if (_initialized)
        {
            return;
        }

        if (_readyButton == null)
        {
            // When no button is set, it is requested by message through the ref argument.
            Messenger<UIButton>.BroadcastToAllListeners("GetLobbyReadyButton", ref _readyButton);
        }
        
        _IsActive = _ActiveAtStart;
        
        if (null != _gaugeTime)
        {
            _textTime = _gaugeTime.GetComponent<SpriteText>();
            _CountdownTimerEffectStart = _gaugeTime.m_CountdownStartsAt;
        }

        if (null != _readyButton)
        {
            _textReady = _readyButton.GetComponentInChildren<SpriteText>();
            // The button and text colors at init are taken as the enabled colors that
            // SetReadyEnabled restores.
            _enabledReadyButtonColor = _readyButton.Color;

            if (null != _textReady)
            {
                _enabledReadyTextColor = _textReady.Color;
            }
        }
        
        // Must be set before CancelCountdown. That call goes through OnLobbyCountdownTimer, which
        // calls Init while this flag is false, so setting the flag later would recurse.
        _initialized = true;
        CancelCountdown();
        
        bool isInLobby = false;
        Messenger<bool>.BroadcastToAllListeners("GetIsInLobby", ref isInLobby);
        
        // If a listener reports the client is already in the lobby, the join handling runs now
        // instead of waiting for a JoinedLobbyRoom message.
        if (isInLobby)
        {
            OnJoinedLobbyRoom(ref isInLobby);
        }
    }

    public override void Start()
    {
        Init();
        base.Start();
    }

    public void Update()
    {
        // Only a live countdown advances; with no timer, the gauge keeps its last value.
        if (_CountdownTimer != null)
        {
            _CountdownTimer.Update(Time.deltaTime);
            if (null != _gaugeTime)
            {
                _gaugeTime.RefreshValueFromTimer();
            }
        }
    }

    public void SetReadyEnabled(bool enabled)
    {
        if (null != _readyButton)
        {
            // Turns input on or off and swaps the colors; each color is written only when it
            // differs.
            _readyButton.controlIsEnabled = enabled;
            
            var desiredColor = enabled ? _enabledReadyButtonColor : _disabledReadyButtonColor;
            if (_readyButton.Color != desiredColor)
            {
                _readyButton.Color = desiredColor;
            }
        }

        if (null != _textReady)
        {
            var desiredColor = enabled ? _enabledReadyTextColor : _disabledReadyTextColor;
            if (_textReady.Color != desiredColor)
            {
                _textReady.Color = desiredColor;
            }
        }
    }

    public void SetActive(bool active)
    {
        _IsActive = active;
        
        if(active)
        {
            m_MyUIPanel.BringIn();
            Utilities.HideAllRecursively(_readyButton.gameObject, !active);
        }
        else
        {
            m_MyUIPanel.Dismiss();
        }
    }

    public void CancelCountdown()
    {
        bool isEmminentLaunch = false;
        bool bActive = false;
        float timeRemaining = 0.0f;
        // Cancelling is sent as a countdown message with an inactive state and zero time, which
        // shows the waiting text and clears the clock.
        OnLobbyCountdownTimer(ref isEmminentLaunch, ref bActive, ref timeRemaining);
    }

    public void SetColorForAnimatedClockPieces(UnityEngine.Color newColor)
    {
        foreach (SimpleSprite singleClockPiece in _ClockSprites)
        {
            singleClockPiece.Color = newColor;
        }
    }

    #region Messages
    public void OnJoinedLobbyRoom(ref bool joinedLobby)
    {
        if (!_initialized)
        {
            Init();
        }
        
        CancelCountdown();

        if (joinedLobby)
        {
            // On joining, the ready button stays disabled until OnLobbyPlayerUpdated reports a
            // valid selection for the local player. The next-map labels are hidden during a
            // tutorial or when an adventure map name is set.
            SetReadyEnabled(false);

            bool isTutorialActive = TutorialManager.IsTutorialActive();
            bool isCampaignMission = !string.IsNullOrEmpty(GlobalSettings.sAdventureMapName);

            if(_nextMapLabel != null)
            {
                Utilities.HideAllRecursively(_nextMapLabel.gameObject, isTutorialActive || isCampaignMission);
            }
            if(_nextMapTitle != null)
            {
                Utilities.HideAllRecursively(_nextMapTitle.gameObject, isTutorialActive || isCampaignMission);
            }
        }

        Utilities.HideAllRecursively(this.gameObject, true);
    }

    private void OnJoinedPreRoom(ref bool joinedPreRoom)
    {
        Utilities.HideAllRecursively(this.gameObject, true);
    }

    public void OnCancelledLobbyQueue()
    {
        SetActive(false);
    }

    public void OnDisconnectedFromLobby()
    {
        // do not cancel the lobby in offline mode ("Play Offline")
        if (!OfflineManager.IsOfflineMode())
        {
            OnCancelledLobbyQueue();
        }
    }

    public void OnLobbyPlayerUpdated(ref NetworkLobby_Client.PlayerInfo info)
    {
        // Only the local player's info is used. For example, not ready with ship 2, weapon 0 and
        // avatar 1 enables the button; being ready, or any selection still at -1, disables it.
        if (info.IsLocalPlayer)
        {
            //  disable the ready button until the player has unready and made a valid selection
            SetReadyEnabled(!info.Ready &&
                                info.SelectedShip != -1 &&
                                info.SelectedWeapon != -1 &&
                                info.SelectedAvatar != -1);
        }
    }

    public void OnLobbyCountdownTimer(ref bool ImminentLaunch, ref bool Active, ref float TimeRemaining)
    {
        if (!_initialized)
        {
            Init();
        }
        // Each message starts its own coroutine, so the panel state is applied one frame later, in
        // the order the messages arrived.
        Utilities.HideAllRecursively(gameObject, false);
        StartCoroutine(LobbyCountdownTimer(ImminentLaunch, Active, TimeRemaining));
    }

    IEnumerator LobbyCountdownTimer(bool ImminentLaunch, bool Active, float TimeRemaining)
    {
        // needed for when we are cancelling the countdown from the lobby
        yield return null;

        // Starts from no timer and the waiting key for online or offline mode; an active message
        // then creates a new Timer from TimeRemaining.
        _CountdownTimer = null;
        var textKey = OfflineManager.IsOfflineMode() ? MessageKey_NoTimer_Offline : MessageKey_NoTimer;
        UnityEngine.Color textColor = UnityEngine.Color.white;

        if (Active)
        {
            _CountdownTimer = new Timer(TimeRemaining, false);

            // For example, an active imminent launch gives red text and the imminent key, while an
            // active normal countdown keeps white text and the default key.
            if (ImminentLaunch)
            {
                textColor = UnityEngine.Color.red;
                textKey = MessageKey_ImminentCountdown;
            }
            else
            {
                textKey = MessageKey_DefaultCountdown;
            }
        }

        string FinalText = LocalizationManager.Translate(textKey);

        if (null != _gaugeTime)
        {
            // The gauge's countdown effect is restored only for imminent launches; otherwise it is
            // set to -1.
            _gaugeTime.m_CountdownStartsAt = ImminentLaunch ? _CountdownTimerEffectStart : -1f;
            _gaugeTime.SetTimer(_CountdownTimer);
            _gaugeTime.RefreshValueFromTimer();
        }

        // Without a timer, the time text is emptied and the clock sprites turn Color.clear, which
        // is fully transparent. If there is no time text, the clock takes textColor instead.
        if (null == _CountdownTimer && null != _textTime)
        {
            _textTime.Text = string.Empty;
            SetColorForAnimatedClockPieces(UnityEngine.Color.clear);
        }
        else
        {
            SetColorForAnimatedClockPieces(textColor);
        }
        
        // The label, shadow and time text are written only when they differ; the shadow gets the
        // text but keeps its own color.
        if(null != _textLabel && _textLabel.text != FinalText) { _textLabel.Text = FinalText; }
        if(null != _textLabelShadow && _textLabelShadow.text != FinalText) { _textLabelShadow.Text = FinalText; }
        if(null != _textLabel && _textLabel.color != textColor) { _textLabel.Color = textColor; }
        if(null != _textTime && _textTime.color != textColor) { _textTime.Color = textColor; }
    }

    private void OnNextMapUpdated(ref int nextMapID)
    {
        if (_nextMapLabel != null)
        {
            // The label shows the zone title for the ID; the title label is not changed.
            _nextMapLabel.Text = Utilities.GetZoneTitleByID(nextMapID);
        }
    }

    private void OnLeaveCharacterSelect()
    {
        // Leaving character select is passed on as a LeaveGamePressed broadcast.
        Messenger.BroadcastToAllListeners("LeaveGamePressed");
    }
    #endregion
}
