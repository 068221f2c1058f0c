/*
 * Runs the chat text field: it shows and hides its panel, takes focus, sends typed text and
 * answers whether chat input is active. Opening shows the panel and gives the field focus after a
 * short delay. Committing strips newlines, broadcasts the text, clears the field and hides the
 * panel unless alwaysVisible is set. A click outside the collider, a cancel or a victory or defeat
 * ends typing. Maintenance messages toggle a popup.
 */
using UnityEngine;

public class ChatInputField : MonoBehaviour
{
    public UITextField myTextFieldChatInput;
    public UIPanel myPanel;

    public bool alwaysVisible = false;
    public bool keepFocusAfterChatInput = false;

    public GameObject notificationPopup;
    public SpriteText maintenanceText;

    /// <summary>
    /// Set true by the focus handler and by the delayed focus step, and cleared at once by
    /// SetTypingChatInput(false). Other objects read it through GetIsTypingChatInput.
    /// </summary>
    private bool isTypingChatInput;

#region Event Handling
    void Start()
    {
        if (null != myTextFieldChatInput)
        {
            // Setup the event delegate
            myTextFieldChatInput.SetCommitDelegate(OnInputCommitted);
            myTextFieldChatInput.SetFocusDelegate(OnInputFieldReceivedFocus);
            // ClearInputField also ends typing mode and broadcasts that focus is off.
            ClearInputField();
            Hide(!alwaysVisible);
        }
    }

    void OnEnable()
    {
        Messenger<bool>.AddListener(gameObject, MsgKeys.GetIsTypingChatInput, OnGetIsTypingChatInput);
        Messenger<int, string, string>.AddListener(gameObject, MsgKeys.DisplayVictoryOrDefeat, OnDisplayVictoryOrDefeat);
        Messenger<string>.AddListener(gameObject, "MaintenanceMessage", OnMaintenanceMessage);
    }

    void OnDisable()
    {
        Messenger<bool>.RemoveListener(gameObject, MsgKeys.GetIsTypingChatInput, OnGetIsTypingChatInput);
        Messenger<int, string, string>.RemoveListener(gameObject, MsgKeys.DisplayVictoryOrDefeat, OnDisplayVictoryOrDefeat);
        Messenger<string>.RemoveListener(gameObject, "MaintenanceMessage", OnMaintenanceMessage);
    }

    void Update()
    {
        // Only a left click made while typing is tested against the chat collider.
        if (isTypingChatInput && Input.GetMouseButtonDown(0))
        {
            CheckForMouseClickOff();
        }
    }

    void OnGetIsTypingChatInput(ref bool ChatMode)
    {
        // Return our flag to tell people whether we are active
        ChatMode = isTypingChatInput;
    }

    void OnInputFieldReceivedFocus(UITextField myField)
    {
        // Prefills only an empty field that is not yet in use. Holding Shift gives "/g ", and
        // holding the slash key gives "/".
        if (!isTypingChatInput && myTextFieldChatInput.Content.Length == 0)
        {
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                myTextFieldChatInput.Text = "/g ";
            }
            else if (Input.GetKey(KeyCode.Slash))
            {
                myTextFieldChatInput.Text = "/";
            }
        }

        isTypingChatInput = true;

        // Inform our parent of our new flag value
        Messenger<bool>.BroadcastToAllListeners(MsgKeys.ChatInputHasFocus, ref isTypingChatInput);
    }

    void OnInputCommitted(IKeyFocusable field)
    {
        ProcessChatInput(myTextFieldChatInput.Content);
    }
#endregion Event Handling

    public void OnChatButtonClicked()
    {
        if (!isTypingChatInput)
        {
            // The focus handler runs now, setting the flag and broadcasting. The UI focus itself
            // follows 0.1 seconds later.
            Hide(false);
            SetTypingChatInput(true);
            OnInputFieldReceivedFocus(myTextFieldChatInput);
        }
        else if (!Input.GetKey(KeyCode.Slash))
        {
            // Clicking again while typing closes the panel and keeps the text, unless the slash
            // key is held.
            OnChatPostponed();
        }
    }

    public void OnChatSendButtonClicked()
    {
        // Sends only while isTypingChatInput is false.
        if (!isTypingChatInput)
        {
            ProcessChatInput(myTextFieldChatInput.Content);
        }
    }

    public void OnChatCancelled()
    {
        // Unlike OnChatPostponed alone, this also discards the typed text.
        OnChatPostponed();
        ClearInputField();
    }

    public void OnChatPostponed()
    {
        if (!alwaysVisible)
        {
            Hide(true);
        }
        SetTypingChatInput(false);
    }

    void OnDisplayVictoryOrDefeat(ref int WinningTeam, ref string PlayerStatsString, ref string GameDataString)
    {
        // The end of a match closes the chat and drops any unsent text.
        OnChatCancelled();
    }

    void OnMaintenanceMessage(ref string message)
    {
        // show the message in a popup
        if (notificationPopup != null)
        {
            // An empty or null message clears the text and hides the popup.
            if (!string.IsNullOrEmpty(message))
            {
                if (maintenanceText != null)
                    maintenanceText.Text = message;
                notificationPopup.SetActive(true);
            }
            else
            {
                if (maintenanceText != null)
                    maintenanceText.Text = string.Empty;
                notificationPopup.SetActive(false);
            }
        }
    }

#region Custom
    void CheckForMouseClickOff()
    {
        // Casts a ray from the mouse position through the first UI camera. A miss on this object's
        // collider closes the chat.
        if (null != collider && UIManager.Exists() && UIManager.instance.uiCameras[0] != null)
        {
            Vector3 v3MousePosition = VelsaZoUtilities.GetStereoscopicCameraMousePosition();
            Ray ray = UIManager.instance.uiCameras[0].camera.ScreenPointToRay(v3MousePosition);
            RaycastHit hit;
            if (!collider.Raycast(ray, out hit, float.PositiveInfinity))
            {
                // Hack: this raycast was not actually performed ON the chat panel, therefore we should hide.
                OnChatPostponed();
            }
        }
    }

    void Hide(bool hide)
    {
        if (null != myPanel)
        {
            // Dismissing also clears UIManager focus so keys stop reaching the field. The enabled
            // check stops the panel from being brought in or dismissed twice.
            if (hide)
            {
                // take advantage of controlIsEnabled to hide text field
                if (myTextFieldChatInput.controlIsEnabled)
                {
                    myPanel.Dismiss();
                    UIManager.instance.FocusObject = null;
                    myTextFieldChatInput.controlIsEnabled = false;
                }
            }
            else if (!myTextFieldChatInput.controlIsEnabled)
            {
                myPanel.BringIn();
                myTextFieldChatInput.controlIsEnabled = true;
            }
        }
    }

    void ProcessChatInput(string textInput)
    {
        // If we had some chat input
        if (textInput.Length > 0)
        {
            // Example: "hi\n" is sent as "hi". Empty input sends nothing but still clears the
            // field and hides the panel.
            textInput = textInput.Replace("\n", string.Empty);
            // Notify our parent
            Messenger<string>.BroadcastToAllListeners(MsgKeys.ChatInputEntered, ref textInput);
        }

        // Clear the field
        ClearInputField();

        if (!alwaysVisible)
        {
            Hide(true);
        }
    }

    void SetUIFocusToChatInputField()
    {
        // Runs from the Invoke in SetTypingChatInput. It turns the field back on and moves UI
        // focus to it.
        isTypingChatInput = true;
        if (null != myTextFieldChatInput)
        {
            myTextFieldChatInput.controlIsEnabled = true;
        }

        if (UIManager.Exists())
        {
            UIManager.instance.FocusObject = myTextFieldChatInput;
        }
    }

    void SetTypingChatInput(bool isTypingInTheTextEntryField)
    {
        if (isTypingInTheTextEntryField)
        {
            // Need to let the mouse click register before we can enable the text input!
            Invoke("SetUIFocusToChatInputField", 0.1f);
        }
        else
        {
            isTypingChatInput = isTypingInTheTextEntryField;
        }

        // The requested state is broadcast at once, even though the flag only turns true when the
        // delayed focus step runs.
        Messenger<bool>.BroadcastToAllListeners(MsgKeys.ChatInputHasFocus, ref isTypingInTheTextEntryField);
    }

    void ClearInputField()
    {
        myTextFieldChatInput.Text = string.Empty;
        SetTypingChatInput(false);
    }
#endregion Custom
}
