/*
 * Fetches leaderboard data through a message and fills a scroll list with one entry per leader,
 * sorted by rank. When the panel is brought in, a refresh coroutine starts unless the last refresh
 * began less than m_RefreshMinutes ago. The coroutine waits for the API URL, then broadcasts a
 * load request that carries a callback. The callback restarts the fill coroutine by name, so a
 * later response stops an earlier fill partway through. The fill clears the list, waits one frame,
 * then adds one entry per frame.
 */
using UnityEngine;
using System.Collections;

public class PanelStatsLeaderboard : PanelUtility
{
	public LeaderboardEntry m_ListEntryPrefab;
	public UIScrollList		m_ScrollList;

	/// <summary>
	/// Real time in seconds since startup when the last refresh began. Zero means no refresh has
	/// happened yet, which forces the first bring-in to load.
	/// </summary>
	private float			m_LastRefresh;
	public int m_RefreshMinutes = 15;


	//-------------------------------------------------
	public PanelStatsLeaderboard()
	{
	}

	//-------------------------------------------------
	public override void Start()
	{
		base.Start();

		if (m_ScrollList != null)
		{
			m_ScrollList.ClearList(true);
			m_ScrollList.prefabItems = new PrefabListItem[0]; // don't show a bunch of placeholder list items when bringing in the scene in the editor
		}
	}

	//-------------------------------------------------
	public override void OnBringInStart(EZTransition EZTFinished)
	{
		base.OnBringInStart(EZTFinished);

		// Elapsed minutes since the last refresh. For example, with m_RefreshMinutes at 15,
		// reopening after 600 seconds gives 10 minutes and skips the request, while reopening
		// after 960 seconds gives 16 and refreshes.
		if (m_LastRefresh > 0 && (Time.realtimeSinceStartup - m_LastRefresh)/60 < m_RefreshMinutes)
				return;

		StartCoroutine(RefreshLeaderboard());
	}

	//-------------------------------------------------
	private IEnumerator RefreshLeaderboard()
	{
		// Set before the wait for the URL, so the cooldown counts from the request attempt rather
		// than from the response.
		m_LastRefresh = Time.realtimeSinceStartup;
		// The leaderboard request is not sent until QuavaVoAPI.m_Url is set; this checks once per
		// frame.
		while (QuavaVoAPI.m_Url == null)
			yield return null;

		QuavaVoAPIModels.ResponseDelegate OnLoad = OnLoadDragonLeaderboard;

		Messenger<QuavaVoAPIModels.ResponseDelegate>.BroadcastToAllListeners("EndAPI:LoadDragonLeaderboard", ref OnLoad);
	}

	//-------------------------------------------------
	private void OnLoadDragonLeaderboard(object objResponse)
	{
		QuavaVoAPIModels.LeaderboardResponse response = objResponse as QuavaVoAPIModels.LeaderboardResponse;

		if (!response.success)
			return;

		// The coroutine is started and stopped by name so that a fill still running from an
		// earlier response can be stopped before the list is rebuilt.
		StopCoroutine("FillInLeaderboard");

		StartCoroutine("FillInLeaderboard", response.Leaders);
	}

	//-------------------------------------------------
	private IEnumerator FillInLeaderboard(QuavaVoAPIModels.Leader[] leaders)
	{
		if (m_ListEntryPrefab != null && m_ScrollList != null)
		{
			m_ScrollList.ClearList(true);

			ArrayList sortedEntries = new ArrayList(leaders);
			// Sorting a copy leaves the response array in its received order.
			sortedEntries.Sort(new LeaderboardEntrySortComparer());

			// Wait for list items which are destroyed to actually removed from the scroll list
			yield return null; 

			for (int i = 0; i < sortedEntries.Count; i++)
			{
				IUIListObject listObj = m_ScrollList.CreateItem(m_ListEntryPrefab.gameObject);
				LeaderboardEntry entry = listObj.gameObject.GetComponent<LeaderboardEntry>();
				entry.SetFromLeader((QuavaVoAPIModels.Leader)sortedEntries[i]);

				// Creating one item per frame spreads the instantiation cost over several frames.
				yield return null;
			}

			Utilities.ScanChildrenUpward(m_ScrollList.transform);
		}
	}
}

/// <summary>
/// Orders leaders by ascending Rank and treats equal ranks as equal. ArrayList.Sort is not stable,
/// so the relative order of tied leaders is unspecified.
/// </summary>
public class LeaderboardEntrySortComparer : IComparer
{
	public int Compare(object x, object y)
	{
		QuavaVoAPIModels.Leader l1 = (QuavaVoAPIModels.Leader)x;
		QuavaVoAPIModels.Leader l2 = (QuavaVoAPIModels.Leader)y;
		if (l1.Rank < l2.Rank)
		{
			return -1;
		}
		else if (l2.Rank < l1.Rank)
		{
			return 1;
		}
		return 0;
	}
}
