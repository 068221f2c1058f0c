/*
 * Shows or hides the map vote panel in answer to the ShowMapVotePanel message, and remembers a
 * message to broadcast when its OK button is pressed. While enabled it listens for
 * ShowMapVotePanel and SinglePlayerMapSelected; picking a map dismisses the panel without sending
 * the stored message.
 */
using UnityEngine;

public class MapVotePanel : MonoBehaviour
{
	public UIBtnChangePanel m_OKButton;
	public SpriteText m_InstructionsLabel;
	protected UIPanel m_MyPanel;
	protected string m_MessageToSendOnDismiss = string.Empty;
	
	// Use this for initialization
	void Start ()
	{
		m_MyPanel = GetComponent<UIPanel>();
	}
	
	void OnEnable()
	{
		Messenger<bool, string>.AddListener(gameObject, "ShowMapVotePanel", OnShowMapVotePanel);
		Messenger<int>.AddListener(gameObject, "SinglePlayerMapSelected", OnMapSelected);
	}
	
	void OnDisable()
	{
		Messenger<bool,string>.RemoveListener(gameObject, "ShowMapVotePanel", OnShowMapVotePanel);	
		Messenger<int>.RemoveListener(gameObject, "SinglePlayerMapSelected", OnMapSelected);
	}
	
	void OnShowMapVotePanel(ref bool doShow, ref string messageToSend)
	{
		// Start may not have run yet when the first show request arrives, so the panel is looked
		// up here too.
		if (m_MyPanel == null)
		{
			m_MyPanel = GetComponent<UIPanel>();
		}
		
		if (m_MyPanel != null)
		{
			// Stored even on a hide request, so a later OK press broadcasts the last message
			// given.
			m_MessageToSendOnDismiss = messageToSend;
			bool offlineMode = OfflineManager.IsOfflineMode();
			if(doShow)
			{
				if(m_OKButton != null)
				{
					Utilities.HideAllRecursively(m_OKButton.gameObject, offlineMode);
				}				
				
				if(m_InstructionsLabel != null)
				{
					if(offlineMode)
					{
						m_InstructionsLabel.Text = LocalizationManager.Translate("UIMainMenuAssets_MapPrefsInstructionsSingle");
					}
					else
					{
						m_InstructionsLabel.Text = LocalizationManager.Translate("UIMainMenuAssets_MapPrefsInstructionsMulti");
					}
				}
				// Asks the item lists to refresh before the panel appears.
				Messenger.BroadcastToAllListeners("UpdateMapPrefsItems");
			   	m_MyPanel.BringIn();				
			}
			else
			{
				m_MyPanel.Dismiss();
			}
		}
	}
	
	void OnMapSelected(ref int mapSelected)
	{
		if(m_MyPanel != null)
		{
			m_MyPanel.Dismiss();
		}
	}
	
	void OnOKButtonPressed()
	{
		m_MyPanel.Dismiss();
		if(!string.IsNullOrEmpty(m_MessageToSendOnDismiss))
		{
			Messenger.BroadcastToAllListeners(m_MessageToSendOnDismiss);
		}
	}
}
