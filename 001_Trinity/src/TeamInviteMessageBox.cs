using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using QuavaVo.Localization;
using QuavaVoAPIModels;

/// <summary>
/// This allows players to join parties and invite each other to join parties.
/// This functionality is different from game to game.
/// </summary>
public class TeamInviteMessageBox : MonoBehaviour
{
	#region Public Members
	public SpriteText m_PlayerToInvite;
	public bool AdminOnly;

	//buttons when in moderator mode
	public UIRadioBtn m_BtnDuration_15min;
	public UIRadioBtn m_BtnDuration_1hr;
	public UIRadioBtn m_BtnDuration_4hr;
	public UIRadioBtn m_BtnDuration_12hr;
	public UIRadioBtn m_BtnDuration_1day;
	public UIRadioBtn m_BtnDuration_2day;
	public UIRadioBtn m_BtnDuration_3day;
	public UIRadioBtn m_BtnDuration_Indefinite;

	public UITextField m_TextFieldReason;

	public UIButton m_BtnKick;
	public UIButton m_BtnBan;

	#endregion

	#region Protected Members

	protected string m_OriginalReasonMessage;

	#endregion

	#region Private Members

	private long endIDOfTarget = -1;
    private string platformIDOfTarget = string.Empty;
    private PlatformExtraInfo.Platform platformOfTarget = PlatformExtraInfo.Platform.UNKNOWN;
	#endregion


	public void Awake()
	{
		if(null != m_TextFieldReason)
		{
			m_OriginalReasonMessage = m_TextFieldReason.Text;
		}
	}

	public void OnEnable()
	{
		Messenger<long, bool, string, string, PlatformExtraInfo.Platform>.AddListener(gameObject, "OnShowChatOptions", ShowChatOptionsMenu);
	}

	public void OnDisable()
	{
		Messenger<long, bool, string, string, PlatformExtraInfo.Platform>.RemoveListener(gameObject, "OnShowChatOptions", ShowChatOptionsMenu);
	}


	private void DismissSelf()
	{
		UIPanel panel = GetComponent<UIPanel>();
		if(panel)
		{
			panel.Dismiss();
		}
	}




	/// <summary>
	/// Stores the target even when this panel stays hidden, so an admin panel and a player panel
	/// can both listen and only the one whose AdminOnly matches the caller's role is brought in.
	/// </summary>
	private void ShowChatOptionsMenu(ref long endID, ref bool isAdminOrDeveloper, ref string nameToInvite, ref string platformID,
                                     ref PlatformExtraInfo.Platform platform)
	{
		UIPanel panel = GetComponent<UIPanel>();

		m_PlayerToInvite.Text = nameToInvite;
		endIDOfTarget = endID;
        platformIDOfTarget = platformID;
        platformOfTarget = platform;

		if(isAdminOrDeveloper)
		{
			//show admin only controls
			if(AdminOnly && null != panel) panel.BringIn();                
		}
		else
		{
			//show regular player controls
			if(!AdminOnly && null != panel) panel.BringIn();
		}

		RefreshControls();
	}


	/// <summary>
	/// Indefinite, kick and ban are shown only when GlobalSettings.IsDev is set.
	/// </summary>
	private void RefreshControls()
	{
		if(null != m_BtnDuration_Indefinite)
		{
			Utilities.HideAllRecursively(m_BtnDuration_Indefinite.gameObject, !GlobalSettings.IsDev);
		}

		if(null != m_BtnKick)
		{
			Utilities.HideAllRecursively(m_BtnKick.gameObject, !GlobalSettings.IsDev);
		}

		if(null != m_BtnBan)
		{
			Utilities.HideAllRecursively(m_BtnBan.gameObject, !GlobalSettings.IsDev);
		}
	}


	//invite the player to your team
	public void TeamButtonPressed()
	{
		// Targets whichever player was last passed to ShowChatOptionsMenu; the id stays -1 until
		// that has run.
		Messenger<long>.BroadcastToAllListeners("RequestInviteToParty", ref endIDOfTarget);
		DismissSelf();
	}

	//cancel the conversation with the player
	public void TeamCancelPressed()
	{
		DismissSelf();
	}

	//send a neighbor invite to the player
	public void NeighborButtonPressed()
	{
		string requestorID = string.Empty;
		QuavaVoAPIModels.UserRecord user = null;
		Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref user);
		requestorID = user.PlatformUserID;
		
		Messenger<string, string>.BroadcastToAllListeners("EndAPI:AddNeighborPlayer", ref platformIDOfTarget, ref requestorID);
		DismissSelf();
		// Called by name through Invoke, so renaming RequestFriendsRefresh silently stops the
		// refresh. The 4 second delay gives the neighbour request time to land before friends are
		// reloaded.
		Invoke("RequestFriendsRefresh",4);
	}


	public void IgnoreButtonPressed()
	{
		Messenger<long>.BroadcastToAllListeners("IgnorePlayer", ref endIDOfTarget);
		DismissSelf();
	}

	//cancel the conversation with the player
	public void IgnoreCancelButtonPressed()
	{
		DismissSelf();
	}

    private void RequestFriendsRefresh()
    {
        Messenger.BroadcastToAllListeners("RequestFriendRefresh");
    }




	public void BanButtonPressed()
	{
		int banMinutes = GetBanMinutes();
		int banRole = 2;        //2 is banned
		string banMessage = GetBanMessage();

		Messenger<long, int, int, string, PlatformExtraInfo.Platform>.BroadcastToAllListeners("EndAPI:BanPlayer", ref endIDOfTarget, ref banMinutes, ref banRole, ref banMessage, ref platformOfTarget);
		DismissSelf();

		//invoke a kick after a short delay because the banning needs to be transmitted to the server first.
		StartCoroutine(KickAfterDelay(endIDOfTarget));
	}


	public void MuteButtonPressed()
	{
		int banMinutes = GetBanMinutes();
		int banRole = 3;        //3 is mute
		string banMessage = GetBanMessage();

		Messenger<long, int, int, string, PlatformExtraInfo.Platform>.BroadcastToAllListeners("EndAPI:BanPlayer", ref endIDOfTarget, ref banMinutes, ref banRole, ref banMessage, ref platformOfTarget);
		DismissSelf();

		//invoke a kick after a short delay because the banning needs to be transmitted to the server first.
		StartCoroutine(KickAfterDelay(endIDOfTarget));
	}


	IEnumerator KickAfterDelay(long accountID)
	{
		yield return new WaitForSeconds(2);
		Messenger<long>.BroadcastToAllListeners("KickPlayer", ref accountID);
	}


	public void KickButtonPressed()
	{
		Messenger<long>.BroadcastToAllListeners("KickPlayer", ref endIDOfTarget);
		DismissSelf();
	}


	/// <summary>
	/// This returns the currently selected ban duration
	/// </summary>
	public int GetBanMinutes()
	{
		//how long of a ban do they want?
		if(null != m_BtnDuration_15min && m_BtnDuration_15min.Value)
		{
			return 15;
		}

		if(null != m_BtnDuration_1hr && m_BtnDuration_1hr.Value)
		{
			return 60;
		}
		
		if(null != m_BtnDuration_4hr && m_BtnDuration_4hr.Value)
		{
			return 60*4;
		}
		
		if(null != m_BtnDuration_12hr && m_BtnDuration_12hr.Value)
		{
			return 60*12;
		}
		
		if(null != m_BtnDuration_1day && m_BtnDuration_1day.Value)
		{
			return 60*24;
		}
		
		if(null != m_BtnDuration_2day && m_BtnDuration_2day.Value)
		{
			return 60*24*2;
		}
		
		if(null != m_BtnDuration_3day && m_BtnDuration_3day.Value)
		{
			return 60*24*3;
		}
		
		//if none are selected, use indefinite
		return 100000000;
	}


	/// <summary>
	/// Get the ban message if they typed one, empty otherwise
	/// </summary>
	public string GetBanMessage()
	{
		// Text equal to the placeholder captured in Awake counts as no reason typed.
		if(null != m_TextFieldReason && m_TextFieldReason.Text != m_OriginalReasonMessage)
		{
			return m_TextFieldReason.Text;
		}

		return string.Empty;
	}
}
