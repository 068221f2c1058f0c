/*
 * Handles the same "RequestShowMasteryOffer" message as a one-time purchase offer for mastery
 * levels 0 to 2 on an option the user has not unlocked. It fills in the name, hint, localized
 * price, image, optional extra text and crossed-out original price. It also picks the bronze or
 * silver frame and a ship or weapon description. The panel is brought in only when
 * showSpecialOffer is true. The option ID is kept in m_OptionIDShowing so the two confirm handlers
 * can start a purchase, either as an IAP prompt through JavaScriptCommunicator or as a
 * "PurchaseDialog" broadcast with PC currency, and then dismiss the panel.
 */
using QuavaVo.Localization;
using UnityEngine;

    public class SurfaceMasteryOneTimeOffer : MonoBehaviour
    {
        public SpriteText m_ComboName;
        public SpriteText m_OneTimeHint;
        public SpriteText m_Cost;
        public SpriteText m_OriginalCost;
        public SpriteText m_ExtraText;
        public SpriteText m_MasteryDescription;
        public WebUIImage m_ComboImage;
        public bool m_IsForPremium;
        public PackedSprite m_BronzeFrame;
        public PackedSprite m_SilverFrame;
        private int m_OptionIDShowing = -1;

        public void OnEnable()
        {
            Messenger<int, bool, int>.AddListener(gameObject, "RequestShowMasteryOffer", ShowPanel);
        }

        public void OnDisable()
        {
            Messenger<int, bool, int>.RemoveListener(gameObject, "RequestShowMasteryOffer", ShowPanel);
        }

        /// <summary>
        /// Shows the panel.
        /// </summary>
        /// <param name="optionID"> The option ID to show. </param>
        public void ShowPanel(ref int optionID, ref bool showSpecialOffer, ref int masteryLevel)
        {
                // Ownership here means GetOptionUnlocked, and the offer is skipped for any option
                // that counts as unlocked.
                bool doesUserOwnOption = DoesUserOwnOption(optionID);

                QuavaVoAPIModels.Option option = null;
                QuavaVoAPIUtilities.GetOption(optionID, out option, QuavaVo.Localization.Locale.xx);

                // Levels outside 0 to 2 are ignored. Level 0 passes this check but matches no
                // frame case below, so the frames keep their earlier state.
                if (masteryLevel < 0 || masteryLevel > 2)
                    return;

                // m_OptionIDShowing changes only when an offer is actually populated. After an
                // ignored request, the confirm handlers still act on the last shown option.
                if (option != null && !doesUserOwnOption)
                {
                    m_OptionIDShowing = optionID;

                    if (m_ComboName)
                        m_ComboName.Text = option.Name;
                    if (m_OneTimeHint)
                        m_OneTimeHint.Text = option.Description;
                    // The price shown comes from option.IapCost passed through
                    // LocalizationManager.GetLocalizedPrice.
                    if (m_Cost)
                        m_Cost.Text = LocalizationManager.GetLocalizedPrice(option.IapCost);
                    if (m_ComboImage)
                        m_ComboImage.LoadImage(option.ImageUrl);

                    //Set the extra text, if there is any
                    string extraText;
                    // When the "extratext" key is absent, m_ExtraText is left unchanged and keeps
                    // the text from an earlier offer. The same holds for "dollarworth" below.
                    if (option.Extras != null && option.Extras.TryGetValue("extratext", out extraText))
                    {
                        if (m_ExtraText)
                        {
                            m_ExtraText.Text = extraText;
                        }
                    }

                    //Set the original cost, crossed out
                    string originalCost;

                    if (option.Extras != null && option.Extras.TryGetValue("dollarworth", out originalCost))
                    {
                        if (m_OriginalCost)
                        {
                            // The "dollarworth" extra is a raw string that is localized the same
                            // way as the IAP cost.
                            m_OriginalCost.Text = LocalizationManager.GetLocalizedPrice(originalCost);
                        }
                    }

                    //Turn on the frame corresponding to the mastery level
                    switch (masteryLevel)
                    {
                        case 1:
                            ShowBronzePanel();
                            break;
                        case 2:
                            ShowSilverPanel();
                            break;
                    }

                    //Alter description depending on ship/weapon, because both will use this panel
                    if (m_MasteryDescription)
                    {
                        // Types other than "ship" and "weapon" leave the description text as it
                        // was.
                        if (option.Type == "ship")
                        {
                            m_MasteryDescription.Text = "Mastery permanently improves dragon health and speed!";
                        }
                        else if (option.Type == "weapon")
                        {
                            m_MasteryDescription.Text = "Mastery permanently improves weapon cooldown time!";
                        }
                    }

                    // Every text and image is set even when showSpecialOffer is false. Only the
                    // BringIn call depends on that flag.
                    UIPanel panel = GetComponent<UIPanel>();
                    if (showSpecialOffer)
                        panel.BringIn();
                }
        }

        private bool DoesUserOwnOption(int optionID)
        {
            return QuavaVoAPIUtilities.GetOptionUnlocked(optionID);
        }

        private void UserPressedConfirm()
        {
            // Uses m_OptionIDShowing, which is still -1 if no offer has been populated yet.
            JavaScriptCommunicator.PromptIapPurchase(m_OptionIDShowing);
            HidePanel();
        }

        private void UserPressedStoreConfirm()
        {
            PurchaseDialogListener.Currency priceType = PurchaseDialogListener.Currency.PC;
            // The option ID field and the PC currency are both passed by ref to whichever listener
            // handles "PurchaseDialog".
            Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref m_OptionIDShowing, ref priceType);
            HidePanel();
        }

        private void HidePanel()
        {
            UIPanel panel = GetComponent<UIPanel>();
            if (panel)
                panel.Dismiss();
        }

        /// <summary>
        /// Makes bronze visible and silver hidden. ShowSilverPanel does the reverse. Unassigned
        /// frames are skipped.
        /// </summary>
        private void ShowBronzePanel()
        {
            if (m_BronzeFrame)
                m_BronzeFrame.Hide(false);
            if (m_SilverFrame)
                m_SilverFrame.Hide(true);
        }

        private void ShowSilverPanel()
        {
            if (m_BronzeFrame)
                m_BronzeFrame.Hide(true);
            if (m_SilverFrame)
                m_SilverFrame.Hide(false);
        }
    }
