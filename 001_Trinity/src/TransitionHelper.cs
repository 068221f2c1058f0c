/*
 * Staggers the entrance of a list of child panels. When this panel starts coming in, each child is
 * set to the starting values of its BringInForward transition. Once this panel has finished, a
 * coroutine brings the children in one at a time, in array order.
 */
using UnityEngine;
using System.Collections;

public class TransitionHelper : PanelUtility
{
	[System.Serializable]
	public class TransitionItem
	{
		public UIPanel Panel = null;
		public float Delay = 0.0f;
	}
	public TransitionItem[] m_PanelsToTransition;
	
	
	public override void OnBringInStart(EZTransition EZTFinished)
	{
		base.OnBringInStart(EZTFinished);
		ResetTransitions();
	}
	
	public override void OnBringInEnd(EZTransition EZTFinished)
	{
		base.OnBringInEnd(EZTFinished);
		StartCoroutine(DoTransition());
	}

	private void ResetTransitions()
	{
		if(null != m_PanelsToTransition && m_PanelsToTransition.Length > 0)
		{
			for(int i = 0, len = m_PanelsToTransition.Length; i < len; ++i)
			{
				TransitionHelper.TransitionItem item = m_PanelsToTransition[i];
				SetFromTransition(item.Panel, UIPanelManager.SHOW_MODE.BringInForward);
			}
		}
	}
	
	private IEnumerator DoTransition()
	{
		if(null != m_PanelsToTransition && m_PanelsToTransition.Length > 0)
		{
			for(int i = 0, len = m_PanelsToTransition.Length; i < len; ++i)
			{
				TransitionHelper.TransitionItem item = m_PanelsToTransition[i];
				// Each wait starts after the previous BringIn call, so delays add up: delays of
				// 0.5 and 0.5 bring the second panel in one second after this panel finishes.
				// WaitForSeconds uses scaled time, so it stalls while Time.timeScale is 0.
				yield return new WaitForSeconds(item.Delay);
				item.Panel.BringIn();
			}
		}
		yield return null;
	}
	
	protected void SetFromTransition(UIPanel panel, UIPanelManager.SHOW_MODE mode)
	{
		if(null == panel)
		{ return; }
	
		EZTransition trans = panel.GetTransition(mode);
		if(null == trans || null == trans.animationTypes)
		{ return; }
	
		// animParams is read at the same index as animationTypes. Only FROM-mode entries of the
		// four handled types are applied, and their starting alpha, position or scale is copied
		// onto the panel, so it holds its starting look until BringIn runs.
		for(int i = 0; i < trans.animationTypes.Length; ++i)
		{
			EZAnimation.ANIM_TYPE type = trans.animationTypes[i];
			AnimParams tparams = trans.animParams[i];
			switch(type)
			{
			case EZAnimation.ANIM_TYPE.ALL_ALPHA:
			{
				if(EZAnimation.ANIM_MODE.FROM == tparams.mode)
				{ Utilities.SetTransitionAlphaOnParentAndChildrenButtonsAndSprites(panel.gameObject, tparams.color.a); }	
			} break;
			case EZAnimation.ANIM_TYPE.ALL_TEXT_ALPHA:
			{
				if(EZAnimation.ANIM_MODE.FROM == tparams.mode)
				{ Utilities.SetTransitionAlphaOnParentAndChildrenText(panel.gameObject, tparams.color.a); }
			} break;
			case EZAnimation.ANIM_TYPE.POSITION:
			{
				if(EZAnimation.ANIM_MODE.FROM == tparams.mode)
				{ panel.gameObject.transform.localPosition = tparams.vec; }
			} break;
			case EZAnimation.ANIM_TYPE.LOCAL_SCALE:
			{
				if(EZAnimation.ANIM_MODE.FROM == tparams.mode)
				{ panel.gameObject.transform.localScale = tparams.vec; }
			} break;
			}
		}
	}
}
