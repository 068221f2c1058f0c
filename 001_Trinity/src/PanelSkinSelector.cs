using UnityEngine;
using QuavaVo.Localization;

/// <summary>
/// Lists skins for the local player's selected ship and sends the chosen one's index.
/// </summary>
public class PanelSkinSelector : MonoBehaviour {

	public SkinSelectThumbnail m_SkinThumbnailPrefab;
	public UIScrollList m_SkinScrollList;
	public bool m_ShowLockedSkins;
	protected int m_ShipIndex = -1;

	private void OnEnable() {
		Messenger<int, bool, bool>.AddListener(gameObject, MsgKeys.SetShipSelection, OnSetShipSelection);
		Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
	}

	private void OnDisable() {
		Messenger<int, bool, bool>.RemoveListener(gameObject, MsgKeys.SetShipSelection, OnSetShipSelection);
		Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
	}

	private void Start() {
		
	}

	private void OnSetShipSelection(ref int selection, ref bool isSelecting, ref bool isLocalPlayer) {
		if (isLocalPlayer)
		{
			if (isSelecting)
			{
				if ( null != m_SkinScrollList )
				{
					// The list is emptied before rebuilding so skins from the previous ship don't
					// stay.
					m_SkinScrollList.ClearList(true);
				}
				m_ShipIndex = selection;
				// Both counts start at 1. With locked skins off, the panel shows only when at
				// least one listed skin is unlocked. For example, two visible skins with the
				// ship's own skin owned give unlockedCount 2, so it shows.
				int skinCount = 1;
				int unlockedCount = 1;
				QuavaVoAPIModels.Option option = null;
				PlayerShipListUI.SShipInfo info = null;
				Messenger<int, PlayerShipListUI.SShipInfo>.BroadcastToAllListeners(MsgKeys.GetShipInfoFromIndex, ref selection, ref info);
				if (info != null && info.skinInfo != null)
				{
					foreach (PlayerShipListUI.SSkinInfo skin in info.skinInfo)
					{
						if (QuavaVoAPIUtilities.GetOption(skin.optionID, out option, Locale.xx))
						{
							//If this ship's skin is avaliable to view...
							if (option.Visible || GlobalSettings.IsDev)
							{
								//Unlocked if it is the ship's own skin, the player owns it, or this is a dev build
								bool unlocked = ((skin.optionID == info.optionID)||(QuavaVoAPIUtilities.GetHasOption(skin.optionID)) || GlobalSettings.IsDev);
								//This player has the item: add 1 to unlockedCount
								if (unlocked)
								{
									unlockedCount++;	
								}
								//This player has the item, or does not have the item, that said the item doesn't have the option "hideUnlessOwned" in its data. Add 1 to the skinCount
								if (unlocked || !(option.HasExtra("hideUnlessOwned")))
								{
									skinCount++;
								}
							}
						}
					}
				}	

				//Nothing to show in the selection screen, start hiding.
				if ((!m_ShowLockedSkins && unlockedCount <= 1) || skinCount <= 1)
				{
					HideAll(true);
				}
				else if (null != m_SkinThumbnailPrefab && null != m_SkinScrollList)
				{
					HideAll(false);
					// Uses the same visibility and unlock rules as the counting pass. Locked skins
					// with hideUnlessOwned never get a thumbnail.
					foreach (PlayerShipListUI.SSkinInfo skin in info.skinInfo)
					{
						if (QuavaVoAPIUtilities.GetOption(skin.optionID, out option, Locale.xx))
						{
							//If this ship's skin is avaliable to view...
							if (option.Visible || GlobalSettings.IsDev)
							{
								//Unlocked if it is the ship's own skin, the player owns it, or this is a dev build
								bool unlocked = ((skin.optionID == info.optionID)||(QuavaVoAPIUtilities.GetHasOption(skin.optionID)) || GlobalSettings.IsDev);
								//IF the user is viewing locked ships, or the user owns the item...
								if((m_ShowLockedSkins && !(option.HasExtra("hideUnlessOwned")))||unlocked)
								{
									//... spawn it...
									IUIListObject listObject = this.m_SkinScrollList.CreateItem(m_SkinThumbnailPrefab.gameObject);

									SkinSelectThumbnail thumbnail = listObject.gameObject.GetComponent<SkinSelectThumbnail>();


									thumbnail.SetFromOption(option);
									thumbnail.SetButtonPressCallback(OnSkinSelected);

									//...and if the current ship's skin option ID matches this item's option id...
									if (option.OptionID == info.optionID)
									{
										//...set it as selected.
										thumbnail.SetSelected();
									}
								}
							}
						}
					}
					Utilities.ScanChildrenUpward(m_SkinScrollList.transform);
				}
			}
			else
			{
				// Clearing the index makes OnSkinSelected ignore presses after deselection.
				m_ShipIndex = -1;
				HideAll(true);
			}
		}
	}

	private void OnJoinedLobbyRoom(ref bool joined) {
		HideAll(true);
	}

	/// <summary>
	/// Matches by option ID and sends the position in skinInfo, not the ID. The first match wins.
	/// </summary>
	private void OnSkinSelected(QuavaVoAPIModels.Option option) {
		if (m_ShipIndex < 0) { return; }
		PlayerShipListUI.SShipInfo info = null;
		Messenger<int, PlayerShipListUI.SShipInfo>.BroadcastToAllListeners(MsgKeys.GetShipInfoFromIndex, ref m_ShipIndex, ref info);
		if (info != null && info.skinInfo != null)
		{
			for (int i = 0; i < info.skinInfo.Length; i++)
			{
				if(info.skinInfo[i] != null && (info.skinInfo[i].optionID == option.OptionID))
				{
					int ind = i;
					Messenger<int>.BroadcastToAllListeners("SetLobbyShipSkin", ref ind);
					break;
				}
			}
		}
	}

	private void HideAll(bool hide) {
		// The list is cleared only while active in the hierarchy. Children are switched either
		// way.
		if (hide && null != m_SkinScrollList && m_SkinScrollList.gameObject.activeInHierarchy)
		{
			m_SkinScrollList.ClearList(true);
			Utilities.ScanChildrenUpward(m_SkinScrollList.transform);
		}
		for (int i = 0; i < this.transform.childCount; i++)
		{
			this.transform.GetChild(i).gameObject.SetActive(!hide);
		}
	}
}
