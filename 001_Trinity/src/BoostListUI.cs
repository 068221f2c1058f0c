/*
 * Serves boost descriptions by index over the messenger. Each configured option ID is paired with
 * an Option record that is fetched on the first request and then kept in the array entry.
 */
using UnityEngine;
using QuavaVoAPIModels;

public class BoostListUI : MonoBehaviour
{
    [System.Serializable]
    public class SBoostInfo
    {
        public int optionID;
        public Option option;
    }

    public SBoostInfo[] m_BoostInfo;

    private void OnEnable()
    {
        Messenger<int>.AddListener(gameObject, "GetBoostCount", OnGetBoostCount);
        Messenger<int, SBoostInfo>.AddListener(gameObject, "GetBoostInfoFromIndex", OnGetBoostFromIndex);
    }

    private void OnDisable()
    {
        Messenger<int>.RemoveListener(gameObject, "GetBoostCount", OnGetBoostCount);
        Messenger<int, SBoostInfo>.RemoveListener(gameObject, "GetBoostInfoFromIndex", OnGetBoostFromIndex);
    }

    public void OnGetBoostCount(ref int BoostCount)
    {
        BoostCount = m_BoostInfo.Length;
    }

    public void OnGetBoostFromIndex(ref int BoostIndex, ref SBoostInfo Boost)
    {
        Boost = ByIndex(BoostIndex);
    }

    protected SBoostInfo ByIndex(int index)
    {
        SBoostInfo BoostInfo = null;

        if ((index >= 0) &&
            (m_BoostInfo.Length > index))
        {
            BoostInfo = m_BoostInfo[index];
            // Only entries whose Option is still null go to QuavaVoAPIUtilities.GetOption; later
            // requests reuse the stored record.
            if (BoostInfo.option == null)
            {
                if (false == QuavaVoAPIUtilities.GetOption(BoostInfo.optionID, out BoostInfo.option, QuavaVo.Localization.Locale.xx))
                {
                    // A failed lookup returns null, which callers receive just as they would for
                    // an out-of-range index.
                    return null;
                }
            }
        }

        return BoostInfo;
    }
}
