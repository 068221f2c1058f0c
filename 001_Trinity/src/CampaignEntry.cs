/*
 * A selectable campaign entry in a list. Tapping its button toggles a highlighted selected state
 * and broadcasts the entry's option ID and lock state. Lock and unlock messages that carry a
 * matching ID show or hide the lock icon.
 */
using UnityEngine;

public class CampaignEntry : MonoBehaviour {
	public GameObject m_TitleText;
	public GameObject m_DetailsText;
	public GameObject m_Icons;
	public GameObject m_SelectionBackground;
	public GameObject m_LockIcon;
	public GameObject m_SelectionButton;
	public int m_OptionID;
	public bool m_Selected;
	public bool m_Locked;

	// Use this for initialization
	void Start () 
	{
	   	// The tap handler is hooked here, so m_SelectionButton must be assigned and must carry a
	   	// UIButton.
	   	UIButton butt = m_SelectionButton.GetComponent<UIButton>();
		butt.AddInputDelegate(OnSelectionButtonPressed);
	}
		
	void OnEnable()
	{
		// These listeners are tied to this GameObject and removed in OnDisable, so a disabled
		// entry ignores lock changes.
		Messenger<int>.AddListener(gameObject, "UnlockCampaign", OnUnlockCampaign);
		Messenger<int>.AddListener(gameObject, "LockCampaign", OnLockCampaign);
	}
	
	void OnDisable()
	{
		Messenger<int>.RemoveListener(gameObject, "UnlockCampaign", OnUnlockCampaign);
		Messenger<int>.RemoveListener(gameObject, "LockCampaign", OnLockCampaign);
	}
	
	//Unlock a campaign
	private void OnUnlockCampaign(ref int campaignID)
	{
		if(campaignID == m_OptionID)
		{
			m_LockIcon.SetActive(false);
			m_Locked = false;
		}
	}
	
	//Lock a campaign
	private void OnLockCampaign(ref int campaignID)
	{
		if(campaignID == m_OptionID)
		{
			m_Locked = true;
			m_LockIcon.SetActive(true);
		}
	}	
				
	private void OnSelectionButtonPressed(ref POINTER_INFO ptr) 
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			// The lock state is sent along with the ID, and selection toggles whether or not the
			// entry is locked.
			if(!m_Selected)
			{
				//Display the data
				Messenger<int,bool>.BroadcastToAllListeners("CampaignEntrySelected", ref m_OptionID, ref m_Locked);
				
				m_Selected = true;
				m_SelectionBackground.SetActive(true);	
			}
			else
			{
				Messenger<int,bool>.BroadcastToAllListeners("CampaignEntryDeSelected", ref m_OptionID, ref m_Locked);
				m_Selected = false;
				m_SelectionBackground.SetActive(false);	
			}
		}
	}

}
