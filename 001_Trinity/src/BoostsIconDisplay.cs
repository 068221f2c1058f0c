/*
 * Shows the thumbnail of the boost chosen for one slot. When a selection array arrives for the
 * local player, it reads the entry at m_BoostIndex and skips repeats. It then asks any listener
 * for that boost's info and loads its thumbnail into m_WebImage. SetBoostsSelection records this
 * slot as current and opens the boost selection menu.
 */
using UnityEngine;
using QuavaVo.Localization;

public class BoostsIconDisplay : MonoBehaviour
{
    public int m_BoostIndex = 0;
    public WebUIImage m_WebImage;
    /// <summary>
    /// Last boost value shown for this slot. -1 means none, so the first real selection always
    /// triggers a load.
    /// </summary>
    protected int lastSelection = -1;

#region Event Handlers
    void OnEnable()
    {
        Messenger<int[], bool>.AddListener(gameObject, MsgKeys.SetBoostsSelection, OnSetBoostsSelection);
    }

    void OnDisable()
    {
        Messenger<int[], bool>.RemoveListener(gameObject, MsgKeys.SetBoostsSelection, OnSetBoostsSelection);
    }

    protected void OnSetBoostsSelection(ref int[] boosts, ref bool isLocalPlayer)
    {
        if (isLocalPlayer)
        {
            // A too-short array resets the value to -1 and leaves the image as it was. Example:
            // m_BoostIndex 1 with boosts {4, 7} gives selection 7.
            if (boosts.Length > m_BoostIndex)
            {
                int selection = boosts[m_BoostIndex];
                if (selection == lastSelection)
                {
                    return;
                }
                lastSelection = selection;
            }
            else
            {
                lastSelection = -1;
            }

            if (lastSelection != -1)
            {
                BoostListUI.SBoostInfo slotInfo = null;
                Messenger<int, BoostListUI.SBoostInfo>.BroadcastToAllListeners("GetBoostInfoFromIndex", ref lastSelection, ref slotInfo);
                if (slotInfo != null && null != m_WebImage)
                {
                    m_WebImage.LoadImage(slotInfo.option.ThumbnailUrl);
                }
            }
        }
    }

    void SetBoostsSelection()
    {
        PanelBoostThumbnail.SetCurrentSlot(m_BoostIndex);
        MainMenuManager.Menu boostSelect = MainMenuManager.Menu.BoostSelect;
        Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref boostSelect);
    }
#endregion Event Handlers
}
