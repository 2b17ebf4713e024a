using UnityEngine;

/// <summary>
/// Booleans in PlayerPrefs, kept as ints (1 true, 0 false).
/// </summary>
public static class PlayerPrefsExt
{
	public static bool GetBool(string key, bool defaultValue)
	{
		if (!PlayerPrefs.HasKey(key))
		{
			return defaultValue;
		}
		return PlayerPrefs.GetInt(key) != 0;
	}

	public static void SetBool(string key, bool value)
	{
		PlayerPrefs.SetInt(key, value ? 1 : 0);
	}
}
