/*
 * Shows a list of other objects, recursively, when this panel starts coming in, and hides them
 * when its dismissal starts, skipping any null entries.
 */
using Lobby;
using UnityEngine;

public class PanelObjectControl : PanelUtility
{
    public GameObject[] m_ObjectsToHideOnDismiss;

    //------------------------------------------------------------------------------------------------------
    public override void OnBringInStart(EZTransition EZTFinished)
    {
        base.OnBringInStart(EZTFinished);
        for (int i = 0; i < m_ObjectsToHideOnDismiss.Length; ++i)
            if (m_ObjectsToHideOnDismiss[i] != null)
                Utilities.HideAllRecursively(m_ObjectsToHideOnDismiss[i], false);
    }

    //------------------------------------------------------------------------------------------------------
    public override void OnDismissStart(EZTransition EZTFinished)
    {
        base.OnDismissStart(EZTFinished);
        // Hiding starts with the dismissal rather than after it, so these objects disappear while
        // the outgoing transition plays.
        for (int i = 0; i < m_ObjectsToHideOnDismiss.Length; ++i)
            if (m_ObjectsToHideOnDismiss[i] != null)
                Utilities.HideAllRecursively(m_ObjectsToHideOnDismiss[i], true);
    }
}
