/*
 * Handles "RequestShowMasteryOffer" messages while enabled. It shows the panel only when the
 * requested option is a ship the user owns and that ship has at least one other skin that is
 * visible and not yet owned. When shown, it fills in the dragon name and image, turns on the frame
 * for the mastery level, brings in the attached UIPanel, and points the scroll list container at
 * the "SurfaceMasterySkins" parent for that option. Any "ShopItemButtonPressed" message dismisses
 * the panel. OnEnable adds the listeners and OnDisable removes the same pairs, so the panel reacts
 * only while its GameObject is active.
 */
using QuavaVo.Localization;
using UnityEngine;

    public class SurfaceMasteryDragonSkin : MonoBehaviour {
        public WebUIImage m_dragonImage;
        public SpriteText m_dragonName;
        public StoreItemThumbnailContainer m_scrollListContainer;
        public PackedSprite m_BronzeFrame;
        public PackedSprite m_SilverFrame;
        public PackedSprite m_GoldFrame;

        private int m_OptionIDToShow = -1;

        public void OnEnable()
        {
            // Both listeners are keyed to this gameObject. OnDisable must remove exactly the same
            // message name and handler pairs.
            Messenger<int, bool, int>.AddListener(gameObject, "RequestShowMasteryOffer", ShowPanel);
            Messenger<int>.AddListener(gameObject, "ShopItemButtonPressed", HidePanel);
        }

        public void OnDisable()
        {
            Messenger<int, bool, int>.RemoveListener(gameObject, "RequestShowMasteryOffer", ShowPanel);
            Messenger<int>.RemoveListener(gameObject, "ShopItemButtonPressed", HidePanel);
        }

        /// <summary>
        /// Shows the panel.
        /// </summary>
        /// <param name="optionID"> The option ID to show. </param>
        public void ShowPanel(ref int optionID, ref bool showSpecialOffer, ref int masteryLevel)
        {
            // This is only for drakes, so find out if the requested optionid is a drake
            QuavaVoAPIModels.Option requestedOption = null;
            QuavaVoAPIUtilities.GetOption(optionID, out requestedOption, QuavaVo.Localization.Locale.xx);
            // The null check on requestedOption is what catches a failed lookup, because the
            // return value of GetOption is ignored here. An option that is not of type "ship", or
            // one the user does not own, also stops the method before anything is shown.
            if (requestedOption == null || (requestedOption.Type != "ship") || !DoesUserOwnOption(requestedOption))
                return;

            // Do the user have other dragons available to show in the scroll list?
            int numSkinsAvailable = 0;
            PlayerShipListUI.SShipInfo requestedShipInfo = null;
            // Whichever listener handles GetShipInfoFromID fills requestedShipInfo by ref. If it
            // stays null, or has no skins, numSkinsAvailable stays 0 and the method returns below.
            Messenger<int, PlayerShipListUI.SShipInfo>.BroadcastToAllListeners(MsgKeys.GetShipInfoFromID, ref optionID, ref requestedShipInfo);
            if (requestedShipInfo != null && requestedShipInfo.skinInfo != null && requestedShipInfo.skinInfo.Length > 0)
            {
                foreach (PlayerShipListUI.SSkinInfo ssInfo in requestedShipInfo.skinInfo)
                {
                    int skinOptionID = ssInfo.optionID;

                    QuavaVoAPIModels.Option skinOption;

                    // A skin counts only if it is not the base ship's own option ID, resolves to
                    // an option, is visible, and is not owned. Example: the skin list holds the
                    // base entry, one owned skin and one visible unowned skin, which gives a count
                    // of 1, so the panel is shown.
                    if (skinOptionID != requestedShipInfo.optionID &&
                        QuavaVoAPIUtilities.GetOption(skinOptionID, out skinOption, QuavaVo.Localization.Locale.xx) &&
                        skinOption.Visible &&
                        !DoesUserOwnOption(skinOption))
                    {
                        numSkinsAvailable++;
                    }
                }
            }

            // don't show if no skins available to show
            if (numSkinsAvailable <= 0)
                return;

            if (m_dragonName)
                m_dragonName.Text = requestedOption.Name;
            if (m_dragonImage)
                m_dragonImage.LoadImage(requestedOption.ImageUrl);

            // check for mastery level here
            switch (masteryLevel)
            {
                case 0:
                    ShowNoPanel();
                    break;
                case 1:
                    ShowBronzePanel();
                    break;
                case 2:
                    ShowSilverPanel();
                    break;
                case 3:
                    ShowGoldPanel();
                    break;
            }

            UIPanel panel = GetComponent<UIPanel>();
            if (panel)
                panel.BringIn();

            // The ID is copied into the field because PrepareForSpecificParent takes it by ref.
            m_OptionIDToShow = optionID;

            // set the container to only show that parents ids
            // the default showownedonly should be true for this
            if (m_scrollListContainer)
            {
                bool showOwnedOnly = true;
                string parentName = "SurfaceMasterySkins";
                // All three arguments are passed by ref, so the callee may overwrite these locals
                // and the stored option ID.
                m_scrollListContainer.PrepareForSpecificParent(ref m_OptionIDToShow, ref showOwnedOnly, ref parentName);
            }
        }

        /// <summary>
        /// Returns false when the ID does not resolve to an option. Otherwise it defers to the
        /// Option overload.
        /// </summary>
        private bool DoesUserOwnOption(int optionID)
        {
            QuavaVoAPIModels.Option option;
            if (QuavaVoAPIUtilities.GetOption(optionID, out option, QuavaVo.Localization.Locale.xx))
                return DoesUserOwnOption(option);

            return false;
        }

        /// <summary>
        /// Ownership is decided by GetHasOption on the option's ID. The option must be non-null.
        /// </summary>
        private bool DoesUserOwnOption(QuavaVoAPIModels.Option option)
        {
            return QuavaVoAPIUtilities.GetHasOption(option.OptionID);
        }

        /// <summary>
        /// The pressed item's ID is ignored, so any shop item press dismisses this panel.
        /// </summary>
        private void HidePanel(ref int optionID)
        {
            UIPanel panel = GetComponent<UIPanel>();
            if (panel)
                panel.Dismiss();
        }

        /// <summary>
        /// Each ShowXPanel helper unhides one frame and hides the other two. Frames that are not
        /// assigned are skipped.
        /// </summary>
        private void ShowBronzePanel()
        {
            if (m_BronzeFrame)
                m_BronzeFrame.Hide(false);
            if (m_SilverFrame)
                m_SilverFrame.Hide(true);
            if (m_GoldFrame)
                m_GoldFrame.Hide(true);
        }

        private void ShowSilverPanel()
        {
            if (m_SilverFrame)
                m_SilverFrame.Hide(false);
            if (m_BronzeFrame)
                m_BronzeFrame.Hide(true);
            if (m_GoldFrame)
                m_GoldFrame.Hide(true);
        }

        private void ShowGoldPanel()
        {
            if (m_GoldFrame)
                m_GoldFrame.Hide(false);
            if (m_SilverFrame)
                m_SilverFrame.Hide(true);
            if (m_BronzeFrame)
                m_BronzeFrame.Hide(true);
        }

        /// <summary>
        /// Hides all three frames. This is the mastery level 0 case.
        /// </summary>
        private void ShowNoPanel()
        {
            if (m_GoldFrame)
                m_GoldFrame.Hide(true);
            if (m_SilverFrame)
                m_SilverFrame.Hide(true);
            if (m_BronzeFrame)
                m_BronzeFrame.Hide(true);
        }
    }
