using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A single instance that survives scene loads and maps labels to challenge prefabs.
/// </summary>
public class ChallengeManager : MonoBehaviour
{
    [System.Serializable]
    public class ChallengeEntry
    {
        public string label;
        public ChallengeBase challenge;
    }

    public string m_DefaultChallengeLabel = "finish";

    public ChallengeEntry[] m_ChallengeList;

    protected Dictionary<string, ChallengeBase> m_ChallengeMap = new Dictionary<string, ChallengeBase>();
    protected static ChallengeManager sm_This = null;
    protected static ChallengeBase sm_ActiveChallenge = null;

    public static ChallengeBase ActiveChallenge
    {
        get { return sm_ActiveChallenge; }
    }

    public static ChallengeManager Instance
    {
        get { return sm_This; }
    }

    private void Awake()
    {
        if (null != sm_This)
        {
            // A second copy removes itself at once, keeping the first instance and its map.
            GameObject.DestroyImmediate(gameObject); //so things can access each others gameobjects
            return;
        }
        sm_This = this;
        GameObject.DontDestroyOnLoad(this);

        for (int i = 0; i < m_ChallengeList.Length; i++)
        {
            // Dictionary.Add throws if two entries share a label.
            m_ChallengeMap.Add(m_ChallengeList[i].label, m_ChallengeList[i].challenge);
        }
    }

    public ChallengeBase GetChallengeByType(string type)
    {
        ChallengeBase objective;
        if (m_ChallengeMap.TryGetValue(type, out objective))
        {
            return objective;
        }
        return null;
    }

    /// <summary>
    /// Specifically for Trial Mode.
    /// <param name="option">an QuavaVoAPIModel Option reference.</param>
    /// <param name="challengeIndex">the index of the challenge in question</param>
    /// <param name="difficulty">0 = easy, 1 = normal, 2 = hard, etc</param>
    /// <param name="challengeResult">the returned result; the challenge specified in the option preceding the '@' if present in the m_ChallengeMap, else null</param>
    /// <param name="challengeData">the returned (optional) challenge data to use; the stuff after the '@', or null if unspecified.</param>
    /// </summary>
    public bool ParseChallenges(QuavaVoAPIModels.Option option, int challengeIndex, int difficulty, out ChallengeBase challengeResult, out string challengeData)
    {
        // Difficulty 0 gives 'A', 2 gives 'C'.
        char difficultyChar = (char)('A' + difficulty); //A, B, C, D, etc
        string unparsedChallengeString = null;
        // For difficulty 1 and index 0 the key is "cB1". It falls back to "cA1", then to
        // m_DefaultChallengeLabel.
        string extraField = "c" + difficultyChar + (challengeIndex + 1).ToString();
        if (option.HasExtra(extraField))
        {
            unparsedChallengeString = option.GetExtra(extraField);
        }
        if (unparsedChallengeString == null)
        {
            extraField = "cA" + (challengeIndex + 1).ToString();
            if (option.HasExtra(extraField))
            {
                unparsedChallengeString = option.GetExtra(extraField);
            }
            if (unparsedChallengeString == null)
            {
                unparsedChallengeString = m_DefaultChallengeLabel;
            }
        }

        challengeResult = null;
        challengeData = null;

        // "time@90" gives label "time" and data "90". Text after a second '@' is dropped.
        string[] challengeEntries = unparsedChallengeString.Split(new char[] { '@' });
        if(challengeEntries.Length > 0)
        {
            challengeResult = GetChallengeByType(challengeEntries[0]);
        }
        if(challengeEntries.Length > 1)
        {
            challengeData = challengeEntries[1];
        }
        // False when the label is not in the map, and then challengeData is not used.
        return null != challengeResult;
    }

    /// <summary>
    /// Specifically for Trial Mode,
    /// <param name="actNum">The index of the act being played</param>
    /// <param name="stageNum">The index of the stage being played</param>
    /// <param name="challengeIndex">The index of the challenge to play</param>
    /// <param name="difficulty">0 = easy, 1 = normal, 2 = hard, etc</param>
    /// </summary>
    public bool ActivateChallenges(int actNum, int stageNum, int challengeIndex, int difficulty)
    {
        ChallengeBase challengeResult;
        string challengeData;
        // A missing option or an unknown label activates nothing.
        QuavaVoAPIModels.Option option = QuavaVoAPIUtilities.GetStageOption(actNum, stageNum);
        if (null != option && ParseChallenges(option, challengeIndex, difficulty, out challengeResult, out challengeData))
        {
            if (null != challengeResult)
            {
                // Activate runs on the new copy, not on the prefab held in the map.
                sm_ActiveChallenge = (ChallengeBase)Instantiate(challengeResult, Constants.Infinity, Quaternion.identity);
                sm_ActiveChallenge.Activate(challengeData);
            }
        }
        // Always true, whether or not a challenge started.
        return true;
    }
}
