using UnityEngine;

/// <summary>
/// A message box panel. Its name is its box ID ("MessageBox_YesNo", "MessageBox_Login", ...): a
/// "MessageBox" or "MessageBoxCustom" for that ID brings it in with its text and buttons, and its
/// buttons call the invoker's accept or cancel method by name. The main menu makes the box from its
/// prefab and sends the first request to it; a box already there answers the requests for its ID
/// itself, so it listens from Awake on, also while hidden.
/// </summary>
public class PanelMessageBox : PanelUtility
{
	public SpriteText m_MessageText;
	public UIButton m_AcceptButton;
	public UIButton m_CancelButton;
	
	protected MonoBehaviour m_Invoker;
	protected string m_MethodAccept;
	protected string m_MethodCancel;
	
	// The authored text, shown again by a request that does not replace it; the authored labels
	// likewise for a request without labels.
	protected string m_DefaultMessage = string.Empty;
	protected string m_DefaultAccept = string.Empty;
	protected string m_DefaultCancel = string.Empty;
	
	public override void Awake()
	{
		base.Awake();
		
		if (m_MessageText != null)
			m_DefaultMessage = m_MessageText.Text;
		if (m_AcceptButton != null)
		{
			m_DefaultAccept = m_AcceptButton.Text;
			m_AcceptButton.scriptWithMethodToInvoke = this;
			m_AcceptButton.methodToInvoke = "OnAccept";
		}
		if (m_CancelButton != null)
		{
			m_DefaultCancel = m_CancelButton.Text;
			m_CancelButton.scriptWithMethodToInvoke = this;
			m_CancelButton.methodToInvoke = "OnCancel";
		}
		
		Messenger<string, MonoBehaviour, string, string>.AddListener(gameObject, "MessageBox", OnMessageBox);
		Messenger<string, MonoBehaviour, string, string, string, string>.AddListener(gameObject, "MessageBoxCustom", OnMessageBoxCustom);
		Messenger<string>.AddListener(gameObject, "DismissMessageBox", OnDismissMessageBox);
		Messenger<string, bool>.AddListener(gameObject, "IsMessageBoxOpen", OnIsMessageBoxOpen);
	}
	
	void OnDestroy()
	{
		Messenger<string, MonoBehaviour, string, string>.RemoveListener(gameObject, "MessageBox", OnMessageBox);
		Messenger<string, MonoBehaviour, string, string, string, string>.RemoveListener(gameObject, "MessageBoxCustom", OnMessageBoxCustom);
		Messenger<string>.RemoveListener(gameObject, "DismissMessageBox", OnDismissMessageBox);
		Messenger<string, bool>.RemoveListener(gameObject, "IsMessageBoxOpen", OnIsMessageBoxOpen);
	}
	
	void OnMessageBox(ref string ID, ref MonoBehaviour Invoker, ref string MethodAccept, ref string MethodCancel)
	{
		if (ID != name)
			return;
		
		Show(Invoker, MethodAccept, MethodCancel, m_DefaultMessage, null, null);
	}
	
	/// <summary>
	/// CustomButtonText is "accept|cancel". An empty or "hide" label hides its button, so "|OK" is
	/// the single-button form; text without '|' labels the accept button alone. An empty message
	/// keeps the box's own text.
	/// </summary>
	void OnMessageBoxCustom(ref string ID, ref MonoBehaviour Invoker, ref string MethodAccept, ref string MethodCancel, 
		ref string CustomMessage, ref string CustomButtonText)
	{
		if (ID != name)
			return;
		
		string[] labels = (CustomButtonText ?? string.Empty).Split('|');
		Show(Invoker, MethodAccept, MethodCancel, string.IsNullOrEmpty(CustomMessage) ? m_DefaultMessage : CustomMessage,
		     labels[0], labels.Length > 1 ? labels[1] : string.Empty);
	}
	
	void OnDismissMessageBox(ref string ID)
	{
		if (ID == name)
			Close();
	}
	
	void OnIsMessageBoxOpen(ref string ID, ref bool isOpen)
	{
		if (ID == name && m_IsVisible)
			isOpen = true;
	}
	
	protected void Show(MonoBehaviour invoker, string methodAccept, string methodCancel, string message, string accept, string cancel)
	{
		m_Invoker = invoker;
		m_MethodAccept = methodAccept;
		m_MethodCancel = methodCancel;
		
		if (m_MessageText != null)
			m_MessageText.Text = message;
		SetButton(m_AcceptButton, accept, m_DefaultAccept);
		SetButton(m_CancelButton, cancel, m_DefaultCancel);
		Debug.Log(string.Format("Message box {0}: {1} [{2}|{3}]", name, message,
		                        m_AcceptButton != null && m_AcceptButton.gameObject.activeSelf ? m_AcceptButton.Text : string.Empty,
		                        m_CancelButton != null && m_CancelButton.gameObject.activeSelf ? m_CancelButton.Text : string.Empty));
		
		BringIn();
	}
	
	// A null label shows the button with its authored label.
	static void SetButton(UIButton button, string label, string authored)
	{
		if (button == null)
			return;
		
		bool shown = label == null || (label.Length > 0 && label != "hide");
		button.gameObject.SetActive(shown);
		if (shown)
			button.Text = label ?? authored;
	}
	
	void OnAccept()
	{
		Answer(m_MethodAccept);
	}
	
	void OnCancel()
	{
		Answer(m_MethodCancel);
	}
	
	// The box closes first, so the invoker's method may ask for the same box again.
	void Answer(string method)
	{
		MonoBehaviour invoker = m_Invoker;
		Close();
		if (invoker != null && !string.IsNullOrEmpty(method))
			invoker.Invoke(method, 0.0f);
	}
	
	protected void Close()
	{
		m_Invoker = null;
		DismissIfVisible();
	}
	
	public override void OnBringInStart(EZTransition EZTFinished)
	{
		base.OnBringInStart(EZTFinished);
		bool bringIn = true;
		Messenger<bool>.Broadcast(gameObject, "MessageBoxPanelChange", ref bringIn, true);
	}
	
	public override void OnDismissStart(EZTransition EZTFinished)
	{
		base.OnDismissStart(EZTFinished);
		bool bringIn = false;
		Messenger<bool>.Broadcast(gameObject, "MessageBoxPanelChange", ref bringIn, true);
	}
}
