using UnityEngine;
using System.Collections.Generic;
using QuavaVoAPIModels;
using QuavaVo.Localization;

//Helper to call the QuavaVoAPI to select a ship and content from the content lists, to return to the Vignette Dragon
public class VignetteDragonSelector : MonoBehaviour 
{
	public bool m_SelectAtRandom = false;
	public bool m_PreventDuplicates = false;
	public bool m_UseOptions = true;
	public bool m_CheckForLatest = false;
	protected HashSet<GameObject> m_PrefabsUsed = new HashSet<GameObject>();
	protected List<GameObject> m_AvailableObjects = null;

	//Traverses the list of available ships & returns a prefab if successful
    public GameObject GetPrefab()
	{
        // The list is built once and cached. An early null return leaves it unbuilt, so the next
        // call tries again.
        if (null == m_AvailableObjects)
		{
			if (m_UseOptions)
			{		
				Dictionary<int, Option> allShips = null;
                string optType = "ship";

                Messenger<string, Dictionary<int, Option>>.BroadcastToAllListeners("EndAPI:GetOptionsByType", ref optType, ref allShips);

                if (null == allShips)
                {
                    return null;
                }

				// Only visible ship options whose ship can be a vignette are kept, in dictionary
				// enumeration order.
				m_AvailableObjects = new List<GameObject>();

                foreach (Option o in allShips.Values)
                {
                        if (o.Visible){

                            Ship ship = null;

                            Messenger<int, Ship>.BroadcastToAllListeners(MsgKeys.GetShipFromID, ref o.OptionID, ref ship);

                            if (null != ship && ship.canBeVignette)
                            {
                                m_AvailableObjects.Add(ship.gameObject);
                            }
                   }

                }

			}
			else
			{
				int howMany = 0;
				Messenger<int>.BroadcastToAllListeners(MsgKeys.GetShipCount, ref howMany);
                if (howMany == 0) {
                    return null;
                }

				m_AvailableObjects = new List<GameObject>();
				for (int i=0; i<howMany; i++)
				{
					int idx = i;
					Ship ship = null;
					Messenger<int,Ship>.BroadcastToAllListeners(MsgKeys.GetShipFromIndex,ref idx, ref ship);
					if(null != ship && ship.canBeVignette)
					{
						m_AvailableObjects.Add(ship.gameObject);
					}
				}

			}
		}

        // The ship count is stored in PlayerPrefs. With 5 stored and 7 available, 7 is saved and
        // the last ship is returned. With no stored value, or one above the count, the first ship
        // is returned. These returns skip duplicate tracking.
        if (m_CheckForLatest)
        {
            string latestShipKey = "VignetteDragonLatest";
            //check if new ship has been added
            if (PlayerPrefs.HasKey(latestShipKey) && PlayerPrefs.GetInt(latestShipKey) <= m_AvailableObjects.Count)
            {
                //Check for an update
                if (PlayerPrefs.GetInt(latestShipKey) < m_AvailableObjects.Count)
                {
                    //Has been an update
                    PlayerPrefs.SetInt(latestShipKey, m_AvailableObjects.Count);
                    return m_AvailableObjects.Count > 0 ? m_AvailableObjects[m_AvailableObjects.Count - 1] : null;
                }

                //Otherwise, move on to selecting ship
            }
            else
            {
                //First time using latest ship, set value
                PlayerPrefs.SetInt(latestShipKey, m_AvailableObjects.Count);
                return m_AvailableObjects.Count > 0 ? m_AvailableObjects[0] : null;

            }

        }
	
		//test each object in order until cycled through all
		List<int> remainingIndices = new List<int>();
		for (int i=0; i<m_AvailableObjects.Count; i++)
		{
			remainingIndices.Add(i);
		}
		
		while(remainingIndices.Count > 0)
		{
			// Without random selection the first remaining entry always wins. Without duplicate
			// prevention as well, every call returns the same ship.
			int whichIndex = m_SelectAtRandom? Random.Range(0,remainingIndices.Count) : 0;
			int whichID = remainingIndices[whichIndex];
			GameObject go = m_AvailableObjects[whichID];
			
			if(null != go)
			{
				if(!m_PreventDuplicates || !m_PrefabsUsed.Contains(go))
				{
					// Every pick is recorded, even when duplicates are allowed; the set is never
					// cleared here.
					m_PrefabsUsed.Add(go);
					return go;
				}
			}
			
			remainingIndices.RemoveAt(whichIndex); //either used or invalid, so remove from array
		}

		return null; //no valid object
	}
}
