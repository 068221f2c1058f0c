/*
 * Finds and masks profanity using word and phrase lists loaded from the "badwords" resource on
 * first use. Matching runs on a lower-cased copy of the input, so list keys must be lower case to
 * ever match. Phrases match as substrings, words only as whole runs of letters and digits. An
 * empty replacement is masked with asterisks and cached back into the list.
 */
using System.Collections.Generic;

using UDebug = UnityEngine.Debug;

public static class ProfanityFilter
{
	/// <summary>
	/// Each key maps to its replacement; an empty value means mask with asterisks.
	/// </summary>
	public class Profanity
	{
		public Dictionary<string, string> Words = new Dictionary<string, string>();
		public Dictionary<string, string> Phrases = new Dictionary<string, string>();
	}

	private static bool m_Init = false;
	private static Profanity m_Profanity = null;

	/// <summary>
	/// A missing asset returns before m_Init is set, so the load is retried on later calls; a
	/// failed parse sets m_Init and is not retried.
	/// </summary>
	private static void Init()
	{
		UnityEngine.TextAsset profanityAsset = (UnityEngine.TextAsset)UnityEngine.Resources.Load("badwords");
		if (null == profanityAsset || null == profanityAsset.text)
		{
			UDebug.LogWarning("Could not load profanity list");
			return;
		}

		try
		{
			m_Profanity = JsonWrapper.Deserialize<Profanity>(profanityAsset.text);
		}
		catch
		{
			UDebug.LogWarning("Profanity list could not be deserialized.");
		}

		m_Init = true;
	}

	public static string ReplaceForProfanity(string input)
	{
		if (!m_Init)
		{
			Init();
		}

		if (m_Profanity == null)
		{
			return input;
		}

		// Matches are found in the lower-cased copy, and each edit is made at the same index in
		// both strings so they stay aligned.
		string text = input.ToLower();

		// Phrases
		foreach (KeyValuePair<string, string> phrase in new List<KeyValuePair<string, string>>(m_Profanity.Phrases))
		{
			int profanityIndex = -1;
			// Example: "You BAD guy" with phrase "bad guy" and no value becomes "You *** ***".
			while ((profanityIndex = text.IndexOf(phrase.Key)) >= 0)
			{
				string value = phrase.Value;
				if (string.IsNullOrEmpty(value))
				{
					string mask = MaskWord(phrase.Key);
					m_Profanity.Phrases[phrase.Key] = mask;
					value = mask;
				}

				input = input.Remove(profanityIndex, phrase.Key.Length);
				input = input.Insert(profanityIndex, value);

				text = text.Remove(profanityIndex, phrase.Key.Length);
				text = text.Insert(profanityIndex, value);
			}
		}

		// Words
		int offset = 0;
		// Words are maximal runs of letters or digits, e.g. "hi, bob!" yields "hi" and "bob".
		for (int i = 0; i < text.Length; ++i)
		{
			char c = text[i];
			if (LetterIsSeparator(c))
			{
				continue;
			}
			
			// After the inner loop i sits on the separator, and the for loop's ++i steps past it.
			int startIndex = i++;
			while (i < text.Length && !LetterIsSeparator(text[i]))
			{
				++i;
			}
			int endIndex = i;

			int length = endIndex - startIndex;
			
			string word = text.Substring(startIndex, length);
			
			string replacement;
			// Whole-word lookup, so "bad" does not match inside "badge".
			if (m_Profanity.Words.TryGetValue(word, out replacement))
			{
				if(string.IsNullOrEmpty(replacement))
				{
					string mask = MaskWord(word);
					m_Profanity.Words[word] = mask;
					replacement = mask;
				}
				// Positions come from text, which this pass does not update, so the running
				// difference in length is added to keep later words aligned in input. Masks always
				// keep the length.
				input = input.Remove(startIndex + offset, length);
				input = input.Insert(startIndex + offset, replacement);
				offset += replacement.Length - length;
			}
		}

		return input;
	}

	public static bool ContainsProfanity(string input, bool wholeWordsOnly = true)
	{
		if (!m_Init)
		{
			Init();
		}

		if (m_Profanity == null)
		{
			return false;
		}
		
		string text = input.ToLower();
		
		// Phrases
		foreach (KeyValuePair<string, string> phrase in m_Profanity.Phrases)
		{
			// Phrases match anywhere as substrings, whatever wholeWordsOnly is.
			if (text.Contains(phrase.Key))
			{
				return true;
			}
		}
		
		// Words
		if (wholeWordsOnly)
		{
			for (int i = 0; i < text.Length; ++i)
			{
				char c = text[i];
				if (LetterIsSeparator(c))
				{
					continue;
				}
                
				int startIndex = i++;
				while (i < text.Length && !LetterIsSeparator(text[i]))
				{
					++i;
				}
				int endIndex = i;

				int length = endIndex - startIndex;				

				string word = text.Substring(startIndex, length);
				
				if (m_Profanity.Words.ContainsKey(word))
				{
					return true;
				}
			}
		}
		else
		{
			// Substring mode: a listed word inside a longer word counts, e.g. "bad" in "badge".
			foreach (KeyValuePair<string, string> word in m_Profanity.Words)
			{
				if (text.Contains(word.Key))
				{
					return true;
				}
			}
		}	

		return false;
	}

	/// <summary>
	/// Anything not a letter or digit, including apostrophes and hyphens, splits words.
	/// </summary>
	private static bool LetterIsSeparator(char letter)
	{
		return !char.IsLetterOrDigit(letter);
	}
	
	/// <summary>
	/// Stars out every character but spaces, keeping the length: "bad guy" gives "*** ***".
	/// </summary>
	private static string MaskWord(string word)
	{
		if (word == null)
			return string.Empty;

		char[] chars = word.ToCharArray();
		for (int i = 0; i < chars.Length; ++i)
		{
			if (chars[i] != ' ')
			{
				chars[i] = '*';
			}
		}
		return new string(chars);
	}
}
