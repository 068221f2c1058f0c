/*
 * Pressing sets the global chat language to LanguageCode, then broadcasts a dismiss request. Start
 * and Update do nothing.
 */
using UnityEngine;
using QuavaVo.Localization;

public class ChatItemButton : MonoBehaviour
{
    public SpriteText LanguageText;
    public Locale LanguageCode = Locale.en;

    void Start()
    {
    }

    void Update()
    {
    }

#region Event Handlers
    void ChatItemButtonPressed()
    {
        GlobalSettings.SetChatLanguage(LanguageCode);
        Messenger.BroadcastToAllListeners("OnDismissRequested");
    }
#endregion Event Handlers
}
