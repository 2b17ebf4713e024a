/*
 * Keeps two app preferences, reading them through PlayerPrefsExt with true as the fallback and
 * writing them back under the same fixed keys. Load builds a fresh instance on each call. Save
 * writes both values, sends the push flag to OneSignal as a tag and then flushes PlayerPrefs.
 */
using UnityEngine;


/// <summary>
/// Class to save Serializable settings of the app
/// </summary>
public class AppSettings
{

    private bool saveLastCustomisation;
    public bool SaveLastCustomisation
    {

        get
        {
            return saveLastCustomisation;
        }
        set
        {
            saveLastCustomisation = value;
        }
    }

    private bool allowPushNotifications;
    public bool AllowPushNotifications
    {
        get
        {
            return allowPushNotifications;
        }
        set
        {
            allowPushNotifications = value;
        }
    }

    public static AppSettings Load()
    {
        AppSettings settings = new AppSettings();
        settings.SaveLastCustomisation = PlayerPrefsExt.GetBool("SaveLastCustomisation", true);
        // The push flag is stored under "AllowPush", not its property name, so Load and Save must
        // keep using the same key string.
        settings.AllowPushNotifications = PlayerPrefsExt.GetBool("AllowPush", true);
        return settings;
    }

    public void Save()
    {
        PlayerPrefsExt.SetBool("SaveLastCustomisation", SaveLastCustomisation);
        PlayerPrefsExt.SetBool("AllowPush", AllowPushNotifications);
        //push the notif settings to OneSignal Tags
        OneSignal.SendTag("Enabled", AllowPushNotifications.ToString());
        //flush everything
        PlayerPrefs.Save();
    }
}
