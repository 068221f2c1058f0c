/*
 * Broadcasts m_ActNumber to request an act panel. BringIn and BringInDetails send the same details
 * message, BringInIntro sends the intro one and BringInActStages the stage panel one.
 */
using UnityEngine;

public class BringInActPanel : MonoBehaviour
{
    public int m_ActNumber;

    void BringIn()
    {
        Messenger<int>.BroadcastToAllListeners("BringInActDetailsPanel", ref m_ActNumber);
    }

    void BringInDetails()
    {
        Messenger<int>.BroadcastToAllListeners("BringInActDetailsPanel", ref m_ActNumber);
    }

    void BringInIntro()
    {
        Messenger<int>.BroadcastToAllListeners("BringInActIntroPanel", ref m_ActNumber);
    }

    void BringInActStages()
    {
        Messenger<int>.BroadcastToAllListeners("BringInActPanel", ref m_ActNumber);
    }
}
