/*
 * Shows one tier of an item in the evolve screen: its owned count, whether three copies are
 * present for combining, its thumbnail, and a sell-back button with price. SetOption stores the
 * option, parent and tier, then reads option data and the user's whole ship inventory through
 * Messenger and QuavaVoAPIUtilities to decide whether selling is allowed. The sell methods then
 * reuse the stored option ID, parent ID and price.
 */
using UnityEngine;

public class PanelCombineDragonsItem : MonoBehaviour {
    public UIButton m_CombineButton;
    public SpriteText m_CombineText;
    public PanelShipThumbnail m_ShipThumbnail;
    public SpriteText m_TierCountText;
    public UIButton m_SellButton;
    public bool m_AllowUpgradeButton = true;
    private int m_SellPrice;
    private int m_TierShowing = -1;
    private int m_OptionID = -1;
    private int m_ParentOptionID = -1;
    public void Start() {
    }
    /// <summary>
    /// Combining needs at least 3 copies. With fewer, the button is disabled and tinted red. The
    /// count, button and combine text are only updated when m_TierCountText and m_CombineButton are
    /// set.
    /// </summary>
    public void SetOption(int optionID, int parentOptionID, int tier, int count) {
        if (m_TierCountText != null) {
            m_TierCountText.Text = count.ToString();
            if (m_CombineButton != null) {
                if (count < 3) {
                    m_CombineButton.controlIsEnabled = false;
                    m_CombineButton.SetTransitionColor(new Color(1f, 0.3451f, 0.3451f, 1f));
                } else {
                    m_CombineButton.controlIsEnabled = true;
                    m_CombineButton.SetTransitionColor(new Color(1f, 1f, 1f, 1f));
                }
                if (m_CombineText != null) {
                    // With count 1, copiesNeeded is 2 and the "required" text shows 2. With count
                    // 3 or more it is 0 or less and the text is hidden. Tier 3 always gets empty
                    // text.
                    int copiesNeeded = 3 - count;
                    m_CombineText.Text = string.Empty;
                    if (tier == 1 || tier == 2) {
                        if (copiesNeeded <= 0) {
                            Utilities.HideAllRecursively(m_CombineText.gameObject, true);
                        } else {
                            Utilities.HideAllRecursively(m_CombineText.gameObject, false);
                            m_CombineText.Text = LocalizationManager.Translate("UIMainMenuAssets_EvolveRequiredNum", null, copiesNeeded);
                        }
                    }
                }
            }
        }
        m_OptionID = optionID;
        m_TierShowing = tier;
        m_ParentOptionID = parentOptionID;
        QuavaVoAPIModels.Option option = null;
        Messenger<int, QuavaVoAPIModels.Option>.BroadcastToAllListeners("EndAPI:GetOption", ref m_OptionID, ref option);
        if (m_ShipThumbnail != null) {
            int shipIndex = -1;
            Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIndexFromID, ref optionID, ref shipIndex);
            if (shipIndex != -1) {
                m_ShipThumbnail.ChangeShipType(shipIndex);
            }
            if (m_TierShowing != -1) {
                m_ShipThumbnail.AddTierToName(tier);
            }
        }
        // Tier 1 can be sold if its own option has a sellback extra. Tiers 2 and 3 also need the
        // parent option to have one.
        bool sellable = false;
        if (tier == 1) {
            if (option != null && option.HasExtra("sellback")) {
                sellable = true;
            }
        } else if (tier == 2 || tier == 3) {
            QuavaVoAPIModels.Option parentOption = null;
            Messenger<int, QuavaVoAPIModels.Option>.BroadcastToAllListeners("EndAPI:GetOption", ref parentOptionID, ref parentOption);
            if (parentOption != null && parentOption.HasExtra("sellback") && option != null && option.HasExtra("sellback")) {
                sellable = true;
            }
        }
        // Counts owned ships plus their owned tier children across all ship options. The loop
        // stops as soon as the total passes 1, because only "more than one" matters.
        int shipsOwned = 0;
        QuavaVoAPIModels.Option[] tierOptions = QuavaVoAPIUtilities.GetOptionsByType("dragontier");
        QuavaVoAPIModels.Option[] shipOptions = QuavaVoAPIUtilities.GetOptionsByType("ship");
        for (int i = 0; i < shipOptions.Length && shipsOwned <= 1; i++) {
            if (shipOptions[i].UserValues != null) {
                shipsOwned += shipOptions[i].UserValues.Count;
                for (int j = 0; j < tierOptions.Length; j++) {
                    QuavaVoAPIModels.UserOption child = shipOptions[i].UserValues.GetChild(tierOptions[j].OptionID);
                    if (child != null) {
                        shipsOwned += child.Count;
                    }
                }
            }
        }
        // Selling is refused when the user owns at most one ship in total. For example, a single
        // tier 1 copy with no tiers gives 1.
        if (shipsOwned <= 1) {
            sellable = false;
        }
        m_SellPrice = 0;
        if (option != null && sellable) {
            string extra = option.GetExtra("sellback");
            if (!string.IsNullOrEmpty(extra)) {
                // int.Parse throws if the sellback extra is not an integer.
                m_SellPrice = int.Parse(extra);
            }
        }
        if (m_SellButton != null) {
            SpriteText componentInChildren = m_SellButton.GetComponentInChildren<SpriteText>();
            if (null != componentInChildren) {
                componentInChildren.Text = m_SellPrice.ToString("N0");
            }
            // The price text is set even when the button is then hidden for a count of 0 or an
            // unsellable item. "N0" formats 12500 as "12,500" in an English culture.
            Utilities.HideAllRecursively(m_SellButton.gameObject, count <= 0 || !sellable);
        }
    }
    /// <summary>
    /// Opens the sell confirmation box and then sends the option ID and price for it to show. The
    /// actual sale waits for ConfirmSellBackSingleItem.
    /// </summary>
    private void SellBackSingleItem() {
        string type = "MessageBoxSellItem";
        MonoBehaviour sender = this;
        string payload = "ConfirmSellBackSingleItem";
        string secondaryPayload = string.Empty;
        string message = LocalizationManager.Translate("UIMainMenuAssets_SellBackDragonConfirm", null, m_SellPrice);
        string buttonStyles = string.Format("{0}|{1}", LocalizationManager.Translate("UImainmenuassets_Yes", null), LocalizationManager.Translate("UImainmenuassets_No", null));
        Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref type, ref sender, ref payload, ref secondaryPayload, ref message, ref buttonStyles);
        Messenger<string, int, int>.BroadcastToAllListeners("UpdateSellItem", ref type, ref m_OptionID, ref m_SellPrice);
    }
    private void ConfirmSellBackSingleItem() {
        // Sells using the option and parent stored by the last SetOption call.
        Messenger<int, int>.BroadcastToAllListeners("EndAPI:SellbackOption", ref m_OptionID, ref m_ParentOptionID);
    }
}
