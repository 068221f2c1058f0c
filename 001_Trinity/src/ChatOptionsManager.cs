using System.Collections.Generic;
using QuavaVo.Localization;
using UnityEngine;

/// <summary>
/// Manages the button options for filtering specific chat languages
/// </summary>
public class ChatOptionsManager : MonoBehaviour
{
    private bool m_IsPanelShowing;
    /// <summary>
    /// List of language filter buttons
    /// </summary>
    public UIScrollList m_LanguageFilterList;
    public GameObject m_LanguageFilterButtonPrefab;
    /// <summary>
    /// Panel to display
    /// </summary>
    public UIPanel m_ChatFilterPanel;
    public UIBtnChangePanel m_OptionsButton;

    #region MonoBehaviour Methods

    private void OnEnable()
    {
        // The listener is tied to this gameObject and removed again in OnDisable, so a disabled
        // manager ignores dismiss requests.
        Messenger.AddListener(gameObject, "OnDismissRequested", OnDismissPanelRequested);
    }

    private void OnDisable()
    {
        Messenger.RemoveListener(gameObject, "OnDismissRequested", OnDismissPanelRequested);
    }

    private void Start()
    {
        //Populate the scroll list with all available supported options
        var langOptions = LocalizationManager.SupportedChatLanguages;
        // One button is made per supported chat language; the key is the locale code and the value
        // is the label text.
        foreach (KeyValuePair<Locale, string> pair in langOptions)
        {
            //Create a new button from the prefab
            GameObject newButton = Instantiate(m_LanguageFilterButtonPrefab) as GameObject;
            ChatItemButton chatButton = newButton.GetComponent<ChatItemButton>() as ChatItemButton;
            // An instance whose prefab has no ChatItemButton is not added to the scroll list.
            if (chatButton)
            {
                chatButton.LanguageText.Text = pair.Value;
                chatButton.LanguageCode = pair.Key;
                m_LanguageFilterList.AddItem(newButton);
            }
        }
    }

    private void Update()
    {
    }

    #endregion

    private void OptionsButtonPressed()
    {
        m_IsPanelShowing = !m_IsPanelShowing;
    }

    /// <summary>
    /// Called when the UI wants to close
    /// </summary>
    private void OnDismissPanelRequested()
    {
        // A UIPanelManager on this object takes priority; m_ChatFilterPanel is dismissed directly
        // only when there is none.
        var ps = GetComponent<UIPanelManager>();
        if (ps != null)
        {
            ps.Dismiss();
        }
        else
        {
            m_ChatFilterPanel.Dismiss();
        }
    }
}
