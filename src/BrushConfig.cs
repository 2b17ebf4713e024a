/*
 * Stores the chosen background, music, character and dance as integer IDs in PlayerPrefs. Save
 * writes all four and flushes them, and Load reads them back into a new instance.
 */
using UnityEngine;

/// <summary>
/// Contains all the saved configuration of the brush
/// </summary>
public class BrushConfig
{
    private int backgroundID;
    private int musicID;
    private int characterID;
    private int danceID;

    public int BackgroundID
    {

        get
        {
            return backgroundID;
        }
        set
        {
            backgroundID = value;
        }
    }

    public int MusicID
    {
        get
        {
            return musicID;
        }
        set
        {
            musicID = value;
        }
    }

    public int CharacterID
    {
        get
        {
            return characterID;
        }
        set
        {
            characterID = value;
        }
    }

    public int DanceID
    {
        get
        {
            return danceID;
        }
        set
        {
            danceID = value;
        }
    }

    public void Save()
    {
        PlayerPrefs.SetInt("Background", BackgroundID);
        PlayerPrefs.SetInt("Music", MusicID);
        PlayerPrefs.SetInt("Character", CharacterID);
        PlayerPrefs.SetInt("Dance", DanceID);

        // Flushing writes the four values to disk now, so they are kept even if the app stops
        // before Unity saves on quit.
        PlayerPrefs.Save();
    }

    public static BrushConfig Load()
    {
        BrushConfig bc = new BrushConfig();
        // A key that was never saved reads as -1 rather than 0, which keeps an unset choice
        // distinct from ID 0.
        bc.BackgroundID = PlayerPrefs.GetInt("Background", -1);
        bc.MusicID = PlayerPrefs.GetInt("Music", -1);
        bc.CharacterID = PlayerPrefs.GetInt("Character", -1);
        bc.DanceID = PlayerPrefs.GetInt("Dance", -1);

        return bc;
    }
}
