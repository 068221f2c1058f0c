using UnityEngine;
using System.Collections;

/// <summary>
/// Challenge that requires the player to finish a map within a certain time.
/// </summary>
public class ChallengeTime : ChallengeBase
{
    protected int m_TimeLimit;

    /// <summary>
    /// Activates the challenge script when a map is loaded. Usually called via ChallengeManager
    /// after Awake().
    /// <param name="initData">Parameters passed in to this script (time limit).</param>
    /// </summary>
    public override void Activate(string initData)
    {
        // Only a warning. With no data the limit is 0, so the challenge fails as soon as any game
        // time has passed.
        if (string.IsNullOrEmpty(initData))
        {
            Debug.LogWarning("Missing Init Data For Time Challenge!  No Idea How Long To Wait!");
        }

        m_TimeLimit = ParseTime(initData);
        StartCoroutine("MonitorTimeLimit");
    }

    /// <summary>
    /// Uses localization to display the name of the challenge to the user.
    /// <param name="initData">Parameters passed in to this script (time limit).</param>
    /// </summary>
    public override string GetTitle(string initData)
    {
        int timeLimit = ParseTime(initData);
        // The limit is in seconds, so 125 shows "2:05". Hours are not shown: 3660 shows "1:00".
        System.TimeSpan span = new System.TimeSpan(0, 0, timeLimit);
        string formattedTimeLimit = span.Minutes.ToString() + ":" + span.Seconds.ToString("D2");
        return LocalizationManager.Translate(m_TitleLocalizeTag, null, formattedTimeLimit);
    }

    protected static int ParseTime(string initData)
    {
        int timeLimit = 0;
        if (!string.IsNullOrEmpty(initData))
        {
            // int.Parse throws on non-numeric data.
            timeLimit = int.Parse(initData);
        }
        return timeLimit;
    }

    protected IEnumerator MonitorTimeLimit()
    {
        float gameTime = 0;
        // Checks every frame and reports failure once, then the coroutine ends. gameTime stays 0
        // if nothing answers.
        while (true)
        {
            Messenger<float>.BroadcastToAllListeners(MsgKeys.GetGameTimeElapsed, ref gameTime);
            if (gameTime > m_TimeLimit)
            {
                Messenger.BroadcastToAllListeners(MsgKeys.ChallengeTimeFailed);
                break;
            }
            yield return null;
        }
    }
}
