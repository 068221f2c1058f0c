/*
 * Shows a match summary when a "DisplayMatchDetails" broadcast arrives with a match ID. It closes
 * any details already shown and requests the match through "EndAPI:LoadDragonMatch" with a
 * callback. When the reply is for the latest requested ID, it fills both team rows and the match
 * text fields, then brings the panel in. m_PanelActive tracks whether the panel is shown, so
 * BringIn and Dismiss each run once per showing.
 */
using System;
using QuavaVoAPIModels;
using UnityEngine;

public class PanelMatchDetails : PanelUtility
{
	public PlayerMatchDetailThumbnail[] m_Team0Players = new PlayerMatchDetailThumbnail[5];

	public PlayerMatchDetailThumbnail[] m_Team1Players = new PlayerMatchDetailThumbnail[5];

	public SpriteText m_TextMatchID;

	public SpriteText m_TextMatchWinner;

	public SpriteText m_TextMatchEndTime;

	public SpriteText m_TextMatchDuration;

	public UIButton m_ButtonClose;

	public string m_Team0MatchWinnerText;

	public string m_Team1MatchWinnerText;

	protected bool m_PanelActive;

	protected long m_CurrentMatchID = -1L;

	public override void Awake()
	{
		base.Awake();
		if (null != m_ButtonClose)
		{
			m_ButtonClose.scriptWithMethodToInvoke = this;
			m_ButtonClose.methodToInvoke = "Close";
		}
	}

	public override void OnEnable()
	{
		base.OnEnable();
		Messenger<long>.AddListener(base.gameObject, "DisplayMatchDetails", OnDisplayMatchDetails);
	}

	public override void OnDisable()
	{
		base.OnDisable();
		Messenger<long>.RemoveListener(base.gameObject, "DisplayMatchDetails", OnDisplayMatchDetails);
	}

	private void OnDisplayMatchDetails(ref long matchID)
	{
		Close();
		m_CurrentMatchID = matchID;
		// A negative ID only closes the panel; m_CurrentMatchID then matches no reply.
		if (matchID >= 0)
		{
			QuavaVoAPIModels.ResponseDelegate message = OnLoadDragonMatchComplete;
			Messenger<long, QuavaVoAPIModels.ResponseDelegate>.BroadcastToAllListeners("EndAPI:LoadDragonMatch", ref matchID, ref message);
		}
	}

	private void OnLoadDragonMatchComplete(object response)
	{
		MatchResponse matchResponse = response as MatchResponse;
		// Replies to an earlier request are dropped, because only the last requested ID is kept.
		if (matchResponse.Match.MatchID != m_CurrentMatchID)
		{
			return;
		}
		FillInDetails(matchResponse);
		if (!m_PanelActive)
		{
			BringIn();
			m_PanelActive = true;
		}
	}

	private void FillInDetails(MatchResponse match)
	{
		FillInTeamDetails(m_Team0Players, match.Team0);
		FillInTeamDetails(m_Team1Players, match.Team1);
		if (null != m_TextMatchID)
		{
			m_TextMatchID.Text = "Match " + match.Match.MatchID;
		}
		if (null != m_TextMatchWinner)
		{
			// Any WinningTeam value other than 0 or 1 shows "Draw".
			if (match.Match.WinningTeam == 0)
			{
				m_TextMatchWinner.Text = m_Team0MatchWinnerText;
			}
			else if (match.Match.WinningTeam == 1)
			{
				m_TextMatchWinner.Text = m_Team1MatchWinnerText;
			}
			else
			{
				m_TextMatchWinner.Text = "Draw";
			}
		}
		if (null != m_TextMatchEndTime)
		{
			// Month/day/year with a 12-hour clock and an AM/PM suffix.
			m_TextMatchEndTime.Text = match.Match.TimeEnded.ToString("MM/dd/yyyy hh:mm:sstt");
		}
		if (null != m_TextMatchDuration)
		{
			// Only the minutes and seconds parts are shown, so hours drop out; for example 3725
			// seconds shows "02:05".
			TimeSpan timeSpan = TimeSpan.FromSeconds(match.Match.MatchLength);
			m_TextMatchDuration.Text = timeSpan.Minutes.ToString("D2") + ":" + timeSpan.Seconds.ToString("D2");
		}
	}

	private void FillInTeamDetails(PlayerMatchDetailThumbnail[] players, MatchPlayer[] matchPlayers)
	{
		if (players == null || matchPlayers == null)
		{
			return;
		}
		for (int i = 0; i < players.Length; i++)
		{
			// Slots beyond the team's player count receive null; every slot in the array must be
			// assigned.
			players[i].SetFromMatchPlayer((i < matchPlayers.Length) ? matchPlayers[i] : null);
		}
	}

	private void Close()
	{
		if (m_PanelActive)
		{
			Dismiss();
			m_PanelActive = false;
		}
	}
}
