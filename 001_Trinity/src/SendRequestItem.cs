/*
 * A list row naming one invite target, built from either a friend record (full name plus a
 * portrait loaded from the record's image URL) or a lobby player (username only). Awake wires both
 * buttons to this script. Each press hands this row to the callback the owner registered, so the
 * owner can read back Index and whichever record is set.
 */
using UnityEngine;

public class SendRequestItem : MonoBehaviour
{
	public delegate void ButtonPressDelegate(SendRequestItem item);

	public SpriteText m_TargetName;
	public WebUIImage m_PortraitIcon;
	public UIButton m_ListButton;
	public UIButton m_CloseButton;

	/// <summary>
	/// Stays -1 until the owner assigns a position through Index.
	/// </summary>
	protected int m_Index = -1;
	
	// one of these records will be non-null, the other should be NULL
	protected QuavaVoAPIModels.FriendRecord m_FriendRecord;
	protected NetworkLobby_Client.PlayerInfo m_PlayerInfo;

	protected ButtonPressDelegate m_ListButtonDelegate;
	protected ButtonPressDelegate m_CloseButtonDelegate;

	public int Index
	{
		get
		{
			return m_Index;
		}
		set
		{
			m_Index = value;
		}
	}

	void Awake()
	{
		if (null != m_ListButton)
		{
			// The button finds its handler by name on this script, so the string must match
			// OnListButton exactly.
			m_ListButton.scriptWithMethodToInvoke = this;
			m_ListButton.methodToInvoke = "OnListButton";
		}
		
		if (null != m_CloseButton)
		{
			m_CloseButton.scriptWithMethodToInvoke = this;
			m_CloseButton.methodToInvoke = "OnCloseButton";
		}
	}

	public void SetFromFriendRecord(QuavaVoAPIModels.FriendRecord record)
	{
		m_FriendRecord = record;
		// Clearing the other record means a caller can tell the two kinds apart by which getter
		// returns non-null.
		m_PlayerInfo = null;
		
		if (null != m_TargetName)
		{
			m_TargetName.Text = GetName(record);
		}
		
		if (null != m_PortraitIcon)
		{
			m_PortraitIcon.LoadImage(record.ImageUrl);
		}
	}
	
	public void SetFromPlayerInfo(NetworkLobby_Client.PlayerInfo info)
	{
		m_FriendRecord = null;
		m_PlayerInfo = info;
		
		if (null != m_TargetName)
		{
			m_TargetName.Text = info.Username;
		}
	}

	public QuavaVoAPIModels.FriendRecord GetRecord()
	{
		return m_FriendRecord;
	}
	
	public NetworkLobby_Client.PlayerInfo GetPlayerInfo()
	{
		return m_PlayerInfo;
	}

	public void SetListButtonDelegate(ButtonPressDelegate callback)
	{
		m_ListButtonDelegate = callback;
	}

	public void SetCloseButtonDelegate(ButtonPressDelegate callback)
	{
		m_CloseButtonDelegate = callback;
	}

	/// <summary>
	/// Joins first and last name with one space, so first "A" and last "B" give "A B". A null
	/// record gives an empty string.
	/// </summary>
	public static string GetName(QuavaVoAPIModels.FriendRecord record)
	{
		if (null == record)
		{
			return string.Empty;
		}

		return record.FirstName + " " + record.LastName;
	}

	void OnListButton()
	{
		// With no callback registered, the press is ignored.
		if (null != m_ListButtonDelegate)
		{
			m_ListButtonDelegate(this);
		}
	}

	void OnCloseButton()
	{
		if (null != m_CloseButtonDelegate)
		{
			m_CloseButtonDelegate(this);
		}
	}
}
