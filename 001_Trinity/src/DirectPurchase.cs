/*
 * Pressing broadcasts a "PurchaseDialog" request for m_OptionID, always with the IGC currency.
 */
using UnityEngine;

public class DirectPurchase : MonoBehaviour
{
    public int m_OptionID;

    public void OnPress()
    {
        PurchaseDialogListener.Currency currency = PurchaseDialogListener.Currency.IGC;

        Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref m_OptionID, ref currency);
    }
}
