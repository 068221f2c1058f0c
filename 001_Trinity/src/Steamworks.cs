using System.Collections.Generic;
using ManagedSteam;

/// <summary>
/// The game's front to Steam over ManagedSteam. Steam starts on first use; User, Utils and Stats
/// are the parts the rest of the code calls.
/// </summary>
public static class Steamworks
{
	static Steam s_Steam;
	static bool s_Started = false;

	public static readonly SteamworksAPI.User User = new SteamworksAPI.User();
	public static readonly SteamworksAPI.Utils Utils = new SteamworksAPI.Utils();
	public static readonly SteamworksAPI.Stats Stats = new SteamworksAPI.Stats();

	/// <summary>
	/// Steam's language names mapped to the two-letter codes the game's locales start with.
	/// </summary>
	static readonly Dictionary<string, string> s_LanguageCodes = new Dictionary<string, string>()
	{
		{"english", "en"}, {"german", "de"}, {"french", "fr"}, {"italian", "it"}, {"spanish", "es"}, {"russian", "ru"},
		{"polish", "pl"}, {"portuguese", "pt"}, {"brazilian", "pt"}, {"japanese", "ja"}, {"koreana", "ko"},
		{"schinese", "zh"}, {"tchinese", "zh"}, {"dutch", "nl"}, {"danish", "da"}, {"finnish", "fi"}, {"norwegian", "no"},
		{"swedish", "sv"}, {"czech", "cs"}, {"hungarian", "hu"}, {"romanian", "ro"}, {"turkish", "tr"}, {"thai", "th"},
		{"bulgarian", "bg"}, {"greek", "el"}, {"ukrainian", "uk"},
	};

	/// <summary>
	/// Null when Steam could not be started.
	/// </summary>
	public static Steam SteamInterface
	{
		get
		{
			if (!s_Started)
			{
				s_Started = true;
				s_Steam = Steam.Initialize();
			}
			return s_Steam;
		}
	}

	/// <summary>
	/// True when Steam runs with a user logged on.
	/// </summary>
	public static bool IsLoggedOn
	{
		get { return SteamInterface != null && SteamInterface.User.IsLoggedOn(); }
	}

	/// <summary>
	/// Called once preloading is done: a logged-on user is handed to the login code, otherwise the
	/// start-up shows the Steam error.
	/// </summary>
	public static void ClientReady()
	{
		if (IsLoggedOn)
		{
			Messenger.BroadcastToAllListeners(MsgKeys.SteamLoggedIn);
		}
		else
		{
			Messenger.BroadcastToAllListeners("SteamLoginError");
		}
	}

	/// <summary>
	/// Shows friends that the user is in the menu.
	/// </summary>
	public static void MenuLoaded()
	{
		if (IsLoggedOn)
		{
			SteamInterface.Friends.SetRichPresence("status", "In Menu");
		}
	}

	/// <summary>
	/// Two-letter code of the Steam client's language; English when unknown.
	/// </summary>
	public static string GetCurrentLanguageCode()
	{
		string code;
		if (SteamInterface != null && s_LanguageCodes.TryGetValue(SteamInterface.Apps.GetCurrentGameLanguage(), out code))
		{
			return code;
		}
		return "en";
	}
}
