using UnityEngine;
using System.Collections.Generic;
using QuavaVoAPIModels;
using QuavaVo.Localization;

public class VignetteDragon : MonoBehaviour 
{
	public GameObject m_PrefabToSpawn;
    public enum WhichAnimation { FLYING, IDLE, REVERSE };
    public WhichAnimation m_PlayAnimation=WhichAnimation.FLYING;
	public bool m_SelectRandomSkin = true;
	public float m_ChanceToApplySkin = 0.5f;
	public VignetteDragonSelector m_Selector;
	protected GameObject m_SpawnedObject;
	protected UsesAssetBundle m_PrefabAssetBundle;

	// Use this for initialization
	void Start () 
	{
		SpawnVignette();
	}

	void SpawnVignette()
	{
		//Work out what to spawn. 
		//It should either be the current object, or a chosen object.  
		if(null == m_Selector 
		   || m_Selector.m_UseOptions) //We need to wait until the options are ready
		{
			Dictionary<int, Option> allOptions = null;

			// Without a selector, or when it uses options, spawning waits until the option list is
			// non-empty. Invoke with zero delay rechecks next frame.
			Messenger<Dictionary<int,Option>>.BroadcastToAllListeners("EndAPI:GetAllOptions", ref allOptions);

			if(null == allOptions || allOptions.Count == 0) //No options yet so try again
			{
				Invoke("SpawnVignette", 0); //this will run next frame, so less chance of lagging the game which causes issues
				return;
			}
		}

		if(null != m_Selector)
		{
			// A prefab from the selector replaces the inspector prefab; a null result keeps the
			// inspector one.
			GameObject shipByOption = m_Selector.GetPrefab();

			if(null != shipByOption) 
			{
				m_PrefabToSpawn = shipByOption;
			}
		}

		// Nothing to spawn, so stop here with no retry.
		if(null == m_PrefabToSpawn) 
		{
			return; 
		}

		//Check for asset bundle
		m_PrefabAssetBundle = m_PrefabToSpawn.GetComponent<UsesAssetBundle>();
		Invoke ("DoActualSpawn", 0);

	}

    //wait for user authentication
    void DoActualSpawn()
    {
        // A prefab with broken asset bundle references is held back until the user is loaded,
        // rechecked every frame.
        if (m_PrefabAssetBundle != null && m_PrefabAssetBundle._referencesBroken)
        {
            bool userLoaded = false;
		    Messenger<bool>.BroadcastToAllListeners("EndAPI:IsUserLoaded", ref userLoaded);
            if (userLoaded == false)
            {
                Invoke("DoActualSpawn", 0);
                return; //wait for next frame
            }
        }

		m_SpawnedObject = Instantiate(m_PrefabToSpawn, transform.position, transform.rotation) as GameObject;

		//Store the prefab name for later
		PrefabPointer.SetPrefab(m_SpawnedObject,m_PrefabToSpawn);

		//Destroy all the gameplay components
		PanelPlayerPreview.DestroyShipGameplayComponents(m_SpawnedObject);

		m_SpawnedObject.transform.parent = transform;

        if (m_PlayAnimation == WhichAnimation.FLYING)
        {
            m_SpawnedObject.BroadcastMessage("OnMovementSpeedNormal", SendMessageOptions.DontRequireReceiver);
        }
        else if (m_PlayAnimation == WhichAnimation.REVERSE)
        {
            m_SpawnedObject.BroadcastMessage("OnMovementSpeedReverse", SendMessageOptions.DontRequireReceiver);
        }
        else
        {
            m_SpawnedObject.BroadcastMessage("OnMovementSpeedIdle", SendMessageOptions.DontRequireReceiver);
        }

		//Scale the gameobject to be visible
		Ship spawnedShip = m_SpawnedObject.GetComponent<Ship>();
		if(null != spawnedShip)
		{
			// uiScale multiplies the prefab's own scale. uiOffset replaces the position relative
			// to this transform, so it must come after parenting.
			m_SpawnedObject.transform.localScale = (m_SpawnedObject.transform.localScale * spawnedShip.uiScale);
			m_SpawnedObject.transform.localPosition = spawnedShip.uiOffset;
		}

		//Get all the skins for it
		//Select a skin based on the skin option id in the SkinList
		SkinList skins = m_SpawnedObject.GetComponent<SkinList>();
		if(null != skins)
		{
            int idToApply = -1;
            List<int> indices = new List<int>();
            for (int i = 0; i < skins.m_Skins.Length; i++)
            {
                // A null skin or one with option ID zero or below can't be picked at random or be
                // the user's skin.
                if (skins.m_Skins[i] == null || skins.m_Skins[i].m_OptionID <= 0) { continue; } //not active when no item

                //get index of the current ship skin
                if (skins.m_Skins[i].m_OptionID == skins.m_ShipOptionID)
                {
                    // If several skins share the ship's option ID, the last one wins.
                    idToApply = i;
                }

                //prevent unavailable skins from being selected
                if (null != m_Selector && m_Selector.m_UseOptions)
                {
                    Option o;
                    // A missing or hidden option only removes the skin from random picks; it can
                    // still be applied as the user's skin above.
                    if (!QuavaVoAPIUtilities.GetOption(skins.m_Skins[i].m_OptionID, out o, Locale.xx)
                        || !o.Visible)
                    {
                        continue;
                    }
                }
                
                indices.Add(i);

            }

			// The random skin is applied on about m_ChanceToApplySkin of spawns (0.5 is about
			// half). Otherwise the user's skin is applied, if one was found.
			if(Random.value < m_ChanceToApplySkin && indices.Count > 0 && m_SelectRandomSkin)
			{
                int randomIdx = indices[Random.Range(0, indices.Count)];
                // The value sent is an index into m_Skins, not an option ID.
                Messenger<int>.Broadcast(m_SpawnedObject, "SetUserShipSkinType", ref randomIdx);
			}
			else if(idToApply >= 0)
			{
                //Apply users skin!
                Messenger<int>.Broadcast(m_SpawnedObject, "SetUserShipSkinType", ref idToApply);
			}
		}
	}
}
