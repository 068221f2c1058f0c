/*
 * Fades this button and its children to m_DisabledAlpha and turns off every child control. It does
 * this at Start and again when user info finishes loading. In tutorial-only mode it acts only
 * while a tutorial runs, the user is loaded and neither option 172 nor 94 is held.
 */
using UnityEngine;
using QuavaVo.Localization;

public class ButtonDisabler : MonoBehaviour
{
    public bool m_OnlyDisableInTutorialMode = false;
    public float m_DisabledAlpha = 0.5f;

#region Event Handlers
    void OnEnable()
    {
        Messenger.AddListener(gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserInfo);
    }

    void OnDisable()
    {
        Messenger.RemoveListener(gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserInfo);
    }

    void Start()
    {
                CheckForAndDisableButton();
    }

    void OnLoadUserInfo()
    {
        CheckForAndDisableButton();
    }
#endregion Event Handlers

#region Custom
    /// <summary>
    /// Nothing in this class turns the controls back on, so a later call can only disable, never
    /// restore.
    /// </summary>
    void CheckForAndDisableButton()
    {
        if (m_OnlyDisableInTutorialMode)
        {
            if (!TutorialManager.IsTutorialActive())
            {
                return;
            }

            bool bUserLoaded = false;
            Messenger<bool>.BroadcastToAllListeners("EndAPI:IsUserLoaded", ref bUserLoaded);
            // bUserLoaded stays false if no listener answers, which leaves the button enabled.
            if (!bUserLoaded)
            {
                return;
            }

            if (QuavaVoAPIUtilities.GetHasOption(172) || QuavaVoAPIUtilities.GetHasOption(94))
            {
                return;
            }
        }

        Utilities.SetAlphaOnParentAndChildrenButtonsSpritesAndText(gameObject, m_DisabledAlpha);
        AutoSpriteControlBase[] buttonSprites = GetComponentsInChildren<AutoSpriteControlBase>();
        foreach (AutoSpriteControlBase sprite in buttonSprites)
        {
            sprite.controlIsEnabled = false;
        }
    }
#endregion Custom
}
