/*
 * Translates the text of its game object at Start and again on each locale-change message while
 * enabled, using m_LocalizationStringCode as the key. It first picks a locale override, preferring
 * a matching entry on this component over LocalizationManager's global one. It then handles the
 * first found of a UIButton, a UIRadioBtn, a SpriteText on the object, or else every child
 * SpriteText not flagged m_DoNotLocalize. With m_Dynamic set, only overrides are applied and the
 * text itself is left unchanged.
 */
using UnityEngine;

using QuavaVo.Localization;

public class Localized : MonoBehaviour
{
	public bool						m_DoNotLocalize			= false;
	public bool						m_Dynamic				= false;
	
	public string					m_LocalizationStringCode= string.Empty;
	public LocaleOverrides[]		m_LocaleOverrides		= null;

	private LocaleOverrides			m_CurrentOverride		= null;
	/// <summary>
	/// Original state labels, cloned on first use so later locale changes look up the keys rather
	/// than the already translated text.
	/// </summary>
	private string[]				m_StateLabelKeys		= null;

	#region Translation
	public void Start()
	{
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

	public void ApplyLocalization()
	{
		if(m_DoNotLocalize)
		{
			return;
		}

		// Pick an override
		m_CurrentOverride			= LocalizationManager.s_CurrentOverride;
		// A matching entry in this component's own list replaces the global override; the first
		// match wins.
		for (int i = 0, imax = m_LocaleOverrides.Length; i < imax; i++)			
		{
			if(m_LocaleOverrides[i].m_Locale == LocalizationManager.CurrentLocale)
			{
				m_CurrentOverride	= m_LocaleOverrides[i];
				break;
			}
		}

		// Without a key and not dynamic, nothing is applied, and a warning is logged only when
		// error logging is on.
		if (m_Dynamic || !string.IsNullOrEmpty(m_LocalizationStringCode))
		{	
			UIButton button	= GetComponent<UIButton>();
			if (null != button)
			{
				ApplyLocalizationToButton(button);
				return;
			}
			
			UIRadioBtn rButton = GetComponent<UIRadioBtn>();
			if (null != rButton)
			{
				ApplyLocalizationToRadioButton(rButton);
				return;
			}			

			SpriteText spriteText = GetComponent<SpriteText>();
			if (null != spriteText)
			{
				ApplyLocalizationToSpriteText(spriteText);
				return;
			}
	
			// Child texts are only reached when the object itself has no button or text component;
			// children marked m_DoNotLocalize are skipped.
			if(transform.childCount > 0)
			{
				SpriteText[] spriteTexts = GetComponentsInChildren<SpriteText>();
			
				foreach (SpriteText spriteText2 in spriteTexts)
				{
					Localized currLocalized		= spriteText2.gameObject.GetComponent<Localized>();
					if(null == currLocalized || !currLocalized.m_DoNotLocalize)
					{
						ApplyLocalizationToSpriteText(spriteText2);
					}
				}
			}
		}
		else if (LocalizationManager.s_LogErrors)
		{
			Debug.LogWarning(gameObject.name + " Localized component is missing a key string.");
		}
	}
	
	private void ApplyLocalizationToSpriteText(SpriteText Target)
	{
		if (null != Target)
		{
			// Apply any overrides first, as they might be applied above translation
			if(m_CurrentOverride != null)
			{
				m_CurrentOverride.ApplyOverrides(Target);
			}

			// Translate the text itself
			if(!m_Dynamic)
			{
				string currText = LocalizationManager.Translate(m_LocalizationStringCode);
				// A missing translation leaves the current text untouched.
				if (!string.IsNullOrEmpty(currText))
	            {
					Utilities.UpdateTextOnParentAndChildren(Target, currText, false);
     			}
			}
		}
	}
	
	private void ApplyLocalizationToButton(UIButton Target)
	{
		if (null != Target)
		{
			// Apply all the overrides to any text labels on the button
			ApplyOverridesToChildren(Target.gameObject);
			
			// Translate all the labels
			if(!m_Dynamic)
			{
				string translate	= null;
				if (null != Target.stateLabels)
				{
					if (null == m_StateLabelKeys)
					{
						// Example: a label "Play" becomes its translation; on the next locale
						// change the lookup still uses "Play" from this copy.
						m_StateLabelKeys = (string[])Target.stateLabels.Clone();
					}
					for (int i = 0; i < Target.stateLabels.Length; i++)
					{
						// Each non-empty original state label is looked up as a key, with the component's
						// key as the root for ["] labels. It is replaced only when a translation
						// exists.
						if (m_StateLabelKeys[i].Length > 0)
						{
							translate		= LocalizationManager.Translate(m_StateLabelKeys[i], m_LocalizationStringCode);
							if (!string.IsNullOrEmpty(translate))
							{
								Target.stateLabels[i] = translate;
							}
						}
					}
				}
				
				translate = LocalizationManager.Translate(m_LocalizationStringCode);
				// The main text is written only when a translation exists and differs from what is
				// shown.
				if (!string.IsNullOrEmpty(translate) && Target.Text != translate)
				{
					Target.Text = translate;
				}
			}
		}
	}
	
	private void ApplyLocalizationToRadioButton(UIRadioBtn Target)
	{
		if (null != Target)
		{
			// Apply all the overrides to any text labels on the button
			ApplyOverridesToChildren(Target.gameObject);
			
			// Translate all the labels
			if(!m_Dynamic)
			{
				string translate	= null;
				if (null != Target.stateLabels)
				{
					if (null == m_StateLabelKeys)
					{
						// Same one-time copy of the original label keys as for UIButton.
						m_StateLabelKeys = (string[])Target.stateLabels.Clone();
					}
					for (int i = 0; i < Target.stateLabels.Length; i++)
					{
						if (m_StateLabelKeys[i].Length > 0)
						{
							translate		= LocalizationManager.Translate(m_StateLabelKeys[i], m_LocalizationStringCode);
							if (!string.IsNullOrEmpty(translate))
							{
								Target.stateLabels[i] = translate;
							}
						}
					}
				}
				
				translate = LocalizationManager.Translate(m_LocalizationStringCode);
				if (!string.IsNullOrEmpty(translate) && Target.Text != translate)
				{
					Target.Text = translate;
				}
			}
		}
	}
	
	private void ApplyOverridesToChildren(GameObject Target)
	{
		// With no override for the current locale, label positions, sizes and fonts are left
		// alone.
		if(m_CurrentOverride == null)
		{
			return;
		}

		// Enumerate the child sprite texts and apply the overrides.
		SpriteText[] spriteTexts	= Target.GetComponentsInChildren<SpriteText>();		
		foreach(SpriteText currSpriteText in spriteTexts)
		{	
			Localized currLocalized		= currSpriteText.gameObject.GetComponent<Localized>();
			if(null == currLocalized || !currLocalized.m_DoNotLocalize)
			{
				m_CurrentOverride.ApplyOverrides(currSpriteText);
			}			
		}
	}
	#endregion Translation

	#region Callbacks
	/// <summary>
	/// Re-runs the whole selection, so overrides and translations follow the new locale; the passed
	/// locale is not read.
	/// </summary>
	protected void OnLocaleChanged( ref Locale NewLocaleCode )
	{
		ApplyLocalization();
	}
	#endregion Callbacks
}
