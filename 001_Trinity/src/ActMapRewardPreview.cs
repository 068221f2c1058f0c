/*
 * Shows the ship reward for completing an act in the attached PanelPlayerPreview, at most once per
 * component instance. The act option's "actComplete" extra is parsed as a reward index for
 * PanelActDetails.GetRewards. A default-skinned, base-tier PlayerInfo is then built for the reward
 * ship and broadcast under the preview's identifier. m_CreatedPreview is set only after a
 * successful broadcast, so any early return leaves it false and the next options load event tries
 * again.
 */
using UnityEngine;

[RequireComponent(typeof(PanelPlayerPreview))]
public class ActMapRewardPreview : MonoBehaviour
{
    public int m_ActNumber;

    public bool m_HideIfActComplete = true;

    protected PanelPlayerPreview m_Preview;
    protected bool m_CreatedPreview = false;
    protected bool m_PlayFlyingAnim = true;

    private void Awake()
    {
        m_Preview = GetComponent<PanelPlayerPreview>();
    }

    private void OnEnable()
    {
        // Unlike ActMapDisplay, the listeners here are active only while the component is enabled.
        Messenger.AddListener(gameObject, "EndAPI:LoadUserOptionsComplete", OnLoadUserOptions);
        Messenger.AddListener(gameObject, "EndAPI:LoadOptionsComplete", OnLoadUserOptions);
        Invoke("InitialCalculate", 0.0F);
    }

    private void OnDisable()
    {
        Messenger.RemoveListener(gameObject, "EndAPI:LoadUserOptionsComplete", OnLoadUserOptions);
        Messenger.RemoveListener(gameObject, "EndAPI:LoadOptionsComplete", OnLoadUserOptions);
    }

    private void OnLoadUserOptions()
    {
        CheckForCreatePreview();
    }

    private void InitialCalculate()
    {
        if (!enabled || !gameObject.activeInHierarchy)
            return;
        CheckForCreatePreview();
    }

    private void CheckForCreatePreview()
    {
        // Once a preview has been shown, later load events do not rebuild it.
        if (m_CreatedPreview)
            return;

        QuavaVoAPIModels.Option actOption = QuavaVoAPIUtilities.GetActOption(m_ActNumber);
        if (actOption == null)
            return;

        if (actOption.HasExtra("actComplete"))
        {
            string str = actOption.GetExtra("actComplete");
            // int.Parse throws if the extra is not an integer string.
            int index = int.Parse(str);

            QuavaVoAPIModels.Option ship;
            int xpReward;
            double xpBooster;
            bool rewardsFound = PanelActDetails.GetRewards(index, out ship, out xpReward, out xpBooster);
            if (!rewardsFound)
                return;

            // Returns before setting m_CreatedPreview, so a completed act is re-checked on each
            // later load event without ever showing a preview.
            if (m_HideIfActComplete && QuavaVoAPIUtilities.IsActComplete(m_ActNumber))
                return;

            NetworkLobby_Client.PlayerInfo info = new NetworkLobby_Client.PlayerInfo();
            info.IsLocalPlayer = true;
            // -1 for each selection and 0 for the tier and mastery levels show the ship in its
            // plain base form.
            info.SelectedAvatar = -1;
            info.SelectedWeaponSkin = -1;
            info.SelectedAvatarSkin = -1;
            info.ShipMasteryLevel = 0;
            info.WeaponMasteryLevel = 0;
            info.SelectedShipSkin = -1; // Shouldn't be equipping any skins
            info.ShipTier = 0; // Base tier
            
            int shipID = ship.OptionID;
            // A listener fills info.SelectedShip by reference with the ship's index, derived from
            // the reward's option ID.
            Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIndexFromID, ref shipID, ref info.SelectedShip);

            string prevIdentifier = m_Preview.m_Identifier;
            Messenger<string, NetworkLobby_Client.PlayerInfo>.BroadcastToAllListeners("ShowPlayerPreview", ref prevIdentifier, ref info);
            // DontRequireReceiver keeps the broadcast from logging an error when nothing under the
            // ship holder handles it.
            if(m_PlayFlyingAnim)
                ((Component)m_Preview.m_ShipHolder).BroadcastMessage("OnMovementSpeedNormal", SendMessageOptions.DontRequireReceiver);

            m_CreatedPreview = true;
        }
    }
}
