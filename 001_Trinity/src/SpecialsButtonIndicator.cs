/*
 * Shows m_NewSpecialsIndicator when a "SpecialAvailable" message reports a new special, and hides
 * it while the player is in the lobby room. m_InLobby keeps the last lobby state, so special
 * messages that arrive in the lobby are ignored.
 */
using UnityEngine;

public class SpecialsButtonIndicator : MonoBehaviour
{
    public GameObject m_NewSpecialsIndicator;

    private bool m_InLobby;

    private void OnEnable()
    {
        Messenger<bool>.AddListener(gameObject, "SpecialAvailable", OnNewDailyEvent);
        Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
    }

    private void OnDisable()
    {
        Messenger<bool>.RemoveListener(gameObject, "SpecialAvailable", OnNewDailyEvent);
        Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
    }

    private void OnNewDailyEvent(ref bool haveNewDaily)
    {
        // Inside the lobby, availability updates are dropped so that they cannot reveal the hidden
        // indicator.
        if (!m_InLobby && null != m_NewSpecialsIndicator)
        {
            Utilities.HideAllRecursively(m_NewSpecialsIndicator.gameObject, !haveNewDaily);
        }
    }

    private void OnJoinedLobbyRoom(ref bool joinedLobby)
    {
        m_InLobby = joinedLobby;
        if (null != m_NewSpecialsIndicator)
        {
            // Leaving the lobby (false) unhides the indicator straight away. It stays shown until
            // the next "SpecialAvailable" message sets it again.
            Utilities.HideAllRecursively(m_NewSpecialsIndicator.gameObject, joinedLobby);
        }
    }
}
