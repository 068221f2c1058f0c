// NetworkObject's team surrender vote: a majority of the team's connected players for it ends the match as its loss.
using System.Collections.Generic;
using UnityEngine;

public partial class NetworkObject
{
	/// <summary>
	/// -1 means no vote is open; only the server changes it, when a vote starts or ends.
	/// </summary>
	protected int m_ConcedeTeam = -1;
	/// <summary>
	/// Stays -1 unless a vote passes; OnGetFinalConcedeState reads it after the match.
	/// </summary>
	protected int m_ConcededTeam = -1;
	/// <summary>
	/// Keyed by EndAccountID and cleared at each start, so a repeated vote replaces the player's
	/// earlier one.
	/// </summary>
	protected Dictionary<long, bool> m_ConcedeVotes = new Dictionary<long, bool>();

	void OnInitiateConcede()
	{
		if(uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected)
		{
			NetworkManager.RPC(networkView, "RPCConcedeStart", uLink.RPCMode.Server);
		}
	}

	void OnSendConcedeVote(ref bool voteFor)
	{
		if(uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected)
		{
			NetworkManager.RPC(networkView, "RPCConcedeVote", uLink.RPCMode.Server, voteFor);
		}
	}

	void OnGetFinalConcedeState(ref bool conceded, ref int concededTeam)
	{
		conceded = m_ConcededTeam != -1;
		concededTeam = m_ConcededTeam;
	}

	[RPC]
	void RPCConcedeStart(uLink.NetworkMessageInfo info)
	{
		PlayerNode node = GetPlayerNode(info.sender);
		// A second start while a vote is open, or after the game is over, is ignored.
		if(!uLink.Network.isServerOrCellServer || null == node || m_ConcedeTeam != -1 || m_GameMode.m_GameOver)
		{
			return;
		}
		m_ConcedeTeam = node.Metrics.Team;
		m_ConcedeVotes.Clear();
		// The starter counts as a yes vote. The tally runs at once, so a team with one connected
		// human concedes straight away.
		m_ConcedeVotes[node.Metrics.EndAccountID] = true;
		NetworkManager.RPC(networkView, "RPCConcedeStarted", uLink.RPCMode.Others, m_ConcedeTeam);
		TallyConcedeVotes();
	}

	[RPC]
	void RPCConcedeVote(bool voteFor, uLink.NetworkMessageInfo info)
	{
		PlayerNode node = GetPlayerNode(info.sender);
		// Votes from players of the other team, or with no vote open, are dropped.
		if(!uLink.Network.isServerOrCellServer || null == node || m_ConcedeTeam == -1 || node.Metrics.Team != m_ConcedeTeam)
		{
			return;
		}
		m_ConcedeVotes[node.Metrics.EndAccountID] = voteFor;
		TallyConcedeVotes();
	}

	private void TallyConcedeVotes()
	{
		int voters = 0, votesFor = 0, votesAgainst = 0;
		foreach(PlayerNode node in m_PlayerList)
		{
			bool vote;
			// Bots and disconnected players neither count as voters nor have their stored votes
			// counted.
			if(node.Metrics.Team != m_ConcedeTeam || node.m_IsBot || node.IsDisconnected())
			{
				continue;
			}
			++voters;
			if(m_ConcedeVotes.TryGetValue(node.Metrics.EndAccountID, out vote))
			{
				if(vote) ++votesFor; else ++votesAgainst;
			}
		}
		NetworkManager.RPC(networkView, "RPCConcedeStatus", uLink.RPCMode.Others, votesFor, votesAgainst, voters - votesFor - votesAgainst);

		// A strict majority passes, and half or more against ends the vote. With 4 voters, 3 yes
		// passes and 2 no fails, so a tie fails. With 5 voters, 3 either way decides.
		bool passed = votesFor * 2 > voters;
		if(passed || votesAgainst * 2 >= voters)
		{
			int team = m_ConcedeTeam;
			// Cleared before the broadcast, so a failed vote lets the team start a new one.
			m_ConcedeTeam = -1;
			NetworkManager.RPC(networkView, "RPCConcedeEnded", uLink.RPCMode.Others, team, passed);
			if(passed)
			{
				m_ConcededTeam = team;
				// This assumes teams 0 and 1: any team other than 0 makes team 0 the winner.
				int winningTeam = (0 == team) ? 1 : 0;
				Messenger<int>.BroadcastToAllListeners("NotifyWinningTeam", ref winningTeam);
				Messenger.BroadcastToAllListeners("RequestEndMatch");
			}
		}
	}

	private bool IsLocalTeam(int team)
	{
		foreach(PlayerNode node in m_PlayerList)
		{
			if(node.m_IsMe)
			{
				return node.Metrics.Team == team;
			}
		}
		// No local player (as on a server) gives false.
		return false;
	}

	[RPC]
	void RPCConcedeStarted(int team)
	{
		bool isLocalTeam = IsLocalTeam(team);
		Messenger<bool>.BroadcastToAllListeners("ConcedeInitiated", ref isLocalTeam);
	}

	[RPC]
	void RPCConcedeStatus(int votesFor, int votesAgainst, int undecided)
	{
		Messenger<int, int, int>.BroadcastToAllListeners("ConcedeStatus", ref votesFor, ref votesAgainst, ref undecided);
	}

	[RPC]
	void RPCConcedeEnded(int team, bool passed)
	{
		bool isLocalTeam = IsLocalTeam(team);
		Messenger<bool, bool>.BroadcastToAllListeners("ConcedeFinish", ref isLocalTeam, ref passed);
	}
}
