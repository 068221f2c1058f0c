/*
 * Shows the countdown for one forge element and sends its forge and finish requests.
 * UpdateExpirationDate restarts a single coroutine that, twice a second, fills m_ProgressBar and
 * m_ProgressText from the time left until expireTime, using the minutes per upgrade from the
 * ForgeDefinition obtained by broadcast. Forge and FinishNow check the lobby connection and the
 * user's option ownership, and show a one-button message box through DialogOk when a check fails.
 * When the checks pass, they broadcast a request carrying ForgeManager.ActiveWeaponID and
 * m_ElementName, then hide the element's GUI.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using QuavaVo.Localization;

public class ForgeElementUI : MonoBehaviour
{
	public ForgeElement.State m_State;

	public int m_OptionID;
	[HideInInspector]
	public string m_ElementName = string.Empty;
	public UIProgressBar m_ProgressBar;
	public SpriteText m_ProgressText;
	public BasicEffect m_UpgradeEffect;

	public void UpdateExpirationDate( DateTime expireTime )
	{
		Utilities.HideParentAndChildrenButtonsSpritesAndText(this.gameObject, false);
		// Stopping by name first keeps only one countdown running when a new expiry time arrives;
		// stopping by string affects coroutines started by string, as on the next line.
		this.StopCoroutine("ProgressBarCoroutine");

		this.StartCoroutine("ProgressBarCoroutine", expireTime);
	}

	protected IEnumerator ProgressBarCoroutine(DateTime expireTime)
	{
		ForgeDefinition fDef = null;
		// Fetched once per countdown. If no listener answers, fDef stays null and the bar stays at
		// 0 while the text still counts down.
		Messenger<ForgeDefinition>.BroadcastToAllListeners("GetForgeDefinition", ref fDef);

		while (true)
		{
			DateTime curTime = DateTime.UtcNow;
			if (expireTime <= curTime)
			{
				if (null != this.m_ProgressBar) { this.m_ProgressBar.Value = 1.0f; }
				Utilities.UpdateTextOnParentAndChildren(m_ProgressText, Utilities.TimeSpanToHourMinSec(TimeSpan.Zero));
				break;
			}

			TimeSpan remaining = expireTime - curTime;

			// The fill is the elapsed share of the upgrade time: with m_MinutesToUpgrade 60 and 15
			// minutes left, 15/60 = 0.25, so the bar shows 0.75. Clamp01 holds the bar at 0 when
			// the remaining time is longer than a full upgrade.
			if (null != this.m_ProgressBar) { this.m_ProgressBar.Value = null != fDef ? (1.0f - Mathf.Clamp01((float)(remaining.TotalMinutes/fDef.m_MinutesToUpgrade))) : 0f; }
			Utilities.UpdateTextOnParentAndChildren(m_ProgressText, Utilities.TimeSpanToHourMinSec(remaining));
			yield return new WaitForSeconds(0.5f);
		}
	}

	public void HideGuiImmediate()
	{
		Utilities.HideParentAndChildrenButtonsSpritesAndText(this.gameObject, true);
	}

	private void DialogOk( string customMessage )
	{
		MonoBehaviour thisScript = this;
		string acceptFunc = string.Empty;
		string cancelFunc = string.Empty;
		string boxName = "MessageBox_YesNo";
		string customButtonText = "|" + LocalizationManager.Translate("UImainmenuassets_OK");

		Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref boxName, ref thisScript, ref acceptFunc, ref cancelFunc, ref customMessage, ref customButtonText);
	}

	private void FinishNow()
	{
		bool isConnected = false;
		Messenger<bool>.BroadcastToAllListeners(MsgKeys.IsConnectedToLobby, ref isConnected);
		if (!isConnected)
		{
			DialogOk(LocalizationManager.Translate("Error_Youmustbeconnected"));
			return;
		}

		const int WEAPONATTACHMENTBASEID = 4342;
		QuavaVoAPIModels.Option fOptionData;
		// A failed option lookup returns with no dialog.
		if (!QuavaVoAPIUtilities.GetOption( WEAPONATTACHMENTBASEID, out fOptionData, Locale.xx ))
		{ return; }
		QuavaVoAPIModels.UserOption fUserData = fOptionData.UserValues;

		// A null or empty UserValues counts as owning none of the option, which the error names by
		// its Name.
		if (null == fUserData || fUserData.Count <= 0)
		{
			DialogOk(LocalizationManager.Translate("Error_Youneedtohaveatleast1", null, fOptionData.Name));
		}
		else
		{
			Messenger<int, string>.BroadcastToAllListeners("RequestFinishForgeElement", ref ForgeManager.ActiveWeaponID, ref m_ElementName);
			HideGuiImmediate();
		}
	}

	private void HelpFinish()
	{
	}

	private void Forge()
	{
		// With an m_OptionID of zero or less, every check below is skipped and the upgrade request
		// is sent directly.
		if (m_OptionID > 0)
		{
			bool isConnected = false;
			Messenger<bool>.BroadcastToAllListeners(MsgKeys.IsConnectedToLobby, ref isConnected);
			if (!isConnected)
			{
				DialogOk(LocalizationManager.Translate("Error_Youmustbeconnected"));
				return;
			}

			QuavaVoAPIModels.Option fOptionData;
			if (!QuavaVoAPIUtilities.GetOption( m_OptionID, out fOptionData, Locale.xx ))
			{ return; }
			QuavaVoAPIModels.UserOption fUserData = fOptionData.UserValues;

			if (null == fUserData || fUserData.Count <= 0)
			{
				DialogOk(LocalizationManager.Translate("Error_Youneedtohaveatleast1", null, fOptionData.Name));
				return;
			}

			List<ForgeManager.ForgeInProgress> allForgeInProgress = null;
			Messenger<List<ForgeManager.ForgeInProgress>>.BroadcastToAllListeners("GetAllForgeInProgress", ref allForgeInProgress);

			// Forging is allowed only when nothing is in progress, or when the single running
			// forge belongs to ForgeManager.ActiveWeaponID. Two or more running forges are refused
			// whatever their weapon.
			if (null != allForgeInProgress && allForgeInProgress.Count > 0)
			{
				if (allForgeInProgress.Count > 1 || allForgeInProgress[0].optionID != ForgeManager.ActiveWeaponID)
				{
					DialogOk(LocalizationManager.Translate("Error_Sorryyoucannotbeginforging"));
					return;
				}
			}
		}

		Messenger<int, string>.BroadcastToAllListeners("RequestUpgradeForgeElement", ref ForgeManager.ActiveWeaponID, ref m_ElementName);
		HideGuiImmediate();
	}

}
