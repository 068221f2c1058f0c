/*
 * Snaps a UIPanel's visuals to the end state of its bring-in or dismiss transition without playing
 * it, either in Start or after each enable. SetInitialState picks the transition for the chosen
 * state. SetFromTransition walks that transition's animation list, applying the final alpha for
 * sprite and text fades and the final local position for translations; it leaves other animation
 * types alone. Nothing happens when the object has no UIPanel or the transition has no animation
 * list.
 */
using UnityEngine;

public class SetInitialTransitionState : MonoBehaviour
{
	public enum State
	{
		DISMISSED = 0,
		BROUGHT_IN = 1,
	}
	
	public enum When
	{
		START,
		ENABLE,
	}

	public State m_InitialState = State.DISMISSED;
	public When m_WhenToSet = When.START;

	// this is needed because of some weird overlapping between
	// initial transition setting and transition completion callbacks
	public void OnEnable()
	{
		if (m_WhenToSet == When.ENABLE)
		{
			// Invoke with zero delay postpones the call instead of running it inside OnEnable
			// itself.
			Invoke("SetInitialState", 0);
		}
    }
	
	public void Start()
	{
		if (m_WhenToSet == When.START)
		{
			SetInitialState();
		}
	}

	protected void SetInitialState()
	{
		UIPanel panel = GetComponent<UIPanel>();
		if (null == panel)
		{
			return;
		}

		if (m_InitialState == State.BROUGHT_IN)
		{
			SetFromTransition(panel.GetTransition(UIPanelManager.SHOW_MODE.BringInForward));
		}
		else if (m_InitialState == State.DISMISSED)
		{
			SetFromTransition(panel.GetTransition(UIPanelManager.SHOW_MODE.DismissForward));
		}
	}
	
	// Set the visuals to the supplied transitions final state
	protected void SetFromTransition(EZTransition transition)
	{
		if ((null == transition) ||
			(null == transition.animationTypes))
		{
			return;
		}

		for (int i = 0; i < transition.animationTypes.Length; ++i)
		{
			EZAnimation.ANIM_TYPE type = transition.animationTypes[i];
			// animParams is read at the same index as animationTypes, so it must be at least as
			// long.
			AnimParams parms = transition.animParams[i];

			switch (type)
			{
				case EZAnimation.ANIM_TYPE.FadeSpriteAlpha:
				{
					// FromTo ends at the second value and To at the first. Any other mode leaves
					// the alpha unchanged.
					if (EZAnimation.ANIM_MODE.FromTo == parms.mode)
					{
						Utilities.SetTransitionAlphaOnParentAndChildrenButtonsAndSprites(gameObject, parms.color2.a, false);
					}
					else if (EZAnimation.ANIM_MODE.To == parms.mode)
					{
						Utilities.SetTransitionAlphaOnParentAndChildrenButtonsAndSprites(gameObject, parms.color.a, false);
					}
				}
				break;

				case EZAnimation.ANIM_TYPE.FadeTextAlpha:
				{
					if (EZAnimation.ANIM_MODE.FromTo == parms.mode)
					{
						Utilities.SetTransitionAlphaOnParentAndChildrenText(gameObject, parms.color2.a, false);
					}
					else if (EZAnimation.ANIM_MODE.To == parms.mode)
					{
						Utilities.SetTransitionAlphaOnParentAndChildrenText(gameObject, parms.color.a, false);
					}
				}
				break;
				
				case EZAnimation.ANIM_TYPE.Translate:
				{
					if (EZAnimation.ANIM_MODE.FromTo == parms.mode)
					{
						transform.localPosition = parms.vec2;
					}
					else if (EZAnimation.ANIM_MODE.To == parms.mode)
					{
						transform.localPosition = parms.vec;
					}
					else if (EZAnimation.ANIM_MODE.By == parms.mode)
					{
						// By is relative, so each run adds the offset again. A position of (0,0,0)
						// with vec (5,0,0) ends at (5,0,0), and a second run moves it to (10,0,0).
						transform.localPosition = transform.localPosition + parms.vec;
					}
				}
				break;

				default:
				break;
			}
		}
	}
}
