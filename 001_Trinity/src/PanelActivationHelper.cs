/*
 * Shows or hides a panel's contents in one of three ways chosen by m_ActivationType: by activating
 * objects, by toggling renderers and colliders, or by setting transition alpha. Every path stops
 * early when the component itself is disabled. m_IncludeSelf decides whether the panel's own
 * object is affected alongside its children.
 */
using UnityEngine;

public class PanelActivationHelper : PanelUtility
{
    public enum ActivationType
    {
        ACTIVE,
        RENDER,
        ALPHA
    }

    public PanelActivationHelper.ActivationType m_ActivationType;
    public bool m_IncludeSelf;

    private void Activate(bool enable)
    {
        if (!base.enabled)
        {
            return;
        }
        switch (this.m_ActivationType)
        {
            case PanelActivationHelper.ActivationType.ACTIVE:
                this.SetChildrenActive(enable);
                break;
            case PanelActivationHelper.ActivationType.RENDER:
                this.SetChildrenRender(enable);
                break;
            case PanelActivationHelper.ActivationType.ALPHA:
                this.SetChildrenAlpha(enable);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// With m_IncludeSelf, only the panel's own object is toggled, which also hides its children in
    /// the hierarchy. Without it, only direct children are toggled.
    /// </summary>
    private void SetChildrenActive(bool enable)
    {
        if (this.m_IncludeSelf)
        {
            base.gameObject.SetActive(enable);
            return;
        }
        Transform parent = base.transform;
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform child = parent.GetChild(i);
            child.gameObject.SetActive(enable);
        }
    }

    private void SetChildrenRender(bool enable)
    {
        // Passing true includes inactive objects, and the lookup also returns components on this
        // object itself, which are skipped unless m_IncludeSelf is set.
        Renderer[] renderers = base.GetComponentsInChildren<Renderer>(true);
        foreach (Renderer renderer in renderers)
        {
            if (this.m_IncludeSelf || renderer.gameObject != base.gameObject)
            {
                renderer.enabled = enable;
            }
        }
        Collider[] colliders = base.GetComponentsInChildren<Collider>(true);
        foreach (Collider collider in colliders)
        {
            if (this.m_IncludeSelf || collider.gameObject != base.gameObject)
            {
                collider.enabled = enable;
            }
        }
    }

    private void SetChildrenAlpha(bool enable)
    {
        // Alpha is 1 when enabling and 0 otherwise; m_IncludeSelf has no effect in this mode.
        Utilities.SetTransitionAlphaOnParentAndChildrenButtonsSpritesAndText(base.gameObject, (!enable) ? 0f : 1f, false);
    }
}
