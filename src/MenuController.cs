using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;

public class MenuController : MonoBehaviour {

    public const string INTRO_VIDEO_PATH = "TutorialIntro.mp4";

    public static event System.Action   OnLoadingFinished;
    public static event System.Action<SpotifyItem> OnSpotifyPickedSong;

    public BaseMenu                     spotifyPanel;
    public BaseMenu                     frontMenuPanel;
    public BaseMenu                     customisePanel;
    public BaseMenu                     settingsPanel;
    public BaseMenu                     aboutPanel;
    public BaseMenu                     brushNowPausePanel;
    public BrushNowMenu                 brushNowPanel;
    public BrushTimeEndScreen           brushEndPanel;
    public AlertDialogue                alertDialogue;
    public RectTransform                frontMenuTitle;
    public static MediaAccessor         mediaAccessor;
    public static SpotifyCallbacks      spotiCallbacks;
    
    private BaseMenu                    currentPanel;
    private static float                screenWidth;

    private string flurryAPIKey = string.Empty;

    public static float ScreenWidth
    {
        get { return screenWidth; }
        private set { screenWidth = value; }
    }

    public static  MenuController       Instance;
    public void DebugButtonPressed()
    {
        ContentController.Instance.IncrementBrushCounter();
    }

#region Lifecycle
    void Awake () 
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Application.targetFrameRate = 30;
        Instance = this;

        FlurryAgent flurry = FlurryAgent.Instance; 
        flurry.setLogEnabled (true); 

        TextManager.OnInitFinished += TextManager_OnInitFinished;
        OneSignal.idsAvailableDelegate += IdsAvailable;
        OneSignal.Init("YOUR_ONESIGNAL_APP_ID", null, HandleNotification);
        
        mediaAccessor = new MediaAccessor();
        mediaAccessor.Init();

        spotiCallbacks      = GameObject.Find("SpotifyCallbacks").GetComponent<SpotifyCallbacks>();
        flurry.setReportLocation (true);
        flurry.setContinueSessionMillis (60000);

        FB.Init(HandleInitDelegate);
    }

    void HandleInitDelegate()
    {
        UnityEngine.Debug.Log("+++--- Facebook key hash: " + FB.Android.KeyHash);
    }

    void Start()
    {
        Canvas canvas           = GetComponent<Canvas>();
        RectTransform rect      = canvas.GetComponent<RectTransform>();

        ScreenWidth             = rect.sizeDelta.x;

        StartCoroutine(PlayVideoAndLoad());
    }

    void TextManager_OnInitFinished()
    {
        flurryAPIKey = TextManager.GetTextForID (387);
        FlurryAgent flurry = FlurryAgent.Instance;
        flurry.onStartSession (flurryAPIKey);
    }

    IEnumerator PlayVideoAndLoad()
    {
        TextManager.EarlyInit();
        yield return null;

        #if !UNITY_EDITOR

         Handheld.PlayFullScreenMovie(INTRO_VIDEO_PATH, Color.clear, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.AspectFill);

         yield return new WaitForSeconds(1.5f);
         #else
         yield return new WaitForSeconds(1.0f);
        #endif

        PlayerPrefsExt.SetBool("SeenIntroVid", true);
        PlayerPrefs.Save();

        yield return null;
        yield return null;
        
        currentPanel = frontMenuPanel;

        MainThreadEvents.Init();

        OneSignal.GetIdsAvailable(IdsAvailable);
        OneSignal.RegisterForPushNotifications();
        if (OnLoadingFinished != null)
        {
            OnLoadingFinished();
        }
    }

    void IdsAvailable(string id, string pushToken)
    {
        OneSignal.SendTag("Enabled", "True");
    }

    void OnDestroy()
    {
        TextManager.OnInitFinished -= TextManager_OnInitFinished;
        OneSignal.idsAvailableDelegate -= IdsAvailable;
        FlurryAgent flurry = FlurryAgent.Instance; 
        flurry.onEndSession();

    }

    static private void HandleNotification(string message, Dictionary<string, object> additionalData, bool isActive)
    {
        Debug.Log("HANDLING NOTIFICATION: " + message);
    }
#endregion
#region Menu transitions

    public void ShowFrontMenu()
    {
        if(!currentPanel.IsAnimating)
        {
            // This animation is called in the BrushNow Menu.
            // This case is when a ShowFrontMenu is called from the BrushNow Pause Menu;
            if(currentPanel == brushNowPausePanel)
            {
                brushNowPanel.ResetShow(true);
            }
            currentPanel.Hide();
            frontMenuPanel.Show();
            currentPanel = frontMenuPanel;
        }
    }

    public void ShowCustomiseMenu()
    {
        if(!currentPanel.IsAnimating)
        {
            frontMenuTitle.SetParent(frontMenuPanel.transform, true);
            currentPanel.Hide();
            customisePanel.Show();
            currentPanel = customisePanel;
        }
    }

    public void ShowBrushNowScreen(BrushConfig config = null)
    {
        if(!currentPanel.IsAnimating)
        {
            frontMenuTitle.SetParent(frontMenuPanel.transform, true);
            brushNowPanel.Init(config);
            currentPanel.Hide();
            brushNowPanel.Show();
            currentPanel = brushNowPanel;
        }
    }

    public void ShowBrushNowPauseScreen()
    {
        if(!currentPanel.IsAnimating)
        {
            currentPanel.Hide();
            brushNowPausePanel.Show();
            currentPanel = brushNowPausePanel;
        }
    }

    public void ShowBrushEndScreen()
    {
        if(!currentPanel.IsAnimating)
        {
            BrushingFinished();
            currentPanel.Hide();
            brushEndPanel.Show();
            currentPanel = brushEndPanel;
        }
    }


    public void ShowAboutScreen()
    {
        if(!currentPanel.IsAnimating)
        {
            if (currentPanel == frontMenuPanel)
            {
				frontMenuTitle.SetParent(transform, true);
            }

			currentPanel.Hide();
			aboutPanel.Show();
			currentPanel = aboutPanel;
        }
        
    }

    void BrushingFinished()
    {
        if (ContentDownloadController.Instance.HasUnlockedAll())
        {
            ContentController.Instance.IncrementBrushCounter();
            //They have unlocked everything!
            BrushTimeEndScreen.UnlockedAllConfig conf = new BrushTimeEndScreen.UnlockedAllConfig();
            brushEndPanel.Configure(conf);
            return;
        }
        else
        {
            int oldBrushCount = ContentController.Instance.GetBrushCounter();
            //start out with x missing assets
            int numAssetsStart = ContentDownloadController.Instance.CountMissingAssets();
            ContentController.Instance.IncrementBrushCounter();
            //check if there is more now
            int numAssetsEnd = ContentDownloadController.Instance.CountMissingAssets();

            //If the numbers of unlocked assets has gone higher coz get brushed, show something new was unlocked
            if ( numAssetsEnd > numAssetsStart )
            {
                BrushTimeEndScreen.UnlockedAssetConfig conf = new BrushTimeEndScreen.UnlockedAssetConfig();
                BaseJSONObject obj = ContentDownloadController.Instance.GetInfoForAssetUnlocked(oldBrushCount, 
                                                                                                ContentController.Instance.GetBrushCounter());
                #if UNITY_EDITOR
                Debug.Log("Just unlocked: " + obj.title + " at "+oldBrushCount+ ". Brushed counter " + ContentController.Instance.GetBrushCounter());
                #endif

                conf.assetName = obj.title;
                conf.iconType = GetIconTypeFromAssetType(obj);

                brushEndPanel.Configure(conf);
            }
            else //unlocked nothing
            {
                BrushTimeEndScreen.UnlockedNothingConfig conf = new BrushTimeEndScreen.UnlockedNothingConfig();
                                    //grab data for whats gonna be unlocked
                BaseJSONObject nextObj = ContentDownloadController.Instance.GetInfoForNextAssetToUnlock();
                                    //let the screen know how many brushes are left and display the next unlockable assets info
                conf.brushesLeft = nextObj.brushesNeeded - ContentController.Instance.GetBrushCounter();
                conf.nextUnlockName = nextObj.title;
                conf.nextUnlockIconType = GetIconTypeFromAssetType(nextObj);
                    //configure this screen and its sub screens
                brushEndPanel.Configure(conf);
            }
        }
    }

    BrushTimeEndScreen.AssetIconType GetIconTypeFromAssetType(BaseJSONObject obj)
    {
        switch (obj.category)
        {
            case AssetCategory.Background: return BrushTimeEndScreen.AssetIconType.Background;
            case AssetCategory.Character: return BrushTimeEndScreen.AssetIconType.Character;
            case AssetCategory.Dance: return BrushTimeEndScreen.AssetIconType.Dance;
            case AssetCategory.Track: return BrushTimeEndScreen.AssetIconType.Track;
        }
        return BrushTimeEndScreen.AssetIconType.Background;
    }

    public void ShowSpotifyMenu()
    {
        Debug.Log("SPOTIFY LOGGED IN!");

        spotiCallbacks.OnLoginSuccessfull -= ShowSpotifyMenu;

        if(string.IsNullOrEmpty(mediaAccessor.GetLoggedInAccount()))
        {
            mediaAccessor.AuthenticateSpotify();
            spotiCallbacks.OnLoginSuccessfull += ShowSpotifyMenu;
        }
        else
        {
            currentPanel.Hide();
            spotifyPanel.Show();
            currentPanel = spotifyPanel;
        }
    }

    public void ShowSettingsMenu()
    {
        frontMenuTitle.SetParent(frontMenuPanel.transform, true);
        currentPanel.Hide();
        settingsPanel.Show();
        currentPanel = settingsPanel;
    }
#endregion


#region Calbacks for Sub-Menus

    public void SpotifyPickedSong(SpotifyItem spotifyItem)
    {
        if(OnSpotifyPickedSong != null)
        {
            OnSpotifyPickedSong(spotifyItem);
        }
        ShowCustomiseMenu();
    }


    public void ShowAlertDialogue(string title, string description)
    {
        DialogManager.Instance.ShowStandardDialogue(title, description);
    }

    public static IEnumerator FadeOutAudio(AudioSource audioSource, float FadeTime) {
         float startVolume = audioSource.volume;
         while (audioSource.volume > 0) {
             audioSource.volume -= startVolume * Time.deltaTime / FadeTime;

             yield return null;
         }
         
         audioSource.Stop ();
         audioSource.volume = startVolume;
     }

#endregion

    void Update()
    {
        if(Input.GetKeyDown (KeyCode.P))
        {
            Application.CaptureScreenshot("Screenshot.png");
        }
        
        if(Input.GetKeyDown (KeyCode.L))
        {
            Application.CaptureScreenshot("LargeScreenshot.png", 2);
        }    
    }





}
