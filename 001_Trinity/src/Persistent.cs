using UnityEngine;

/// <summary>
/// This file is creted for superlame reasons
/// 
/// we need persistent logos, but both UI and sprite text like to
/// just override persistence despite it being set in inspector
/// this functions overrides it before the widget has a chance to say otherwise
/// </summary>
public class Persistent : MonoBehaviour
{
	public void Awake()
	{
		// DontDestroyOnLoad applies only to root objects, so the object is detached from its
		// parent first.
		gameObject.transform.parent = null;
		
		DontDestroyOnLoad(gameObject);
		
		// Flags are forced in Awake so the widgets can't leave persistence off on their own.
		SpriteText[] sprObjects = gameObject.GetComponentsInChildren<SpriteText>();
		foreach(SpriteText obj in sprObjects)
		{
			obj.Persistent = true;	
		}
		
		UIProgressBar[] pbObjects = gameObject.GetComponentsInChildren<UIProgressBar>();
		foreach(UIProgressBar obj in pbObjects)
		{
			obj.persistent = true;	
		}
		
		UIButton[] buttonObjects = gameObject.GetComponentsInChildren<UIButton>();
		foreach(UIButton obj in buttonObjects)
		{
			obj.persistent = true;	
		}
	}
}
