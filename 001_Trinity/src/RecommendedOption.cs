/*
 * Turns a lobby selection into a list of recommended option IDs. A ship or weapon index arrives by
 * message and is turned into an ID by whichever listener answers the lookup. That option's
 * "recommend" extra, a comma-separated list of IDs, is then parsed and broadcast along with the
 * kind of thumbnail to mark: weapons for a chosen ship, ships for a chosen weapon.
 */
using UnityEngine;
using System.Collections.Generic;
using QuavaVo.Localization;

public class RecommendedOption : MonoBehaviour
{
	private void OnEnable()
	{
		Messenger<int>.AddListener(gameObject, "SetLobbyShipType", OnSetLobbyShipType);
		Messenger<int>.AddListener(gameObject, "SetLobbyWeaponType", OnSetLobbyWeaponType);
	}
	
	
	private void OnDisable()
	{
		Messenger<int>.RemoveListener(gameObject, "SetLobbyShipType", OnSetLobbyShipType);
		Messenger<int>.RemoveListener(gameObject, "SetLobbyWeaponType", OnSetLobbyWeaponType);
	}
	
	
	private void OnSetLobbyShipType(ref int optionIndex)
	{
		// Stays -1 unless a lookup listener writes the ID back through the ref argument.
		int shipID = -1;
		Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIDFromIndex, ref optionIndex, ref shipID);
		
		SetLobbyOptionType(shipID, ShipThumbnailContainer.Type.WEAPONS);
	}
	
	
	private void OnSetLobbyWeaponType(ref int optionIndex)
	{
		int weaponID = -1;
		Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetWeaponIDFromIndex, ref optionIndex, ref weaponID);
		
		SetLobbyOptionType(weaponID, ShipThumbnailContainer.Type.SHIPS);
	}

	
	private void SetLobbyOptionType(int optionID, ShipThumbnailContainer.Type type)
	{
		QuavaVoAPIModels.Option option = null;
		// If the option can't be found, nothing is broadcast; if it has no "recommend" extra, an
		// empty list is still broadcast.
		if (QuavaVoAPIUtilities.GetOption(optionID, out option, Locale.xx))
		{
			List<int> recommendedOptionIDs = new List<int>();
			
			string recommendationsExtra = option.GetExtra("recommend");
			
			if (string.IsNullOrEmpty(recommendationsExtra) == false)
			{
				string[] recommendIDs = recommendationsExtra.Split(new char[] { ',' });
				for (int i = 0; i < recommendIDs.Length; i++)
				{	
					int recommendOptionID;
					// Entries that don't parse are skipped, so "3, 7,x" yields 3 and 7, since the
					// space before 7 is accepted.
					if (int.TryParse(recommendIDs[i], out recommendOptionID))
					{	
						recommendedOptionIDs.Add(recommendOptionID);
					}
				}
			}
			
			Messenger<List<int>, ShipThumbnailContainer.Type>.BroadcastToAllListeners(
				"SetOptionForRecommendations", ref recommendedOptionIDs, ref type);
		}
	}
}
