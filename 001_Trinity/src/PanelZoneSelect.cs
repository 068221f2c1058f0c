/*
 * Shows the title of the voted zone in m_PickedZone, updating on each "ZoneVoted" message and, on
 * enable, from the last stored vote, which starts at -1.
 */
using UnityEngine;
using QuavaVo.Localization;

public class PanelZoneSelect : MonoBehaviour
{
	public SpriteText m_PickedZone;
	
	protected int m_VotedZone = -1;

	public void OnEnable()
	{
		m_PickedZone.Text = Utilities.GetZoneTitleByID(m_VotedZone);
		Messenger<int>.AddListener(gameObject, "ZoneVoted", OnZoneVoted);
	}

	public void OnDisable()
	{
		Messenger<int>.RemoveListener(gameObject, "ZoneVoted", OnZoneVoted);
	}
	
	public void OnZoneVoted(ref int votedMap)
	{
		m_VotedZone = votedMap;
		m_PickedZone.Text = Utilities.GetZoneTitleByID(votedMap);
	}
}
