/*
 * Fills a scroll list once with one row per zone option, sorted by option ID. It tries on Start
 * and again whenever options finish loading; zones are asked for by broadcast, so the list stays
 * empty until some listener fills them in. After adding the rows it broadcasts
 * UpdateMapPrefsItems.
 */
using UnityEngine;
using System.Collections;

public class MapVoteScrollList : MonoBehaviour
{
	public MapVoteItemContainer m_MapVoteContainerPrefab;
	public UIScrollList m_MapVoteScrollList;
	protected bool m_ListPopulated;
	
	// Use this for initialization
	void Start ()
	{
		PopulateMaps();
	}
	
	public void OnEnable()
	{
		Messenger.AddListener(gameObject, "EndAPI:LoadOptionsComplete", OnLoadOptionsComplete);
	}

	public void OnDisable()
	{
		Messenger.RemoveListener(gameObject, "EndAPI:LoadOptionsComplete", OnLoadOptionsComplete);
	}
	
	void OnLoadOptionsComplete()
	{
		PopulateMaps();
	}
	
	void PopulateMaps()
	{
		// Later options-load messages after a success are ignored, so rows are not added twice.
		if (m_ListPopulated)
		{
			return;
		}

		string type = "zone";
		System.Collections.Generic.Dictionary<int,QuavaVoAPIModels.Option> zones = null;
		Messenger<string, System.Collections.Generic.Dictionary<int,QuavaVoAPIModels.Option>>.BroadcastToAllListeners("EndAPI:GetOptionsByType", ref type, ref zones);
		
		if (zones == null)
		{
			return;
		}
		
		// Set before the prefab checks, so missing prefab or list references still stop further
		// attempts.
		m_ListPopulated = true;
		
		if (m_MapVoteContainerPrefab != null && m_MapVoteScrollList != null)
		{
			System.Collections.ArrayList zoneList = new System.Collections.ArrayList();
			
			foreach (QuavaVoAPIModels.Option option in zones.Values)
			{
				// Options carrying a random extra are left out of the list.
				if(!option.HasExtra("random"))
				{
					zoneList.Add(option);
				}
			}

			MapVoteSortComparer comparer = new MapVoteSortComparer();
			zoneList.Sort(comparer);
			
			foreach (QuavaVoAPIModels.Option option in zoneList)
			{
				MapVoteItemContainer mvic = Instantiate(m_MapVoteContainerPrefab) as MapVoteItemContainer;

				mvic.m_MapImage.LoadImage(option.ImageUrl);
				mvic.m_MapTitle.Text = option.Name;
				mvic.m_MapDescription.Text = option.Description;
				mvic.m_DropDownEntry.SetZoneID(option.OptionID);
				
				m_MapVoteScrollList.AddItem(mvic);
			}
			
			Messenger.BroadcastToAllListeners("UpdateMapPrefsItems");
		}
	}
}

/// <summary>
/// Orders zone options by ascending OptionID; both arguments must be Option objects or the casts
/// throw.
/// </summary>
public class MapVoteSortComparer : System.Collections.IComparer
{
    public int Compare(object x, object y)
    {
        QuavaVoAPIModels.Option optionX = (QuavaVoAPIModels.Option) x;
        QuavaVoAPIModels.Option optionY = (QuavaVoAPIModels.Option) y;
        return optionX.OptionID.CompareTo(optionY.OptionID);
    }
}
