/*
 * One selectable skin thumbnail. SetFromOption stores an option, loads its image and sets its lock
 * state. A button press then hands that option to the callback given to SetButtonPressCallback.
 */
using System;
using QuavaVoAPIModels;
using UnityEngine;

public class SkinSelectThumbnail : MonoBehaviour
{
    public PackedSprite m_LockedIcon;
    public WebUIImage m_ThumbnailImage;
    public UIRadioBtn m_Button;

    protected Option m_Option;
    protected ButtonPressDelegate m_BtnPressDelegate; 

    void Awake()
    {
        if (null != m_Button)
        {
            m_Button.scriptWithMethodToInvoke = this;
            // The button calls the method by its name string, so renaming OnButtonPress breaks the
            // hookup without any compile error.
            m_Button.methodToInvoke = "OnButtonPress";
        }
    }

    public void SetFromOption(Option option)
    {
        m_Option = option;

        if (null != m_Option)
        {
            // An option counts as owned if its type is "ship", if the account has it, or if
            // GlobalSettings.IsDev is set.
            bool bOwned = (option.Type == "ship" || QuavaVoAPIUtilities.GetHasOption(m_Option.OptionID) || GlobalSettings.IsDev);

            if (null != m_ThumbnailImage)
            {
                m_ThumbnailImage.LoadImage(m_Option.ThumbnailUrl);
            }
            if (null != m_LockedIcon)
            {
                // bOwned is the hide flag, so the lock icon hides for owned options and shows for
                // the others.
                Utilities.HideAllRecursively(m_LockedIcon.gameObject, bOwned);
            }
            // Unowned options leave the button disabled so they cannot be picked.
            m_Button.controlIsEnabled = (bOwned);
        }
    }

    public void SetButtonPressCallback(ButtonPressDelegate callback)
    {
        m_BtnPressDelegate = callback;
    }

    public void SetSelected()
    {
        if (null != m_Button)
        {
            m_Button.Value = true;
        }
    }

    private void OnButtonPress()
    {
        // Presses before SetFromOption, or with no callback registered, do nothing.
        if (null != m_Option && null != m_BtnPressDelegate)
        {
            m_BtnPressDelegate(m_Option);
        }
    }

    public delegate void ButtonPressDelegate(Option option);

}
