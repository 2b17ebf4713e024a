/*
 * Settings panel that mirrors AppSettings into two toggles and reflects the Spotify login state.
 * OnStart loads the settings and subscribes to the shared Spotify callbacks. A successful login by
 * a non-premium account shows an alert and logs out again. A premium login stores the username and
 * swaps the logged-in and logged-out element groups. OnShow pushes the stored values into the
 * toggles and OnHide saves them, so toggle edits are written out only when the panel hides. The
 * close icon's alpha is reset to opaque on show and faded to zero by an iTween tween when going
 * back.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class SettingsMenu : BaseMenu
{

    public GameObject                   loggedInElements;
    public GameObject                   loggedOutElements;

    [SerializeField]
    private Image CloseIcon;
    
    public AppSettings                  settings;
    public ToggleWithSwitchSprite       customisationToggle;
    public ToggleWithSwitchSprite       allowPushToggle;
    public Text                         spotifyAccountText;
    /// <summary>
    /// Backed by the "SpotifyUsername" PlayerPrefs key, so it survives restarts; the setter saves
    /// at once, and an empty string means no account is known.
    /// </summary>
    private string username
    {
        get
        {
            return PlayerPrefs.GetString("SpotifyUsername", string.Empty);
        }
        set
        {
            PlayerPrefs.SetString("SpotifyUsername", value);
            PlayerPrefs.Save();
        }
    }

    protected override void OnShow()
    {
        var closeColor = CloseIcon.color;
        closeColor.a = 1;
        CloseIcon.color = closeColor;
        customisationToggle.isOn = settings.SaveLastCustomisation;
        allowPushToggle.isOn = settings.AllowPushNotifications;
        Debug.Log("Spotify acc name is :"+username);
        // With no stored name, falls back to whatever account the media accessor reports, which
        // may itself be empty.
        if (string.IsNullOrEmpty(username))
        {
            username = MenuController.mediaAccessor.GetLoggedInAccount();
        }
    }

    protected override void OnHide()
    {
        settings.Save();
    }
    protected override void OnStart()
    {
        settings = AppSettings.Load();

        // Non-premium accounts get the same alert as a failed login and are logged out. Otherwise
        // the name passed by the callback is kept, or the accessor's account is used when that
        // name is empty.
        MenuController.spotiCallbacks.OnLoginSuccessfullWithUsername += (name) =>
        {
            if (!MenuController.mediaAccessor.IsPremium())
            {
                MenuController.Instance.ShowAlertDialogue(TextManager.GetTextForID(343), TextManager.GetTextForID(346));
                MenuController.mediaAccessor.LogoutSpotify();
            }
            else
            {
                if (!string.IsNullOrEmpty(name))
                {
                    username = name;
                }
                else
                {
                    username = MenuController.mediaAccessor.GetLoggedInAccount();
                }

                SetLoggedInElements(true);
            }
        };

        MenuController.spotiCallbacks.OnLogout += (obj) =>
        {
            username = string.Empty;
            SetLoggedInElements(false);
        };
        
        // A failed login ends in the same alert and logout as a non-premium login.
        MenuController.spotiCallbacks.OnLoginFailed += HandleOnLoginFailed;
    }

    void HandleOnLoginFailed()
    {
        Debug.Log("Handling login failed");
        MenuController.Instance.ShowAlertDialogue(TextManager.GetTextForID(343), TextManager.GetTextForID(346));
        MenuController.mediaAccessor.LogoutSpotify();
    }

    protected override void OnBeingDestroyed ()
    {
    }

    public void BackButtonPressed()
    {
        // Tweens the icon alpha from its current value to 0 over 0.15 s; iTween calls
        // SettingsButtonFadeUpdate by name on each step, so renaming that method silently stops
        // the fade.
        Hashtable fadeParams = iTween.Hash("from", CloseIcon.color.a, "to", 0f, "time", 0.15f, "onupdate", "SettingsButtonFadeUpdate");
        iTween.ValueTo(gameObject, fadeParams);

        MenuController.Instance.ShowFrontMenu();
    }

    /// <summary>
    /// Changes only the in-memory settings; OnHide persists them.
    /// </summary>
    public void CustomisationToggleValChanged (bool newVal)
    {
        settings.SaveLastCustomisation = newVal;
    }

    public void AllowPushToggleValChanged (bool newVal)
    {
        settings.AllowPushNotifications = newVal;
    }

    public void DisconnectButtonPressed ()
    {
        MenuController.mediaAccessor.LogoutSpotify();
    }

    public void LoginButtonPressed ()
    {
        MenuController.mediaAccessor.AuthenticateSpotify();
    }

    /// <summary>
    /// Reads username for the label, so it must run after username is updated, as the login handler
    /// does.
    /// </summary>
    public void SetLoggedInElements (bool isLoggedIn)
    {
        loggedInElements.SetActive(isLoggedIn);
        loggedOutElements.SetActive(!isLoggedIn);
        spotifyAccountText.text = username;
    }

     /// <summary>
     /// Sends the value as the bool's string form ("True" or "False") under the "Enabled" key.
     /// </summary>
     void Flurry_LogCustomiseToggle(bool val)
    {
        var key = "Enabled";

        var data = new System.Collections.Generic.Dictionary<string, string>();
        data.Add(key, val.ToString());

        FlurryAgent flurry = FlurryAgent.Instance;
        flurry.logEvent("ToggledSaveCustomisation", data);
    }

    void Flurry_LogPushToggle(bool val)
    {
        var key = "Enabled";

        var data = new System.Collections.Generic.Dictionary<string, string>();
        data.Add(key, val.ToString());

        FlurryAgent flurry = FlurryAgent.Instance;
        flurry.logEvent("ToggledPushNotifications", data);
    }

    /// <summary>
    /// Only alpha changes; the icon's RGB is preserved on every tween step.
    /// </summary>
    void SettingsButtonFadeUpdate(float newAlpha)
    {
        Color currentCol = CloseIcon.color;
        currentCol.a = newAlpha;
        CloseIcon.color = currentCol;
    }
}
