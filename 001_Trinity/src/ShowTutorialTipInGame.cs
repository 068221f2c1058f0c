/*
 * Shows a tutorial tip panel while the local player is inside this object's trigger, and hides it
 * on exit or when the component is disabled. Each trigger callback asks the other object whether
 * it is the local player through a "GetIsLocalPlayer" message. The PanelBeingDisplayed flag stops
 * a second enter from showing the panel again and stops an exit from hiding a panel that is not
 * shown.
 */
using UnityEngine;

public class ShowTutorialTipInGame : MonoBehaviour {
    public UIPanel PanelToDisplay;
    public BasicEffect EffectOnEnter;
    public BasicEffect EffectOnExit;

    protected bool PanelBeingDisplayed;

    private void OnDisable()
    {
        if (PanelBeingDisplayed)
        {
            // Passing false dismisses the panel without the exit effect, so disabling the
            // component hides the tip silently.
            HidePanel(false);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (PanelBeingDisplayed)
        {
            return;
        }
        bool bIsLocalPlayer = false;
        // The flag starts false, so an object whose listeners never set it is treated as not being
        // the local player and shows nothing.
        Messenger<bool>.Broadcast(other.gameObject, "GetIsLocalPlayer", ref bIsLocalPlayer, true);
        if (!bIsLocalPlayer)
        {
            return;
        }

        ShowPanel();
    }

    private void OnTriggerExit(Collider other)
    {
        if (!PanelBeingDisplayed)
        {
            return;
        }
        
        bool bIsLocalPlayer = false;
        Messenger<bool>.Broadcast(other.gameObject, "GetIsLocalPlayer", ref bIsLocalPlayer, true);
        if (!bIsLocalPlayer)
        {
            return;
        }
        // Only a local-player exit hides the panel; other colliders leaving the trigger have no
        // effect while it is shown.
        HidePanel(true);
    }

    private void ShowPanel()
    {
        if (null != PanelToDisplay)
        {
            PanelToDisplay.BringIn();
        }

        if (null != EffectOnEnter)
        {
            BasicEffect.PlayEffect(gameObject, EffectOnEnter);
        }
        PanelBeingDisplayed = true;
    }

    private void HidePanel(bool PlayEffect)
    {
        if (null != PanelToDisplay)
        {
            PanelToDisplay.Dismiss();
        }

        if (null != EffectOnExit && PlayEffect)
        {
            BasicEffect.PlayEffect(gameObject, EffectOnExit);
        }
        PanelBeingDisplayed = false;
        
    }
}
