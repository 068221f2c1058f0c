/*
 * Serializable scenario entry holding its texts, summary image, scene name, lock flag and its own
 * prerequisites.
 */
using UnityEngine;

[System.Serializable]
public class CampaignStep {
	public int m_OptionID;
	public string m_Scenario;
	public string m_BriefingText;
	public string m_SummaryText;
	public GameObject m_SummaryImagePrefab;
	public string m_ScenarioScene;
	public bool m_Locked;
	public CampaignPreReq[] m_ScenarioPrereqs;
}
