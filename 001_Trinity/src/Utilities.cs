// Shared helpers: EZ GUI hierarchy text/alpha/hide, logging, formatting, component search, collisions, hashing, persistence.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using QuavaVoAPIModels;

public static class Utilities
{
	#region UI hierarchy
	/// <summary>
	/// Sets the text on the label and on every label below it (shadows and outlines). With
	/// markDynamic, a Localized component on those labels stops translating over the new text.
	/// </summary>
	public static void UpdateTextOnParentAndChildren(SpriteText text, string value, bool markDynamic = true)
	{
		if(null == text)
		{
			return;
		}
		foreach(SpriteText label in text.GetComponentsInChildren<SpriteText>(true))
		{
			label.Text = value;
			if(markDynamic)
			{
				Localized localized = label.GetComponent<Localized>();
				if(null != localized)
				{
					localized.m_Dynamic = true;
				}
			}
		}
	}

	public static void UpdateCharacterSizeOnParentAndChildren(SpriteText text, float characterSize)
	{
		if(null == text)
		{
			return;
		}
		foreach(SpriteText label in text.GetComponentsInChildren<SpriteText>(true))
		{
			label.SetCharacterSize(characterSize);
		}
	}

	/// <summary>
	/// Hides (or shows) every sprite, button and label of the object and its children.
	/// </summary>
	public static void HideParentAndChildrenButtonsSpritesAndText(GameObject go, bool hide = true)
	{
		if(null == go)
		{
			return;
		}
		foreach(SpriteRoot sprite in go.GetComponentsInChildren<SpriteRoot>(true))
		{
			sprite.Hide(hide);
		}
		foreach(SpriteText label in go.GetComponentsInChildren<SpriteText>(true))
		{
			label.Hide(hide);
		}
	}

	/// <summary>
	/// Hides (or shows) the whole hierarchy: its EZ GUI elements and every other renderer.
	/// </summary>
	public static void HideAllRecursively(this GameObject go, bool hide = true)
	{
		if(null == go)
		{
			return;
		}
		HideParentAndChildrenButtonsSpritesAndText(go, hide);
		foreach(Renderer r in go.GetComponentsInChildren<Renderer>(true))
		{
			r.enabled = !hide;
		}
	}

	/// <summary>
	/// Turns input on or off for every control of the object and its children.
	/// </summary>
	public static void SetEnabledOnParentAndChildren(GameObject go, bool enabled)
	{
		if(null == go)
		{
			return;
		}
		foreach(AutoSpriteControlBase control in go.GetComponentsInChildren<AutoSpriteControlBase>(true))
		{
			control.controlIsEnabled = enabled;
		}
	}

	public static void SetColorOnParentAndChildrenButtonsSpritesAndText(GameObject go, Color color)
	{
		if(null == go)
		{
			return;
		}
		foreach(SpriteRoot sprite in go.GetComponentsInChildren<SpriteRoot>(true))
		{
			sprite.SetColor(color);
		}
		foreach(SpriteText label in go.GetComponentsInChildren<SpriteText>(true))
		{
			label.SetColor(color);
		}
	}

	public static void SetAlphaOnParentAndChildrenButtonsSpritesAndText(GameObject go, float alpha)
	{
		SetAlphaOnParentAndChildrenButtonsAndSprites(go, alpha, true);
		SetAlphaOnParentAndChildrenText(go, alpha, true);
	}

	public static void SetAlphaOnParentAndChildrenText(GameObject go, float alpha)
	{
		SetAlphaOnParentAndChildrenText(go, alpha, true);
	}

	/// <summary>
	/// Sets the alpha a fade transition ends on. Without force, hidden elements keep theirs.
	/// </summary>
	public static void SetTransitionAlphaOnParentAndChildrenButtonsSpritesAndText(GameObject go, float alpha, bool force = false)
	{
		SetAlphaOnParentAndChildrenButtonsAndSprites(go, alpha, force);
		SetAlphaOnParentAndChildrenText(go, alpha, force);
	}

	public static void SetTransitionAlphaOnParentAndChildrenButtonsAndSprites(GameObject go, float alpha, bool force = false)
	{
		SetAlphaOnParentAndChildrenButtonsAndSprites(go, alpha, force);
	}

	public static void SetTransitionAlphaOnParentAndChildrenText(GameObject go, float alpha, bool force = false)
	{
		SetAlphaOnParentAndChildrenText(go, alpha, force);
	}

	private static void SetAlphaOnParentAndChildrenButtonsAndSprites(GameObject go, float alpha, bool includeHidden)
	{
		if(null == go)
		{
			return;
		}
		foreach(SpriteRoot sprite in go.GetComponentsInChildren<SpriteRoot>(true))
		{
			if(includeHidden || !sprite.IsHidden())
			{
				Color c = sprite.Color;
				c.a = alpha;
				sprite.SetColor(c);
			}
		}
	}

	private static void SetAlphaOnParentAndChildrenText(GameObject go, float alpha, bool includeHidden)
	{
		if(null == go)
		{
			return;
		}
		foreach(SpriteText label in go.GetComponentsInChildren<SpriteText>(true))
		{
			if(includeHidden || !label.IsHidden())
			{
				Color c = label.Color;
				c.a = alpha;
				label.SetColor(c);
			}
		}
	}

	/// <summary>
	/// Rescans from t up to the root so panels, list items and scroll lists pick up new children.
	/// </summary>
	public static void ScanChildrenUpward(Transform t)
	{
		for(; null != t; t = t.parent)
		{
			UIPanelBase panel = t.GetComponent<UIPanelBase>();
			if(null != panel)
			{
				panel.ScanChildren();
			}
			UIListItemContainer container = t.GetComponent<UIListItemContainer>();
			if(null != container)
			{
				container.ScanChildren();
			}
			UIScrollList list = t.GetComponent<UIScrollList>();
			if(null != list)
			{
				list.CalcClippingRect();
			}
		}
	}

	/// <summary>
	/// Ends the object's drag and puts it back where the drag started.
	/// </summary>
	public static void CancelDragInstant(IUIObject obj)
	{
		if(null != obj)
		{
			obj.CancelDrag();
		}
	}

	/// <summary>
	/// The hex digits (RRGGBB) of a colour, as used in label colour tags.
	/// </summary>
	public static string ColorToHex(Color color)
	{
		Color32 c = color;
		return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2");
	}

	/// <summary>
	/// News HTML to label text: breaks and paragraphs become new lines, font colours become colour
	/// tags, other tags go and entities are decoded.
	/// </summary>
	public static string ConvertHtmlForSpriteText(string html)
	{
		if(string.IsNullOrEmpty(html))
		{
			return string.Empty;
		}
		string text = Regex.Replace(html, @"\r?\n", " ");
		text = Regex.Replace(text, @"<\s*br\s*/?\s*>|</\s*p\s*>|</\s*li\s*>", "\n", RegexOptions.IgnoreCase);
		text = Regex.Replace(text, @"<\s*li\s*>", "- ", RegexOptions.IgnoreCase);
		text = Regex.Replace(text, @"<\s*font[^>]*color\s*=\s*[""']?#([0-9a-fA-F]{6})[^>]*>", "[#$1#]", RegexOptions.IgnoreCase);
		text = Regex.Replace(text, @"</\s*font\s*>", "[#FFFFFF#]", RegexOptions.IgnoreCase);
		text = Regex.Replace(text, @"<[^>]*>", string.Empty);
		return System.Net.WebUtility.HtmlDecode(text).Trim();
	}
	#endregion

	#region Logging
	public static void LogDate(string message)
	{
		Debug.Log(DateStamp() + message);
	}

	public static void LogDateWarning(string message)
	{
		Debug.LogWarning(DateStamp() + message);
	}

	public static void LogDateError(string message)
	{
		Debug.LogError(DateStamp() + message);
	}

	private static string DateStamp()
	{
		return "[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "] ";
	}
	#endregion

	#region Numbers and time
	public static bool AreFloatsEqual(float a, float b)
	{
		return Mathf.Abs(a - b) < Constants.s_SmallDelta;
	}

	private static readonly int[] s_RomanValues = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
	private static readonly string[] s_RomanDigits = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };

	/// <summary>
	/// Roman numeral of a positive number (empty for zero or less).
	/// </summary>
	public static string ToRoman(int number)
	{
		StringBuilder sb = new StringBuilder();
		for(int i = 0; i < s_RomanValues.Length && number > 0; ++i)
		{
			while(number >= s_RomanValues[i])
			{
				sb.Append(s_RomanDigits[i]);
				number -= s_RomanValues[i];
			}
		}
		return sb.ToString();
	}

	/// <summary>
	/// "H:MM:SS" style with whole hours (zero padded), e.g. 26:03:05; a negative span shows 00:00:00.
	/// </summary>
	public static string TimeSpanToHourMinSec(TimeSpan span)
	{
		if(span < TimeSpan.Zero)
		{
			span = TimeSpan.Zero;
		}
		return string.Format("{0:00}:{1:00}:{2:00}", (int)span.TotalHours, span.Minutes, span.Seconds);
	}

	/// <summary>
	/// Time since 1 January 2000; its Days count calendar days.
	/// </summary>
	public static TimeSpan GetTimeSinceCentury(DateTime date)
	{
		return date - new DateTime(2000, 1, 1, 0, 0, 0, date.Kind);
	}

	/// <summary>
	/// UTC time of a store time stamp in milliseconds since 1970.
	/// </summary>
	public static DateTime GetDateTimeFromUnixTime(long unixTimeMilliseconds)
	{
		return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(unixTimeMilliseconds);
	}

	/// <summary>
	/// Parses an enum name (as written); on failure result is value and the answer false.
	/// </summary>
	public static bool TryParse<T>(T value, string text, out T result) where T : struct
	{
		T parsed;
		if(!string.IsNullOrEmpty(text) && Enum.TryParse<T>(text, out parsed) && Enum.IsDefined(typeof(T), parsed))
		{
			result = parsed;
			return true;
		}
		result = value;
		return false;
	}

	public static void Shuffle<T>(T[] items)
	{
		if(null == items)
		{
			return;
		}
		for(int i = items.Length - 1; i > 0; --i)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			T tmp = items[i];
			items[i] = items[j];
			items[j] = tmp;
		}
	}
	#endregion

	#region Components and hierarchy
	/// <summary>
	/// The first T on the object or below it, inactive ones included when asked.
	/// </summary>
	public static T GetComponentInChildren<T>(GameObject go, bool includeInactive) where T : Component
	{
		if(null == go)
		{
			return null;
		}
		T[] found = go.GetComponentsInChildren<T>(includeInactive);
		return found.Length > 0 ? found[0] : null;
	}

	/// <summary>
	/// The first T on the object or the nearest parent that has one.
	/// </summary>
	public static T GetComponentInParents<T>(GameObject go) where T : Component
	{
		for(Transform t = (null != go) ? go.transform : null; null != t; t = t.parent)
		{
			T comp = t.GetComponent<T>();
			if(null != comp)
			{
				return comp;
			}
		}
		return null;
	}

	/// <summary>
	/// Every T on the object and its parents, nearest first.
	/// </summary>
	public static T[] GetComponentsInParents<T>(GameObject go) where T : Component
	{
		List<T> found = new List<T>();
		for(Transform t = (null != go) ? go.transform : null; null != t; t = t.parent)
		{
			found.AddRange(t.GetComponents<T>());
		}
		return found.ToArray();
	}

	/// <summary>
	/// Puts the object and all its children on the named layer.
	/// </summary>
	public static void AssignHierarchyLayer(GameObject go, string layerName)
	{
		int layer = LayerMask.NameToLayer(layerName);
		if(null == go || layer < 0)
		{
			return;
		}
		foreach(Transform t in go.GetComponentsInChildren<Transform>(true))
		{
			t.gameObject.layer = layer;
		}
	}

	/// <summary>
	/// Adds to target a copy of each component of source (Transform aside), with its field values.
	/// With replaceExisting, a component type target already has gets the values instead.
	/// </summary>
	public static void CopyComponents(GameObject source, GameObject target, bool replaceExisting = true)
	{
		if(null == source || null == target)
		{
			return;
		}
		foreach(Component comp in source.GetComponents<Component>())
		{
			if(null == comp || comp is Transform)
			{
				continue;
			}
			Type type = comp.GetType();
			Component copy = replaceExisting ? target.GetComponent(type) : null;
			if(null == copy)
			{
				copy = target.AddComponent(type);
			}
			for(Type t = type; null != t && t.Assembly == type.Assembly && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach(FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if(field.IsPublic || field.IsDefined(typeof(SerializeField), true))
					{
						field.SetValue(copy, field.GetValue(comp));
					}
				}
			}
		}
	}

	/// <summary>
	/// The scene's audio source of that name; a prefab source is placed in the scene once.
	/// </summary>
	public static AudioSource GetAudioSourceInScene(AudioSource source)
	{
		if(null == source)
		{
			return null;
		}
		foreach(AudioSource candidate in UnityEngine.Object.FindObjectsOfType<AudioSource>())
		{
			if(candidate.gameObject.name == source.gameObject.name)
			{
				return candidate;
			}
		}
		GameObject instance = (GameObject)UnityEngine.Object.Instantiate(source.gameObject);
		instance.name = source.gameObject.name;
		return instance.GetComponent<AudioSource>();
	}
	#endregion

	#region Collisions
	public static void IgnoreCollisionBetweenGameObjects(GameObject a, GameObject b, bool ignore)
	{
		IgnoreCollisions(Colliders(a, false), Colliders(b, false), ignore);
	}

	public static void IgnoreCollisionBetweenGameObjectAndHierarchy(GameObject go, GameObject hierarchy, bool ignore)
	{
		IgnoreCollisions(Colliders(go, false), Colliders(hierarchy, true), ignore);
	}

	public static void IgnoreCollisionBetweenHierarchies(GameObject a, GameObject b, bool ignore)
	{
		IgnoreCollisions(Colliders(a, true), Colliders(b, true), ignore);
	}

	private static Collider[] Colliders(GameObject go, bool withChildren)
	{
		if(null == go)
		{
			return new Collider[0];
		}
		return withChildren ? go.GetComponentsInChildren<Collider>(true) : go.GetComponents<Collider>();
	}

	private static void IgnoreCollisions(Collider[] first, Collider[] second, bool ignore)
	{
		foreach(Collider a in first)
		{
			foreach(Collider b in second)
			{
				if(a != b)
				{
					Physics.IgnoreCollision(a, b, ignore);
				}
			}
		}
	}
	#endregion

	#region Hashing and encoding
	public static string Md5Sum(string text)
	{
		using(MD5 md5 = MD5.Create())
		{
			return ToHex(md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty)));
		}
	}

	public static string HMACMD5(string key, string message)
	{
		using(HMACMD5 hmac = new HMACMD5(Encoding.UTF8.GetBytes(key ?? string.Empty)))
		{
			return ToHex(hmac.ComputeHash(Encoding.UTF8.GetBytes(message ?? string.Empty)));
		}
	}

	public static string Base64Encode(string text)
	{
		return Convert.ToBase64String(Encoding.UTF8.GetBytes(text ?? string.Empty));
	}

	private static string ToHex(byte[] bytes)
	{
		StringBuilder sb = new StringBuilder(bytes.Length * 2);
		foreach(byte b in bytes)
		{
			sb.Append(b.ToString("x2"));
		}
		return sb.ToString();
	}
	#endregion

	#region Persistence
	/// <summary>
	/// A value kept in PlayerPrefs (strings, ints and floats as such, anything else as JSON).
	/// </summary>
	public static void Save<T>(string key, T value)
	{
		object boxed = value;
		if(boxed is int)
		{
			PlayerPrefs.SetInt(key, (int)boxed);
		}
		else if(boxed is float)
		{
			PlayerPrefs.SetFloat(key, (float)boxed);
		}
		else
		{
			PlayerPrefs.SetString(key, boxed is string ? (string)boxed : JsonWrapper.Serialize<T>(value));
		}
		PlayerPrefs.Save();
	}

	public static T Load<T>(string key)
	{
		if(typeof(T) == typeof(int))
		{
			return (T)(object)PlayerPrefs.GetInt(key);
		}
		if(typeof(T) == typeof(float))
		{
			return (T)(object)PlayerPrefs.GetFloat(key);
		}
		string stored = PlayerPrefs.GetString(key);
		return typeof(T) == typeof(string) ? (T)(object)stored : JsonWrapper.Deserialize<T>(stored);
	}

	public static string SerializeList<T>(List<T> list)
	{
		return JsonWrapper.Serialize<List<T>>(list);
	}

	public static List<T> DeserializeList<T>(string text)
	{
		return JsonWrapper.Deserialize<List<T>>(text) ?? new List<T>();
	}

	/// <summary>
	/// The file of that name in the folder under the persistent data path.
	/// </summary>
	private static string PersistentPath(string fileName, string folder)
	{
		foreach(char c in Path.GetInvalidFileNameChars())
		{
			fileName = fileName.Replace(c, '_');
		}
		return Path.Combine(Path.Combine(Application.persistentDataPath, folder ?? string.Empty), fileName);
	}

	public static bool IsPersistent(string fileName, string folder)
	{
		return File.Exists(PersistentPath(fileName, folder));
	}

	public static void DeletePersistent(string fileName, string folder)
	{
		string path = PersistentPath(fileName, folder);
		if(File.Exists(path))
		{
			File.Delete(path);
		}
	}

	public static void SavePersistent(string fileName, byte[] data, string folder)
	{
		try
		{
			string path = PersistentPath(fileName, folder);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, data ?? new byte[0]);
		}
		catch(Exception e)
		{
			LogDateWarning("Could not save " + fileName + ": " + e.Message);
		}
	}

	public static bool TryLoadPersistent(string fileName, out byte[] data, string folder)
	{
		data = null;
		try
		{
			string path = PersistentPath(fileName, folder);
			if(File.Exists(path))
			{
				data = File.ReadAllBytes(path);
			}
		}
		catch(Exception e)
		{
			LogDateWarning("Could not load " + fileName + ": " + e.Message);
		}
		return null != data;
	}

	public static void SavePersistent<T>(string fileName, T value, string folder)
	{
		SavePersistent(fileName, Encoding.UTF8.GetBytes(JsonWrapper.Serialize<T>(value)), folder);
	}

	public static bool TryLoadPersistent<T>(string fileName, out T value, string folder)
	{
		value = default(T);
		byte[] data;
		if(!TryLoadPersistent(fileName, out data, folder))
		{
			return false;
		}
		try
		{
			value = JsonWrapper.Deserialize<T>(Encoding.UTF8.GetString(data));
		}
		catch(Exception e)
		{
			LogDateWarning("Unreadable " + fileName + ": " + e.Message);
			return false;
		}
		return null != value;
	}
	#endregion

	#region Game data
	/// <summary>
	/// The CDN folder of the game's data, without a trailing slash.
	/// </summary>
	public static string GetCdnPath(GameRecord record)
	{
		if(null == record)
		{
			return string.Empty;
		}
		string path = string.IsNullOrEmpty(record.CdnPath) ? record.SecureCdnPath : record.CdnPath;
		return (path ?? string.Empty).TrimEnd('/');
	}

	public static string GetCdnPath()
	{
		return GetCdnPath(QuavaVoAPI.m_GameInfo);
	}

	/// <summary>
	/// The visible zone (map) options in OptionID order, leaving out the "random" entry and, unless
	/// includeOnlineOnly, the maps marked "online".
	/// </summary>
	public static Option[] GetMapList(bool includeOnlineOnly = true)
	{
		List<Option> maps = new List<Option>();
		foreach(Option option in QuavaVoAPIUtilities.GetOptionsByType("zone"))
		{
			if(option.Visible && !option.HasExtra("random") && (includeOnlineOnly || !option.HasExtra("online")))
			{
				maps.Add(option);
			}
		}
		maps.Sort((a, b) => a.OptionID.CompareTo(b.OptionID));
		return maps.ToArray();
	}

	/// <summary>
	/// A map picked at random, or ZoneAny when there is none.
	/// </summary>
	public static int GetRandomMapID()
	{
		Option[] maps = GetMapList();
		if(maps.Length == 0)
		{
			return (int)Constants.ZoneMapID.ZoneAny;
		}
		return maps[UnityEngine.Random.Range(0, maps.Length)].OptionID;
	}

	/// <summary>
	/// The zone's display name (empty when unknown).
	/// </summary>
	public static string GetZoneTitleByID(int zoneID)
	{
		Option option;
		return QuavaVoAPIUtilities.GetOption(zoneID, out option) ? option.Name : string.Empty;
	}

	/// <summary>
	/// The scene a zone option loads: its MetricKey (empty when unknown).
	/// </summary>
	public static string GetZoneMapNameByID(int zoneID)
	{
		Option option;
		return QuavaVoAPIUtilities.GetOption(zoneID, out option) && null != option.MetricKey ? option.MetricKey : string.Empty;
	}

	public static Loadout GetLoadoutForPlayer(PlayerNode node, int loadoutIndex)
	{
		Hardpoints hardpoints = GetShipHardpoints(node);
		return null != hardpoints ? hardpoints.GetLoadout(loadoutIndex) : null;
	}

	public static ShipUpgradePackage GetShipUpgradeForPlayer(PlayerNode node)
	{
		Hardpoints hardpoints = GetShipHardpoints(node);
		return null != hardpoints ? hardpoints.GetUpgradePackage() : null;
	}

	private static Hardpoints GetShipHardpoints(PlayerNode node)
	{
		if(null == node || null == node.m_SpawnedObject || null == node.m_SpawnedObject.m_ShipInstance)
		{
			return null;
		}
		return node.m_SpawnedObject.m_ShipInstance.GetComponent<Hardpoints>();
	}

	/// <summary>
	/// Rewards of a past match: XP by the match-end rule (minutes played, win, PvP); claimed once a
	/// war mark (option 128) was spent on it. IGC is what the history record carries.
	/// </summary>
	public static void CalculatePreviousRewards(PlayerMatch match, out int igc, out int xp, out bool claimed)
	{
		igc = 0;
		xp = 0;
		claimed = false;
		if(null == match)
		{
			return;
		}
		bool pvp = match.Team0Players > 0 && match.Team1Players > 0;
		xp = MetricsManager.CalcXpForMatch(match.MatchLength, match.Team == match.WinningTeam, pvp);
		igc = match.Igc;
		claimed = match.RewardOptionID == 128;
	}

	/// <summary>
	/// War marks (option 128) an option's bundle grants: "128@count" entries, or 1 per plain "128".
	/// </summary>
	public static int GetWarMarksInOption(Option option)
	{
		string bundle = (null != option) ? option.GetExtra("bundle") : null;
		if(string.IsNullOrEmpty(bundle))
		{
			return 0;
		}
		string[] packs = bundle.Split('*');
		int count = 0;
		foreach(string entry in packs[packs.Length > 1 ? 1 : 0].Split(','))
		{
			string[] parts = entry.Trim().Split('@');
			int amount = 1;
			if(parts[0] == "128" && (parts.Length == 1 || int.TryParse(parts[1], out amount)))
			{
				count += amount;
			}
		}
		return count;
	}

	/// <summary>
	/// The dragon-buck priced war-mark pack that covers required with the fewest marks (the
	/// largest pack when none covers it; null when there is none).
	/// </summary>
	public static Option GetWarMarkOptionsForRequiredNumber(int required)
	{
		return SmallestCovering(required, o => o.PcCost > 0 ? GetWarMarksInOption(o) : 0);
	}

	/// <summary>
	/// The dragon-buck pack (bought with money, no bundle) that covers required with the fewest
	/// bucks (the largest when none covers it; null when there is none).
	/// </summary>
	public static Option GetDragonbucksOptionsForRequiredNumber(double required)
	{
		return SmallestCovering(required, o => (o.IapCost > 0 && !o.HasExtra("bundle")) ? o.PcReward : 0);
	}

	private static Option SmallestCovering(double required, Func<Option, double> amountOf)
	{
		Dictionary<int, Option> all = null;
		Messenger<Dictionary<int, Option>>.BroadcastToAllListeners("EndAPI:GetAllOptions", ref all);
		Option best = null, largest = null;
		double bestAmount = 0, largestAmount = 0;
		if(null != all)
		{
			foreach(Option option in all.Values)
			{
				double amount = (null != option && option.Visible) ? amountOf(option) : 0;
				if(amount <= 0)
				{
					continue;
				}
				if(amount >= required && (null == best || amount < bestAmount))
				{
					best = option;
					bestAmount = amount;
				}
				if(null == largest || amount > largestAmount)
				{
					largest = option;
					largestAmount = amount;
				}
			}
		}
		return best ?? largest;
	}
	#endregion
}
