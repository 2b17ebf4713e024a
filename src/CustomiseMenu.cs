/*
 * Runs a customisation menu where the user pages through characters, backgrounds, songs and
 * dances, shows each item the content controller returns, and saves the chosen ids when settings
 * allow. Carousel presses and swipes call the content controller's Request methods. The answers
 * come back through four OnXFinished events, and their handlers slide the old item off and the new
 * item, or a lock placeholder, on. Sub-menu toggles go through tweenFunctionByGroupIndex, which
 * tells the leaving group false and the entering group true. The static shouldAllowInput flag is
 * cleared when a change starts and set again by tween completion callbacks, so presses are ignored
 * while things move.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class CustomiseMenu : BaseMenu
{
    /// <summary>
    /// Raised by BackgroundToggleValueChanged with the toggle's new value, both when the background
    /// group is entered (true) and when it is left (false).
    /// </summary>
    public static event Action<bool> onBackgroundToggleValueChanged;

    public GameObject lockedItemPrefab;
    public Transform characterPositionHelper;
    public Transform backgroundPositionHelper;
    public Text titleText;
    public GameObject backgroundPrefab;

    public RectTransform songMenuPanel;
    public Text songTitleText;
    public Text songArtistText;
    public RectTransform songLockPositionHelper;
    public RectTransform nonSongLockPositionHelper;
    public RectTransform nonSongMenuPanel;
    public Text itemTitleText;
    public Sprite builtInTrackSprite, spotifyTrackSprite, itunesTrackSprite, googleTrackSprite;
    /// <summary>
    /// SetDiscCenter picks this image's sprite from the current track's source each time the record
    /// tweens back in.
    /// </summary>
    public Image trackImage;
    public Camera characterCam;
    public CustomiseToggle defaultToggle;

    /// <summary>
    /// OnDiscTweenUpdate drives both from one tween value: the disc slides horizontally and the
    /// vinyl rotates with it.
    /// </summary>
    public RectTransform DiscTransform, VinylTransform;

    public BrushTimeCharacter currentCharacter;
    public BrushTimeBackground currentBG;
    public BrushTimeDance currentDance;
    public BrushTimeTrack currentTrack;

    /// <summary>
    /// Keyed by content id. Entries are added only while cacheObjects is true, and OnHideFinished
    /// destroys every cached object and replaces the dictionary.
    /// </summary>
    Dictionary<int, GameObject> cachedCharacters;
    GameObject currentCreatedCharacter;
    Dictionary<int, GameObject> cachedBackgrounds;
    GameObject currentCreatedBackground;

    /// <summary>
    /// Lock placeholders for the Dance and Song groups. A null value means no placeholder is on
    /// screen, which decides whether the handlers slide a placeholder or the character or record.
    /// </summary>
    GameObject danceLockItem, songLockItem;
    /// <summary>
    /// Decides which OnXFinished handler builds objects. The other handlers only store the item, or
    /// return at once, when their group is not current.
    /// </summary>
    public CustomiseSubMenu currentSubMenu = CustomiseSubMenu.Character;
    /// <summary>
    /// Maps a toggle's groupIndex (0 to 4) to its enter/leave handler. Filled in Awake and read by
    /// SubMenuToggleChanged.
    /// </summary>
    Dictionary<int, Action<bool>> tweenFunctionByGroupIndex;

    public List<CustomiseToggle> customiseToggles;
    /// <summary>
    /// oldMenuButton starts at 0, the Character group. newMenuButton stays -1 until
    /// SubMenuToggleChanged finds a toggle that is on.
    /// </summary>
    int oldMenuButton;
    int newMenuButton = -1;

    BrushConfig currentConfig;

    ContentController contentController;
    /// <summary>
    /// Set by SubMenuToggleChanged when switching between Song and Background. The next TweenItemOn
    /// or TweenItemOff call clears it, so it affects exactly one call, and the background then
    /// stays in place instead of sliding.
    /// </summary>
    bool disableBackgroundTween = false;
    /// <summary>
    /// Direction of the current change: true for previous presses, right swipes and moves to a
    /// lower-or-equal group index. Incoming items then start on the left and outgoing ones leave to
    /// the right.
    /// </summary>
    bool tweenLeft = false;
    AppSettings settings;
    private static bool _shouldAllowInput = false;
    /// <summary>
    /// Static, so every instance and any outside reader share one flag. Each tween path that
    /// finishes or skips its tween sets it back to true.
    /// </summary>
    public static bool shouldAllowInput { get { return _shouldAllowInput; } set { _shouldAllowInput = value; } }
    /// <summary>
    /// Set when the Spotify button is pressed. The next OnShow clears it and returns early, so the
    /// current items stay instead of being reloaded from the saved config.
    /// </summary>
    private bool cameFromSpotify = false;
    /// <summary>
    /// While false, items tweened off are destroyed rather than hidden, and the cache dictionaries
    /// stay empty.
    /// </summary>
    bool cacheObjects = false;

    Vector2 initDiscPosition;
    float RecordAnimationTime = 0.5f; //how long to animate
    iTween.EaseType RecordAnimationEaseType = iTween.EaseType.linear;

    /// <summary>
    /// True from OnShow or OnHide until the matching Finished callback. While true, a newly created
    /// character appears without tweening and CenterTapped is ignored.
    /// </summary>
    bool isPanelAnimating = false;
    float panelAnimTime;
    [SerializeField]
    private AnimationClip panelAnimClip;
    /// <summary>
    /// Holds the running walk-off coroutine. CharacterWalkOffFinishedRoutine resets it to null when
    /// it ends.
    /// </summary>
    Coroutine tweenOffRoutine;
    /// <summary>
    /// The character that is leaving. CharacterWalkOff animates it, and LateUpdate matches its root
    /// to the walk-off targets.
    /// </summary>
    GameObject prevCharacter;

    /// <summary>
    /// Uses contentController, which OnStart sets, and expects the caches created there.
    /// </summary>
    protected override void OnShow()
    {
        Debug.Log("Customise Menu Show");
        // OnHide removes these same handlers, which keeps each swipe to one carousel step per
        // shown menu.
        SwipeGesture.OnSwipedLeft += HandleOnSwipedLeft;
        SwipeGesture.OnSwipedRight += HandleOnSwipedRight;
        isPanelAnimating = true;

        // Coming back from the Spotify menu keeps everything as it was and only turns the
        // character camera off.
        if (cameFromSpotify)
        {
            cameFromSpotify = false;
            characterCam.enabled = false;
            return;
        }
        else
            characterCam.enabled = true;
        settings = AppSettings.Load();
        currentConfig = BrushConfig.Load();
        songMenuPanel.gameObject.SetActive(false);
        nonSongMenuPanel.gameObject.SetActive(true);
        currentSubMenu = CustomiseSubMenu.Character;
        // A character kept from an earlier show is reactivated. Otherwise, with the default toggle
        // already on and no character yet, the saved character is requested and
        // HandleOnCharacterFinished builds it, because currentSubMenu is Character at this point.
        if (currentCreatedCharacter != null && !currentCreatedCharacter.activeInHierarchy)
        {
            currentCreatedCharacter.SetActive(true);
        }
        else if (defaultToggle.isOn && currentCreatedCharacter == null)
        {
            contentController.RequestCharacter(currentConfig.CharacterID);
        }
        // The character request was handled just above, so only background, track and dance are
        // requested here.
        GetAndCreateLastConfig(false);

        // Puts the disc back at x 0 with its captured y and clears the vinyl's spin, undoing any
        // offset left by a record tween.
        DiscTransform.anchoredPosition = new Vector2(0, initDiscPosition.y);
        VinylTransform.localRotation = UnityEngine.Quaternion.identity;
        defaultToggle.isOn = true;

        if (currentCharacter != null)
        {
            itemTitleText.text = currentCharacter.name;
        }
    }

    protected override void OnShowFinished()
    {
        isPanelAnimating = false;
    }

    /// <summary>
    /// Shows whichever panel matches the group that was open, so the hide animation plays over that
    /// panel.
    /// </summary>
    protected override void OnHide()
    {
        SwipeGesture.OnSwipedLeft -= HandleOnSwipedLeft;
        SwipeGesture.OnSwipedRight -= HandleOnSwipedRight;
        isPanelAnimating = true;

        if (cameFromSpotify)
        {
            characterCam.enabled = false;
        }
        songMenuPanel.gameObject.SetActive(currentSubMenu == CustomiseSubMenu.Song);
        nonSongMenuPanel.gameObject.SetActive(!(currentSubMenu == CustomiseSubMenu.Song));
    }

    /// <summary>
    /// Everything created for display is destroyed here. The next OnShow rebuilds it from the saved
    /// config.
    /// </summary>
    protected override void OnHideFinished()
    {
        isPanelAnimating = false;
        // Empty cachedCharacters and BGs
        cachedCharacters.Values.ToList().ForEach(e => Destroy(e));
        // Fresh dictionaries are needed because their old values are now destroyed objects.
        cachedCharacters = new Dictionary<int, GameObject>();
        cachedBackgrounds.Values.ToList().ForEach(e => Destroy(e));
        cachedBackgrounds = new Dictionary<int, GameObject>();

        // Destroy lock items if any
        if (danceLockItem != null)
            Destroy(danceLockItem);
        if (songLockItem != null)
            Destroy(songLockItem);
        // Destroy currently displayed character and bg
        if (currentCreatedCharacter != null)
            Destroy(currentCreatedCharacter);
        Destroy(currentCreatedBackground);


    }

    /// <summary>
    /// Subscribes the four content handlers, which are the only way requested items reach this
    /// menu.
    /// </summary>
    protected override void OnStart()
    {
        contentController = ContentController.Instance;
        currentConfig = BrushConfig.Load();
        contentController.OnBackgroundFinished += HandleOnBackgroundFinished;
        contentController.OnCharacterFinished += HandleOnCharacterFinished;
        contentController.OnTrackFinished += HandleOnTrackFinished;
        contentController.OnDanceFinished += HandleOnDanceFinished;
        settings = AppSettings.Load();

        cachedCharacters = new Dictionary<int, GameObject>();
        cachedBackgrounds = new Dictionary<int, GameObject>();

        // The song panel is made active before the disc's starting position is read. That y value
        // is reused by OnDiscTweenUpdate and OnShow.
        songMenuPanel.gameObject.SetActive(true);
        initDiscPosition = DiscTransform.anchoredPosition;
    }

    protected override void OnBeingDestroyed()
    {
    }

    void Awake()
    {
        // Reads the animation clip's length into panelAnimTime.
        panelAnimTime = panelAnimClip.length;
        // The keys are the toggles' groupIndex values. SubMenuToggleChanged also compares them
        // with CustomiseSubMenu values cast to int.
        tweenFunctionByGroupIndex = new Dictionary<int, Action<bool>>
        {
            { 0, CharacterToggleValueChanged},
            { 1, BackgroundToggleValueChanged},
            { 2, SongToggleValueChanged},
            { 3, DanceToggleValueChanged},
            { 4, BrushToggleValueChanged},
        };
    }

    /// <summary>
    /// A right swipe steps to the previous item, with the same input gating as the button.
    /// </summary>
    void HandleOnSwipedRight()
    {
        PrevCarouselPressed();
    }

    /// <summary>
    /// A left swipe steps to the next item.
    /// </summary>
    void HandleOnSwipedLeft()
    {
        NextCarouselPressed();
    }

    /// <summary>
    /// Each request is answered through an OnXFinished handler. Only the handler for the current
    /// group builds objects; the others just record the item, except the character handler, which
    /// ignores results outside its group.
    /// </summary>
    void GetAndCreateLastConfig(bool includeChar = true)
    {
        if (includeChar)
        {
            contentController.RequestCharacter(currentConfig.CharacterID);
        }
        contentController.RequestBackground(currentConfig.BackgroundID);
        contentController.RequestTrack(currentConfig.MusicID, false);
        contentController.RequestDance(currentConfig.DanceID);
    }

    /// <summary>
    /// Slides an item into place under parent. A 3D item is reparented in world space, moved 5
    /// units left or right of parent.position, and tweened back there in 0.6 s. A UI item is offset
    /// by max(its width, screen width) and tweened to local zero in 0.5 s: with width 800 and
    /// screen 1080 it starts 1080 to the right when tweenLeft is false. Both paths call
    /// TweenOnFinished when done.
    /// </summary>
    void TweenItemOn(GameObject go, Transform parent, bool instant = false, float delay = 0)
    {
        if (go == null)
            return;
        // Song/Background switch: the item is only reparented without moving, and the one-shot
        // flag is cleared.
        if (disableBackgroundTween)
        {
            go.transform.SetParent(parent, false);
            disableBackgroundTween = false;
            return;
        }

        if (!go.activeInHierarchy)
            go.SetActive(true);
        var trueX = parent.position;
        bool is3D = true;
        // The 3D branch below keeps world position when reparenting; the UI branch works in
        // anchored coordinates.
        if (go.transform as RectTransform)
            is3D = false;
        go.transform.SetParent(parent, is3D);

        if (is3D)
        {
            if (instant)
            {
                trueX.x = 0;
                go.transform.localPosition = Vector3.zero;
                // No tween runs, so no completion callback will re-enable input; it is re-enabled
                // here.
                shouldAllowInput = true;
                return;
            }
            // With tweenLeft the item enters from the left (x - 5), otherwise from the right.
            if (tweenLeft)
            {
                go.transform.position = new Vector3(trueX.x - 5, trueX.y, trueX.z);
            }
            else
            {
                go.transform.position = new Vector3(trueX.x + 5, trueX.y, trueX.z);
            }

            // delay is 1 s when a lock appears after a 3D character, giving the walk-off time to
            // run first.
            var myHash = iTween.Hash("position", trueX, "time", 0.6f, "easetype", iTween.EaseType.easeInOutSine, "islocal", false, "oncomplete", "TweenOnFinished", "oncompletetarget", this.gameObject, "delay", delay);
            iTween.MoveTo(go, myHash);
        }
        else
        {
            RectTransform myRect = go.transform as RectTransform;
            float nextX = Mathf.Max(myRect.rect.width, MenuController.ScreenWidth);

            if (instant)
            {
                myRect.anchoredPosition = Vector3.zero;
                shouldAllowInput = true;
                return;
            }
            if (tweenLeft)
            {
                myRect.anchoredPosition = new Vector3(myRect.anchoredPosition.x - nextX, 0);
            }
            else
            {
                myRect.anchoredPosition = new Vector3(myRect.anchoredPosition.x + nextX, 0);
            }

            var myHash = iTween.Hash("position", Vector3.zero, "islocal", true, "time", 0.5f, "easetype", iTween.EaseType.easeInOutSine, "oncomplete", "TweenOnFinished", "oncompletetarget", this.gameObject, "delay", delay);
            iTween.MoveTo(go, myHash);
        }
    }

    /// <summary>
    /// Slides an item away and hands it to TweenOffFinished, which destroys it or hides it. A 3D
    /// item moves 6 local units; a UI item moves by max(its width, screen width). The direction is
    /// the opposite of the incoming side, so with tweenLeft true the item leaves to the right.
    /// </summary>
    void TweenItemOff(GameObject go, bool instant = false)
    {
        if (go == null)
            return;
        // Song/Background switch: no slide. DestroyBG runs after 0.5 s instead, and the one-shot
        // flag is cleared.
        if (disableBackgroundTween)
        {
            disableBackgroundTween = false;
            StartCoroutine(DestroyBG());
            return;
        }

        Vector3 tweenPos = go.transform.localPosition;
        bool is3D = false;
        // 3D objects move 6 local units; UI objects move by at least the screen width.
        if (go.transform as RectTransform)
        {
            is3D = false;
        }
        else
        {
            is3D = true;
        }

        if (is3D)
        {
            // E.g. local x 0 becomes +6 when moving to a previous item and -6 when moving to the
            // next.
            tweenPos.x = tweenLeft ? tweenPos.x + 6 : tweenPos.x - 6;
            if (instant)
            {
                go.transform.localPosition = tweenPos;
                // Instant moves get no callback, so input is re-enabled here.
                shouldAllowInput = true;
                return;
            }

            var myHash = iTween.Hash("position", tweenPos, "time", 0.5f, "islocal", true, "easetype", iTween.EaseType.easeInOutSine, "oncomplete", "TweenOffFinished", "oncompletetarget", this.gameObject, "oncompleteparams", go);
            iTween.MoveTo(go, myHash);
        }
        else
        {
            RectTransform myRect = go.transform as RectTransform;
            tweenPos = myRect.anchoredPosition;
            float width = Mathf.Max(myRect.rect.width, MenuController.ScreenWidth);
            tweenPos.x = tweenLeft ? tweenPos.x + width : tweenPos.x - width;

            if (instant)
            {
                go.transform.localPosition = tweenPos;
                shouldAllowInput = true;
                return;
            }

            var myHash = iTween.Hash("position", tweenPos, "islocal", true, "time", 0.5f, "easetype", iTween.EaseType.easeInOutSine, "oncomplete", "TweenOffFinished", "oncompletetarget", this.gameObject, "oncompleteparams", go);
            iTween.MoveTo(go, myHash);
        }
    }

    /// <summary>
    /// The wait matches the 0.5 s slide time. It acts on whatever currentCreatedBackground refers
    /// to after the wait, not on the object that was passed to TweenItemOff.
    /// </summary>
    IEnumerator DestroyBG()
    {
        yield return new WaitForSeconds(.5f);
        if (cacheObjects == false)
            Destroy(currentCreatedBackground);
        else
            currentCreatedCharacter.SetActive(false);
    }

    /// <summary>
    /// Input comes back only once iTween.Count reports zero for "position". If overlapping tweens
    /// are still running when this callback fires, input stays blocked.
    /// </summary>
    void TweenOnFinished()
    {
        if (iTween.Count("position") <= 0)
            shouldAllowInput = true;
    }

    /// <summary>
    /// Lock placeholders are always destroyed, since a new one is created each time. Other items
    /// follow cacheObjects.
    /// </summary>
    void TweenOffFinished(GameObject go)
    {
        if (go.CompareTag("LockedItem"))
            Destroy(go);
        else
        {
            if (cacheObjects == false)
                Destroy(go);
            else
                go.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the character the content controller returned. A locked or undownloaded character gets
    /// a lock placeholder; otherwise the previous character slides off (UI) or walks off (3D), and
    /// the new one slides or walks on. The new character comes from the cache or a new instance.
    /// </summary>
    void HandleOnCharacterFinished(BrushTimeCharacter obj)
    {
        Debug.Log("Customise Menu HandleOnCharacterFinished");
        // Unlike the other handlers, this one returns before storing the character when its group
        // is not current.
        if (currentSubMenu != CustomiseSubMenu.Character)
        {
            return;
        }

        // Do tween out when switching between characters
        prevCharacter = currentCreatedCharacter;
        // The previous character's kind decides how it leaves and how the next one arrives: UI
        // characters slide, 3D characters walk.
        bool is2D = false;
        if (prevCharacter != null)
        {
            is2D = prevCharacter.transform as RectTransform;
        }

        if (obj.isLocked)
        {
            if (is2D)
            {
                TweenItemOff(currentCreatedCharacter);
            }
            else if (prevCharacter != null)
            {
                CharacterWalkOff();
            }

            // The placeholder becomes currentCreatedCharacter, so the next change slides it off
            // like a UI item.
            currentCharacter = obj;
            // For 2D character, hide the character before displaying the lock, for 3D character, tween animate it
            currentCreatedCharacter = CreateAndTweenLockedItem(obj.id, false, is2D);
        }
        else
        {
            if (currentCreatedCharacter != null)
            {
                if (is2D)
                {
                    TweenItemOff(currentCreatedCharacter);
                }
                else
                {
                    CharacterWalkOff();
                }

                currentCharacter = obj;

                if (!cachedCharacters.ContainsKey(currentCharacter.id))
                {
                    // A null prefab means the content is not on the device, so a placeholder with
                    // a download button is shown instead.
                    if (currentCharacter.prefab == null)
                    {
                        currentCreatedCharacter = CreateAndTweenLockedItem(currentCharacter.id, true, is2D);
                        itemTitleText.text = currentCharacter.name;
                        return;
                    }
                    currentCreatedCharacter = currentCharacter.Instantiate();
                    if (cacheObjects)
                        cachedCharacters.Add(currentCharacter.id, currentCreatedCharacter);
                }
                else
                {
                    currentCreatedCharacter = cachedCharacters[currentCharacter.id];
                    // A cached character may still hold the pose from its last visit, so its
                    // animations are reset.
                    currentCharacter.ResetAnimations(this, currentCreatedCharacter.GetComponent<Animator>());
                }

                // Only re-activate new character if not tweening out
                if (currentSubMenu == CustomiseSubMenu.Character)
                {
                    // World position is kept when reparenting, then the character is put 3 local
                    // units to the left or right of the helper to start its entrance.
                    currentCreatedCharacter.transform.SetParent(characterPositionHelper, true);
                    Vector3 trueX = Vector3.zero;
                    if (tweenLeft)
                    {
                        currentCreatedCharacter.transform.localPosition = new Vector3(trueX.x - 3, trueX.y, trueX.z);
                    }
                    else
                    {
                        currentCreatedCharacter.transform.localPosition = new Vector3(trueX.x + 3, trueX.y, trueX.z);
                    }

                    // A 2D incoming character slides in like the other UI items; a 3D one walks on,
                    // at once after a 2D one.
                    if (currentCreatedCharacter.transform as RectTransform)
                    {
                        TweenItemOn(currentCreatedCharacter, characterPositionHelper);
                    }
                    else if (is2D)
                    {
                        CharacterWalkOn();
                    }
                    else
                    {
                        // A 3D character that follows another 3D character starts walking on 0.8 s
                        // later, while the previous one is still walking off.
                        Invoke("CharacterWalkOn", 0.8f);
                    }
                }
                else
                {
                    // Reached only if the group changed while the character was being built; the
                    // character is then put off screen at once.
                    TweenItemOff(currentCreatedCharacter, true);
                }
            }
            else
            {
                // No character is on screen yet, so there is nothing to move off.
                currentCharacter = obj;
                currentCreatedCharacter = currentCharacter.Instantiate();
                if (cacheObjects)
                    cachedCharacters.Add(currentCharacter.id, currentCreatedCharacter);
                if (isPanelAnimating)
                {
                    TweenItemOn(currentCreatedCharacter, characterPositionHelper, true);
                }
                else
                {
                    TweenItemOn(currentCreatedCharacter, characterPositionHelper);
                }
            }

            // The id is stored and saved only when the setting asks for it. Unused assets are
            // unloaded after each accepted change.
            if (settings.SaveLastCustomisation)
            {
                currentConfig.CharacterID = obj.id;
                currentConfig.Save();

                Resources.UnloadUnusedAssets();
            }
        }
        itemTitleText.text = currentCharacter.name;
    }

    /// <summary>
    /// Turns the character sideways, 90 or -90 degrees, to face its walking direction and fires the
    /// matching walk-in trigger. With no iTween callback here, TweenOnFinished is invoked after 1.9
    /// s to re-enable input. Without an Animator nothing is triggered.
    /// </summary>
    void CharacterWalkOn()
    {
        currentCreatedCharacter.SetActive(true);
        Animator walkInAnimator = currentCreatedCharacter.GetComponent<Animator>();
        if (walkInAnimator != null)
        {
            currentCreatedCharacter.gameObject.transform.rotation = Quaternion.Euler(0, tweenLeft ? 90 : -90, 0);
            walkInAnimator.SetTrigger(tweenLeft ? "WalkInLeft" : "WalkInRight");
            Invoke("TweenOnFinished", 1.9f);
        }
    }

    /// <summary>
    /// Works on prevCharacter, so callers must assign it first. After 1.85 s the coroutine passes
    /// the object to TweenOffFinished to be destroyed or hidden.
    /// </summary>
    void CharacterWalkOff()
    {
        Animator walkOutAnimator = prevCharacter.GetComponent<Animator>();
        if (walkOutAnimator != null)
        {
            walkOutAnimator.SetTrigger(tweenLeft ? "WalkOutLeft" : "WalkOutRight");
            tweenOffRoutine = StartCoroutine(CharacterWalkOffFinishedRoutine(walkOutAnimator.gameObject));
        }
    }

    IEnumerator CharacterWalkOffFinishedRoutine(GameObject go)
    {
        yield return new WaitForSeconds(1.85f);
        TweenOffFinished(go);
        tweenOffRoutine = null;
    }

    /// <summary>
    /// Runs after animation each frame and uses Animator.MatchTarget to steer root motion. Walking
    /// on, the root is pulled to the helper's position over 10% to 90% of the clip. Turning matches
    /// only rotation, to 180 degrees. Walking off, the root is matched to a point 3 local units
    /// beside the helper, on the side the item leaves by.
    /// </summary>
    void LateUpdate()
    {
        if (currentCreatedCharacter == null)
            return;
        Animator walkInAnimator = currentCreatedCharacter.GetComponent<Animator>();
        if (walkInAnimator != null)
        {
            AnimatorStateInfo state0 = walkInAnimator.GetCurrentAnimatorStateInfo(0);
            if (state0.IsName("WalkOnRight") || state0.IsName("WalkOnLeft"))
            {
                // The position weights are full and the rotation weight is 0, so only where the
                // character stops is corrected.
                walkInAnimator.MatchTarget(characterPositionHelper.position,
                    Quaternion.Euler(0, tweenLeft ? 90 : -90, 0),
                    AvatarTarget.Root,
                    new MatchTargetWeightMask(Vector3.one, 0),
                    0.1f,
                    0.9f
                );
            }
            if (state0.IsName("TurnRight") || state0.IsName("TurnLeft"))
            {
                walkInAnimator.MatchTarget(characterPositionHelper.position,
                    Quaternion.Euler(0, 180, 0),
                    AvatarTarget.Root,
                    new MatchTargetWeightMask(Vector3.zero, 1),
                    // Start time
                    0.1f,
                    // End time
                    0.95f
                );
            }
        }

        // Everything below steers the character that is leaving.
        if (prevCharacter == null)
            return;

        Animator walkOutAnimator = prevCharacter.GetComponent<Animator>();
        if (walkOutAnimator != null)
        {
            AnimatorStateInfo state1 = walkOutAnimator.GetCurrentAnimatorStateInfo(0);
            if (state1.IsName("WalkOffLeft"))
            {
                walkOutAnimator.MatchTarget(characterPositionHelper.position,
                    Quaternion.Euler(0, 90, 0),
                    AvatarTarget.Root,
                    new MatchTargetWeightMask(Vector3.zero, 1),
                    // Start time
                    0.1f,
                    // End time
                    0.9f
                );
            }
            if (state1.IsName("WalkOffRight"))
            {
                walkOutAnimator.MatchTarget(characterPositionHelper.position,
                    Quaternion.Euler(0, -90, 0),
                    AvatarTarget.Root,
                    new MatchTargetWeightMask(Vector3.zero, 1),
                    // Start time
                    0.1f,
                    // End time
                    0.9f
                );
            }
            if (state1.IsName("WalkOff"))
            {
                // Get world position of offscreen point
                Vector3 targetPos = characterPositionHelper.transform.TransformPoint(new Vector3(tweenLeft ? 3f : -3f, 0, 0));
                walkOutAnimator.MatchTarget(targetPos,
                    Quaternion.Euler(0, tweenLeft ? 90 : -90, 0),
                    AvatarTarget.Root,
                    new MatchTargetWeightMask(Vector3.one, 1),
                    // Start time
                    0.2f,
                    // End time
                    0.9f
                );
            }
        }
    }

    /// <summary>
    /// Stores the background before the group check, so BackgroundToggleValueChanged can request it
    /// again later when nothing has been built.
    /// </summary>
    void HandleOnBackgroundFinished(BrushTimeBackground obj)
    {
        currentBG = obj;

        if (currentSubMenu != CustomiseSubMenu.Background)
        {
            return;
        }

        // Both branches first slide the current background off, so only one is ever being shown.
        if (obj.isLocked)
        {
            TweenItemOff(currentCreatedBackground);
            currentCreatedBackground = CreateAndTweenLockedItem(obj.id, false);
        }
        else
        {
            TweenItemOff(currentCreatedBackground);

            currentBG = obj;
            // If current BG has been cached previously, then just use that
            if (!cachedBackgrounds.ContainsKey(currentBG.id))
            {
                // A null background asset means it must be downloaded, so a placeholder with a
                // download button is shown.
                if (currentBG.background == null)
                {
                    currentCreatedBackground = CreateAndTweenLockedItem(currentBG.id, true);
                    itemTitleText.text = currentBG.name;
                    return;
                }

                currentCreatedBackground = Instantiate(backgroundPrefab);
                // The shared background prefab is turned into this background by SetupBackground.
                currentBG.SetupBackground(currentCreatedBackground);

                if (cacheObjects == true)
                    cachedBackgrounds.Add(currentBG.id, currentCreatedBackground);
            }
            else
            {
                currentCreatedBackground = cachedBackgrounds[currentBG.id];
            }

            if (currentSubMenu != CustomiseSubMenu.Background)
            {
                TweenItemOff(currentCreatedBackground, true);
            }
            else
            {
                TweenItemOn(currentCreatedBackground, backgroundPositionHelper);
            }

            if (settings.SaveLastCustomisation)
            {
                currentConfig.BackgroundID = currentBG.id;
                currentConfig.Save();

                Resources.UnloadUnusedAssets();
            }
        }
        itemTitleText.text = currentBG.name;
    }

    /// <summary>
    /// A track equal to the current one is ignored, so repeat requests don't replay the record
    /// animation.
    /// </summary>
    void HandleOnTrackFinished(BrushTimeTrack obj)
    {
		if (obj == currentTrack)
			return;
			
        currentTrack = obj;

        if (currentSubMenu != CustomiseSubMenu.Song)
        {
            return;
        }

        // The record does not come back in (nextIn is false), leaving room for the lock
        // placeholder.
        if (obj.isLocked)
        {
            // Display locked item. If there's a lock item, then just tween that one, otherwise the record in the center
            if (songLockItem != null)
                TweenItemOff(songLockItem);
            else
                TweenRecordOut(false);
            songLockItem = CreateAndTweenLockedItem(obj.id, false);
        }
        else
        {
            // If not downloaded, then display lock item. Events that call this have already checked for download and downloaded if needed
            // If from Spotify, then we may not have a clip (Spotify streaming enabled), and clips are synced on login so we can display any new songs
            if (obj.clip == null && !obj.isUserAdded && !obj.isFromSpotify && !obj.downloadedButNotPrepared)
            {
                if (songLockItem != null)
                    TweenItemOff(songLockItem);
                else
                    TweenRecordOut(false);

                // Set the song info before requesting a download
                songTitleText.text = obj.name;
                songArtistText.text = obj.artistName;

                songLockItem = CreateAndTweenLockedItem(obj.id, true);
                return;
            }

            // If there's a lock item, then just tween that one and show the record, otherwise just spin the record
            if (songLockItem != null)
            {
                TweenItemOff(songLockItem);
                TweenRecordIn();
                songLockItem = null;
            }
            else
                AnimateRecord();

            if (settings.SaveLastCustomisation)
            {
                currentConfig.MusicID = currentTrack.id;
                currentConfig.Save();

                Resources.UnloadUnusedAssets();
            }
        }

        songTitleText.text = obj.name;
        songArtistText.text = obj.artistName;
    }

    /// <summary>
    /// Stores the dance before the group check so DanceToggleValueChanged can show its name and
    /// sample it later.
    /// </summary>
    void HandleOnDanceFinished(BrushTimeDance obj)
    {
        currentDance = obj;

        if (currentSubMenu != CustomiseSubMenu.Dance)
        {
            return;
        }

        if (obj.isLocked)
        {
            // The character leaves so the lock placeholder can take the centre.
            TweenItemOff(currentCreatedCharacter);
            if (danceLockItem != null)
                TweenItemOff(danceLockItem);
            danceLockItem = CreateAndTweenLockedItem(obj.id, false);
        }
        else
        {
            // A null clip means the dance must be downloaded first.
            if (obj.clip == null)
            {
                TweenItemOff(currentCreatedCharacter);
                if (danceLockItem != null)
                {
                    TweenItemOff(danceLockItem);
                }
                itemTitleText.text = currentDance.name;

                danceLockItem = CreateAndTweenLockedItem(obj.id, true);
                return;
            }

            // Brings back a character that was slid off for an earlier placeholder. When none
            // exists, one is built from currentCharacter, which must not be null.
            if (currentCreatedCharacter != null)
            {
                TweenItemOn(currentCreatedCharacter, characterPositionHelper);
            }
            else
            {
                currentCreatedCharacter = currentCharacter.Instantiate();
                if (cacheObjects)
                    cachedCharacters.Add(currentCharacter.id, currentCreatedCharacter);
                if (isPanelAnimating)
                {
                    TweenItemOn(currentCreatedCharacter, characterPositionHelper, true);
                }
                else
                {
                    TweenItemOn(currentCreatedCharacter, characterPositionHelper);
                }
            }

            if (danceLockItem != null)
                TweenItemOff(danceLockItem);
            danceLockItem = null;

            // Plays the chosen dance on the character on screen.
            currentCharacter.SampleDance(obj, this, currentCreatedCharacter);
            if (settings.SaveLastCustomisation)
            {
                currentConfig.DanceID = obj.id;
                currentConfig.Save();

                Resources.UnloadUnusedAssets();
            }
        }
        itemTitleText.text = currentDance.name;
    }

    /// <summary>
    /// Builds a lock placeholder and slides it in. With showDownloadButton the download button
    /// calls DownloadButtonPressed with the id; otherwise it shows a lock with brushesNeeded, which
    /// stays -1 unless the content download controller says this id is the next unlock. Input is
    /// blocked until the slide's callback, and the caller keeps the returned object.
    /// </summary>
    private GameObject CreateAndTweenLockedItem(int id, bool showDownloadButton, bool previousIs2D = false)
    {
        shouldAllowInput = false;
        var lockObj = Instantiate(lockedItemPrefab);
        int brushesNeeded = -1;
        var contentDownloadController = ContentDownloadController.Instance;
        if (contentDownloadController.IsNextUnlock(id, GetAssetCategoryFromSubMenuType()))
            brushesNeeded = contentController.BrushesNeeded(id);
        var lockedItem = lockObj.GetComponent<LockedItem>();
        if (showDownloadButton)
        {
            lockedItem.SetupForUnlockedItem(id, (param) => { DownloadButtonPressed(param); });
        }
        else
        {
            lockedItem.SetupForLockedItem(id, brushesNeeded);
        }

        // If changing from char, only tween off if previous character was 3D
        bool shouldTweenOffPreviousChar = false;
        // Groups that show a character wait 1 s before the lock enters when the character leaving
        // is 3D, so it can walk off first. A UI character uses no delay.
        if (currentSubMenu == CustomiseSubMenu.Character || currentSubMenu == CustomiseSubMenu.Dance)
        {
            shouldTweenOffPreviousChar = !previousIs2D;
        }

        // The Song group places locks at its own helper; every other group uses the shared one.
        var lockHelper = currentSubMenu == CustomiseSubMenu.Song ? songLockPositionHelper : nonSongLockPositionHelper;
        TweenItemOn(lockObj, lockHelper, false, shouldTweenOffPreviousChar ? 1 : 0);

        return lockObj;
    }

    /// <summary>
    /// Translates the current group to the content category used for unlock checks. Any other
    /// value, such as Unknown, falls back to Character.
    /// </summary>
    private AssetCategory GetAssetCategoryFromSubMenuType()
    {
        switch (currentSubMenu)
        {
            case CustomiseSubMenu.Background:
                return AssetCategory.Background;
            case CustomiseSubMenu.Character:
                return AssetCategory.Character;
            case CustomiseSubMenu.Dance:
                return AssetCategory.Dance;
            case CustomiseSubMenu.Song:
                return AssetCategory.Track;
            default:
                return AssetCategory.Character;
        }
    }

    void DanceLockItemTweenOutComplete()
    {

    }

    void SongLockItemTweenOutComplete()
    {

    }

    /// <summary>
    /// Shows an alert and stops when the content server can't be reached. The cache is refreshed
    /// first if an earlier connection failed, then the download matching the current group is
    /// started.
    /// </summary>
    void DownloadButtonPressed(int id)
    {
        if (!CMSRequests.CanConnectToCMS())
        {
            MenuController.Instance.ShowAlertDialogue(TextManager.GetTextForID(TextID.global_alert_oops), TextManager.GetTextForID(TextID.global_alert_no_internet));
            return;
        }

        if (ContentDownloadController.Instance.ConnectionError)
            ContentDownloadController.Instance.UpdateCache();
        if (currentSubMenu == CustomiseSubMenu.Background)
        {
            contentController.DownloadMissingBackground(id);
        }
        else if (currentSubMenu == CustomiseSubMenu.Character)
        {
            contentController.DownloadMissingCharacter(id);
        }
        else if (currentSubMenu == CustomiseSubMenu.Dance)
        {
            contentController.DownloadMissingDance(id);
        }
        else if (currentSubMenu == CustomiseSubMenu.Song)
        {
            contentController.DownloadMissingTrack(id);
        }
    }

    /// <summary>
    /// Animations are reset only when input is allowed and a character is known. Navigating to the
    /// front menu happens in every case.
    /// </summary>
    public void BackButtonPressed()
    {
        if (shouldAllowInput && currentCharacter != null)
        {
            currentCharacter.ResetAnimations(this, currentCreatedCharacter != null ? currentCreatedCharacter.GetComponent<Animator>() : null);
        }
        MenuController.Instance.ShowFrontMenu();
    }

    /// <summary>
    /// Blocks input before requesting the next id in the sorted list for the current group. The
    /// matching handler and its tween callbacks turn input back on. The current item for that group
    /// must not be null. In any other group nothing is requested, but an event is still logged with
    /// id 0.
    /// </summary>
    public void NextCarouselPressed()
    {
        if (shouldAllowInput)
        {
            tweenLeft = false;
            shouldAllowInput = false;
            var nextID = 0;
            switch (currentSubMenu)
            {
                case CustomiseSubMenu.Character:
                    nextID = contentController.sortedCharIDs.GetNext(currentCharacter.id);
                    contentController.RequestCharacter(nextID);
                    break;
                case CustomiseSubMenu.Background:
                    nextID = contentController.sortedBackgroundIDs.GetNext(currentBG.id);
                    contentController.RequestBackground(nextID);
                    break;
                case CustomiseSubMenu.Dance:
                    nextID = contentController.sortedDanceIDs.GetNext(currentDance.id);
                    contentController.RequestDance(nextID);
                    break;
                case CustomiseSubMenu.Song:
                    nextID = contentController.sortedTrackIDs.GetNext(currentTrack.id);
                    contentController.RequestTrack(nextID, false);
                    break;
            }

            // Records an analytics event for the item now being viewed.
            Flurry_LogViewedAsset(currentSubMenu, nextID);
        }

    }

    /// <summary>
    /// Mirror of NextCarouselPressed: tweenLeft is true, so items enter from the left.
    /// </summary>
    public void PrevCarouselPressed()
    {
        if (shouldAllowInput)
        {
            tweenLeft = true;
            shouldAllowInput = false;
            int prevID = 0;
            switch (currentSubMenu)
            {
                case CustomiseSubMenu.Character:
                    prevID = contentController.sortedCharIDs.GetPrev(currentCharacter.id);
                    contentController.RequestCharacter(prevID);
                    break;
                case CustomiseSubMenu.Background:
                    prevID = contentController.sortedBackgroundIDs.GetPrev(currentBG.id);
                    contentController.RequestBackground(prevID);
                    break;
                case CustomiseSubMenu.Dance:
                    prevID = contentController.sortedDanceIDs.GetPrev(currentDance.id);
                    contentController.RequestDance(prevID);
                    break;
                case CustomiseSubMenu.Song:
                    prevID = contentController.sortedTrackIDs.GetPrev(currentTrack.id);
                    contentController.RequestTrack(prevID, false);
                    break;
            }

            Flurry_LogViewedAsset(currentSubMenu, prevID);
        }
    }

    public void AddFromDeviceButtonPressed()
    {
        MenuController.mediaAccessor.ShowMediaPicker();
    }

    /// <summary>
    /// Sets cameFromSpotify before leaving for the Spotify menu, so OnShow keeps the current items
    /// on return. Each failure path clears it. When no account is logged in, handlers are attached
    /// for the login result: success without premium shows an alert and logs out, and a failed
    /// login does the same.
    /// </summary>
    public void AddFromSpotifyButtonPressed()
    {
        if (shouldAllowInput)
        {
            cameFromSpotify = true;
            if (!CMSRequests.CanConnectToCMS())
            {
                MenuController.Instance.ShowAlertDialogue(TextManager.GetTextForID(TextID.spotify_not_available_title), TextManager.GetTextForID(TextID.spotify_not_available_msg));
                cameFromSpotify = false;
                return;
            }

            // An empty account string means no one is logged in, so authentication starts before
            // the menu opens.
            if (string.IsNullOrEmpty(MenuController.mediaAccessor.GetLoggedInAccount()))
            {
                // User isn't logged in, prompt login and then show the menu
                MenuController.spotiCallbacks.OnLoginSuccessfull += () =>
                {
                    if (!MenuController.mediaAccessor.IsPremium())
                    {
                        MenuController.Instance.ShowAlertDialogue(TextManager.GetTextForID(TextID.spotify_premium_only_title), TextManager.GetTextForID(TextID.spotify_premium_in_doubt_msg));
                        MenuController.mediaAccessor.LogoutSpotify();
                        cameFromSpotify = false;
                    }
                    else
                        MenuController.Instance.ShowSpotifyMenu();
                };
                MenuController.spotiCallbacks.OnLoginCancelled += () => { cameFromSpotify = false; };
                MenuController.spotiCallbacks.OnLoginFailed += () =>
                {
                    cameFromSpotify = false;
                    MenuController.Instance.ShowAlertDialogue(TextManager.GetTextForID(TextID.spotify_premium_only_title), TextManager.GetTextForID(TextID.spotify_premium_in_doubt_msg));
                    MenuController.mediaAccessor.LogoutSpotify();
                };

                MenuController.mediaAccessor.AuthenticateSpotify();
            }
            else
                MenuController.Instance.ShowSpotifyMenu();
        }

    }

    /// <summary>
    /// Finds the group that is now on; with several on, the last one in the list wins. It then
    /// chooses a direction and calls the leave and enter handlers. E.g. moving from Character (0)
    /// to Song (2): 2 &lt;= 0 is false, so tweenLeft is false, and the old items leave to the left
    /// while the new ones enter from the right.
    /// </summary>
    public void SubMenuToggleChanged()
    {
        foreach (CustomiseToggle e in customiseToggles)
        {
            if (e.isOn)
            {
                newMenuButton = e.groupIndex;
            }
        }

        // Moving between Song and Background leaves the background where it is rather than sliding
        // it.
        if ((newMenuButton == (int)CustomiseSubMenu.Song && oldMenuButton == (int)CustomiseSubMenu.Background) ||
            (newMenuButton == (int)CustomiseSubMenu.Background && oldMenuButton == (int)CustomiseSubMenu.Song))
        {
            disableBackgroundTween = true;
        }
        else
        {
            disableBackgroundTween = false;
        }

        tweenLeft = newMenuButton <= oldMenuButton;
        // The old group is told to leave before the new group is told to enter. Both indices must
        // be keys of tweenFunctionByGroupIndex (0 to 4), or the dictionary lookup throws. On the
        // first change oldMenuButton is still 0, so the Character group gets the leave call.
        tweenFunctionByGroupIndex[oldMenuButton](false);
        tweenFunctionByGroupIndex[newMenuButton](true);
        oldMenuButton = newMenuButton;
    }

    /// <summary>
    /// Moves to the following group (groupIndex + 1), e.g. from Dance (3) to Brush (4), which opens
    /// the brushing screen. Does nothing while a lock is shown, while input is blocked or while the
    /// panel is animating.
    /// </summary>
    public void CenterTapped()
    {
        if (!IsViewingLockedAsset() && shouldAllowInput && !isPanelAnimating)
        {
            var toggleToActivate = customiseToggles.FirstOrDefault(e => e.groupIndex == newMenuButton + 1);
            toggleToActivate.isOn = true;
        }
    }

    /// <summary>
    /// Entering brings back the existing character with its animations reset, or asks for the
    /// current one again when none exists. Leaving slides the character off.
    /// </summary>
    public void CharacterToggleValueChanged(bool val)
    {
        if (val)
        {
            characterCam.enabled = true;
            // The non-song panel is turned back on when coming from the Song group.
            if (currentSubMenu == CustomiseSubMenu.Song)
            {
                nonSongMenuPanel.gameObject.SetActive(true);
            }
            if (currentCreatedCharacter != null)
            {
                itemTitleText.text = currentCharacter.name;
                currentCharacter.ResetAnimations(this, currentCreatedCharacter.GetComponent<Animator>());
                TweenItemOn(currentCreatedCharacter, characterPositionHelper);
            }
            else
            {
                if (currentCharacter != null)
                    ContentController.Instance.RequestCharacter(currentCharacter.id);
            }
            currentSubMenu = CustomiseSubMenu.Character;
            titleText.text = TextManager.GetTextForID(TextID.customise_title_label_personality);
        }
        else
        {
            TweenItemOff(currentCreatedCharacter);
        }
    }

    /// <summary>
    /// Entering requests the background again when none is built, or slides the existing one in;
    /// currentBG must not be null for the title. Leaving slides it off, unless the Song/Background
    /// flag turns that into a delayed destroy.
    /// </summary>
    public void BackgroundToggleValueChanged(bool val)
    {
        if (val)
        {
            if (currentSubMenu == CustomiseSubMenu.Song)
            {
                nonSongMenuPanel.gameObject.SetActive(true);
            }
            // Set before the request so that HandleOnBackgroundFinished, which checks
            // currentSubMenu, builds the object.
            currentSubMenu = CustomiseSubMenu.Background;
            if (currentCreatedBackground == null && currentBG != null)
            {
                contentController.RequestBackground(currentBG.id);
            }
            else
            {
                TweenItemOn(currentCreatedBackground, backgroundPositionHelper);
            }
            titleText.text = TextManager.GetTextForID(TextID.customise_title_label_background);
            itemTitleText.text = currentBG.name;
        }
        else
        {
            TweenItemOff(currentCreatedBackground);
        }

        if (onBackgroundToggleValueChanged != null)
            onBackgroundToggleValueChanged(val);
    }

    /// <summary>
    /// Entering slides the song panel in and shows the current track's title and artist. Leaving
    /// slides it out if it is visible, or else just snaps both panels into place.
    /// </summary>
    public void SongToggleValueChanged(bool val)
    {
        if (val)
        {
            songMenuPanel.gameObject.SetActive(true);
            currentSubMenu = CustomiseSubMenu.Song;
            TweenSongMenuIn();
            titleText.text = TextManager.GetTextForID(TextID.customise_title_label_track);
            songTitleText.text = currentTrack.name;
            songArtistText.text = currentTrack.artistName;
        }
        else if (songMenuPanel.gameObject.activeInHierarchy)
        {
            TweenSongMenuOut();
        }
        else
        {
            SetSongMenuOut();
        }
    }

    /// <summary>
    /// Shows the current character for dancing. It is created when none exists and the previous
    /// group was not Character. Otherwise any running tween on it is stopped, which cancels the
    /// slide-off started when the Character group was left, and it is slid back in. An unlocked
    /// dance is then sampled. Leaving puts the character off screen at once.
    /// </summary>
    public void DanceToggleValueChanged(bool val)
    {
        if (val)
        {
            characterCam.enabled = true;
            if (currentSubMenu == CustomiseSubMenu.Song)
            {
                nonSongMenuPanel.gameObject.SetActive(true);
            }
            if (currentSubMenu != CustomiseSubMenu.Character && currentCreatedCharacter == null)
            {
                currentCreatedCharacter = currentCharacter.Instantiate();
                if (cacheObjects)
                    cachedCharacters.Add(currentCharacter.id, currentCreatedCharacter);
                if (isPanelAnimating)
                {
                    TweenItemOn(currentCreatedCharacter, characterPositionHelper, true);
                }
                else
                {
                    TweenItemOn(currentCreatedCharacter, characterPositionHelper);
                }
            }
            else
            {
                iTween.Stop(currentCreatedCharacter);
                TweenItemOn(currentCreatedCharacter, characterPositionHelper);
            }

            currentSubMenu = CustomiseSubMenu.Dance;

            if (currentDance != null && !currentDance.isLocked)
            {
                currentCharacter.SampleDance(currentDance, this, currentCreatedCharacter);
            }
            titleText.text = TextManager.GetTextForID(TextID.customise_title_label_dancestyle);
            itemTitleText.text = currentDance.name;
        }
        else
        {
            TweenItemOff(currentCreatedCharacter, true);
        }
    }

    /// <summary>
    /// Builds a new config from the items now on show rather than the saved one, and hands it to
    /// the brushing screen. The group becomes Unknown, so late content results are ignored. All
    /// four current items must be set.
    /// </summary>
    public void BrushToggleValueChanged(bool val)
    {
        if (val)
        {
            currentSubMenu = CustomiseSubMenu.Unknown;
            BrushConfig config = new BrushConfig();
            config.BackgroundID = currentBG.id;
            config.CharacterID = currentCharacter.id;
            config.DanceID = currentDance.id;
            config.MusicID = currentTrack.id;
            MenuController.Instance.ShowBrushNowScreen(config);
        }
    }

    /// <summary>
    /// Whether None or Locked items are being currently viewed
    /// </summary>
    /// <returns></returns>
    public bool IsViewingLockedAsset()
    {
        if (currentSubMenu == CustomiseSubMenu.Background)
        {
            if (currentBG != null && (currentBG.isLocked || currentBG.background == null))
            {
                return true;
            }
        }
        else if (currentSubMenu == CustomiseSubMenu.Character)
        {
            if (currentCharacter != null && (currentCharacter.isLocked || currentCharacter.prefab == null))
            {
                return true;
            }
        }
        else if (currentSubMenu == CustomiseSubMenu.Dance)
        {
            if (currentDance != null && (currentDance.isLocked || currentDance.clip == null))
            {
                return true;
            }
        }
        else if (currentSubMenu == CustomiseSubMenu.Song)
        {
            // New songs will have a null clip - if clip == null then its needs to be downloaded, so lock item is displayed
            // Except for spotify tracks (clips synced on login), if user added (wasn't downloaded), or if downloadedButNotPrepared it has been downloaded already
            if (currentTrack != null && (currentTrack.isLocked || (currentTrack.clip == null && !currentTrack.isFromSpotify && !currentTrack.isUserAdded && !currentTrack.downloadedButNotPrepared)))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The song panel starts one screen width away, on the right when tweenLeft is false, and
    /// slides to 0. At the same time the non-song panel slides one screen width off to the other
    /// side. Both tweens take 0.5 s.
    /// </summary>
    void TweenSongMenuIn()
    {
        var toPos = Vector3.zero;
        var fromPos = new Vector3(tweenLeft ? MenuController.ScreenWidth : -MenuController.ScreenWidth, 0, 0);
        var toHash = iTween.Hash("position", toPos, "islocal", true, "time", 0.5f, "easetype", iTween.EaseType.easeInOutSine);
        var fromHash = iTween.Hash("position", fromPos, "islocal", true, "time", 0.5f, "easetype", iTween.EaseType.easeInOutSine);
        songMenuPanel.anchoredPosition = new Vector2(tweenLeft ? -MenuController.ScreenWidth : MenuController.ScreenWidth, 0);
        iTween.MoveTo(songMenuPanel.gameObject, toHash);
        iTween.MoveTo(nonSongMenuPanel.gameObject, fromHash);
    }

    /// <summary>
    /// Mirror of TweenSongMenuIn: the non-song panel comes in from one screen width away and the
    /// song panel slides out to the other side.
    /// </summary>
    void TweenSongMenuOut()
    {
        var toPos = Vector3.zero;
        var fromPos = new Vector3(tweenLeft ? MenuController.ScreenWidth : -MenuController.ScreenWidth, 0, 0);
        var toHash = iTween.Hash("position", toPos, "islocal", true, "time", 0.5f, "easetype", iTween.EaseType.easeInOutSine);
        var fromHash = iTween.Hash("position", fromPos, "islocal", true, "time", 0.5f, "easetype", iTween.EaseType.easeInOutSine);
        nonSongMenuPanel.anchoredPosition = new Vector2(tweenLeft ? -MenuController.ScreenWidth : MenuController.ScreenWidth, 0);
        iTween.MoveTo(nonSongMenuPanel.gameObject, toHash);
        iTween.MoveTo(songMenuPanel.gameObject, fromHash);
    }

    /// <summary>
    /// Places both panels at once, with no tween, for when the song panel was never visible.
    /// </summary>
    void SetSongMenuOut()
    {
        nonSongMenuPanel.anchoredPosition = new Vector2(0, 0);
        songMenuPanel.anchoredPosition = new Vector2(tweenLeft ? -MenuController.ScreenWidth : MenuController.ScreenWidth, 0);
    }

    /// <summary>
    /// Blocks input, then slides the record out and back in. If a tween named RecordTween is
    /// already running, it returns at once, and that tween's completion callback is what re-enables
    /// input.
    /// </summary>
    private void AnimateRecord()
    {
        shouldAllowInput = false;
        foreach (Hashtable tween in iTween.tweens)
        {
            if (tween.ContainsKey("name") && (string)tween["name"] == "RecordTween")
                return;
        }
        TweenRecordOut(true);
    }

    private void TweenRecordOut(bool nextIn)
    {
        // Tweens a value from 0 to +1 (tweenLeft) or -1, which moves the disc one record-width off
        // to that side. Unless nextIn is set, input comes back at the end.
        Hashtable hash = iTween.Hash("name", "RecordTween", "from", 0, "to", tweenLeft ? 1 : -1, "time", RecordAnimationTime, "easetype", RecordAnimationEaseType, "onupdate", "OnDiscTweenUpdate", "oncomplete", nextIn ? "TweenRecordIn" : "OnDiscTweenComplete");
        iTween.ValueTo(gameObject, hash);

    }

    /// <summary>
    /// Tracks with a clip, or already downloaded, show the built-in sprite. Spotify tracks show the
    /// Spotify sprite, and every other track, such as a device track without a clip, shows
    /// googleTrackSprite.
    /// </summary>
    void SetDiscCenter()
    {
        if (currentTrack.clip != null || currentTrack.downloadedButNotPrepared)
        {
            trackImage.sprite = builtInTrackSprite;
        }
        else if (currentTrack.isFromSpotify)
        {
            trackImage.sprite = spotifyTrackSprite;
        }
        else
        {
            trackImage.sprite = googleTrackSprite;
        }
    }

    /// <summary>
    /// Starts from the side opposite the exit: with tweenLeft false the record left towards -1 and
    /// now comes in from +1 to 0.
    /// </summary>
    private void TweenRecordIn()
    {
        SetDiscCenter();

        Hashtable hash = iTween.Hash("name", "RecordTween", "from", tweenLeft ? -1 : 1, "to", 0, "time", RecordAnimationTime, "easetype", RecordAnimationEaseType, "onupdate", "OnDiscTweenUpdate", "oncomplete", "OnDiscTweenComplete");
        iTween.ValueTo(gameObject, hash);

    }

    /// <summary>
    /// Below zero means not yet measured. The width is computed on the first tween update and kept
    /// from then on.
    /// </summary>
    float recordPanelWidth = -1;
    /// <summary>
    /// Maps the tween value to disc offset and spin. With a 1000-wide panel and 600-wide vinyl,
    /// recordPanelWidth = 500 + 300 + 20 = 820. At val -1 the disc is at x -820, turned 180
    /// degrees; at 0.5 it is at x 410, turned -90 degrees.
    /// </summary>
    void OnDiscTweenUpdate(float val)
    {
        if (recordPanelWidth < 0)
            recordPanelWidth = (songMenuPanel.rect.width / 2) + (VinylTransform.rect.width / 2) + 20; // 20 padding
        Vector2 pos = new Vector2(recordPanelWidth * val, initDiscPosition.y);
        Vector3 rot = new Vector3(0, 0, -val * 180);

        DiscTransform.anchoredPosition = pos;
        VinylTransform.localRotation = Quaternion.Euler(rot);
    }

    /// <summary>
    /// End of the record slide; input is re-enabled.
    /// </summary>
    void OnDiscTweenComplete()
    {
        shouldAllowInput = true;
    }

    /// <summary>
    /// Logs an event named "Viewed" plus the group name, e.g. "ViewedSong", with the item's name.
    /// For songs it also logs whether currentTrack came from Spotify or from the device.
    /// </summary>
    private void Flurry_LogViewedAsset(CustomiseSubMenu type, int id)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters.Add("Name", ContentDownloadController.Instance.GetNameForID(id));
        string customiseType = type.ToString();
        if (type == CustomiseSubMenu.Song)
        {
            parameters.Add("FromSpotify", currentTrack.isFromSpotify.ToString());
            parameters.Add("FromDevice", currentTrack.isUserAdded.ToString());
        }
        FlurryAgent.Instance.logEvent("Viewed" + customiseType, parameters);
    }
}
