/*
 * Shows, among several objects, the one tagged with the current locale and hides the rest, at
 * Start and on each "LocaleChanged" message while enabled. Hide(true) hides them all and blocks
 * updates until Hide(false) re-applies the locale.
 */
using System;
using UnityEngine;

using QuavaVo.Localization;

public class LocalizedObject : MonoBehaviour
{
	[Serializable]
		public class LocaleItem
	{
		public GameObject	m_Object					= null;
        public Locale		m_Locale					= Locale.en;
	}
	
	public LocaleItem[]		m_LocaleItems				= null;

	private bool			m_IsHidden					= false;

	#region Translation
	public void Start()
	{
		ApplyLocalization();
	}
	
	public void OnEnable()
	{
		Messenger<Locale>.AddListener(gameObject, "LocaleChanged", OnLocaleChanged );
	}
	
	public void OnDisable()
	{
		Messenger<Locale>.RemoveListener(gameObject, "LocaleChanged", OnLocaleChanged );
	}

	public void ApplyLocalization()
	{
		if(m_IsHidden || m_LocaleItems == null || m_LocaleItems.Length == 0)
		{
			return;
		}
		
        Locale currLocaleCode			= LocalizationManager.CurrentLocale;
		bool showedLocaleObject			= false;
		// Every item matching the locale is shown, so duplicates of a locale all appear.
		foreach(LocaleItem localeItem in m_LocaleItems)
		{
			if(localeItem.m_Locale == currLocaleCode)
			{
				Utilities.HideAllRecursively(localeItem.m_Object, false);
				showedLocaleObject		= true;
			}
			else
			{
				Utilities.HideAllRecursively(localeItem.m_Object, true);
			}
		}
		
		// Fallback: with items [en, ru] and locale fr, nothing matched, so the first item, en, is
		// shown.
		if(!showedLocaleObject)
		{
			Utilities.HideAllRecursively(m_LocaleItems[0].m_Object, false);
		}
	}
	
	public void Hide( bool hide )
	{
		m_IsHidden		= hide;
		if( hide )
		{
			foreach( LocaleItem item in m_LocaleItems )
			{
				Utilities.HideAllRecursively( item.m_Object, true );
			}
		}
		else
		{
			ApplyLocalization();
		}
	}
	#endregion Translation

	#region Callbacks
	protected void OnLocaleChanged( ref Locale NewLocaleCode )
	{
		ApplyLocalization();
	}
	#endregion Callbacks
}
