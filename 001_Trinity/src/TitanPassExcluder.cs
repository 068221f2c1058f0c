using UnityEngine;


/// <summary>
/// Hides, shows or destroys this object according to whether option 5733 exists and whether it is
/// subscribed. It rechecks on enable, on option load, and on updates to options 5733 or 5734.
/// </summary>
public class TitanPassExcluder : MonoBehaviour
{
    public enum ExcludeOption
    {
        IGNORE,
        HIDE_IF_PRESENT,    //Present is equivalent to subscribable, but not currently subscribed. If they are currently subscribed, you would want to use HIDE_IF_ACTIVE
        SHOW_IF_PRESENT,
        HIDE_IF_MISSING,    //Missing means that the optionId they opted to use didn't exist at all
        SHOW_IF_MISSING
    }

    public ExcludeOption m_TitanPass = ExcludeOption.IGNORE;
    public ExcludeOption m_ActiveSubscription = ExcludeOption.IGNORE;

	//used for the corner upsell
	public bool m_DeleteNotDisable;

    protected UIPanel m_MyPanel;

    protected bool m_Hidden = false;
    

    //cache our result in a static variable because we should not be adding and removing options and we have to check this state a lot
    protected static bool? s_TitanPassExists = null;

    private void Awake()
    {
        m_MyPanel = GetComponent<UIPanel>();

        Messenger.AddListener(gameObject, "EndAPI:LoadUserOptionsComplete", OnLoadUserOptions);
        Messenger<QuavaVoAPIModels.UserOptionUpdateList>.AddListener(gameObject, "EndAPI:UserOptionsUpdated", OnOptionUpdate);
    }

    private void OnDestroy()
    {
        Messenger.RemoveListener(gameObject, "EndAPI:LoadUserOptionsComplete", OnLoadUserOptions);
        Messenger<QuavaVoAPIModels.UserOptionUpdateList>.RemoveListener(gameObject, "EndAPI:UserOptionsUpdated", OnOptionUpdate);
    }

    private void OnEnable()
    {
        //There is a brief period in the UI when the site appears without options we have to handle
        Invoke("CheckInitialState", 0f);
    }

    /// <summary>
    /// Forced so the object is put into the right state even when m_Hidden already matches the
    /// result, as on a first enable with m_Hidden false.
    /// </summary>
    private void CheckInitialState()
    {
        CheckState(true);
    }

    private void OnLoadUserOptions()
    {
        CheckState(false);
    }


    private void OnOptionUpdate(ref QuavaVoAPIModels.UserOptionUpdateList options)
    {
        //only bother checking the state if our relevant options actually changed
        for (int i = 0; i < options.Updates.Count; ++i)
        {
            // Only an unlock change or a count increase triggers a recheck. A decrease alone does
            // not.
            if (options.Updates[i].UnlockChanged || (options.Updates[i].CountDelta > 0))
            {
                if (options.Updates[i].UserOption.OptionID == 5733 ||
                    options.Updates[i].UserOption.OptionID == 5734)
                {
                    // If both options change in one message this runs twice. The second call is a
                    // no-op because m_Hidden already matches.
                    CheckState(false);
                }
            }
        }
    }

    private void CheckState(bool force)
    {
        bool isExcluded = IsExcluded();

        if (isExcluded != m_Hidden || force)
        {
			m_Hidden = isExcluded;

            // The panel transition is used only while the object is active in the hierarchy.
            // Otherwise the GameObject itself is toggled.
            if (null != m_MyPanel && gameObject.activeInHierarchy)
            {
                if (isExcluded)
                {
                    if (m_DeleteNotDisable)
                    {
                        Destroy(gameObject);
                    }
                    else
                    {
                        m_MyPanel.Dismiss();
                    }
                }
                else
                {
                    m_MyPanel.BringIn();
                }
            }
            else 
            {
                // With m_DeleteNotDisable an inactive object that should show stays as it is. It
                // can only be destroyed, never reactivated here.
                if (m_DeleteNotDisable)
	            {
                    if (isExcluded)
                    {
                        Destroy(gameObject);
                    }
	            }
                else
                {
                    gameObject.SetActive(!isExcluded);
                }
            }
        }
    }

    private bool IsExcluded()
    {
        // Only the HIDE_* values can return true, so SHOW_* values act like IGNORE in this check.
        if (m_TitanPass != ExcludeOption.IGNORE)
        {
            bool doesTitanPassExist = DoesTitanPassExist();

            if (doesTitanPassExist && m_TitanPass == ExcludeOption.HIDE_IF_PRESENT)
            {
                return true;
            }

            if (!doesTitanPassExist && m_TitanPass == ExcludeOption.HIDE_IF_MISSING)
            {
                return true;
            }
        }

        if (m_ActiveSubscription != ExcludeOption.IGNORE)
        {
            bool isTitanPassActive = IsTitanPassActive();

            if (isTitanPassActive && m_ActiveSubscription == ExcludeOption.HIDE_IF_PRESENT)
            {
                return true;
            }

            if (!isTitanPassActive && m_ActiveSubscription == ExcludeOption.HIDE_IF_MISSING)
            {
                return true;
            }
        }

        return false;
    }


    public static bool DoesTitanPassExist()
    {
        // The first answer is kept for every instance for the rest of the session. Later option
        // loads do not refresh it.
        if (!s_TitanPassExists.HasValue)
        {
            s_TitanPassExists = QuavaVoAPIUtilities.DoesOptionExist(5733);
        }

        return s_TitanPassExists.Value;     
    }

    public static bool IsTitanPassActive()
    {
        // Queried every time, so a subscription change shows up on the next CheckState.
        return QuavaVoAPIUtilities.HasSubscription(5733);
    }
}
