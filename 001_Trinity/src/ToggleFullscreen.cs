/*
 * Each frame, toggles fullscreen when the bound key goes down. With m_WorksWhileChatting off, it
 * first asks whether chat input is being typed and ignores the key if so.
 */
using UnityEngine;

public class ToggleFullscreen : MonoBehaviour
{
    public string m_ToggleFullscreenAxisName = "Toggle Fullscreen";
    public bool m_WorksWhileChatting = true;

    private void Update()
    {
        if(!m_WorksWhileChatting)
        {
            bool isTyping = false;
            // Stays false when no listener answers, so the key still works.
            Messenger<bool>.BroadcastToAllListeners(MsgKeys.GetIsTypingChatInput, ref isTyping);

            if(isTyping)
            {
                return;
            }
        }

        if (InputAdapter.GetKeyDown(Constants.KeyBindID.KeyToggleFullScreen))
        {
            GlobalSettings.ToggleFullScreenInGame();
        }
    }
}
