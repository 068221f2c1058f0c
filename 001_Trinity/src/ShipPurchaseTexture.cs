/*
 * Holds the material that ShipSelectManager shows as the select-screen image for this ship prefab.
 */
using UnityEngine;

public class ShipPurchaseTexture : MonoBehaviour
{
	public Material m_PurchaseTexture;
}
