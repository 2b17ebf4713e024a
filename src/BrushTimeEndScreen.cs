/*
 * Plays a two-part celebration menu on a timed chain. One of the public Configure overloads must
 * run before the menu is shown: each builds localized strings and hands them to the private
 * Configure, which only stores them. OnShow applies part 1 and starts a sparkle grow tween, whose
 * completion leads through Invoke to ShowBrushAnimation, then to ShowBubbles once the brush clip's
 * length has passed, then to ShowButtons three seconds later. ShowBubbles applies part 2 and plays
 * either bubbles or confetti with clapping. OnHide stops the particles and sends the bubbles
 * upward.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Manages the celebration MENU when the player reaches a new brush record.
/// </summary>
public class BrushTimeEndScreen : BaseMenu
{
    /// <summary>
    /// Read by ShowBubbles: BUBBLES animates the bubble children, while CONFETTI plays the clapping
    /// clip and the confetti particles.
    /// </summary>
    public enum Part2Type
    {
        BUBBLES,
        CONFETTI
    }

    /// <summary>
    /// Selects both the bubble icon, through GetIconForAssetType, and the localized type word,
    /// through LocalisedAssetType.
    /// </summary>
    public enum AssetIconType
    {
        Dance,
        Character,
        Track,
        Background
    }

    /// <summary>
    /// Input for a brush that unlocked nothing: the next item's name and type and how many brushes
    /// remain before it unlocks.
    /// </summary>
    public class UnlockedNothingConfig
    {
        public string nextUnlockName;
        public int brushesLeft;
        public AssetIconType nextUnlockIconType;
    }

    /// <summary>
    /// Input for a brush that unlocked an item; only the middle bubble gets the type icon.
    /// </summary>
    public class UnlockedAssetConfig
    {
        public AssetIconType iconType;
        public string assetName;
    }

    /// <summary>
    /// Carries no data; it only selects the overload that ends with confetti.
    /// </summary>
    public class UnlockedAllConfig
    {
    }

    public Animation ToothBrushAnimation;
    /// <summary>
    /// The share button rect
    /// </summary>
    public RectTransform RecommendButtonRectTransform;
    /// <summary>
    /// The done button rect
    /// </summary>
    public RectTransform DoneButtonRectTransform;
    public Text titleTopLineText;

    public Text titleBottomLineText;
    public Text secondaryText;
    public Text NumberOfBrushesText;
    public Text BrushesText;
    public RectTransform MainSparkle;
    public Text bubbleTopText;
    public Text bubbleMiddleText;
    public Text bubbleBottomText;
    public Image bubbleTopIcon;
    public Image bubbleMiddleIcon;
    public Image bubbleBottomIcon;
    public ParticleSystem confettiParticles;
    public Sprite characterIcon;
    public Sprite danceIcon;
    public Sprite sceneryIcon;
    public Sprite musicIcon;

    public AudioSource clappingAudioSource;
    public AudioClip clappingClip;

    private ParticleSystem sparkleParticles;
    private BubbleMovement[] bubbles;

    /// <summary>
    /// Recorded in Awake before any tween moves them. The sparkle scales from its recorded size,
    /// and the buttons return to their recorded positions.
    /// </summary>
    private Vector2 initSparkleSize = Vector2.zero;
    private Vector2 initRecommendButtonPosition = Vector2.zero;
    private Vector2 initDoneButtonPosition = Vector2.zero;
    /// <summary>
    /// Both buttons are parked at this y in ConfigurePart1, and ShowButtons tweens upward from it.
    /// </summary>
    private float hiddenYPos = -400f;

    /// <summary>
    /// Stored by the private Configure and only read later, when the two parts are applied, so the
    /// screen shows whatever was stored last.
    /// </summary>
    private Part2Type mSecondPartType;
    private string mPart1TopTitle;
    private string mPart1BottomTitle;
    private string mPart2TopTitle;
    private string mPart2BottomTitle;
    private string mPart2SecondaryText;
    private string mBubbleText1;
    private string mBubbleText2;
    private string mBubbleText3;
    private Sprite mBubble1Sprite;
    private Sprite mBubble2Sprite;
    private Sprite mBubble3Sprite;

    /// <summary>
    /// Bubbles are gathered once. The parameterless GetComponentsInChildren skips children that are
    /// inactive at this moment.
    /// </summary>
    private void Awake()
    {
        initRecommendButtonPosition = RecommendButtonRectTransform.anchoredPosition;
        initDoneButtonPosition = DoneButtonRectTransform.anchoredPosition;
        LocalizeFacebookSharing();

        initSparkleSize = MainSparkle.sizeDelta;
        bubbles = GetComponentsInChildren<BubbleMovement>();
        sparkleParticles = MainSparkle.GetComponentInChildren<ParticleSystem>();
    }

    void LocalizeFacebookSharing()
    {
    }

    /// <summary>
    /// When false, the done button's stored x is set to zero, and UpdateButtonsPosition later
    /// applies it, centring the button. The share button is also hidden.
    /// </summary>
    void SetFacebookSharingActive(bool active)
    {
        if (!active)
        {
            initDoneButtonPosition = new Vector2(0, initDoneButtonPosition.y);
            Debug.LogWarning("Facebook sharing has been disabled for this version of the app.");
            RecommendButtonRectTransform.gameObject.SetActive(false);
        }
    }

    protected override void OnStart()
    {
    }

    protected override void OnBeingDestroyed()
    {
    }

    /// <summary>
    /// ConfigurePart1 must come first, because it zeroes the sparkle size and the label alpha that
    /// this tween raises. After a 1-second delay the value goes from 0 to 1 over 1.5 seconds, and
    /// iTween calls the update and completion handlers on this gameObject by method name.
    /// </summary>
    protected override void OnShow()
    {
        ConfigurePart1();
        Hashtable config = iTween.Hash(
            "from", 0, "to", 1, "time", 1.5f, "easetype", iTween.EaseType.easeOutBack, "oncomplete", "OnSparkleTweenFinished",
            "oncompletetarget", gameObject, "onupdate", "OnSparkleTweenUpdate", "onupdatetarget", gameObject, "delay", 1f);
        iTween.ValueTo(gameObject, config);
    }

    protected override void OnHide()
    {
        this.sparkleParticles.Stop(true);
        this.confettiParticles.Stop(true);
        // Each bubble flies up and then parks itself, rather than vanishing in place.
        foreach (BubbleMovement bm in this.bubbles)
        {
            bm.AnimateUpThenHide();
        }
    }

    /// <summary>
    /// The share flow continues only when the question dialog reports true.
    /// </summary>
    public void RecommendPressed()
    {
        DialogManager.Instance.ShowQuestionDialogue(FacebookCheckCallback);
    }

    private void FacebookCheckCallback(bool succeeded)
    {
        Debug.Log("Facebook succeeded: " + succeeded);
        // A true answer logs an analytics event and then starts the share coroutine.
        if (succeeded)
        {
            Flurry_LogFacebook();
            StartCoroutine(FacebookShareRoutine());
        }
    }

    private void FacebookFeedCallback(Facebook.Unity.IShareResult result)
    {
        Debug.Log("Error: " + result.Error);
    }

    private void Flurry_LogFacebook()
    {
        FlurryAgent.Instance.logEvent("FacebookShare");//Log Facebook
    }

    /// <summary>
    /// Waits half a second, then shares. The dictionary must hold the link, caption, description
    /// and picture keys, otherwise the indexer throws KeyNotFoundException; the link and picture
    /// values must also parse as absolute URIs.
    /// </summary>
    private IEnumerator FacebookShareRoutine()
    {
        yield return new WaitForSeconds(0.5f);
        Dictionary<string, string> props = ContentController.Instance.GetFacebookShareDialogData();
        Facebook.Unity.FB.ShareLink(new System.Uri(props["link"]), props["caption"], props["description"],
                        new System.Uri(props["picture"]), FacebookFeedCallback);
    }

    /// <summary>
    /// Fade out the clapping and return to the front menu.
    /// </summary>
    public void DonePressed()
    {
        StartCoroutine(MenuController.FadeOutAudio(this.clappingAudioSource, 0.5f));
        MenuController.Instance.ShowFrontMenu();
    }

    /// <summary>
    /// Snaps the sparkle to its exact recorded size once the grow tween ends, then waits 2 seconds
    /// before the toothbrush plays.
    /// </summary>
    void OnSparkleTweenFinished()
    {
        MainSparkle.sizeDelta = initSparkleSize;
        Invoke("ShowBrushAnimation", 2f);
    }

    /// <summary>
    /// perc drives both the sparkle's scale and the brushes label's alpha. With easeOutBack the
    /// value can pass 1 briefly, so the sparkle slightly overshoots its recorded size.
    /// </summary>
    void OnSparkleTweenUpdate(float perc)
    {
        MainSparkle.sizeDelta = initSparkleSize * perc;
        UpdateBrushesTextAlpha(perc);
    }

    /// <summary>
    /// ShowBubbles is scheduled for the clip's length, so part 2 starts as the brush clip ends. The
    /// second tween runs the same update handler from 1 back to 0 after half a second, shrinking
    /// the sparkle and fading the brushes label out together.
    /// </summary>
    void ShowBrushAnimation()
    {
        this.sparkleParticles.Stop(true);

        ToothBrushAnimation.gameObject.SetActive(true);
        Invoke("ShowBubbles", ToothBrushAnimation.clip.length);
        ToothBrushAnimation.Play();
        Hashtable config = iTween.Hash(
            "from", 1, "to", 0, "time", 1.5f, "easetype", iTween.EaseType.easeInBack, "onupdate", "OnSparkleTweenUpdate",
            "onupdatetarget", gameObject, "delay", .5f);
        iTween.ValueTo(gameObject, config);
    }

    void ShowBubbles()
    {
        ConfigurePart2();
        // Confetti mode plays the clapping clip as a one-shot, so DonePressed can still fade it
        // through the same source.
        if (this.mSecondPartType == Part2Type.BUBBLES)
        {
            foreach (BubbleMovement bm in this.bubbles)
            {
                bm.Animate();
            }
        }
        else
        {
            this.clappingAudioSource.PlayOneShot(this.clappingClip);
            this.confettiParticles.Play(true);
        }

        // The buttons rise 3 seconds after part 2 begins.
        Invoke("ShowButtons", 3f);
    }

    void ShowButtons()
    {
        // The tween uses speed instead of time, so its duration depends on distance: from -400 up
        // to a recorded y of 100 is 500 units, about 0.6 seconds at 800 per second.
        Hashtable config = iTween.Hash(
            "from", hiddenYPos, "to", initRecommendButtonPosition.y, "speed", 800f, "islocal", true, "easetype",
            iTween.EaseType.easeOutQuad,
            "oncomplete", "ButtonTweenFinished", "oncompletetarget", gameObject, "onupdate", "UpdateButtonsPosition",
            "onupdatetarget", gameObject);
        iTween.ValueTo(gameObject, config);
    }

    void ButtonTweenFinished()
    {
    }

    /// <summary>
    /// One tweened value sets both buttons' y, so the done button ends at the share button's
    /// recorded y while each keeps its own x.
    /// </summary>
    void UpdateButtonsPosition(float val)
    {
        DoneButtonRectTransform.anchoredPosition = new Vector2(initDoneButtonPosition.x, val);
        RecommendButtonRectTransform.anchoredPosition = new Vector2(initRecommendButtonPosition.x, val);
    }

    void UpdateBrushesTextAlpha(float val)
    {
        Color c = BrushesText.color;
        c.a = val;
        BrushesText.color = c;
    }

    /// <summary>
    /// Resets the whole view on every show: sparkle at zero size, bubbles hidden, buttons parked,
    /// and the brushes label fully transparent until the sparkle tween fades it in.
    /// </summary>
    private void ConfigurePart1()
    {
        this.titleTopLineText.text = this.mPart1TopTitle;
        this.titleBottomLineText.text = this.mPart1BottomTitle;
        this.secondaryText.gameObject.SetActive(false);
        this.MainSparkle.gameObject.SetActive(true);
        this.MainSparkle.sizeDelta = Vector2.zero;
        foreach (BubbleMovement bm in bubbles)
        {
            bm.Hide();
        }
        UpdateButtonsPosition(hiddenYPos);
        this.sparkleParticles.Play();
        int brushCount = ContentController.Instance.GetBrushCounter();
        // A count above 1 takes the plural text for that count; a count of 1 or less takes the
        // singular word.
        this.BrushesText.text = brushCount > 1
            ? TextManager.CheckForBrushesPluralSpecialRules(brushCount)
            : TextManager.GetTextForID(TextID.end_menu_brush);
        this.NumberOfBrushesText.text = brushCount.ToString();
        Color brushTextColour = this.BrushesText.color;
        brushTextColour.a = 0f;
        this.BrushesText.color = brushTextColour;
    }

    /// <summary>
    /// Applies the stored part-2 strings and sprites.
    /// </summary>
    private void ConfigurePart2()
    {
        this.titleTopLineText.text = this.mPart2TopTitle;
        this.titleBottomLineText.text = this.mPart2BottomTitle;
        this.secondaryText.text = this.mPart2SecondaryText;
        this.secondaryText.gameObject.SetActive(true);
        this.bubbleTopText.text = this.mBubbleText1;
        this.bubbleMiddleText.text = this.mBubbleText2;
        this.bubbleBottomText.text = this.mBubbleText3;
        this.bubbleTopIcon.sprite = mBubble1Sprite;
        this.bubbleMiddleIcon.sprite = mBubble2Sprite;
        this.bubbleBottomIcon.sprite = mBubble3Sprite;
        // Each icon is shown only if its sprite is non-null, so the asset overload shows just the
        // middle icon and the other overloads show none.
        this.bubbleTopIcon.gameObject.SetActive(this.mBubble1Sprite != null);
        this.bubbleMiddleIcon.gameObject.SetActive(this.mBubble2Sprite != null);
        this.bubbleBottomIcon.gameObject.SetActive(this.mBubble3Sprite != null);
    }

    /// <summary>
    /// Only stores values; nothing is displayed until the parts are configured. Sprites default to
    /// null, and a null sprite means no icon.
    /// </summary>
    private void Configure(Part2Type secondPartType, string part1TopTitle, string part1BottomTitle, string part2TopTitle,
        string part2BottomTitle, string part2SecondaryText, string topBubbleText, string middleBubbleText,
        string bottomBubbleText, Sprite topBubbleSprite = null, Sprite middleBubbleSprite = null,
        Sprite bottomBubbleSprite = null)
    {
        this.mSecondPartType = secondPartType;
        this.mPart1TopTitle = part1TopTitle;
        this.mPart1BottomTitle = part1BottomTitle;
        this.mPart2TopTitle = part2TopTitle;
        this.mPart2BottomTitle = part2BottomTitle;
        this.mPart2SecondaryText = part2SecondaryText;
        this.mBubbleText1 = topBubbleText;
        this.mBubbleText2 = middleBubbleText;
        this.mBubbleText3 = bottomBubbleText;
        this.mBubble1Sprite = topBubbleSprite;
        this.mBubble2Sprite = middleBubbleSprite;
        this.mBubble3Sprite = bottomBubbleSprite;
    }

    /// <summary>
    /// Every value other than Background, Character and Track, which in practice means Dance, falls
    /// through to the dance icon.
    /// </summary>
    private Sprite GetIconForAssetType(AssetIconType iconType)
    {
        Sprite sprite = null;
        if (iconType == AssetIconType.Background)
        {
            sprite = this.sceneryIcon;
        }
        else if (iconType == AssetIconType.Character)
        {
            sprite = this.characterIcon;
        }
        else if (iconType == AssetIconType.Track)
        {
            sprite = this.musicIcon;
        }
        else
        {
            sprite = this.danceIcon;
        }

        return sprite;
    }

    /// <summary>
    /// Returns the lower-cased localized type word; the default empty string is reached only by
    /// values outside the four declared ones.
    /// </summary>
    private string LocalisedAssetType(AssetIconType iconType)
    {
        switch (iconType)
        {
            case AssetIconType.Background:
                return TextManager.GetTextForID(TextID.customise_background).ToLower();
            case AssetIconType.Character:
                return TextManager.GetTextForID(TextID.customise_character).ToLower();
            case AssetIconType.Dance:
                return TextManager.GetTextForID(TextID.customise_dance).ToLower();
            case AssetIconType.Track:
                return TextManager.GetTextForID(TextID.customise_song).ToLower();
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Builds the progress line in order: the Hungarian adjustment of the name, the Italian article
    /// for {a}, then the name for {0}. After that the type word goes into {1} if the template has
    /// that placeholder, or is appended after a space otherwise. For example, with no {1} in the
    /// template, "{0} next" with name X becomes "X next character".
    /// </summary>
    public void Configure(UnlockedNothingConfig config)
    {
        string unlockMessage = TextManager.GetTextForID(TextID.end_menu_unlock_almost);
        string nextUnlockName = config.nextUnlockName;
        if (TextManager.LANG_CODE == "hu") //Hungarian exception
        {
            nextUnlockName = TextManager.HungaryEndScreenExceptionUnlockName(nextUnlockName);
        }

        if (TextManager.LANG_CODE == "it" && unlockMessage.Contains("{a}")) //Italian exception
        {
            unlockMessage = unlockMessage.Replace("{a}", ItalianArticle(config.nextUnlockIconType));
        }

        unlockMessage = unlockMessage.Replace("{0}", nextUnlockName);
        if (unlockMessage.Contains("{1}"))
        {
            unlockMessage = unlockMessage.Replace("{1}", LocalisedAssetType(config.nextUnlockIconType));
        }
        else if (TextManager.LANG_CODE == "hu") //Hungarian exception
        {
            unlockMessage = unlockMessage + " " + TextManager.HungaryEndScreenExcepctionIconType(config.nextUnlockIconType);
        }
        else
        {
            unlockMessage = unlockMessage + " " + LocalisedAssetType(config.nextUnlockIconType);
        }

        string thanks = TextManager.GetTextForID(TextID.end_menu_unlock_thankyou);

        // The thank-you text is split on spaces. Its first word becomes the top title line and its
        // second the bottom line; any later words are dropped, and a single word leaves the bottom
        // line empty. Parts 1 and 2 use the same titles.
        string[] thanksSplit = thanks.Split(' ');
        // The bubbles read the prefix plus the count, then the brush word, then the brushes-left
        // phrase. The test is > 1, so counts of 1 and 0 both take the singular texts.
        Configure(
            Part2Type.BUBBLES,
            thanksSplit[0],
            thanksSplit.Length > 1 ? thanksSplit[1] : string.Empty,
            thanksSplit[0],
            thanksSplit.Length > 1 ? thanksSplit[1] : string.Empty,
            unlockMessage,
            TextManager.GetPrefixIfAvailable() + config.brushesLeft,
            config.brushesLeft > 1
                ? TextManager.GetTextForID(TextID.end_menu_brushes)
                : TextManager.GetTextForID(TextID.end_menu_brush),
            config.brushesLeft > 1
                ? TextManager.GetBrushLeftPluralIfAvailable(config.brushesLeft)
                : TextManager.GetTextForID(TextID.end_menu_brushes_left));
    }

    /// <summary>
    /// Dance, Character and any unlisted value share the default article.
    /// </summary>
    private string ItalianArticle(AssetIconType assetIconType)
    {
        switch (assetIconType)
        {
            case AssetIconType.Dance:
            case AssetIconType.Character:
            default:
                return "il";
            case AssetIconType.Track:
                return "la";
            case AssetIconType.Background:
                return "lo";
        }
    }

    /// <summary>
    /// Builds the unlock line the same way as the unlocked-nothing overload. The bubble texts stay
    /// empty, and only the middle bubble gets an icon, the one matching the asset type.
    /// </summary>
    public void Configure(UnlockedAssetConfig config)
    {
        string unlockMessage = TextManager.GetTextForID(TextID.end_menu_unlock_success);
        string assetName = config.assetName;
        if (TextManager.LANG_CODE == "hu") //Hungarian exception
        {
            assetName = TextManager.HungaryEndScreenExceptionUnlockName(assetName);
        }

        if (TextManager.LANG_CODE == "it" && unlockMessage.Contains("{a}")) //Italian exception
        {
            unlockMessage = unlockMessage.Replace("{a}", ItalianArticle(config.iconType));
        }

        unlockMessage = unlockMessage.Replace("{0}", assetName);
        if (unlockMessage.Contains("{1}"))
        {
            unlockMessage = unlockMessage.Replace("{1}", LocalisedAssetType(config.iconType));
        }
        else if (TextManager.LANG_CODE == "hu") //Hungarian exception
        {
            unlockMessage = unlockMessage + " " + TextManager.HungaryEndScreenExcepctionIconType(config.iconType);
        }
        else
        {
            unlockMessage = unlockMessage + " " + LocalisedAssetType(config.iconType);
        }

        string thanks = TextManager.GetTextForID(TextID.end_menu_unlock_thankyou);

        string[] thanksSplit = thanks.Split(' ');
        Configure(
            Part2Type.BUBBLES,
            thanksSplit[0],
            thanksSplit.Length > 1 ? thanksSplit[1] : string.Empty,
            thanksSplit[0],
            thanksSplit.Length > 1 ? thanksSplit[1] : string.Empty,
            unlockMessage,
            string.Empty,
            string.Empty,
            string.Empty,
            null,
            GetIconForAssetType(config.iconType));
    }

    /// <summary>
    /// Confetti ending. Part 2 keeps an empty top title and takes its bottom title and secondary
    /// line from the two all-unlocked texts; the bubbles get no text or icons.
    /// </summary>
    public void Configure(UnlockedAllConfig config)
    {
        string thanks = TextManager.GetTextForID(TextID.end_menu_unlock_thankyou);

        string[] thanksSplit = thanks.Split(' ');
        Configure(
            Part2Type.CONFETTI,
            thanksSplit[0],
            thanksSplit.Length > 1 ? thanksSplit[1] : string.Empty,
            string.Empty,
            TextManager.GetTextForID(TextID.end_menu_unlock_all1),
            TextManager.GetTextForID(TextID.end_menu_unlock_all2),
            string.Empty,
            string.Empty,
            string.Empty);
    }
}
