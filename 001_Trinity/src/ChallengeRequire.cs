using UnityEngine;
using System.Collections.Generic;
using QuavaVo.Localization;

/// <summary>
/// Challenge that requires the player equipped with certain cards to play the map.
/// </summary>
public class ChallengeRequire : ChallengeBase
{
    protected int[] m_OptionPrereqs;

    /// <summary>
    /// Activates the challenge script when a map is loaded. Usually called via ChallengeManager
    /// after Awake().
    /// <param name="initData">Parameters passed in to this script (option ids).</param>
    /// </summary>
    public override void Activate(string initData)
    {
        // Kept per instance so later checks can use the parsed ids.
        m_OptionPrereqs = GetOptionPrereqs(initData);
    }

    /// <summary>
    /// Parses arguments from user and returns searchable array.
    /// <param name="initData">Parameters passed in to this script (option ids).</param>
    /// </summary>
    public override int[] GetOptionPrereqs(string initData)
    {
        var challengeOptions = new List<int>();
        // "12,x,34" gives [12, 34]. Non-numeric parts are skipped, and null or empty data gives an
        // empty array.
        string[] globalChallengeSplit = (initData != null && initData.Length > 0) ? initData.Split(new char[] { ',' }) : null;
        if (globalChallengeSplit != null)
        {
            foreach (string currentChallengeSplit in globalChallengeSplit)
            {
                int optionId;
                if (int.TryParse(currentChallengeSplit, out optionId))
                {
                    challengeOptions.Add(optionId);
                }
            }
        }

        return challengeOptions.ToArray();
    }

    /// <summary>
    /// Uses localization to display the name of the challenge to the user.
    /// <param name="initData">Parameters passed in to this script (option ids).</param>
    /// </summary>
    public override string GetTitle(string initData)
    {
        var prereqs = GetOptionPrereqs(initData);
		string concatenatedPrereqs = string.Empty;

		for (int i = 0; i < prereqs.Length; i++)
		{
			QuavaVoAPIModels.Option option;
            // Ids with no matching option are left out of the title.
            if (QuavaVoAPIUtilities.GetOption(prereqs[i], out option, QuavaVo.Localization.Locale.xx))
			{
				if (i > 0)
				{
					concatenatedPrereqs += " + ";
				}
                concatenatedPrereqs += option.Name;
			}
		}

		// The joined names, for example "A + B", are passed as the translation argument.
		return LocalizationManager.Translate(m_TitleLocalizeTag, null, concatenatedPrereqs);
    }
}
