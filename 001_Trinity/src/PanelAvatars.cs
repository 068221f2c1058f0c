/*
 * Shows the name and description of the chosen avatar and asks for a preview of the local player
 * wearing it. The panel refreshes when brought in, using the saved last-used avatar, and on each
 * "SetLobbyAvatarType" broadcast, but only while it is visible and the player is outside a lobby
 * room. Lobby state is queried once in Start and then followed through JoinedLobbyRoom messages.
 */
using UnityEngine;

public class PanelAvatars : PanelUtility 
{
    public SpriteText m_SelectedAvatarName;
    public SpriteText m_SelectedAvatarDescription;

    protected bool m_InLobbyRoom;

    // Use this for initialization
    public override void OnEnable()
    {
        base.OnEnable();
        Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
        Messenger<int>.AddListener(gameObject, "SetLobbyAvatarType", OnSetLobbyAvatarType);
    }

    public override void OnDisable()
    {
        base.OnDisable();
        Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
        Messenger<int>.RemoveListener(gameObject, "SetLobbyAvatarType", OnSetLobbyAvatarType);
    }

    public override void Start()
    {
        base.Start();

        // Passed by ref; if no listener answers, m_InLobbyRoom keeps its earlier value, false at
        // first.
        Messenger<bool>.BroadcastToAllListeners("GetIsInLobby", ref m_InLobbyRoom);
    }

    // Use this for initialization
    public override void OnBringInStart(EZTransition EZTFinished)
    {
        base.OnBringInStart(EZTFinished);

        int selectedAvatar = GlobalSettings.GetLastUsedAvatar();
        UpdateAvatarInfo(selectedAvatar);
    }

    protected void OnJoinedLobbyRoom(ref bool joined)
    {
        m_InLobbyRoom = joined;
    }

    protected void OnSetLobbyAvatarType(ref int selectedAvatar)
    {
        // In a lobby room the message is ignored, so the text and preview keep the avatar shown
        // last.
        if (m_IsVisible && !m_InLobbyRoom)
        {
            UpdateAvatarInfo(selectedAvatar);
        }
    }

    /// <summary>
    /// Shows the avatar's text and preview only when its index resolves and the user holds its
    /// option. For example, an index whose option the user lacks sets avatar to null, so both texts
    /// become empty and the preview gets index -1.
    /// </summary>
    protected void UpdateAvatarInfo(int selectedAvatar)
    {
        PlayerShipListUI.SShipInfo avatar = null;
        Messenger<int, PlayerShipListUI.SShipInfo>.BroadcastToAllListeners(MsgKeys.GetAvatarInfoFromIndex, ref selectedAvatar, ref avatar);
        if (avatar != null)
        {
            QuavaVoAPIModels.Option panelData;
            if (QuavaVoAPIUtilities.GetHasOption(avatar.optionID, out panelData))
            {
                Utilities.UpdateTextOnParentAndChildren(m_SelectedAvatarName, panelData.Name, false);
                Utilities.UpdateTextOnParentAndChildren(m_SelectedAvatarDescription, panelData.Description, false);
                UpdatePlayerPreview(selectedAvatar);
            }
            else
            {
                avatar = null;
            }
        }

        if (avatar == null)
        {
            Utilities.UpdateTextOnParentAndChildren(m_SelectedAvatarName, string.Empty, false);
            Utilities.UpdateTextOnParentAndChildren(m_SelectedAvatarDescription, string.Empty, false);
            UpdatePlayerPreview(-1);
        }
    }

    public static void UpdatePlayerPreview(int avatarIndex)
    {
        // Builds the local player's preview: the favorite ship is converted to a list index, or
        // index 0 is used when no ship ID of 0 or more is reported, and every skin and mastery
        // level is reset.
        NetworkLobby_Client.PlayerInfo playerInfo = new NetworkLobby_Client.PlayerInfo();
        playerInfo.IsLocalPlayer = true;

        int shipID = -1;
        int weaponID = -1;
        Messenger<int>.BroadcastToAllListeners("GetFavoriteShip", ref shipID);
        if (shipID >= 0)
        {
            // The index is written straight into playerInfo.SelectedShip through ref; with no
            // listener it keeps the value it had when built.
            Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIndexFromID, ref shipID, ref playerInfo.SelectedShip);
        }
        else
        {
            playerInfo.SelectedShip = 0;
        }

        if (weaponID >= 0)
        {
            Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetWeaponIndexFromID, ref weaponID, ref playerInfo.SelectedWeapon);
        }
        else
        {
            playerInfo.SelectedWeapon = -1;
        }

        playerInfo.SelectedShipSkin = -1;
        playerInfo.SelectedWeaponSkin = -1;
     
        // -1 is passed on when UpdateAvatarInfo found no usable avatar.
        playerInfo.SelectedAvatar = avatarIndex;
        playerInfo.SelectedAvatarSkin = -1; 

        playerInfo.ShipMasteryLevel = 0;
        playerInfo.WeaponMasteryLevel = 0;
        string identifier = string.Empty; // the local player's preview
        Messenger<string, NetworkLobby_Client.PlayerInfo>.BroadcastToAllListeners(MsgKeys.ShowPlayerPreview, ref identifier, ref playerInfo);
    }
}
