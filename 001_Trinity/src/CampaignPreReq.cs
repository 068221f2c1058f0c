/*
 * Serializable prerequisite that pairs an option ID with a minimum progress value.
 */
using UnityEngine;

[System.Serializable]
public class CampaignPreReq{
	public int m_OptionID;
	public float m_MinProgress;
}
