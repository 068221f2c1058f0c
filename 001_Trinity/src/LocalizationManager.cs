/*
 * Keeps the game's localization state in statics: the current and chat locales, a culture for
 * number formatting, the active locale override, the currency, and a key-to-text dictionary loaded
 * through an API broadcast. The first instance's Awake copies its inspector settings into the
 * statics and persists; later instances destroy themselves. SetLocale switches locale and notifies
 * listeners, LoadLanguageFile requests the strings, and OnLanguageFileLoaded stores them and
 * notifies again, after which Translate can resolve keys.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

using QuavaVo.Localization;


public class LocalizationManager : MonoBehaviour
{
	public bool					m_UseDebugLocale			= false;
	public Locale				m_DebugLocaleCode			= Locale.en;		
	public SystemLanguage		m_Language					= SystemLanguage.English;
	public bool					m_LogErrors					= false;
	public LocaleOverrides[]	m_LocaleOverrides			= null;

	//Text Generation
	public static Locale		CurrentLocale			= Locale.en;
	/// <summary>
	/// Locale.xx marks the chat locale as unset; while it is, SetLocale also sets the chat locale.
	/// </summary>
	public static Locale		CurrentChatLocale		= Locale.xx;
	/// <summary>
	/// True only once a language file has loaded; until then Translate returns an empty string.
	/// </summary>
	public static bool			IsReady					{ get { return (null != s_LocalizedStrings); } }
	public static bool			s_LogErrors				= false;

	private static Dictionary<Locale,string> s_ChatLanguages = new Dictionary<Locale, string>();
	static private LocaleOverrides[]	s_LocaleOverrides	= null;	
	public static LocaleOverrides		s_CurrentOverride	= null;

	public static QuavaVoAPIModels.Currency Currency = null;

	//Localization data
	static private bool			s_Init						= false;
	static private Dictionary<string, string>	s_LocalizedStrings= null;

	static CultureInfo			s_Culture					= null;

	#region Init

	public void Awake()
	{
		if (!s_Init)
		{
			//We need to persist 
			DontDestroyOnLoad(gameObject);

			s_Init					= true;
			s_LogErrors				= m_LogErrors;
			s_LocaleOverrides		= m_LocaleOverrides;

			SetCurrency(null);
		}
		else
		{
			// Should never get here, based on how we instantiate the prefab (which will
			// manage its own destruction)
			if (Application.isPlaying)
			{
				// Not mad here -- Unity can cause this to get instantiated twice in the editor, so we
				// just have to cover it.
				Destroy (gameObject);
			}
			else
			{
				DestroyImmediate (gameObject);
			}
		}
	}

	#endregion

	#region Translation
	public static void SetLocale(Locale LocaleIndex)
	{
		// Listeners are only told when the locale actually changes; setting the same locale again
		// still rebuilds the culture and override.
		bool triggerCallback	= CurrentLocale != LocaleIndex;
		CurrentLocale			= LocaleIndex;

		if(CurrentChatLocale == Locale.xx)
		{
			SetChatLocale(LocaleIndex);
		}

		string dotnetLocale = string.Empty;
		if(CurrentLocale == Locale.ru)
		{
			dotnetLocale = "ru-RU";
		}		
		else
		{
			dotnetLocale = string.Empty;
		}		
		// An empty name gives the invariant culture, so only Russian formats numbers with its own
		// separators in Translate.
		s_Culture = new CultureInfo(dotnetLocale);
		
		s_CurrentOverride		= null;
		if(s_LocaleOverrides != null)
		{
			// The first override whose locale matches wins; with none, s_CurrentOverride stays
			// null.
			for (int i = 0, imax = s_LocaleOverrides.Length; i < imax; i++)			
			{
				if(s_LocaleOverrides[i].m_Locale == CurrentLocale)
				{
					s_CurrentOverride = s_LocaleOverrides[i];
					break;
				}
			}
		}
		
		// Calls made before Awake has run change the statics without any broadcast.
		if (s_Init && triggerCallback)
		{
			Messenger<Locale>.BroadcastToAllListeners("LocaleChanged", ref CurrentLocale);
		}
	}
	
	public static void SetLocale(string localeString)
	{
		Locale locale = CurrentLocale;
		// The locale changes only when the parse succeeds; otherwise the current one is kept.
		if(Utilities.TryParse(locale, localeString, out locale))
		{
			SetLocale (locale);
		}
	}

	public static Locale GetLocaleCode()
	{
		return CurrentLocale;
	}
	
	public static void SetCurrency(QuavaVoAPIModels.Currency currency)
	{
		// A null currency falls back to US dollars; with Format {0}{1:n2}, 1234.5 prints as
		// $1,234.50 under an English culture.
		if(null == currency)
		{
			//Set the US Dollar as a default
			currency = new QuavaVoAPIModels.Currency();
			currency.Code = "USD";
			currency.MinorUnit = 2;
			currency.Symbol = "$";
			currency.Format = "{0}{1:n2}";
		}
		
		Currency = currency;
	}
	
	public static QuavaVoAPIModels.Currency GetCurrency()
	{
		if(null == Currency)
		{
			SetCurrency(null);
		}		
		return Currency;
	}

	public static string TryTranslate(string KeyString, string RootKeyString = null, params object[] replacements)
	{
		string result			= LocalizationManager.Translate(KeyString, RootKeyString, replacements);
		// An empty result, whether from a missing key, an unloaded file or an error, falls back to
		// the key itself.
		if(string.Empty == result)
		{
			result				= KeyString;
		}
		return result;
	}

	public static string Translate(string KeyString, string RootKeyString = null, params object[] replacements)
	{
		if (IsReady)
		{
			try
			{
				// Check if we have a valid match
				string colourIndicator	= string.Empty;
				// A key may start with a bracketed prefix, e.g. "[x]Title" gives prefix "[x]" and
				// key "Title", and the prefix is put back in front of the translated text. A bare
				// ["] key yields an empty string, and a prefixed ["] uses RootKeyString as the
				// key.
				string captureSpec		= @"(\[.+\])(.+)";
				string emptyStringSpec 	= @"[""]";
				if(KeyString.Equals(emptyStringSpec))
				{
					return string.Empty;
				}
				Regex captureExp		= new Regex(captureSpec);
				Match match				= captureExp.Match(KeyString);
	            if (match.Success && match.Groups.Count >= 3)
	            {
					colourIndicator		= match.Groups[1].Value;						
					if(match.Groups[2].Value.Equals(emptyStringSpec))
					{
						KeyString	= RootKeyString;
					}
					else
					{
						KeyString	= match.Groups[2].Value;
					}
	            }

				if(KeyString != null && s_LocalizedStrings.ContainsKey(KeyString))
				{
					string formatString = s_LocalizedStrings[KeyString];
					// Arguments are formatted with the locale's culture only when any are given,
					// so without arguments a text containing braces is returned as stored.
					if((null != replacements) && (replacements.Length > 0))
					{
						formatString	= string.Format(s_Culture,formatString,replacements);
					}
					
					return colourIndicator + formatString;
				}
				else if (s_LogErrors)
				{
					Debug.LogWarning ("No localization string defined for " + KeyString + " in Locale " + CurrentLocale.ToString ());
				}
			}
			catch(Exception e)
			{
				Debug.LogError("Exception applying localization for " + KeyString + " in Locale " + CurrentLocale.ToString () + "[" + e.Message + "]");
			}		
		}
		
		// Not ready, missing key and caught exceptions all end here with an empty string.
		return string.Empty;
	}

	public static string GetLocalizedPrice(double price)
	{
		if(PlatformExtraInfo.GetPlatform(true) == PlatformExtraInfo.Platform.VK)
		{
			// Up to 3 uses the singular vote key, above it the plural; N0 rounds to whole numbers,
			// e.g. 2.0 gives "2 " followed by the translated word.
			string votesString	= price <= 3.0 ? "UImainmenuassets_Vote" : "UImainmenuassets_Votes";
			return price.ToString("N0") + " " + Translate(votesString);
		}
		else if(PlatformExtraInfo.GetPlatform(true) == PlatformExtraInfo.Platform.OK)
		{
			return price.ToString("N0") + " " + Translate("UImainmenuassets_CurrencyOK");
		}
		else
		{
			QuavaVoAPIModels.Currency currency = LocalizationManager.GetCurrency();
			return string.Format(currency.Format, currency.Symbol, price);
		}
	}
	
	public  static string GetLocalizedPrice(string price)
	{
		double priceAsDouble	= 0.0;
		// An unparsable string leaves 0, so it prints as a zero price.
		double.TryParse(price, out priceAsDouble);
		return GetLocalizedPrice(priceAsDouble);
	}
	
	public static void LoadLanguageFile(string path)
	{
		Debug.Log("LoadLanguageFile: " + path);
		QuavaVoAPI.ResponseFormat responseFormat	= QuavaVoAPI.ResponseFormat.JSON;
		int cacheTime								= 2592000;
		QuavaVoAPIModels.ResponseDelegate callback	= OnLanguageFileLoaded;
		// The result arrives later through OnLanguageFileLoaded; until a file has loaded, IsReady
		// stays false.
		Messenger<string,QuavaVoAPI.ResponseFormat,int,QuavaVoAPIModels.ResponseDelegate>.BroadcastToAllListeners("EndAPI:LoadDataFile", ref path, ref responseFormat, ref cacheTime, ref callback);
	}
	#endregion Translation

	#region ChatLocalization

	public static void SetChatLocale(Locale LocaleIndex)
	{
		//In the case where the chat language is undefined, 
		//default it to the base game language
		if(LocaleIndex == Locale.xx)
		{
			LocaleIndex = CurrentLocale;
		}

		// An unsupported locale is logged and leaves the chat locale unchanged, with no broadcast.
		if(!SupportedChatLanguages.ContainsKey(LocaleIndex))
		{
			Debug.LogWarning("Locale not supported " + LocaleIndex.ToString());
			return;
		}

		CurrentChatLocale = LocaleIndex;

		Messenger<Locale>.BroadcastToAllListeners(MsgKeys.SetChatLanguage, ref CurrentChatLocale);
	}

	public static void SetChatLocale(string localeString)
	{
		Locale locale = CurrentLocale;
		if(Utilities.TryParse(locale, localeString, out locale))
		{
			SetChatLocale (locale);
		}
	}

	public static Dictionary<Locale,string> SupportedChatLanguages
	{
		get
		{
			// The list is built lazily on first access.
			PopulateSupportedLanguages();
			return s_ChatLanguages;
		}
	}

	public static string CurrentChatLocaleName
	{
		get
		{
			string name;
			if(SupportedChatLanguages.TryGetValue(CurrentChatLocale, out name))
			{
				return name;
			}
			return string.Empty;
		}
	}

	#endregion ChatLocalization


	/// <summary>
	/// Parse a locale string and convert if to a locale value.
	/// </summary>
	/// <returns>The equivalent locale value.</returns>
	/// <param name="str">The locale string to convert.</param>
	public static Locale	GetLocaleFromString(string str)
	{
		Locale locale = Locale.en;
		// Only the language part before '_' or '-' is parsed, case-insensitively, so "pt_BR" gives
		// Locale.pt; null or unknown text yields Locale.en.
		if (null != str)
		{
			// Split the locale code into its constituent language and region pieces.
			char[] splitter = {'_', '-'};
			string[] localePieces = str.Split (splitter);
			if (localePieces.Length > 0)
			{
				// Use the language piece as the locale string
				str = localePieces [0];
			}
			try
			{
				locale = (Locale)Enum.Parse (typeof (Locale), str, true);
			}
			catch
			{
			}
		}
		
		return locale;
	}

	public static void OnLanguageFileLoaded(object response)
	{
		QuavaVoAPIModels.EndApiRequest endApiRequest = response as QuavaVoAPIModels.EndApiRequest;
		// On success the whole dictionary is replaced and LocaleChanged is broadcast so listening
		// components re-translate with the new strings.
		if(endApiRequest.Success)
		{
			s_LocalizedStrings		= endApiRequest.Deserialize<Dictionary<string, string>>();
			Messenger<Locale>.BroadcastToAllListeners("LocaleChanged", ref CurrentLocale);
		}
		else
		{
			Debug.LogError("Language File failed to load");
		}
	}

	public static void PopulateSupportedLanguages(bool forceUpdate = false)
	{
		// Rebuilt only when forced or empty; VK gets only English and Russian, other platforms all
		// seven.
		if(forceUpdate || s_ChatLanguages.Count == 0)
		{
			s_ChatLanguages = new Dictionary<Locale, string>();
			s_ChatLanguages.Add(Locale.en,"English");
			s_ChatLanguages.Add(Locale.ru,"Русский");

			if(PlatformExtraInfo.GetPlatform(true) != PlatformExtraInfo.Platform.VK)
			{
				s_ChatLanguages.Add(Locale.pt,"Português");
				s_ChatLanguages.Add(Locale.es,"Español");
				s_ChatLanguages.Add(Locale.fr,"Français");
				s_ChatLanguages.Add(Locale.de,"Deutsch");
				s_ChatLanguages.Add(Locale.pl,"Polski");
			}
		}
	}
}
