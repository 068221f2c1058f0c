/*
 * Plays the m_Hephaestus animations and sets its visibility in response to three boolean messages
 * sent to this object. The smelting and forging messages first force the object visible through
 * OnShowHeph and then play either the action animation or idle. OnShowHeph hides or shows the
 * whole hierarchy and plays the transition effect when the requested visibility differs from
 * m_HephIsShowing.
 */
using UnityEngine;

public class HephaestusListener : MonoBehaviour
{
    public GameObject m_Hephaestus;
    public BasicEffect m_TransitionEffect;
    /// <summary>
    /// Starts true and records the visibility of the last transition effect. It is only updated
    /// when an effect is assigned.
    /// </summary>
    protected bool m_HephIsShowing = true;

    private string m_SmeltingAnimationName = "smelt";
    private string m_ForgingAnimationName = "hammer";
    private string m_IdleAnimationName = "idle";

    void OnEnable()
    {
        Messenger<bool>.AddListener(gameObject, "HephStartsSmelting", OnStartSmelting);
        Messenger<bool>.AddListener(gameObject, "HephStartsForging", OnStartForging);
        Messenger<bool>.AddListener(gameObject, "HephIsShowing", OnShowHeph);
    }

    void OnDisable()
    {
        Messenger<bool>.RemoveListener(gameObject, "HephStartsSmelting", OnStartSmelting);
        Messenger<bool>.RemoveListener(gameObject, "HephStartsForging", OnStartForging);
        Messenger<bool>.RemoveListener(gameObject, "HephIsShowing", OnShowHeph);
    }

    void OnStartSmelting(ref bool isSmelting)
    {
        // A local is needed because the handler takes its argument by ref, and a literal cannot be
        // passed by ref.
        bool isShowing = true;
        OnShowHeph(ref isShowing);

        if (isSmelting)
            animation.Play(m_SmeltingAnimationName);
        else
            animation.Play(m_IdleAnimationName);
    }

    void OnStartForging(ref bool isForging)
    {
        bool isShowing = true;
        OnShowHeph(ref isShowing);

        if (isForging)
            animation.Play(m_ForgingAnimationName);
        else
            animation.Play(m_IdleAnimationName);
    }

    void OnShowHeph(ref bool isShowing)
    {
        // The flag is inverted because HideAllRecursively takes "hide", so a show request of true
        // passes false.
        Utilities.HideAllRecursively(m_Hephaestus, !isShowing);

        // check if we are doing a transition effect.
            if (isShowing != m_HephIsShowing && m_TransitionEffect != null)
            {
                // The effect fires only on a change, for example a show request of false arriving
                // while m_HephIsShowing is true.
                BasicEffect.PlayEffect(m_Hephaestus, m_TransitionEffect);
                m_HephIsShowing = isShowing;
            }
    }
}
