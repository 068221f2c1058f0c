/*
 * Keeps a text field showing the full name of the user's selected ship, reading the ship index
 * once on start and again on every SetUserShipType message, then looking up the ship prefab by
 * that index.
 */
using UnityEngine;

public class UpdateShipName : MonoBehaviour
{
    private void Start()
    {
        int userShipType = 0;
        // If no listener answers, the index stays 0, so the first ship is shown.
        Messenger<int>.BroadcastToAllListeners("GetUserShipType", ref userShipType);

        OnSetUserShipType(ref userShipType);
    }

    private void OnEnable()
    {
        Messenger<int>.AddListener(this.gameObject, MsgKeys.SetUserShipType, OnSetUserShipType);
    }
    
    private void OnDisable()
    {
        Messenger<int>.RemoveListener(this.gameObject, MsgKeys.SetUserShipType, OnSetUserShipType);
    }
    
    private void OnSetUserShipType(ref int ShipType)
    {
        Ship shipPrefab = null;
        Messenger<int, Ship>.BroadcastToAllListeners(MsgKeys.GetShipFromIndex, ref ShipType, ref shipPrefab);
        
        if(null == shipPrefab)
        {
            Debug.LogError("Couldn't get a ship prefab - missing a Prefab_ShipList in scene?");
            return;
        }
        
        UITextField textField = GetComponent<UITextField>();
        if(null != textField)
        {
            textField.Text = shipPrefab.shipFullName;
        }
	}
}
