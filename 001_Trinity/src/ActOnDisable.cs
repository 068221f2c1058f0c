using uLink;

using UnityEngine;

///<summary>
/// ActOnDisable - Base component for actions that only execute OnDisable
/// Derived classes should use OnDisableAction instead
/// While you can still implement Awake, OnEnable or OnDisable in your derived class (and still get called)
/// It's important that you call the base class's functions:
/// 	base.Awake();
/// 	base.OnEnable();
/// 	base.OnDisable();
///</summary>
public class ActOnDisable : uLink.MonoBehaviour
{
    // To be set to true when the application is quit.
    public static bool m_IsApplicationQuitting = false;

    /// <summary>
    /// Tracks whether the listener is registered, so repeated enable or disable calls never
    /// register or remove it twice.
    /// </summary>
    protected bool m_Enabled = false;
    protected bool m_SuppressAction = true;
	
    public virtual void Awake()
    {
        // Used for preventing the inital OnEnable at game startup
        // If an instance is enabled and not currently enabled, perform action and set enabled flag
        m_Enabled = false;
    }

    public virtual void OnEnable()
    {
        if (!m_Enabled)
        {
            // Suppress the first frames that OnDisableAction is called, used for
            // after pausing to prevent extra events
            m_SuppressAction = true;
            // The action stays suppressed until Activate runs on a later frame, so a disable in
            // the same frame as the enable does nothing.
            m_Enabled = true;
            Messenger.AddListener(gameObject, "PrepareForSilentDeath", OnPrepareForSilentDeath_MessageHandler);

            // Wait until next update to allow OnDisable events
            Invoke("Activate", 0f);
        }
    }

    public virtual void OnDisable()
    {
        // If the instance is enabled and is marked currently enabled, perform action and clear enabled flag
        if (m_Enabled)
        {
            // Cancelling the pending Activate leaves suppression on for the next enable.
            m_Enabled = false;

            // Cancel any pending activation.
            CancelInvoke("Activate");

            // If the action wasn't suppressed, perform the disable action.
            if (!m_IsApplicationQuitting && !m_SuppressAction && LoadLevelUtility.isLoadingLevel == false)
            {
                OnDisableAction();
            }
            Messenger.RemoveListener(gameObject, "PrepareForSilentDeath", OnPrepareForSilentDeath_MessageHandler);
        }
    }

    private void Activate()
    {
        m_SuppressAction = false;
    }

	public void OnApplicationQuit()
	{
		// Static and never reset: one instance's quit silences every instance.
		m_IsApplicationQuitting = true;
	}

    // Wraps the virtual call so it can be registered with the Messenger
    protected void OnPrepareForSilentDeath_MessageHandler()
    {
        OnPrepareForSilentDeath();
    }

    // Will prevent OnDisableAction from... well.. happening. This is virtual
    // because sometimes we need to store state variables, and would then
    // handle restoring of that state in the override of this.
    public virtual void OnPrepareForSilentDeath()
    {
        // Cancelling Activate keeps the suppression in place; it stays until a disable and a fresh
        // enable.
        CancelInvoke("Activate");
        m_SuppressAction = true;
    }

    /// <summary>
    /// Override point; the base does nothing.
    /// </summary>
    protected virtual void OnDisableAction()
    {
    }
}
