/*
 * Finds the object named Message_Manager at start and caches its MessageManager; when the slider
 * calls SliderMoved, every chat message tagged "ChatListItem" is un-faded.
 */
using UnityEngine;

public class ChatSliderMoved : MonoBehaviour
{
    private MessageManager m_MessageManager;

    #region Monobehaviour Functions
    private void Start()
    {
        // The lookup is by exact object name in the loaded scene, and a failure is only logged,
        // never retried.
        GameObject go = GameObject.Find("Message_Manager");

        if(null != go)
        {
            m_MessageManager = go.GetComponent<MessageManager>();

            if(null == m_MessageManager)
            {
                Debug.LogError("Failed to get MessageManager component from Message_Manager object");
            }
        }
        else
        {
            Debug.LogError("Failed to get Message_Manager");
        }
    }

    private void Update()
    {
    }
    #endregion

    /// <summary>
    /// Make the chat messages appear when the slider is moved
    /// </summary>
    private void SliderMoved()
    {
        m_MessageManager.UnFadeAllMessages("ChatListItem");
    }
}
