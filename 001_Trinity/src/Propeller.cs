/*
 * Connects match events to the Propeller tournament SDK through one shared static listener.
 * "EnableTournaments" launches the SDK and "FinishMatch" relaunches it with the match result;
 * "StartMatch" is received but does nothing. PropellerListener keeps the tournament and match IDs
 * the SDK hands back when it completes with a match.
 */
using UnityEngine;
using System.Collections.Generic;

public class Propeller : MonoBehaviour {

    /// <summary>
    /// Shared by all instances and replaced by each Start, so the last started instance's listener
    /// is used.
    /// </summary>
    static PropellerListener m_listener;

    void Start()
    {
        m_listener = new PropellerListener();
    }

    public void OnEnable()
    {
        Messenger.AddListener(gameObject, "EnableTournaments", OnEnableTournaments);
        Messenger.AddListener(gameObject, "StartMatch", OnStartMatch);
        Messenger<long, int>.AddListener(gameObject, "FinishMatch", OnFinishMatch);
    }

    public void OnDisable()
    {
        Messenger.RemoveListener(gameObject, "EnableTournaments", OnEnableTournaments);
        Messenger.RemoveListener(gameObject, "StartMatch", OnStartMatch);
        Messenger<long, int>.RemoveListener(gameObject, "FinishMatch", OnFinishMatch);
    }

	void OnEnableTournaments()
	{
        // Before Start has run the listener is null and the launch is skipped.
        if(m_listener != null)
        {
            PropellerSDK.Launch(m_listener);
        }
	}

    void OnStartMatch()
    {
    }

    void OnFinishMatch(ref long MatchID, ref int Score)
    {
        if(m_listener != null)
        {
			// Tournament ID is always sent as "0".
			int tournamentID = 0;

			string tournamentIDString = tournamentID.ToString();
			string matchIdString = MatchID.ToString();
			string scoreString = Score.ToString();

			// Every value is sent as a string, e.g. MatchID 42 and Score 1500 give tournamentID
			// "0", matchID "42", score "1500".
			Dictionary<string, object> matchData = new Dictionary<string, object>();
			matchData.Add("tournamentID", tournamentIDString);
			matchData.Add("matchID", matchIdString);
			matchData.Add("score", scoreString);
			
			PropellerSDK.LaunchWithMatchResult(matchData, m_listener);
        }        
    }
}

public class PropellerListener : PropellerSDKListener
{
    /// <summary>
    /// Both IDs start empty and change only when the SDK completes with a match.
    /// </summary>
    private string m_tournamentID;
    private string m_matchID;

    public PropellerListener():base()
    {
        m_tournamentID = "";
        m_matchID = "";
    }

    public string GetTournamentID()
    {
        return m_tournamentID;
    }

     public string GetMatchID()
    {
        return m_matchID;
    }

    public override void SdkCompletedWithMatch(Dictionary<string, string> matchData)
    {
        // Indexer access throws if the SDK omits either key.
        string returnedTournamentID = matchData["tournamentID"];
        string returnedMatchId = matchData["matchID"];

        m_tournamentID = returnedTournamentID;
        m_matchID = returnedMatchId;
    }

    /// <summary>
    /// Exit and failure leave the stored IDs unchanged.
    /// </summary>
    public override void SdkCompletedWithExit()
    {
    }

    public override void SdkFailed(string reason)
    {
    }
}
