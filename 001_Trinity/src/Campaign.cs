/*
 * Serializable data for one campaign: its IDs, display text and image, ordered scenario steps and
 * unlock prerequisites.
 */
using UnityEngine;

[System.Serializable]
public class Campaign {
	public int m_OptionID;
	public int m_ParentID;
	public string m_Name;
	public GameObject m_SummaryImagePrefab;
	public CampaignType m_Type;
	public string m_SummaryText;
	public string m_BriefingText;
	
	//Array of sets of scenarios
	public CampaignStep[] m_CampaignSteps;
	public CampaignPreReq[] m_PreReqs;
}
