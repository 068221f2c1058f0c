/*
 * Shows one act on the map as unlocked or locked by swapping renderer materials and line colours
 * and by toggling two object groups, and it separately shows purchase markers when the act is
 * reachable but not yet owned. Its listeners are added in Awake and removed in OnDestroy, so they
 * keep firing while the object is inactive. That is what lets a later options load reactivate an
 * object that CalculateEnableState hid. m_Unlocked caches the last applied state, so the visuals
 * are reapplied only when that state changes or when a caller forces it.
 */
using UnityEngine;

public class ActMapDisplay : MonoBehaviour
{
    public int m_ActNumber;

    public Renderer[] m_ObjectsRequiringMaterial;
    public Material m_EnabledMaterial;
    public Material m_DisabledMaterial;
    public LineRenderer[] m_LineRenderers;
    public Color m_LineRendererStartColor_Enabled;
    public Color m_LineRendererEndColor_Enabled;
    public Color m_LineRendererStartColor_Disabled;
    public Color m_LineRendererEndColor_Disabled;
    public GameObject[] m_EnabledStateOnlyObjects;
    public GameObject[] m_DisabledStateOnlyObjects;
    public GameObject[] m_ObjectsToShowWhenPurchasable;

    protected bool m_Unlocked = false;

    private void Awake()
    {
        Messenger.AddListener(gameObject, "EndAPI:LoadUserOptionsComplete", OnLoadUserOptions);
        Messenger.AddListener(gameObject, "EndAPI:LoadOptionsComplete", OnLoadUserOptions);
        Messenger<QuavaVoAPIModels.UserOptionUpdateList>.AddListener(gameObject, "EndAPI:UserOptionsUpdated", OnUserOptionsUpdated);
    }

    private void OnEnable()
    {
        // Deferred with Invoke rather than run inside OnEnable, so the first calculation happens
        // after activation has finished.
        Invoke("InitialCalculate", 0.0F);
    }

    private void OnDestroy()
    {
        Messenger.RemoveListener(gameObject, "EndAPI:LoadUserOptionsComplete", OnLoadUserOptions);
        Messenger.RemoveListener(gameObject, "EndAPI:LoadOptionsComplete", OnLoadUserOptions);
        Messenger<QuavaVoAPIModels.UserOptionUpdateList>.RemoveListener(gameObject, "EndAPI:UserOptionsUpdated", OnUserOptionsUpdated);
    }

    private void OnLoadUserOptions()
    {
        CalculateEnableState(false);
    }

    private void OnUserOptionsUpdated(ref QuavaVoAPIModels.UserOptionUpdateList list)
    {
        // Only an update whose unlock flag changed on this act's own option triggers a
        // recalculation; any other update in the list is ignored.
        QuavaVoAPIModels.Option actOption = QuavaVoAPIUtilities.GetActOption(m_ActNumber);
        if (actOption == null)
            return;

        for (int i = 0; i < list.Updates.Count; i++)
        {
            if (list.Updates[i].UnlockChanged && list.Updates[i].UserOption.OptionID == actOption.OptionID)
            {
                CalculateEnableState(false);
                break;
            }
        }
    }

    private void InitialCalculate()
    {
        // The deferred call can land after the component or its object was switched off again, so
        // it does nothing in that case.
        if (!enabled || !gameObject.activeInHierarchy)
            return;
        // force is true here because m_Unlocked starts false, and a locked act would otherwise
        // never get its disabled visuals applied.
        CalculateEnableState(true);
    }

    private void CalculateEnableState(bool force)
    {
        // Acts numbered at or below this index need no earlier act completed: act 0 and below on
        // mobile, acts 0 and 1 elsewhere.
        int unlockedActIndex = PlatformExtraInfo.IsMobile(true) ? 0 : 1; 

        QuavaVoAPIModels.Option option = QuavaVoAPIUtilities.GetActOption(m_ActNumber);
        if (option == null)
        {
            // With no option for this act the whole map entry is hidden; the listeners registered
            // in Awake can still bring it back at the activation below.
            gameObject.SetActive(false);
            return;
        }
        else if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        // Worked example: act 2 on desktop exceeds the free index 1, so it needs a visible option
        // and act 1 complete, while act 1 on desktop only needs a visible option.
        bool isUnlocked = (option != null && option.Visible && (m_ActNumber <= unlockedActIndex || QuavaVoAPIUtilities.IsActComplete(m_ActNumber - 1)));
        // Without force, visuals are applied only on a change in state, so repeated load events do
        // not reassign materials.
        if (isUnlocked != m_Unlocked || force)
        {
            m_Unlocked = isUnlocked;
            SetEnableState(isUnlocked);
        }

        if (m_ObjectsToShowWhenPurchasable.Length > 0)
        {
            // Purchasable means reachable on the map but not owned: the user has not unlocked the
            // option and the option is not auto-granted.
            bool isPurchasable = isUnlocked && option != null && !((option.UserValues != null && option.UserValues.Unlocked) || option.AutoSet);
            for (int i = 0; i < m_ObjectsToShowWhenPurchasable.Length; i++)
            {
                if (null != m_ObjectsToShowWhenPurchasable[i])
                    m_ObjectsToShowWhenPurchasable[i].SetActive(isPurchasable);
            }
        }
    }

    private void SetEnableState(bool enabled)
    {
        if (enabled)
        {
            UpdateMaterial(m_ObjectsRequiringMaterial, m_EnabledMaterial);
            UpdateLineRenderers(m_LineRenderers, m_LineRendererStartColor_Enabled, m_LineRendererEndColor_Enabled);
        }
        else
        {
            UpdateMaterial(m_ObjectsRequiringMaterial, m_DisabledMaterial);
            UpdateLineRenderers(m_LineRenderers, m_LineRendererStartColor_Disabled, m_LineRendererEndColor_Disabled);
        }

        // These two loops are mirror images, so each object shows in exactly one of the two
        // states; null slots are skipped.
        for (int i = 0; i < m_EnabledStateOnlyObjects.Length; i++)
        {
            if (null != m_EnabledStateOnlyObjects[i])
                m_EnabledStateOnlyObjects[i].SetActive(enabled);
        }
        for (int i = 0; i < m_DisabledStateOnlyObjects.Length; i++)
        {
            if (null != m_DisabledStateOnlyObjects[i])
                m_DisabledStateOnlyObjects[i].SetActive(!enabled);
        }
    }

    private void UpdateMaterial(Renderer[] objs, Material mat)
    {
        for (int i = 0; i < objs.Length; i++)
        {
            if (null != objs[i])
            {
                // Assigning Renderer.material gives each renderer its own material instance rather
                // than sharing the asset.
                objs[i].material = mat;
            }
        }
    }

    private void UpdateLineRenderers(LineRenderer[] lRenderers, Color start, Color end)
    {
        for (int i = 0; i < lRenderers.Length; i++)
        {
            if (null != lRenderers[i])
            {
                lRenderers[i].SetColors(start, end);
            }
        }
    }
}
