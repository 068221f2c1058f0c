/*
 * On "AttemptAutoPopulateRuneCombiner", and only when no combine is already in progress, this
 * looks for a tech option that acts as a rune. A rune here has an Extras key containing "next",
 * and the user must hold at least three more copies than are in use. One such rune is picked at
 * random. It is socketed into the three input slots, the result slot and the before/after
 * descriptions are filled from the rune's "next@ID" keys, and the panel is brought in. Confirming
 * dismisses the panel and broadcasts "AutoPopulateRuneCombiner" with the chosen ID. Queries to
 * other components are by-ref broadcasts that answering listeners fill in.
 */
using System.Collections.Generic;
using QuavaVo.Localization;
using UnityEngine;

public class SurfaceRuneAutomator : MonoBehaviour
{
    public SpriteText m_descriptionBefore;
    public SpriteText m_descriptionAfter;
    public PanelTechSlot m_slot1;
    public PanelTechSlot m_slot2;
    public PanelTechSlot m_slot3;
    public PanelTechSlot m_result;

    private int m_combinableRuneOptionID = -1;

    public void OnEnable()
    {
        Messenger.AddListener(gameObject, "AttemptAutoPopulateRuneCombiner", AttemptAutoPopulateRuneCombiner);
    }

    public void OnDisable()
    {
        Messenger.RemoveListener(gameObject, "AttemptAutoPopulateRuneCombiner", AttemptAutoPopulateRuneCombiner);
    }

    /// <summary>
    /// Returns false unless some listener of "GetIsAnyRuneSlotEmpty" sets the flag.
    /// </summary>
    private bool HasEmptyRuneSlots()
    {
        bool hasEmptySlot = false;
        Messenger<bool>.BroadcastToAllListeners("GetIsAnyRuneSlotEmpty", ref hasEmptySlot);
        return hasEmptySlot;
    }

    private bool HasCombineableRunes(out int combinableOptionID)
    {
        bool hasCombine = false;
        // -1 marks that nothing combinable was found. ConfirmCombineBtnPressed checks for this
        // value.
        combinableOptionID = -1;

        //Get all tech options
        string optionTypeStr = "tech";
        Dictionary<int, QuavaVoAPIModels.Option> techOptions = null;
        Messenger<string, Dictionary<int, QuavaVoAPIModels.Option>>.BroadcastToAllListeners("EndAPI:GetOptionsByType", ref optionTypeStr, ref techOptions);

        if (techOptions != null)
        {
            List<int> lstCombinableIDs = new List<int>();
            //Check if any tech rune has enough runes to combine
            foreach (QuavaVoAPIModels.Option option in techOptions.Values)
            {
                bool isActuallyRune = false;
                // A tech option counts as a rune only if one of its Extras keys contains "next".
                // Option.Extras must be non-null for this loop.
                foreach (KeyValuePair<string, string> keyPair in option.Extras)
                {
                    if (keyPair.Key.Contains("next"))
                    {
                        isActuallyRune = true;
                        break;
                    }
                }
                if (!isActuallyRune)
                    continue;

                int usedTechAmount = 0;
                Messenger<int, int>.BroadcastToAllListeners("GetUsedTechCount", ref option.OptionID, ref usedTechAmount);

                // The available count is UserValues.Count minus the number in use. Example: 5 held
                // and 2 used gives 3, which qualifies. 4 held and 2 used gives 2, which does not.
                if (option.UserValues != null && (option.UserValues.Count - usedTechAmount) >= 3)
                {
                    lstCombinableIDs.Add(option.OptionID);
                }
            }

            //Randomly select one combineable if there is any
            if (lstCombinableIDs.Count > 0)
            {
                // The integer Random.Range excludes its upper bound, so any index from 0 to
                // Count-1 can be picked.
                combinableOptionID = lstCombinableIDs[Random.Range(0, lstCombinableIDs.Count)];
                hasCombine = true;
            }
        }

        return hasCombine;
    }

    private void AttemptAutoPopulateRuneCombiner()
    {
        bool hasCombineInProgress = false;
        Messenger<bool>.BroadcastToAllListeners("GetActiveCombineInProgress", ref hasCombineInProgress);
        // The out argument writes straight into m_combinableRuneOptionID. When nothing is
        // combinable, it becomes -1 and the block is skipped.
        if (!hasCombineInProgress && HasCombineableRunes(out m_combinableRuneOptionID))
        {
            // Each slot call gets its own local because the value is passed by ref.
            int currentSlot1 = -100, currentSlot2 = -101, currentSlot3 = -102, currentResultSlot = -103;

            //Use large value for slot to empty them
            m_slot1.OnSocketTechSuccessful(ref m_combinableRuneOptionID, ref currentSlot1);
            m_slot2.OnSocketTechSuccessful(ref m_combinableRuneOptionID, ref currentSlot2);
            m_slot3.OnSocketTechSuccessful(ref m_combinableRuneOptionID, ref currentSlot3);

            //Iterate through combining formula to get listings of resulting runes
            QuavaVoAPIModels.Option outOption = null;
            if (QuavaVoAPIUtilities.GetOption(m_combinableRuneOptionID, out outOption, Locale.xx))
            {
                int resultingOptionID = -1;

                //Set before description first
                m_descriptionBefore.Text = outOption.Description;

                // Reassigning outOption inside the loop does not change what is iterated, because
                // foreach already holds the enumerator of the first option's Extras.
                foreach (KeyValuePair<string, string> keyPair in outOption.Extras)
                {
                    if (!keyPair.Key.Contains("next"))
                        continue;

                    // The text after '@' in the key is parsed as the resulting option ID. Example:
                    // a key "next@1234" yields 1234. A key without '@', or with a non-numeric
                    // part, is skipped.
                    string[] strSplitVal = keyPair.Key.Split('@');
                    if (strSplitVal.Length > 1 && int.TryParse(strSplitVal[1], out resultingOptionID))
                    {
                        //Set after description
                        if (QuavaVoAPIUtilities.GetOption(resultingOptionID, out outOption, Locale.xx))
                        {
                            m_descriptionAfter.Text = outOption.Description;
                        }

                        // Every matching key sockets into the same result slot and rewrites the
                        // after description, so the last matching key wins.
                        m_result.OnSocketTechSuccessful(ref resultingOptionID, ref currentResultSlot);
                    }
                }
            }

            //Show panel then
            ShowPanel();
        }
    }

    private bool CanShowPanel()
    {
        int dummyInt = -1;
        return HasCombineableRunes(out dummyInt);
    }

    private void ShowPanel()
    {
        UIPanel panel = GetComponent<UIPanel>();

        // The panel is brought in only when one is attached and a combinable rune still exists.
        if (panel && CanShowPanel())
            panel.BringIn();
    }

    private void HidePanel()
    {
        UIPanel panel = GetComponent<UIPanel>();
        if (panel)
            panel.Dismiss();
    }

    private void ConfirmCombineBtnPressed()
    {
        // Dismisses first, then broadcasts the chosen rune only when one was found.
        HidePanel();
        if (m_combinableRuneOptionID != -1)
            Messenger<int>.BroadcastToAllListeners("AutoPopulateRuneCombiner", ref m_combinableRuneOptionID);
    }
}
