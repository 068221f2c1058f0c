/*
 * Shows the matchmaking wait panel. Lobby messages bring it in when the player joins the queue,
 * update its label and time gauges while queued, and dismiss it when the player joins a room,
 * cancels or disconnects. Queue updates drive two elapsed-time gauges, one for this player's wait
 * and one for the last player's. They also choose a label from server availability and the number
 * of players still needed. When launch is imminent the wait gauge becomes a red countdown and the
 * close button is hidden.
 */
using UnityEngine;

public class PanelSearchingForLobby : PanelUtility
{
	public bool _ActiveAtStart;

	public UIGaugeTime _gaugeTime;

	public UIGaugeTime _gaugeLastPlayer;

	public SpriteText _textGaugeTime;

	public SpriteText _textGaugeLastPlayer;

	public SpriteText _textLabel;

	public SpriteText _textLabelShadow;

	public UIButton _closeButton;

	public string _labelDefault = "UImainmenuassets_Searchingformatch";

	public string _labelNoServers = "UImainmenuassets_Currentlywaitingforgameserver";

	public string _labelSearching = "UImainmenuassets_Searchingforsimilarlyrankedplayers";

	public string _labelWaiting = "UImainmenuassets_Waitingformoreplayersforatotal";

	public string _labelStarting = "UImainmenuassets_HeadingtoBattle";

	/// <summary>
	/// Lets SetActive ignore requests for the state the panel is already in.
	/// </summary>
	protected bool _IsActive;

	protected SpriteText _textTime;

	protected Timer _waitTimer;

	protected Timer _lastWaitTimer;

	/// <summary>
	/// Captured in Start from the gauge labels and restored on each queue update after
	/// ClearTimerText has blanked them.
	/// </summary>
	protected string _defaultGaugeTimeText = string.Empty;

	protected string _defaultGaugeLastPlayerText = string.Empty;

	public override void OnEnable()
	{
		Messenger<bool>.AddListener(base.gameObject, MsgKeys.JoinedLobbyRoom, new Callback<bool>(this.OnJoinedLobbyRoom));
		Messenger.AddListener(base.gameObject, MsgKeys.JoinedLobbyQueue, new Callback(this.OnJoinedLobbyQueue));
		Messenger.AddListener(base.gameObject, MsgKeys.CancelledLobbyQueue, new Callback(this.OnCancelledLobbyQueue));
		Messenger.AddListener(base.gameObject, MsgKeys.DisconnectedFromLobby, new Callback(this.OnDisconnectedFromLobby));
		Messenger<NetworkLobbyBase.QueuedClientInfo>.AddListener(base.gameObject, MsgKeys.LobbyQueueUpdated, new Callback<NetworkLobbyBase.QueuedClientInfo>(this.OnLobbyQueueUpdated));
		Messenger<bool, bool, float>.AddListener(base.gameObject, MsgKeys.LobbyCountdownTimer, new Callback<bool, bool, float>(this.OnLobbyCountdownTimer));
		base.OnEnable();
	}

	public override void OnDisable()
	{
		Messenger<bool>.RemoveListener(base.gameObject, MsgKeys.JoinedLobbyRoom, new Callback<bool>(this.OnJoinedLobbyRoom));
		Messenger.RemoveListener(base.gameObject, MsgKeys.JoinedLobbyQueue, new Callback(this.OnJoinedLobbyQueue));
		Messenger.RemoveListener(base.gameObject, MsgKeys.CancelledLobbyQueue, new Callback(this.OnCancelledLobbyQueue));
		Messenger.RemoveListener(base.gameObject, MsgKeys.DisconnectedFromLobby, new Callback(this.OnDisconnectedFromLobby));
		Messenger<NetworkLobbyBase.QueuedClientInfo>.RemoveListener(base.gameObject, MsgKeys.LobbyQueueUpdated, new Callback<NetworkLobbyBase.QueuedClientInfo>(this.OnLobbyQueueUpdated));
		Messenger<bool, bool, float>.RemoveListener(base.gameObject, MsgKeys.LobbyCountdownTimer, new Callback<bool, bool, float>(this.OnLobbyCountdownTimer));
		base.OnDisable();
	}

	public override void Start()
	{
		this._IsActive = this._ActiveAtStart;
		if (null != this._gaugeTime)
		{
			this._textTime = this._gaugeTime.GetComponent<SpriteText>();
		}
		if (null != this._textGaugeTime)
		{
			// Read before SetLabel or any clearing runs, so the authored text can be put back
			// later.
			this._defaultGaugeTimeText = this._textGaugeTime.text;
		}
		if (null != this._textGaugeLastPlayer)
		{
			this._defaultGaugeLastPlayerText = this._textGaugeLastPlayer.text;
		}
		this.SetLabel(string.Empty);
		bool isInLobby = false;
		// If the player is already in a lobby room when this starts, the panel is hidden at once,
		// as if the join message had just arrived.
		Messenger<bool>.BroadcastToAllListeners("GetIsInLobby", ref isInLobby);
		if (isInLobby)
		{
			this.OnJoinedLobbyRoom(ref isInLobby);
		}
		base.Start();
	}

	public void Update()
	{
		if (this._waitTimer != null)
		{
			// Advances _waitTimer by the frame's delta time; once ClearTimerText has nulled it,
			// the gauge stops moving.
			this._waitTimer.Update(Time.deltaTime);
			if (null != this._gaugeTime)
			{
				this._gaugeTime.RefreshValueFromTimer();
			}
		}
	}

	public void SetActive(bool Active)
	{
		if (this._IsActive != Active)
		{
			this._IsActive = Active;
			if (Active)
			{
				this.m_MyUIPanel.BringIn();
			}
			else
			{
				this.m_MyUIPanel.Dismiss();
			}
		}
	}

	public void SetLabel(string label)
	{
		if (null != this._textLabel && this._textLabel.Text != label)
		{
			this._textLabel.Text = label;
		}
		if (null != this._textLabelShadow && this._textLabelShadow.Text != label)
		{
			this._textLabelShadow.Text = label;
		}
	}

	public void OnJoinedLobbyRoom(ref bool joinedLobby)
	{
		this.SetActive(false);
	}

	public void OnJoinedLobbyQueue()
	{
		this.SetLabel(LocalizationManager.Translate(this._labelDefault, null, new object[0]));
		this.ClearTimerText();
		this.SetActive(true);
	}

	public void OnCancelledLobbyQueue()
	{
		this.SetLabel(string.Empty);
		this.ClearTimerText();
		this.SetActive(false);
	}

	public void OnDisconnectedFromLobby()
	{
		// In offline mode a lobby disconnect leaves the panel as it is.
		if (!OfflineManager.IsOfflineMode())
		{
			this.OnCancelledLobbyQueue();
		}
	}

	/// <summary>
	/// Drops both timers, which stops Update from advancing the wait gauge, and blanks every time
	/// label.
	/// </summary>
	public void ClearTimerText()
	{
		if (this._waitTimer != null)
		{
			this._waitTimer = null;
		}
		if (null != this._textGaugeTime)
		{
			this._textGaugeTime.Text = string.Empty;
		}
		if (this._lastWaitTimer != null)
		{
			this._lastWaitTimer = null;
		}
		if (null != this._textGaugeLastPlayer)
		{
			this._textGaugeLastPlayer.Text = string.Empty;
		}
		if (null != this._gaugeTime)
		{
			SpriteText timeText = this._gaugeTime.GetComponent<SpriteText>();
			if (null != timeText)
			{
				timeText.Text = string.Empty;
			}
		}
		if (null != this._gaugeLastPlayer)
		{
			SpriteText lastPlayerText = this._gaugeLastPlayer.GetComponent<SpriteText>();
			if (null != lastPlayerText)
			{
				lastPlayerText.Text = string.Empty;
			}
		}
	}

	public void OnLobbyQueueUpdated(ref NetworkLobbyBase.QueuedClientInfo queueInfo)
	{
		// The gauges show elapsed time, so each timer's remaining time is set so that elapsed
		// equals the reported wait: a 45 second wait gives 100000 - 45 = 99955 remaining and shows
		// 45.
		float timerLength = 100000f;
		if (null != this._gaugeTime)
		{
			this._waitTimer = new Timer(timerLength, false);
			this._waitTimer.SetRemaining(timerLength - queueInfo.YourWaitTime);
			this._gaugeTime.m_CountdownStartsAt = -1f;
			this._gaugeTime.m_ShowElapsed = true;
			this._gaugeTime.SetTimer(this._waitTimer);
			this._gaugeTime.RefreshValueFromTimer();
		}
		if (null != this._gaugeLastPlayer)
		{
			this._lastWaitTimer = new Timer(timerLength, false);
			this._lastWaitTimer.SetRemaining(timerLength - queueInfo.LastWaitTime);
			this._gaugeLastPlayer.m_CountdownStartsAt = -1f;
			this._gaugeLastPlayer.m_ShowElapsed = true;
			this._gaugeLastPlayer.SetTimer(this._lastWaitTimer);
			this._gaugeLastPlayer.RefreshValueFromTimer();
		}
		if (null != this._textGaugeTime && this._defaultGaugeTimeText != this._textGaugeTime.text)
		{
			this._textGaugeTime.Text = this._defaultGaugeTimeText;
		}
		if (null != this._textGaugeLastPlayer && this._defaultGaugeLastPlayerText != this._textGaugeLastPlayer.text)
		{
			this._textGaugeLastPlayer.Text = this._defaultGaugeLastPlayerText;
		}
		bool pvpQueue = false;
		NetworkLobbyBase.MatchTypes queueType = NetworkLobbyBase.MatchTypes.PVP;
		Messenger<NetworkLobbyBase.MatchTypes>.BroadcastToAllListeners("GetCurrentQueueType", ref queueType);
		pvpQueue = (queueType == NetworkLobbyBase.MatchTypes.PVP || queueType == NetworkLobbyBase.MatchTypes.PVP_WITH_AI);
		int partySize = 0;
		Messenger<int>.BroadcastToAllListeners("GetPartySize", ref partySize);
		// In PvP a party needs room for twice its size, so a party of 3 with 4 required raises the
		// requirement to 6. Because queueInfo is a ref parameter, the raised value is written back
		// to the caller too.
		if (partySize * 2 > queueInfo.RequiredClientsForRoom && pvpQueue)
		{
			queueInfo.RequiredClientsForRoom = partySize * 2;
		}
		// PvP counts only players in the same tier; other queues count everyone queued.
		int playersCounted = (!pvpQueue) ? queueInfo.QueuedClientCount : queueInfo.PlayersInSameTier;
		// Having no empty servers outranks the player count. Otherwise the label says searching
		// once enough players are counted. Below that, it shows the players still needed and the
		// total: 2 and 6 when 4 of 6 are counted.
		if (queueInfo.EmptyServers == 0)
		{
			this.SetLabel(LocalizationManager.Translate(this._labelNoServers, null, new object[0]));
		}
		else if (playersCounted >= queueInfo.RequiredClientsForRoom)
		{
			this.SetLabel(LocalizationManager.Translate(this._labelSearching, null, new object[0]));
		}
		else
		{
			int playersNeeded = queueInfo.RequiredClientsForRoom - playersCounted;
			this.SetLabel(LocalizationManager.Translate(this._labelWaiting, null, new object[]
			{
				playersNeeded,
				queueInfo.RequiredClientsForRoom
			}));
		}
	}

	public void OnLobbyCountdownTimer(ref bool ImminentLaunch, ref bool Active, ref float TimeRemaining)
	{
		if (!Active)
		{
			return;
		}
		// A countdown starts only when the time gauge exists. ClearTimerText runs first, then a
		// fresh timer with the remaining time replaces the wait timer. The gauge counts down from
		// 10 seconds, the close button is hidden and the time text turns red.
		if (ImminentLaunch && null != this._gaugeTime)
		{
			this.ClearTimerText();
			this.SetLabel(LocalizationManager.Translate(this._labelStarting, null, new object[0]));
			if (null != this._closeButton)
			{
				this._closeButton.gameObject.SetActive(false);
			}
			this._waitTimer = new Timer(TimeRemaining, false);
			this._gaugeTime.m_CountdownStartsAt = 10f;
			this._gaugeTime.SetTimer(this._waitTimer);
			this._gaugeTime.RefreshValueFromTimer();
			if (null != this._textTime)
			{
				this._textTime.Color = Color.red;
			}
		}
	}
}
