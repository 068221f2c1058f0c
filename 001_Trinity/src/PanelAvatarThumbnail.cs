/*
 * Shows one avatar option from the store, switches its lock object off when the user holds that
 * option and on when they don't, and tints the unselected frame with the owned color when this
 * option is the chosen avatar. The choice travels as a list index through the "SetLobbyAvatarType"
 * message. Each listening thumbnail turns that index into an option ID, compares it with its own
 * optionID and marks itself dirty so the inherited refresh redraws it.
 */
using UnityEngine;

public class PanelAvatarThumbnail : StoreItemThumbnail
{
    public GameObject LockedObject;

	// Use this for initialization
	public override void Start() 
	{
        base.Start();

        // The saved last-used avatar is a list index, not an option ID; UpdateFromSelectedAvatar
        // does the conversion.
        int selectedAvatar = GlobalSettings.GetLastUsedAvatar();
        UpdateFromSelectedAvatar(selectedAvatar);

        QuavaVoAPIModels.Option avatar;
        // When no LockedObject is assigned, neither branch changes anything.
        if (QuavaVoAPIUtilities.GetHasOption(optionID, out avatar))
        {
            if (LockedObject != null)
            {
                LockedObject.SetActive(false);
            }
        }
        else if (LockedObject != null)
        {
            LockedObject.SetActive(true);
        }
	}

    public override void OnEnable()
    {
        if (!objIsEnabled)
        {
            // OnEnable is also called OnAwake, so we have to make sure it's not called a second time after manually calling it in Start
            base.OnEnable();
            // The listener is added and removed under the same objIsEnabled test as the base
            // calls, so the two stay paired.
            Messenger<int>.AddListener(gameObject, "SetLobbyAvatarType", OnSetLobbyAvatarType);
        }
    }

    public override void OnDisable()
    {
        if (objIsEnabled)
        {
            base.OnDisable();
            Messenger<int>.RemoveListener(gameObject, "SetLobbyAvatarType", OnSetLobbyAvatarType);
        }
    }

    protected override void OnGetDetails()
    {
        QuavaVoAPIModels.Option avatar;
        // A held option whose ID resolves to both avatar info and a list index becomes the chosen
        // avatar instead of opening the base details. For example, optionID 42 resolving to index
        // 3 saves 3 and broadcasts it, and every thumbnail, this one included, recolors.
        if (QuavaVoAPIUtilities.GetHasOption(optionID, out avatar))
        {
            PlayerShipListUI.SShipInfo avatarInfo = null;
            Messenger<int, PlayerShipListUI.SShipInfo>.BroadcastToAllListeners(MsgKeys.GetAvatarInfoFromID, ref optionID, ref avatarInfo);

            int avatarListIndex = -1;
            Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetAvatarIndexFromID, ref optionID, ref avatarListIndex);

            if (avatarInfo != null && avatarListIndex >= 0)
            {
                GlobalSettings.SetLastUsedAvatar(avatarListIndex);
                Messenger<int>.BroadcastToAllListeners("SetLobbyAvatarType", ref avatarListIndex);
            }
            else
            {
                base.OnGetDetails();
            }
        }
        else
        {
            base.OnGetDetails();
        }
    }

    protected override void UpdateUnselectedFrameColorFromOwnedStatus()
    {
        return; // don't do anything because we already do it in UpdateFromSelectedAvatar, and we need to save on load as well.
    }

    protected void OnSetLobbyAvatarType(ref int selectedAvatar)
    {
        UpdateFromSelectedAvatar(selectedAvatar);
    }

    private void UpdateFromSelectedAvatar(int selectedAvatar)
    {
        // If no listener answers, -2 is left, which matches only when optionID is also -2, so the
        // frame takes the original color.
        int selectedOptionID = -2;
        Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetAvatarIDFromIndex, ref selectedAvatar, ref selectedOptionID);

        if (selectedOptionID == optionID)
        {
            frameColorUnselected = frameColorOwned;
        }
        else
        {
            frameColorUnselected = frameColorOriginal;
        }
        // Only flags a redraw; nothing is drawn here.
        controlsAreDirty = true;
    }
}
