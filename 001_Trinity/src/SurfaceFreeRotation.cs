/*
 * Fills the ship and weapon thumbnail arrays with display-only previews of the auto-set options of
 * each type. Listeners turn each option ID into an index.
 */
using UnityEngine;

public class SurfaceFreeRotation : MonoBehaviour
{
	public PanelShipThumbnail[] m_Dragons;
	public PanelShipThumbnail[] m_Weapons;
	
	public void Start()
	{
		PopulateThumbnails(m_Dragons, "ship");
		PopulateThumbnails(m_Weapons, "weapon");
	}
	
	private void PopulateThumbnails(PanelShipThumbnail[] thumbnails, string type)
	{
		QuavaVoAPIModels.Option[] dragonOptions = QuavaVoAPIUtilities.GetOptionsByType(type);
		
		int count = 0;
		// Cycles through the auto-set options until every thumbnail is filled, so 3 thumbnails and
		// 2 options A and B show A, B, A. With none auto-set, count stays 0 and the loop stops.
		while (count < thumbnails.Length)
		{
			foreach (QuavaVoAPIModels.Option option in dragonOptions)
			{
				if (option.AutoSet)
				{
					PanelShipThumbnail thumbnail = thumbnails[count];
					int index = -1;
					
					if ("ship" == type)
					{
						Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIndexFromID, ref option.OptionID, ref index);
					}
					else if ("weapon" == type)
					{
						Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetWeaponIndexFromID, ref option.OptionID, ref index);
					}
		
					thumbnail.ChangeShipType(index);
					thumbnail.SetForDisplayOnly(true);
	
					count++;
					if (count == thumbnails.Length)
					{
						break;
					}
				}
			}
			if (count == 0)
			{
				break;
			}
		}
	}
}
