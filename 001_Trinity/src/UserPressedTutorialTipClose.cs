using UnityEngine;

/// <summary>
/// tells the parent TutorialPopup instance to close itself.
/// included originally with the popups that accompany gameplay
/// events, but generic functionality can be used at the main menu as well.
/// </summary>
public class UserPressedTutorialTipClose : MonoBehaviour
{
    public void OnPress()
    {
        // Searches upward from this object, so the button may sit at any depth under the popup;
        // with no popup found nothing happens.
        TutorialPopup parentPopup = Utilities.GetComponentInParents<TutorialPopup>(this.gameObject);
        if(null != parentPopup)
        {
            parentPopup.OnDismissEvent();
        }
    }
}
