/*
 * Drives a rank-up panel that lets the player claim rewards for a list of matches, each of which
 * needs one unit of option 128 (war marks). A "ShowRankUpInfo" message records what is owned and
 * what must be bought, picks the matching cost layout and brings the panel in. Pressing collect
 * does one of three things: it sends one match-finish request per match, buys a war-mark option
 * with Dragon Bucks, or prompts an IAP first. The two confirm flags carry that chain across the
 * later "PCBalanceChanged" and purchase-response messages.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SurfaceCollectUnclaimed : MonoBehaviour
{
	public enum ElevelUpState
	{
		WAITINGFORDRAGONBUCKS = 0,
		WAITINGFORWARMARKS,
	}
	
	public SpriteText m_nextRankValueText;
	
	/// <summary>
	/// Alternative cost layouts. ShowState activates the first one whose three flags match the
	/// computed costs and hides the rest.
	/// </summary>
	public SurfaceCollectUnclaimedState[] m_states;
	
	public SpriteText m_xpToGainText;
	public SpriteText m_igcToGainText;
	
	private int m_nextRank = -1;
	
	/// <summary>
	/// Pending-step flags. The Dragon Bucks flag is set while waiting for an IAP to raise the
	/// balance, and the war-marks flag while waiting for the war-mark purchase to land. A FAILED
	/// purchase response clears both.
	/// </summary>
	private bool m_needConfirmDragonBucks = false;
	private bool m_needConfirmWarMarks = false;
	// These are what we need before purchasing war marks
	private double m_iapNeeded = 0.0;
	private int m_warMarksNeeded = 0;
	private int m_warMarksToGain = 0;
	private double m_pcNeeded = 0.0;
	private double m_pcToGain = 0.0;
	
	private int m_xpToGain = 0;
	private int m_igcToGain = 0;
	
	private List<long> m_matchIDsForLeveling = new List<long>();
	
	// What we had before purchasing war marks, so we know if enough was given to us
	private double m_dragonBucksOwned = 0;
	/// <summary>
	/// Balance when the panel was filled in. OnDragonBucksChanged compares the fresh balance
	/// against it to tell whether the IAP arrived.
	/// </summary>
	private double m_dragonBuckBeforePurchase = 0;
	private int m_warMarksOwned = 0;
    
    private QuavaVoAPIModels.Option m_warMarkOptionNeeded = null;
    private QuavaVoAPIModels.Option m_dragonBuckOptionNeeded = null;
	
	public void OnEnable()
	{
		// Listeners are tied to enable and disable, so a disabled panel receives none of these
		// messages.
		Messenger<int, QuavaVoAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.AddListener(gameObject, "EndAPI:PurchaseResponse", OnMadePurchase);
        Messenger<List<long>, QuavaVoAPIModels.UserRecord, int, int>.AddListener(gameObject, "ShowRankUpInfo", OnInformUserOfPotentialRankUp);
		Messenger.AddListener(gameObject, "PCBalanceChanged", OnDragonBucksChanged);
	}
    
	public void OnDisable()
	{
		Messenger<int, QuavaVoAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.RemoveListener(gameObject, "EndAPI:PurchaseResponse", OnMadePurchase);
		Messenger<List<long>, QuavaVoAPIModels.UserRecord, int, int>.RemoveListener(gameObject, "ShowRankUpInfo", OnInformUserOfPotentialRankUp);
		Messenger.RemoveListener(gameObject, "PCBalanceChanged", OnDragonBucksChanged);
	}
	
	/// <summary>
	/// Re-reads the option-128 count, because it may have changed since the panel was filled in,
	/// then picks a path. With enough owned it sends the requests. If one option can be bought from
	/// the current balance it buys it. Otherwise it prompts an IAP first.
	/// </summary>
	private void OnCollectUnclaimedButtonPressed()
	{
		SurfaceCollectUnclaimed collectUnclaimed = GetComponent<SurfaceCollectUnclaimed>();
		if (collectUnclaimed)
		{
			int numWarMarksOwned = QuavaVoAPIUtilities.GetOptionCount(128);
			if (numWarMarksOwned >= m_warMarksNeeded)
			{
				StartCoroutine(SendMatchFinishRequest());
			}
			else if (numWarMarksOwned < m_warMarksOwned || m_warMarkOptionNeeded == null)
			{
				// Something went wrong
				return;
			}
			else
			{
				// Example: the option costs 100 and the balance is 120, so it is bought with PC
				// now and OnMadePurchase sends the requests once that purchase succeeds. At a
				// balance of 40 the IAP path is taken instead.
				if (m_dragonBucksOwned >= m_warMarkOptionNeeded.PcCost)
				{
					// We have enough Dragon Bucks, just go ahead and buy the option
					int optionID = m_warMarkOptionNeeded.OptionID;
					int parentOptionID = m_warMarkOptionNeeded.ParentOptionID;
					QuavaVoAPI.CurrencyType currencyType = QuavaVoAPI.CurrencyType.PC;
					Messenger<int, int, QuavaVoAPI.CurrencyType>.BroadcastToAllListeners("EndAPI:PurchaseOption", ref optionID, ref parentOptionID, ref currencyType);
					m_needConfirmWarMarks = true;
				}
				else
				{
					// Unfortunately, we need to do IAP first to get Dragon Bucks
					m_needConfirmDragonBucks = true;
					JavaScriptCommunicator.PromptIapPurchase(m_dragonBuckOptionNeeded.OptionID);
				}
			}
		}
		// Reached on every path except the early return above, which leaves the panel open and
		// shows no notice.
		OnCloseButtonPressed();
		
		MonoBehaviour self = this;
		string title = string.Empty;
		string text = string.Empty;
		string ID = "MessageBox_YesNo";
		string buttonText = '|' + LocalizationManager.Translate("UImainmenuassets_OK");
		string message = LocalizationManager.Translate("Purchasing_Rankupwindowwillappearwhen");
		// Tells the player the rank-up window will appear later. The box ID is the one
		// OnDragonBucksChanged dismisses when the balance is unchanged.
		Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref ID, ref self, ref title, ref text, ref message, ref buttonText);
	}
	
	private void OnCloseButtonPressed()
	{
		UIPanel panel = GetComponent<UIPanel>();
		if (panel)
		{
			panel.Dismiss();
		}
	}

	/// <summary>
	/// Turns the needs into three flags. IAP is set for any real-money cost. PC is set when the
	/// war-mark price exceeds the Dragon Bucks the IAP would add. War marks is set when the option
	/// gives fewer than there are matches. If no layout matches, all are hidden and no text is set.
	/// </summary>
	private void ShowState()
    {
		bool costsIap = m_iapNeeded > 0.0;
		bool costsPC = m_pcNeeded > m_pcToGain;
		bool costsWarMarks = m_warMarksNeeded > m_warMarksToGain;
		
		int stateToShow = -1;
		for (int i = 0; i < m_states.Length; i++)
		{
			if (m_states[i].m_CostsIAP == costsIap && m_states[i].m_CostsPC == costsPC && m_states[i].m_CostsWarMarks == costsWarMarks)
			{
				stateToShow = i;
				break;
			}
		}
		
		for (int i = 0; i < m_states.Length; i++)
		{
			m_states[i].gameObject.SetActive(i == stateToShow);
		}
		
		if (stateToShow >= 0)
		{
			SurfaceCollectUnclaimedState state = m_states[stateToShow];
			Utilities.UpdateTextOnParentAndChildren(state.m_TextIAP, LocalizationManager.GetLocalizedPrice(m_iapNeeded), false);
			// Example: the price is 100 PC and the IAP adds 80, so the label shows 20. The
			// absolute value keeps it non-negative when the IAP adds more than is needed.
			Utilities.UpdateTextOnParentAndChildren(state.m_TextPC, Mathf.Abs((int)m_pcToGain - (int)m_pcNeeded).ToString(), false);
			Utilities.UpdateTextOnParentAndChildren(state.m_TextWarMarks, Mathf.Abs(m_warMarksToGain - m_warMarksNeeded).ToString(), false);
		}
	}

	/// <summary>
	/// Resets all cost state so values from an earlier showing do not carry over, and ignores the
	/// message if the user record is null. Example: with 3 matches and 1 owned, an option covering
	/// 2 is looked up. If its PC price exceeds the balance, a Dragon Bucks option covering the
	/// shortfall supplies the IAP cost and the PC gain.
	/// </summary>
	private void OnInformUserOfPotentialRankUp(ref List<long> matchIDs, ref QuavaVoAPIModels.UserRecord currentUserRecord, ref int potentialXP, ref int potentialIGC)
	{
		if (currentUserRecord == null)
		{
			return;
		}
		
		m_iapNeeded = 0.0;
		m_pcNeeded = 0.0;
		m_pcToGain = 0.0;
		m_warMarksNeeded = matchIDs.Count;
		m_warMarksToGain = 0;
        // The list is kept as passed. SendMatchFinishRequest indexes it up to m_warMarksNeeded,
        // which equals its count here.
        m_matchIDsForLeveling = matchIDs;
		m_nextRank = currentUserRecord.Lvl + 1;
        m_xpToGain = potentialXP;
        m_igcToGain = potentialIGC;
		m_dragonBuckBeforePurchase = m_dragonBucksOwned = currentUserRecord.PcBalance;
        m_warMarkOptionNeeded = null;
        m_dragonBuckOptionNeeded = null;
		
		m_warMarksOwned = QuavaVoAPIUtilities.GetOptionCount(128);
		if (m_warMarksOwned < m_warMarksNeeded)
		{
			int warMarksNeeded = m_warMarksNeeded - m_warMarksOwned;
			
            // Need to find option to buy in which to buy war marks, if it does not exist, just give us the old ui
            // The number of war marks purchased will determine the IAP/PC needed
            m_warMarkOptionNeeded = Utilities.GetWarMarkOptionsForRequiredNumber(warMarksNeeded);
            // With no option found, the PC and IAP needs stay zero, so only the war-marks flag can
            // be set in ShowState.
            if (m_warMarkOptionNeeded != null)
            {
                m_warMarksToGain = Utilities.GetWarMarksInOption(m_warMarkOptionNeeded);
                m_pcNeeded = m_warMarkOptionNeeded.PcCost;
            }
			
			if (m_dragonBucksOwned < m_pcNeeded)
			{ 
                double dragonBucksNeeded = m_pcNeeded - m_dragonBucksOwned;
				// The shortfall is truncated to an int before the lookup, so 59.5 becomes 59.
				m_dragonBuckOptionNeeded = Utilities.GetDragonbucksOptionsForRequiredNumber((int)dragonBucksNeeded);
                if (m_dragonBuckOptionNeeded != null)
                {
                    m_pcToGain = m_dragonBuckOptionNeeded.PcReward;
                    m_iapNeeded = m_dragonBuckOptionNeeded.IapCost;
                }
                else
                {
					Debug.LogError("Unable to get dragon bucks option for SurfaceCollectUnclaimed!");
                    // Returning here skips ShowState, the text updates and BringIn.
                    return;
                }
			}
		}
		
		ShowState();
	
		// Each label is only written when its text differs.
		if (null != m_nextRankValueText && m_nextRankValueText.Text != m_nextRank.ToString())
					{
						m_nextRankValueText.Text = m_nextRank.ToString();
					}

        if (null != m_xpToGainText && m_xpToGainText.Text != m_xpToGain.ToString())
        {
            m_xpToGainText.Text = m_xpToGain.ToString();
        }

        if (null != m_igcToGainText && m_igcToGainText.Text != m_igcToGain.ToString())
        {
            m_igcToGainText.Text = m_igcToGain.ToString();
        }
		
		UIPanel panel = GetComponent<UIPanel>();
		if (null != panel)
		{
			panel.BringIn();
		}
	}
	
	/// <summary>
	/// Sends one match-finish request per stored match ID, passing option 128 as the reward and
	/// waiting one second between requests.
	/// </summary>
	private IEnumerator SendMatchFinishRequest()
    {
		for (int i = 0; i < m_warMarksNeeded; i++)
		{
			int rewardOptionID = 128;
			long matchIDToRequest = m_matchIDsForLeveling[i];
			Messenger<long, int>.BroadcastToAllListeners("EndAPI:RequestOnlineMatchFinish", ref matchIDToRequest, ref rewardOptionID);
			yield return (new WaitForSeconds(1));
		}
	}
	
	/// <summary>
	/// A SUCCESS response only triggers the requests while the war-marks flag is set and the
	/// re-read count covers every match; otherwise the flag stays set. Responses other than SUCCESS
	/// or FAILED change nothing.
	/// </summary>
	private void OnMadePurchase(ref int optionID, ref QuavaVoAPI.PurchaseResponse response, ref string message, ref QuavaVoAPIModels.TransactionResult result)
	{
		if (response == QuavaVoAPI.PurchaseResponse.SUCCESS)
		{
			if (m_needConfirmWarMarks)
			{
				int numWarMarksOwned = QuavaVoAPIUtilities.GetOptionCount(128);
				if (numWarMarksOwned >= m_warMarksNeeded)
				{
					m_needConfirmWarMarks = false;
					StartCoroutine(SendMatchFinishRequest());
				}
				else
				{
					Debug.Log("numWarMarksOwned is still not enough after buying them");
				}
			}
		}
		else if (response == QuavaVoAPI.PurchaseResponse.FAILED)
		{
			m_needConfirmWarMarks = false;
			m_needConfirmDragonBucks = false;
		}
	}
	
	/// <summary>
	/// Fetches the current user record by message, because the balance-change event carries no
	/// data. A rise above the stored balance while waiting on the IAP starts the war-mark purchase.
	/// An unchanged balance dismisses the notice box.
	/// </summary>
	private void OnDragonBucksChanged()
	{
		QuavaVoAPIModels.UserRecord user = null;
		Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref user);
		
		bool balanceHasChanged = m_dragonBuckBeforePurchase < user.PcBalance;
		if (balanceHasChanged && m_needConfirmDragonBucks)
		{
			m_needConfirmDragonBucks = false;
			// Confirmed - okay, time to buy the war marks finally
			int optionID = m_warMarkOptionNeeded.OptionID;
			int parentOptionID = m_warMarkOptionNeeded.ParentOptionID;
					QuavaVoAPI.CurrencyType currencyType = QuavaVoAPI.CurrencyType.PC;
			Messenger<int, int, QuavaVoAPI.CurrencyType>.BroadcastToAllListeners("EndAPI:PurchaseOption", ref optionID, ref parentOptionID, ref currencyType);
			m_needConfirmWarMarks = true;
		}
		else if (m_dragonBuckBeforePurchase == user.PcBalance)
		{
			string ID = "MessageBox_YesNo";
			Messenger<string>.BroadcastToAllListeners("DismissMessageBox", ref ID);
		}
	}
}
