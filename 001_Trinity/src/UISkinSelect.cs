/*
 * Drives one skin button in a ship skin picker. RefreshControls asks listeners for the ship's info
 * and the skin's option. It disables and hides the button when no ship is set, the ship is coming
 * soon, the skin entry is missing, or the option is not visible. Otherwise it enables the button
 * and sets its owned state, colour and lock image. It reruns on Start, on a ship index change and
 * on user-info messages. SelectSkin opens a purchase request for an unowned skin or broadcasts the
 * selection for an owned one.
 */
using UnityEngine;

public class UISkinSelect : MonoBehaviour
{
    #region Editor settings
    
    public int m_SkinIndex = 0;
    public bool m_ShipIsComingSoon = false;
    public PackedSprite m_LockImage = null;

    #endregion

    public int m_ShipIndex = -1;

    protected UIButton m_ButtonComponent = null;

    protected int m_SkinOptionID = -1;
    protected bool m_IsOwned = false;

    protected bool m_ThisButtonEnabled = false;
    protected GameObject m_ThumbnailPrefab = null;

    #region MonoBehaviour Messages

    private void Awake()
    {
        m_ButtonComponent = gameObject.GetComponent<UIButton>();
    }

    void Start()
    {
        RefreshControls();
    }

    void OnEnable()
    {
        Messenger.AddListener(gameObject, "EndAPI:UserInfoRefreshed", OnLoadUserOptions);
        Messenger.AddListener(gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserOptions);
    }

    void OnDisable()
    {
        Messenger.RemoveListener(gameObject, "EndAPI:UserInfoRefreshed", OnLoadUserOptions);
        Messenger.RemoveListener(gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserOptions);
    }

    #endregion

    #region public functions
    public void SelectSkin()
    {
        // Disabled buttons ignore selection; EnableSkin(false) clears this flag.
        if (false == m_ThisButtonEnabled)
        {
            return;
        }

        if (false == m_IsOwned)
        {
            if (m_SkinOptionID != -1)
            {
                // Passed by ref, so a listener can change the stored option ID.
                Messenger<int>.BroadcastToAllListeners("PurchaseSkinDialog", ref m_SkinOptionID);

                // create thumbnail prefab
                if (null != m_ThumbnailPrefab)
                {
                    GameObject thumbnailGO = Instantiate(m_ThumbnailPrefab) as GameObject;
                    // Copied to a local so a listener cannot alter m_SkinIndex through the ref.
                    int skinIndex = m_SkinIndex;
                    Messenger<int>.Broadcast(thumbnailGO, "SetThumbnailSkin", ref skinIndex);

                    // send message to other objects that need it
                    Messenger<GameObject>.BroadcastToAllListeners("PurchaseSkinDialogExtra", ref thumbnailGO);

                    // some objects in the prefab could be referenced
                    if (null != thumbnailGO)
                    {
                        // The instance is destroyed after listeners run; a listener may have set
                        // the ref to null.
                        DestroyObject(thumbnailGO);
                    }
                }
            }
        }
        else
        {
            // Both the skin and ship indices go by ref to whoever handles the selection.
            Messenger<int, int>.BroadcastToAllListeners("SelectShipSkinByIndex", ref m_SkinIndex, ref m_ShipIndex);
        }
    }

    public void SetShipIndex(int shipIndex)
    {
        // Refreshes only when the index really changes.
        if (m_ShipIndex != shipIndex)
        {
            m_ShipIndex = shipIndex;
            RefreshControls();
        }
    }

    public void RefreshControls()
    {
        // -1 means no ship has been assigned yet.
        if (m_ShipIndex == -1 || m_ShipIsComingSoon)
        {
            EnableSkin(false);
        }
        else
        {
            PlayerShipListUI.SShipInfo shipInfo = null;
            // A listener fills shipInfo; if none answers, it stays null and the skin is disabled
            // below.
            Messenger<int, PlayerShipListUI.SShipInfo>.BroadcastToAllListeners(MsgKeys.GetShipInfoFromIndex, ref m_ShipIndex, ref shipInfo);

            // With Length 3, index 3 is out of range and disabled; an array of 0 or 1 entries
            // disables every skin.
            if (shipInfo == null || shipInfo.skinInfo == null || shipInfo.skinInfo.Length <= 1 || m_SkinIndex >= shipInfo.skinInfo.Length || shipInfo.skinInfo[m_SkinIndex] == null) //Zero length and skin index zero, are globals and has no info
            {
                EnableSkin(false);
            }
            else
            {
                m_SkinOptionID = shipInfo.skinInfo[m_SkinIndex].optionID;

                // get optionInfo
                QuavaVoAPIModels.Option optionInfo = null;
                Messenger<int, QuavaVoAPIModels.Option>.BroadcastToAllListeners("EndAPI:GetOption", ref m_SkinOptionID, ref optionInfo);

                // hide visible
                if (m_SkinOptionID != -1)
                {
                    if (optionInfo == null || !optionInfo.Visible)
                    { 
                        EnableSkin(false);
                        return; 
                    }                
                }

                // update and display
                // A skin is its ship's child option: the user's values of it are kept under the ship's.
                m_IsOwned = (null == optionInfo || optionInfo.AutoSet || QuavaVoAPIUtilities.HasAnyTier(optionInfo.GetSiblingValues(optionInfo.OptionID)));

                EnableSkin(true);
                // The button colour comes from the ship's skin entry, not from the option.
                m_ButtonComponent.Color = shipInfo.skinInfo[m_SkinIndex].buttonColor;

                if (null != m_LockImage)
                {
                    // The lock image shows only while the skin is not owned.
                    m_LockImage.Hide(m_IsOwned);
                }
            }            
        }
    }
    #endregion

    #region protected functions
    protected void EnableSkin(bool enable)
    {
        if (enable)
        {
            m_ThisButtonEnabled = true;

            m_ButtonComponent.controlIsEnabled = true;
            // Shows or hides the whole hierarchy of buttons, sprites and text under this object.
            Utilities.HideParentAndChildrenButtonsSpritesAndText(this.gameObject, false);
        }
        else
        {
            // Resets ownership and the option ID so SelectSkin cannot act on stale values.
            m_IsOwned = false;
            m_SkinOptionID = -1;

            m_ThisButtonEnabled = false;

            m_ButtonComponent.controlIsEnabled = false;
            Utilities.HideParentAndChildrenButtonsSpritesAndText(this.gameObject, true);

            m_ThumbnailPrefab = null;
        }        
    }

    protected void OnLoadUserOptions()
    {
        // User data has changed, so ownership and visibility are evaluated again.
        RefreshControls();
    }

    #endregion
}
