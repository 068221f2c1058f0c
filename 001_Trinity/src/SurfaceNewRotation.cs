/*
 * Displays this week's and last week's free rotation of dragons (options of type "ship") and
 * weapons in fixed thumbnail slots, six per kind per week. A "NewRotationAvailable" message calls
 * ShowPanel. Until data is loaded, that call broadcasts "EndAPI:LoadDragonRotations" with
 * OnLoadRotation as the callback. A successful response with both weeks non-empty is cached, and
 * ShowPanel is then re-run with the stored special-offer flag. That run toggles the offer objects,
 * fills both weeks' thumbnails and brings the UIPanel in. Any "EndAPI:UserOptionsUpdated" carrying
 * at least one update dismisses the panel.
 */
using QuavaVo.Localization;
using UnityEngine;

    public class SurfaceNewRotation : MonoBehaviour
    {
        public GameObject[] m_SpecialOfferObjects;      //array of objects to set activity based on special offer state
        public GameObject[] m_RegularOfferObjects;      //array of objects to set activity based on regular offer state

        public PanelShipThumbnail m_NewDragon1;         //dragon1 of current rotation
        public PanelShipThumbnail m_NewDragon2;         //dragon2 of current rotation
        public PanelShipThumbnail m_NewDragon3;         //dragon3 of current rotation
        public PanelShipThumbnail m_NewDragon4;         //dragon4 of current rotation
        public PanelShipThumbnail m_NewDragon5;         //dragon5 of current rotation
        public PanelShipThumbnail m_NewDragon6;         //dragon6 of current rotation

        public PanelShipThumbnail m_NewWeapon1;         //weapon1 of current rotation
        public PanelShipThumbnail m_NewWeapon2;         //weapon2 of current rotation
        public PanelShipThumbnail m_NewWeapon3;         //weapon3 of current rotation
        public PanelShipThumbnail m_NewWeapon4;         //weapon4 of current rotation
        public PanelShipThumbnail m_NewWeapon5;         //weapon5 of current rotation
        public PanelShipThumbnail m_NewWeapon6;         //weapon6 of current rotation

        public PanelShipThumbnail m_OldDragon1;         //dragon1 of last rotation
        public PanelShipThumbnail m_OldDragon2;         //dragon2 of last rotation
        public PanelShipThumbnail m_OldDragon3;         //dragon3 of last rotation
        public PanelShipThumbnail m_OldDragon4;         //dragon4 of last rotation
        public PanelShipThumbnail m_OldDragon5;         //dragon5 of last rotation
        public PanelShipThumbnail m_OldDragon6;         //dragon6 of last rotation

        public PanelShipThumbnail m_OldWeapon1;         //weapon1 of last rotation
        public PanelShipThumbnail m_OldWeapon2;         //weapon2 of last rotation
        public PanelShipThumbnail m_OldWeapon3;         //weapon3 of last rotation
        public PanelShipThumbnail m_OldWeapon4;         //weapon4 of last rotation
        public PanelShipThumbnail m_OldWeapon5;         //weapon5 of last rotation
        public PanelShipThumbnail m_OldWeapon6;         //weapon6 of last rotation

        /// <summary>
        /// Holds the flag from the most recent ShowPanel call. RefreshControls reads it, and so do
        /// last week's unowned thumbnails, and OnLoadRotation passes it back into ShowPanel.
        /// </summary>
        private bool m_IsSpecialOffer;
        /// <summary>
        /// ShowPanel returns early while this is true, and OnLoadRotation clears it.
        /// </summary>
        private bool m_IsLoading;
        /// <summary>
        /// Set only after a valid response. Once true, later ShowPanel calls reuse the cached
        /// arrays and never request the rotation again.
        /// </summary>
        private bool m_IsLoaded;

        private int[] m_CurrentRotationOptions;         //this weeks ship/weapon options
        private int[] m_PreviousRotationOptions;        //last weeks ship/weapon options


        public void OnEnable()
        {
            Messenger<bool>.AddListener(gameObject, "NewRotationAvailable", ShowPanel);
            Messenger<QuavaVoAPIModels.UserOptionUpdateList>.AddListener(gameObject, "EndAPI:UserOptionsUpdated", OnOptionUpdate);
        }

        public void OnDisable()
        {
            Messenger<bool>.RemoveListener(gameObject, "NewRotationAvailable", ShowPanel);
            Messenger<QuavaVoAPIModels.UserOptionUpdateList>.RemoveListener(gameObject, "EndAPI:UserOptionsUpdated", OnOptionUpdate);
        }

        #region data loading
        private void LoadRotation()
        {
            // OnLoadRotation is handed over as the response delegate through a by-ref broadcast to
            // whichever listener handles the message.
            QuavaVoAPIModels.ResponseDelegate del = OnLoadRotation;
            Messenger<QuavaVoAPIModels.ResponseDelegate>.BroadcastToAllListeners("EndAPI:LoadDragonRotations", ref del);
        }

        private void OnLoadRotation(object objResponse)
        {
            m_IsLoading = false;
            // The response object is read as a FreeRotationResponse.
            QuavaVoAPIModels.FreeRotationResponse response = objResponse as QuavaVoAPIModels.FreeRotationResponse;

            // A failed response returns without setting m_IsLoaded, so the next ShowPanel call
            // requests the rotation again.
            if (!response.success)
                return;

            // Both weeks must have at least one entry. Otherwise the data is dropped and the next
            // ShowPanel call reloads.
            if (response.ThisWeek == null || response.ThisWeek.Length == 0 || response.LastWeek == null || response.LastWeek.Length == 0)
                return;

            m_CurrentRotationOptions = response.ThisWeek;
            m_PreviousRotationOptions = response.LastWeek;
            m_IsLoaded = true;

            // Re-enters ShowPanel with the cached flag, so the panel opens in the offer mode
            // requested before loading began. This time it takes the loaded branch.
            ShowPanel(ref m_IsSpecialOffer);
        }
        #endregion

        #region Weekly rotation iteration
        /// <summary>
        /// Ships and weapons are counted separately, so the nth ship fills dragon slot n however
        /// the two kinds are interleaved. Example: ThisWeek of [ship A, weapon B, ship C] puts A in
        /// m_NewDragon1, B in m_NewWeapon1 and C in m_NewDragon2.
        /// </summary>
        private void PopulateCurrentWeeksRotation()
        {
            if ( m_CurrentRotationOptions == null )
                return;

            int weaponsPopulated = 0;       //hold count of how many weapons we've added to panels
            int shipsPopulated = 0;         //hold count of how many ships we've added to panels
            // rotationIndex is reused across iterations without a reset. A lookup that does not
            // write it leaves the previous item's index (or -1 on the first item) to be passed to
            // ChangeShipType.
            int rotationIndex = -1;

            for ( int i = 0; i < m_CurrentRotationOptions.Length; ++i )
            {
                QuavaVoAPIModels.Option option = null;
                QuavaVoAPIUtilities.GetOption(m_CurrentRotationOptions[i], out option, QuavaVo.Localization.Locale.xx);
                bool hasOption = QuavaVoAPIUtilities.GetOptionUnlocked(m_CurrentRotationOptions[i]);

                PanelShipThumbnail panel = null;

                // IDs that do not resolve to an option are skipped and use up no slot.
                if ( option == null )
                    continue;

                if ( option.Type.Equals("ship") )
                {
                    // The ship's thumbnail index is looked up from its option ID through the
                    // GetShipIndexFromID broadcast, which writes into rotationIndex by ref.
                    Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIndexFromID, ref option.OptionID, ref rotationIndex);
                    // From the seventh ship on, no case matches, so panel stays null and the item
                    // is skipped. The counter still advances.
                    switch ( shipsPopulated )
                    {
                        case 0:
                            m_NewDragon1.ChangeShipType(rotationIndex);
                            panel = m_NewDragon1;
                            break;
                        case 1:
                            m_NewDragon2.ChangeShipType(rotationIndex);
                            panel = m_NewDragon2;
                            break;
                        case 2:
                            m_NewDragon3.ChangeShipType(rotationIndex);
                            panel = m_NewDragon3;
                            break;
                        case 3:
                            m_NewDragon4.ChangeShipType(rotationIndex);
                            panel = m_NewDragon4;
                            break;
                        case 4:
                            m_NewDragon5.ChangeShipType(rotationIndex);
                            panel = m_NewDragon5;
                            break;
                        case 5:
                            m_NewDragon6.ChangeShipType(rotationIndex);
                            panel = m_NewDragon6;
                            break;
                    }
                    ++shipsPopulated;
                }
                else if ( option.Type.Equals("weapon") )
                {
                    // Weapons use GetWeaponIndexFromID but are passed to the same ChangeShipType
                    // call on the weapon thumbnails.
                    Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetWeaponIndexFromID, ref option.OptionID, ref rotationIndex);
                    switch ( weaponsPopulated )
                    {
                        case 0:
                            m_NewWeapon1.ChangeShipType(rotationIndex);
                            panel = m_NewWeapon1;
                            break;
                        case 1:
                            m_NewWeapon2.ChangeShipType(rotationIndex);
                            panel = m_NewWeapon2;
                            break;
                        case 2:
                            m_NewWeapon3.ChangeShipType(rotationIndex);
                            panel = m_NewWeapon3;
                            break;
                        case 3:
                            m_NewWeapon4.ChangeShipType(rotationIndex);
                            panel = m_NewWeapon4;
                            break;
                        case 4:
                            m_NewWeapon5.ChangeShipType(rotationIndex);
                            panel = m_NewWeapon5;
                            break;
                        case 5:
                            m_NewWeapon6.ChangeShipType(rotationIndex);
                            panel = m_NewWeapon6;
                            break;
                    }
                    ++weaponsPopulated;
                }
                // Types other than "ship" and "weapon", and items past the sixth of a kind, reach
                // here with no panel and are skipped.
                if ( panel == null )
                    continue;
                if ( hasOption )
                {
                    // Owned items are marked display-only. Nothing in this class sets that flag
                    // back to false, and this week's unowned items get no isShowingRotationOffer
                    // value, unlike last week's.
                    panel.SetForDisplayOnly(true);
                }
            }
        }

        /// <summary>
        /// Mirrors PopulateCurrentWeeksRotation with the same per-kind counting and six-slot limit,
        /// but fills the m_Old thumbnails from m_PreviousRotationOptions.
        /// </summary>
        private void PopulateLastWeeksRotation()
        {
            if ( m_PreviousRotationOptions == null )
                return;

            int weaponsPopulated = 0;       //hold count of how many weapons we've added to panels
            int shipsPopulated = 0;         //hold count of how many ships we've added to panels
            int rotationIndex = -1;

            for ( int i = 0; i < m_PreviousRotationOptions.Length; ++i )
            {
                QuavaVoAPIModels.Option option = null;
                QuavaVoAPIUtilities.GetOption(m_PreviousRotationOptions[i], out option, QuavaVo.Localization.Locale.xx);
                bool hasOption = QuavaVoAPIUtilities.GetOptionUnlocked(m_PreviousRotationOptions[i]);

                PanelShipThumbnail panel = null;

                if ( option == null )
                    continue;

                if ( option.Type.Equals("ship") )
                {
                    Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIndexFromID, ref option.OptionID, ref rotationIndex);
                    switch ( shipsPopulated )
                    {
                        case 0:
                            m_OldDragon1.ChangeShipType(rotationIndex);
                            panel = m_OldDragon1;
                            break;
                        case 1:
                            m_OldDragon2.ChangeShipType(rotationIndex);
                            panel = m_OldDragon2;
                            break;
                        case 2:
                            m_OldDragon3.ChangeShipType(rotationIndex);
                            panel = m_OldDragon3;
                            break;
                        case 3:
                            m_OldDragon4.ChangeShipType(rotationIndex);
                            panel = m_OldDragon4;
                            break;
                        case 4:
                            m_OldDragon5.ChangeShipType(rotationIndex);
                            panel = m_OldDragon5;
                            break;
                        case 5:
                            m_OldDragon6.ChangeShipType(rotationIndex);
                            panel = m_OldDragon6;
                            break;
                    }
                    ++shipsPopulated;
                }
                else if ( option.Type.Equals("weapon") )
                {
                    Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetWeaponIndexFromID, ref option.OptionID, ref rotationIndex);
                    switch ( weaponsPopulated )
                    {
                        case 0:
                            m_OldWeapon1.ChangeShipType(rotationIndex);
                            panel = m_OldWeapon1;
                            break;
                        case 1:
                            m_OldWeapon2.ChangeShipType(rotationIndex);
                            panel = m_OldWeapon2;
                            break;
                        case 2:
                            m_OldWeapon3.ChangeShipType(rotationIndex);
                            panel = m_OldWeapon3;
                            break;
                        case 3:
                            m_OldWeapon4.ChangeShipType(rotationIndex);
                            panel = m_OldWeapon4;
                            break;
                        case 4:
                            m_OldWeapon5.ChangeShipType(rotationIndex);
                            panel = m_OldWeapon5;
                            break;
                        case 5:
                            m_OldWeapon6.ChangeShipType(rotationIndex);
                            panel = m_OldWeapon6;
                            break;
                    }
                    ++weaponsPopulated;
                }
                if ( panel == null )
                    continue;
                if ( hasOption )
                {
                    panel.SetForDisplayOnly(true);
                }
                else
                {
                    // Unowned items from last week take the current special-offer flag.
                    panel.isShowingRotationOffer = m_IsSpecialOffer;
                }
            }
        }
        #endregion

        #region GUI handling
        /// <summary>
        /// Regular-offer objects receive m_IsSpecialOffer as the flag and special-offer objects
        /// receive its inverse, so exactly one of the two groups is flagged on each refresh.
        /// Example: a special offer passes true to every regular object and false to every special
        /// one.
        /// </summary>
        private void RefreshControls()
        {
            foreach ( GameObject go in m_RegularOfferObjects )
                Utilities.HideParentAndChildrenButtonsSpritesAndText(go, m_IsSpecialOffer);

            foreach ( GameObject go in m_SpecialOfferObjects )
                Utilities.HideParentAndChildrenButtonsSpritesAndText(go, !m_IsSpecialOffer);
        }

        private void ShowPanel(ref bool showSpecialOffer)
        {
            if ( m_IsLoading )
                return;

            // Stored before the load check so OnLoadRotation can pass the same flag back once the
            // data arrives.
            m_IsSpecialOffer = showSpecialOffer;

            if ( !m_IsLoaded )
            {
                LoadRotation();
            }
            else
            {
                // Controls are toggled and both weeks are populated before BringIn, so the panel
                // appears already filled in.
                RefreshControls();
                PopulateCurrentWeeksRotation();
                PopulateLastWeeksRotation();

                UIPanel panel = GetComponent<UIPanel>();
                if ( panel )
                    panel.BringIn();

            }
        }

        private void HidePanel()
        {
            UIPanel panel = GetComponent<UIPanel>();
            if ( panel )
                panel.Dismiss();
        }

        /// <summary>
        /// Any non-empty update list dismisses the panel, whatever the updated options are. Updates
        /// must be non-null.
        /// </summary>
        private void OnOptionUpdate(ref QuavaVoAPIModels.UserOptionUpdateList newOptions)
        {
            if ( newOptions.Updates.Count > 0 )
                HidePanel();
        }
        #endregion
    }
