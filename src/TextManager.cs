using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Every text the screens show, by id. The built-in English texts (Resources/Texts) are there from
/// the start; the CMS texts for the device's language replace them id by id once they arrive.
/// </summary>
public static class TextManager
{
	public static event Action OnInitFinished;

	private static string langCode;
	private static Dictionary<int, string> builtInTexts;
	private static Dictionary<int, string> cmsTexts;

	/// <summary>
	/// The device's two-letter language, asked once; "en" when the device can't tell.
	/// </summary>
	public static string LANG_CODE
	{
		get
		{
			if (string.IsNullOrEmpty(langCode))
			{
				langCode = AskDeviceLanguage();
			}
			return langCode;
		}
		set { langCode = value; }
	}

	private static string AskDeviceLanguage()
	{
		try
		{
			AndroidJavaObject locale = new AndroidJavaClass("java.util.Locale").CallStatic<AndroidJavaObject>("getDefault");
			string language = locale.Call<string>("getLanguage");
			if (!string.IsNullOrEmpty(language))
			{
				return language.ToLowerInvariant();
			}
		}
		catch (Exception e)
		{
			Debug.LogWarning("Couldn't read the device language: " + e.Message);
		}
		return "en";
	}

	/// <summary>
	/// Loads the built-in English texts, so every screen has its words before (and without) the CMS.
	/// </summary>
	public static void EarlyInit()
	{
		builtInTexts = new Dictionary<int, string>();
		TextAsset asset = Resources.Load<TextAsset>("Texts");
		if (asset == null)
		{
			Debug.LogError("Built-in texts are missing");
			return;
		}

		// Keys are TextID names or plain numbers.
		foreach (KeyValuePair<string, JToken> entry in JObject.Parse(asset.text))
		{
			int id;
			TextID textID;
			if (int.TryParse(entry.Key, out id))
			{
				builtInTexts[id] = (string)entry.Value;
			}
			else if (Enum.TryParse(entry.Key, out textID))
			{
				builtInTexts[(int)textID] = (string)entry.Value;
			}
			else
			{
				Debug.LogWarning("Unknown text id in built-in texts: " + entry.Key);
			}
		}
	}

	/// <summary>
	/// The CMS texts replace the built-in ones for their ids. Null (offline) keeps what is there.
	/// </summary>
	public static void Init(Dictionary<int, string> texts)
	{
		if (texts != null)
		{
			if (cmsTexts == null)
			{
				cmsTexts = new Dictionary<int, string>();
			}
			foreach (KeyValuePair<int, string> text in texts)
			{
				cmsTexts[text.Key] = text.Value;
			}
		}

		if (OnInitFinished != null)
		{
			OnInitFinished();
		}
	}

	public static string GetTextForID(TextID id)
	{
		return GetTextForID((int)id);
	}

	/// <summary>
	/// The CMS text when there is a non-empty one, else the built-in text, else an empty string.
	/// </summary>
	public static string GetTextForID(int id)
	{
		string text;
		if (cmsTexts != null && cmsTexts.TryGetValue(id, out text) && !string.IsNullOrEmpty(text))
		{
			return text;
		}

		if (builtInTexts == null)
		{
			EarlyInit();
		}
		if (builtInTexts.TryGetValue(id, out text) && text != null)
		{
			return text;
		}
		return string.Empty;
	}

	/// <summary>
	/// Turns numeric character references from the CMS ("&amp;#233;", "&amp;#xE9;") into their characters.
	/// </summary>
	public static string ReplaceASCIICodesWithUTF(string input)
	{
		if (string.IsNullOrEmpty(input))
		{
			return input;
		}

		return Regex.Replace(input, "&#(?:[xX]([0-9a-fA-F]+)|([0-9]+));", match =>
		{
			int code;
			bool parsed = match.Groups[1].Success
				? int.TryParse(match.Groups[1].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code)
				: int.TryParse(match.Groups[2].Value, NumberStyles.None, CultureInfo.InvariantCulture, out code);
			// A code that is no character is left as it was.
			if (!parsed || code > 0x10FFFF || (code >= 0xD800 && code <= 0xDFFF))
			{
				return match.Value;
			}
			return char.ConvertFromUtf32(code);
		});
	}

	/// <summary>
	/// The word after a count above 1. Hungarian keeps the singular after numerals.
	/// </summary>
	public static string CheckForBrushesPluralSpecialRules(int count)
	{
		if (LANG_CODE == "hu")
		{
			return GetTextForID(TextID.end_menu_brush);
		}
		return GetTextForID(TextID.end_menu_brushes);
	}

	/// <summary>
	/// The word put before the number in the "N brushes to go" bubble, with a space after it, when
	/// the language has one; otherwise an empty string.
	/// </summary>
	public static string GetPrefixIfAvailable()
	{
		string prefix = GetTextForID(TextID.end_menu_prefix);
		if (string.IsNullOrEmpty(prefix))
		{
			return string.Empty;
		}
		return prefix.EndsWith(" ") ? prefix : prefix + " ";
	}

	/// <summary>
	/// The "to go" words after a count above 1: the plural form when the language has one.
	/// </summary>
	public static string GetBrushLeftPluralIfAvailable(int count)
	{
		string plural = GetTextForID(TextID.end_menu_brushes_left_plural);
		if (count > 1 && !string.IsNullOrEmpty(plural))
		{
			return plural;
		}
		return GetTextForID(TextID.end_menu_brushes_left);
	}

	/// <summary>
	/// Hungarian definite article: "az" before a vowel, "a" before anything else.
	/// </summary>
	public static string HungaryEndScreenExceptionUnlockName(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return "a " + name;
		}
		bool startsWithVowel = "aáeéiíoóöőuúüű".IndexOf(char.ToLowerInvariant(name[0])) >= 0;
		return (startsWithVowel ? "az " : "a ") + name;
	}

	/// <summary>
	/// The asset type word in lower case and in brackets, as Hungarian appends it: "(háttér)".
	/// </summary>
	public static string HungaryEndScreenExcepctionIconType(BrushTimeEndScreen.AssetIconType iconType)
	{
		TextID id;
		switch (iconType)
		{
			case BrushTimeEndScreen.AssetIconType.Background:
				id = TextID.customise_background;
				break;
			case BrushTimeEndScreen.AssetIconType.Character:
				id = TextID.customise_character;
				break;
			case BrushTimeEndScreen.AssetIconType.Track:
				id = TextID.customise_song;
				break;
			default:
				id = TextID.customise_dance;
				break;
		}
		return "(" + GetTextForID(id).ToLower() + ")";
	}
}
