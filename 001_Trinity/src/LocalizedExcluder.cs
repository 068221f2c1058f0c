/*
 * Hides or shows its object and all children by locale, at Awake and on each locale-change message
 * while enabled. Normally the object is hidden in the listed locales; with m_InvertExclusion it is
 * shown only in them. A null list does nothing.
 */
using UnityEngine;

using QuavaVo.Localization;

public class LocalizedExcluder : MonoBehaviour
{
	public Locale[] m_ExcludeFromLocales		= null;
	public bool		m_InvertExclusion			= false;
	
	Locale			m_Current;

	#region Translation
	public void Awake ()
	{
		
		m_Current	= LocalizationManager.CurrentLocale;		
		ApplyLocalization();
	}
	
	public void OnEnable()
	{
		Messenger<Locale>.AddListener(gameObject, MsgKeys.LocaleChanged, OnLocaleChanged );
	}

	public void OnDisable()
	{
		Messenger<Locale>.RemoveListener(gameObject, MsgKeys.LocaleChanged, OnLocaleChanged );
	}

	private void ApplyLocalization()
	{
		if(null != m_ExcludeFromLocales)
		{
			if(m_InvertExclusion)
			{
				Include();
			}
			else
			{
				Exclude ();
			}
		}
	}
	
	private void Exclude()
	{
		bool exclude				= false;
		foreach(Locale locale in m_ExcludeFromLocales)
		{
			if(locale == m_Current)
			{
				exclude				= true;
				break;
			}
		}

		Utilities.HideAllRecursively(gameObject, exclude);
	}
	

	private void Include()
	{
		// Inverted case: e.g. list {ru} hides the object under en and shows it under ru, since the
		// flag passed is true (hide) when the locale is not listed.
		bool include				= true;
		foreach(Locale locale in m_ExcludeFromLocales)
		{
			if(locale == m_Current)
			{
				include 			= false;
				break;
			}
		}

		Utilities.HideAllRecursively(gameObject, include);
	}
	#endregion Translation

	#region Callbacks
    private void OnLocaleChanged( ref Locale NewLocaleCode )
	{
		m_Current	= NewLocaleCode;
		ApplyLocalization();
	}
	#endregion Callbacks
}
