/*
 * Base for challenges: Activate does nothing, no option prerequisites are reported, and the title
 * tag is translated as is.
 */
using UnityEngine;

public class ChallengeBase : MonoBehaviour
{
    public string m_TitleLocalizeTag;

    public virtual void Activate(string initData)
    {
        ;
    }

    public virtual int[] GetOptionPrereqs(string initData)
    {
        return new int[0];
    }

    public virtual string GetTitle(string initData)
    {
        return LocalizationManager.Translate(m_TitleLocalizeTag);
    }
}
