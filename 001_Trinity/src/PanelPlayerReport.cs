/*
 * Collects either general feedback or a player report and broadcasts it as a PlayerReportData
 * message. For player reports, an "OpenPlayerReport" message stores the target's name and account
 * id and requests a message box holding this panel. A dropdown built in Start from m_SubtypeValues
 * picks the subtype, and PlayerReport_Send refuses to send until one is chosen, shaking the
 * subtype label instead. Feedback is sent when the box goes out, and only if text was typed.
 */
using UnityEngine;
using System.Collections; // IEnumerator


public class PanelPlayerReport : MonoBehaviour
{
	public UITextField m_EditBox;
	public SpriteText m_ReportedPlayerName;
	public ReportType m_ReportType;
	public DropdownValues m_SubtypeDropdownValues;
	public string[] m_SubtypeValues;
	public SpriteText m_SubtypeLabel;
	/// <summary>
	/// Overwritten in Start with the label's local position, so the shake in AnimateLabel always
	/// settles back there.
	/// </summary>
	public Vector3 m_SubtypeLabelPosition;
	
	protected string m_OriginalEditBoxText = string.Empty;
	/// <summary>
	/// -1 means no target; SendReport copies only non-negative ids and resets this after each send.
	/// </summary>
	protected long m_ReportedEndAccountID = -1;
	/// <summary>
	/// -1 means no subtype chosen yet.
	/// </summary>
	protected int m_CurrentSubType = -1;
	
	/// <summary>
	/// Cast to byte as the report Type, so FEEDBACK sends 0 and REPORT_PLAYER sends 1.
	/// </summary>
	public enum ReportType : int { FEEDBACK, REPORT_PLAYER }
	/// <summary>
	/// Inspector references for the subtype dropdown; entries are placed from m_DropdownParent by
	/// the initial offset plus spacing times index.
	/// </summary>
	[System.Serializable]
	public class DropdownValues
	{
		public SpriteText m_DropdownSelectionText;
		public UIComboBoxEntry m_DropdownEntryPrefab;
		public GameObject m_DropdownParent;
		public UIPanelManager m_DropdownPanelManager;
		
		public Vector3 m_DropdownInitialOffset = Vector3.zero;
		public Vector3 m_DropdownEntrySpacing = Vector3.zero;
	}
	
	public void OnEnable()
	{
		Messenger<bool>.AddListener(gameObject, "MessageBoxPanelChange", OnMessageBoxPanelChange);
		Messenger<string,long>.AddListener(gameObject, "OpenPlayerReport", OnOpenPlayerReport);
		Messenger<int>.AddListener(gameObject, "PlayerReportSubtypeEntrySelected", OnPlayerReportSubtypeEntrySelected);
	}
	
	public void OnDisable()
	{
		Messenger<bool>.RemoveListener(gameObject, "MessageBoxPanelChange", OnMessageBoxPanelChange);
		Messenger<string,long>.RemoveListener(gameObject, "OpenPlayerReport", OnOpenPlayerReport);
		Messenger<int>.RemoveListener(gameObject, "PlayerReportSubtypeEntrySelected", OnPlayerReportSubtypeEntrySelected);
	}
	
	public void Start()
	{
		if(null != m_EditBox && null != m_EditBox.spriteText)
		{
			// Kept so every reopening can restore the edit box's original text.
			m_OriginalEditBoxText = m_EditBox.spriteText.Text;
		}
		
		if(null != m_SubtypeLabel)
		{
			m_SubtypeLabelPosition = m_SubtypeLabel.transform.localPosition;
		}
		
		PopulateDropdown();
	}
	
	private void OnMessageBoxPanelChange(ref bool bringIn)
	{
		// Leaving a feedback panel sends whatever was typed.
		if(!bringIn && m_ReportType == ReportType.FEEDBACK)
		{
			SendReport();
		}
		
		if(bringIn)
		{
			if(m_ReportType == ReportType.REPORT_PLAYER)
			{
				// Each new player report starts with no subtype selected.
				ResetSelection();
			}
			
			if(null != m_EditBox)
			{
				m_EditBox.Text = string.Empty;

				if(null != m_EditBox.spriteText)
				{
					m_EditBox.spriteText.Text = m_OriginalEditBoxText;
				}
			}
		}
		
		// The same flag is forwarded, so player controls stay locked while the box is in and
		// unlock when it leaves.
		Messenger<bool>.BroadcastToAllListeners("SetPlayerControlsLocked", ref bringIn);
	}
	
	private void SendReport()
	{
		string endAPIMessage = (null != m_EditBox) ? m_EditBox.Text : string.Empty;
		// Empty feedback is dropped, but a player report may go out with an empty message.
		if(m_ReportType == ReportType.FEEDBACK && string.IsNullOrEmpty(endAPIMessage))
		{
			return;
		}
		
		QuavaVoAPIModels.PlayerReportData reportData = new QuavaVoAPIModels.PlayerReportData();
		if(m_ReportedEndAccountID >= 0)
		{
			reportData.ReportedEndAccountID = m_ReportedEndAccountID;
		}
		if(MetricsAPI.s_MatchID != 0)
		{
			reportData.MatchID = MetricsAPI.s_MatchID;
		}
		reportData.Type = (byte)m_ReportType;
		if(m_ReportType == ReportType.REPORT_PLAYER)
		{
			// The selected dropdown index, narrowed to short.
			reportData.Subtype = (short)m_CurrentSubType;
		}
		reportData.Message = string.IsNullOrEmpty(endAPIMessage) ? string.Empty : endAPIMessage;
		
		// Send the report
		Messenger<QuavaVoAPIModels.PlayerReportData>.BroadcastToAllListeners("EndAPI:PlayerReport", ref reportData);
		
		// Cleared so a later report cannot carry the previous target's id.
		m_ReportedEndAccountID = -1;
	}
	
	private void OnOpenPlayerReport(ref string PlayerName, ref long PlayerEndAccountID)
	{
		if(m_ReportType != ReportType.REPORT_PLAYER)
		{
			return;
		}
		
		if(null != m_ReportedPlayerName)
		{
			m_ReportedPlayerName.Text = PlayerName;
		}
		m_ReportedEndAccountID = PlayerEndAccountID;
		
		string objName = name;
		MonoBehaviour panel = this;
		string message = string.Empty;
		string messageParams = string.Empty;
		// The object's name identifies the box, matching the name later passed to
		// DismissMessageBox.
		Messenger<string,MonoBehaviour,string,string>.Broadcast(gameObject, "MessageBox", ref objName, ref panel, ref message, ref messageParams, false);
	}
	
	private void OnPlayerReportSubtypeEntrySelected(ref int Index)
	{
		if(null == m_SubtypeDropdownValues || m_ReportType != ReportType.REPORT_PLAYER)
		{
			return;
		}
		
		m_CurrentSubType = Index;
		// An index past the end of m_SubtypeValues still becomes the subtype but leaves the
		// selection text unchanged.
		if(m_SubtypeValues.Length > Index)
		{
			m_SubtypeDropdownValues.m_DropdownSelectionText.Text = m_SubtypeValues[Index];
		}
		
		m_SubtypeDropdownValues.m_DropdownPanelManager.Dismiss();
	}
	
	private void PlayerReport_Send()
	{
		// Nothing picked: flash the label rather than send.
		if(m_CurrentSubType < 0)
		{
			StartCoroutine(AnimateLabel(m_SubtypeLabel, m_SubtypeLabelPosition));
			return;
		}
		
		SendReport();
		
		string objName = name;
		Messenger<string>.Broadcast(gameObject, "DismissMessageBox", ref objName);
	}
	
	private void ResetSelection()
	{
		m_CurrentSubType = -1;
		if(null != m_SubtypeDropdownValues)
		{
			m_SubtypeDropdownValues.m_DropdownSelectionText.Text = "<Click To Choose>";
		}
	}

	private void PopulateDropdown()
	{
		if(null == m_SubtypeDropdownValues || m_ReportType != ReportType.REPORT_PLAYER)
		{
			return;
		}
		
		ResetSelection();
		
		for(int i = 0; i < m_SubtypeValues.Length; ++i)
		{
			// With offset (0,0,0) and spacing (0,-20,0), entry 2 lands 40 units below the parent's
			// position.
			UIComboBoxEntry entry = Instantiate(m_SubtypeDropdownValues.m_DropdownEntryPrefab, m_SubtypeDropdownValues.m_DropdownParent.transform.position + m_SubtypeDropdownValues.m_DropdownInitialOffset + m_SubtypeDropdownValues.m_DropdownEntrySpacing * (float)i, Quaternion.identity) as UIComboBoxEntry;
			entry.transform.parent = m_SubtypeDropdownValues.m_DropdownParent.transform;
			entry.m_Index = i;
			
			Utilities.UpdateTextOnParentAndChildren(entry.GetComponentInChildren<SpriteText>(), m_SubtypeValues[i]);
		}
	}

	private IEnumerator AnimateLabel(SpriteText label, Vector3 labelPosition)
	{
		if(null == m_SubtypeLabel)
		{
			yield break;
		}

		float duration = 1.0f;
		Color animColor = Color.red;
		Color normalColor = Color.white;
		float shakeFrequency = 8.0f;
		float shakeAmplitude = 4.0f;

		float curTime = Time.time;

		while(true)
		{
			float delta = Time.time - curTime;
			if(delta >= duration)
			{
				// After one second the label snaps back to white and its stored position.
				label.Color = Color.white;
				label.transform.localPosition = labelPosition;
				break;
			}

			float normalizedDelta = delta / duration;

			Color curColor = Color.white;
			// Fades from red at the start to white at the end.
			curColor.r = Mathf.Lerp(animColor.r, normalColor.r, normalizedDelta);
			curColor.g = Mathf.Lerp(animColor.g, normalColor.g, normalizedDelta);
			curColor.b = Mathf.Lerp(animColor.b, normalColor.b, normalizedDelta);
			label.Color = curColor;

			Vector3 curPos = labelPosition;
			// Eight sine cycles over the duration whose amplitude shrinks linearly from 4 to 0; at
			// normalizedDelta 0.5 the swing is at most 2 units.
			curPos.x += shakeAmplitude * (1.0f - normalizedDelta) * Mathf.Sin(normalizedDelta * 2 * Mathf.PI * shakeFrequency);
			label.transform.localPosition = curPos;

			yield return null;
		}
	}
}
