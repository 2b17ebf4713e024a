/*
 * Runs a timed tooth-brushing show. Init asks ContentController for a character, a background and
 * a dance, and each completion handler builds or stores its item, then calls
 * StartSequenceIfNeededAndReady. Once the menu is shown and all three items are in,
 * BrushTime_Routine runs. It plays a sprite countdown, requesting the track early in it, slides
 * the timer and title in, waits for the track, then calls StartShow. StartShow drives the slider
 * and clock with iTween on this GameObject, which lets pause, resume and skip control them as a
 * group. isPaused lets a paused show survive being hidden and resume on the next OnShow instead of
 * restarting.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using System.Linq;

public class BrushNowMenu : BaseMenu {
	public Image countDownImage;
	public List<Sprite> countDownSprites;

	public RectTransform canvasRect;
	public RectTransform timerElementsRect;
	/// <summary>
	/// Anchored Y the timer elements slide to; ResetShow puts them back at the Y captured in
	/// OnStart.
	/// </summary>
	public float timerElementsTargetYPos;
	public RectTransform titleRect;
	public float titleTargetYPos;

	public BrushNowSlider slider;
	public Text timerText;
	public CanvasGroup congratsGroup;
	public Text[] congratsTextObjects;
	/// <summary>
	/// Seconds the show lasts, set in StartShow; ResetShow formats it into timerText, e.g. 120
	/// gives "2:00".
	/// </summary>
	public int timer;
	public Transform characterPosHelper;
	public RectTransform backgroundPosHelper;

	public GameObject backgroundPrefab;

	public AudioSource audioSourceForSong;
	public BrushTimeBackgroundAnim backgroundAnim;

	/// <summary>
	/// Starting Y positions of the three sliding rects, captured in OnStart before any tween moves
	/// them, so ResetShow can restore the layout.
	/// </summary>
	private float initialCountDownRectY;
	private float initialTitleRectY;
	private float initialTimerRectY;

	private RectTransform countDownRect;
	private float countDownRectWidth;

	private float canvasWidth;
	private float canvasHeight;
	private float countDownRectHeight;

	/// <summary>
	/// While true, Init skips reloading, OnShow resumes, and OnHideFinished keeps the scene alive
	/// so the pause screen can come back to the same show.
	/// </summary>
	private bool isPaused;

	public List<CongratsText> congratsText;

	private BrushConfig config;

	public Camera characterCam;

	/// <summary>
	/// True only while a started show is running unpaused; PauseShow and SkipButtonPressed clear
	/// it, and ShowEnded reads it to decide whether the end still needs logging.
	/// </summary>
	private bool canSkip;
	/// <summary>
	/// Set when the clock runs for a clip longer than 120 s; OnTimerTweenUpdate then rescales the
	/// running value onto 0–120 for display and cues.
	/// </summary>
	private bool fudgeTimer;

	public BrushTimeCharacter currentCharacter;
	public BrushTimeDance currentDance;
	public BrushTimeTrack currentTrack;

	private GameObject createdChar;
	private GameObject createdBG;
	private AnimationClip createdDance;
	private AudioClip createdTrack;

	private bool backgroundLoaded;
	private bool characterLoaded;
	private bool trackLoaded;
	private bool danceLoaded;

	/// <summary>
	/// True between OnShow and OnHide, so content that finishes loading while hidden does not start
	/// the sequence.
	/// </summary>
	private bool shouldShow;

	/// <summary>
	/// Last displayed second from OnTimerTweenUpdate, reported as "Time" when the end is logged.
	/// </summary>
	private int flurry_showTime;

	/// <summary>
	/// The clock tween updates many frames per rounded second; these remember the second already
	/// handled so each punch or message plays once.
	/// </summary>
	private int lastTimerTweenTime;
	private int lastCongratsTweenTime;

    [Serializable]
    public class CongratsText {
		public string text;
		[Tooltip("Display when timeleft == time")]
		public int time;

		public CongratsText(string text, int time) {
			this.text = text;
			this.time = time;
		}

		public CongratsText() {
		}
	}

	protected override void OnShow() {
		shouldShow = true;
		characterCam.enabled = true;
		if(!isPaused) {
			StartSequenceIfNeededAndReady();
		}
		else {
			ResumeShow();
		}
	}

	/// <summary>
	/// Removes the content handlers so late loads do not touch this menu; Init subscribes again on
	/// the next fresh start.
	/// </summary>
	protected override void OnHide() {
		shouldShow = false;
		ContentController.Instance.OnBackgroundFinished -= HandleOnBackgroundFinished;
		ContentController.Instance.OnCharacterFinished -= HandleOnCharacterFinished;
		ContentController.Instance.OnTrackFinished -= HandleOnTrackFinished;
		ContentController.Instance.OnDanceFinished -= HandleOnDanceFinished;
	}

	protected override void OnHideFinished() {
		if(!isPaused) {
		    ResetShow();
		}
	}

	/// <summary>
	/// Sizes and start positions are cached before any tween runs, and ResetShow relies on them.
	/// </summary>
	protected override void OnStart() {
		canvasWidth = canvasRect.sizeDelta.x;
		canvasHeight = canvasRect.sizeDelta.y;
		countDownRect = countDownImage.rectTransform;
		countDownRectWidth = countDownRect.sizeDelta.x;
		countDownRectHeight = countDownRect.sizeDelta.y;
		initialCountDownRectY = countDownRect.anchoredPosition.y;
		initialTimerRectY = timerElementsRect.anchoredPosition.y;
		initialTitleRectY = titleRect.anchoredPosition.y;

		iTween.Init(countDownImage.gameObject);
		iTween.Init(gameObject);

		TextManager.OnInitFinished += TextManager_OnInitFinished;
	}

	/// <summary>
	/// Times are remaining seconds on the 0–120 display scale. The 0 entry never shows, because
	/// OnTimerTweenUpdate skips 0 and 120.
	/// </summary>
	private void TextManager_OnInitFinished() {
        congratsText = new List<CongratsText>() {
            new CongratsText(TextManager.GetTextForID(327), 105),
            new CongratsText(TextManager.GetTextForID(328), 90),
            new CongratsText(TextManager.GetTextForID(329), 60),
            new CongratsText(TextManager.GetTextForID(330), 30),
            new CongratsText(TextManager.GetTextForID(331), 15),
            new CongratsText(TextManager.GetTextForID(332), 0)
        };
	}

    protected override void OnBeingDestroyed() {
		TextManager.OnInitFinished -= TextManager_OnInitFinished;
    }

	private void StartSequenceIfNeededAndReady() {
		// The track is not awaited here; it is first requested during the countdown, and
		// BrushTime_Routine waits for it before StartShow reads currentTrack.
		if(shouldShow && backgroundLoaded && characterLoaded && danceLoaded) {
			StartCoroutine(BrushTime_Routine());
		}
	}

	/// <summary>
	/// Does nothing while paused, so resuming keeps the current show. A null configuration loads
	/// the stored BrushConfig. The track is requested later, from the countdown.
	/// </summary>
	public void Init(BrushConfig configuration = null) {
		if(!isPaused) {
			backgroundLoaded = false;
			characterLoaded = false;
			trackLoaded = false;
			danceLoaded = false;

			ContentController.Instance.OnBackgroundFinished += HandleOnBackgroundFinished;
			ContentController.Instance.OnCharacterFinished += HandleOnCharacterFinished;
			ContentController.Instance.OnTrackFinished += HandleOnTrackFinished;
			ContentController.Instance.OnDanceFinished += HandleOnDanceFinished;

			if(configuration == null) {
				config = BrushConfig.Load();
			}
			else {
				config = configuration;
			}

			ContentController.Instance.RequestCharacter(config.CharacterID);
			ContentController.Instance.RequestBackground(config.BackgroundID);
			ContentController.Instance.RequestDance(config.DanceID);
		}
	}

	private void HandleOnCharacterFinished(BrushTimeCharacter obj) {
		currentCharacter = obj;
		createdChar = obj.Instantiate();
		createdChar.transform.SetParent(characterPosHelper.transform, true);
		// Placed 5 world units right of the helper; TweenInSceneElements slides it back onto the
		// helper when the show starts.
		createdChar.transform.position = new Vector3(characterPosHelper.transform.position.x + 5, characterPosHelper.transform.position.y, characterPosHelper.transform.position.z);

		characterLoaded = true;
		StartSequenceIfNeededAndReady();
	}

	private void HandleOnBackgroundFinished(BrushTimeBackground obj) {
		createdBG = Instantiate(backgroundPrefab);
		obj.SetupBackground(createdBG);
		createdBG.transform.SetParent(backgroundPosHelper.transform, false);
		RectTransform rect = (createdBG.transform as RectTransform);
		rect.anchoredPosition = Vector3.zero;
		// Parked at anchored (1400, 0) in the helper's local space; TweenInSceneElements slides it
		// to local zero.
		rect.anchoredPosition = new Vector3(rect.anchoredPosition.x + 1400, rect.anchoredPosition.y);
		backgroundLoaded = true;
		StartSequenceIfNeededAndReady();
	}
	private void HandleOnDanceFinished(BrushTimeDance obj) {
		currentDance = obj;
		danceLoaded = true;
		StartSequenceIfNeededAndReady();
	}

	/// <summary>
	/// When the track has isFromSpotify set and the CMS is unreachable or no username is saved,
	/// track -1 is requested instead. The handler returns without setting trackLoaded, so
	/// BrushTime_Routine keeps waiting until the replacement comes back through this same handler.
	/// </summary>
	private void HandleOnTrackFinished(BrushTimeTrack obj) {

		if(obj.isFromSpotify) {
			if(!CMSRequests.CanConnectToCMS() || string.IsNullOrEmpty(PlayerPrefs.GetString("SpotifyUsername", string.Empty))) {
				ContentController.Instance.RequestTrack(-1, true);
				return;
			}
		}
		currentTrack = obj;
		trackLoaded = true;
	}
		
	private IEnumerator BrushTime_Routine() {
		yield return StartCoroutine(InitialCountdown_Routine());
		yield return null;
		yield return StartCoroutine(TweenInTimerElements());
		yield return null;
		// Polls each frame with no time limit; the show starts only once some track has been
		// accepted.
		while(!trackLoaded) {
			yield return null;
		}
		StartShow();
	}
		
	/// <summary>
	/// Each sprite takes about 1 s: the first shows at once and holds 1 s, and the later ones wait
	/// 0.25 s, show, then hold 0.75 s. Three sprites therefore take about 3 s. The track request
	/// goes out 0.5 s in, leaving the rest of the countdown for loading.
	/// </summary>
	private IEnumerator InitialCountdown_Routine() {
		countDownRect.gameObject.SetActive(true);
		for(int i = 0; i < countDownSprites.Count; i++) {
			if(i == 0) {
				countDownImage.sprite = countDownSprites[i];
				countDownImage.SetNativeSize();
				TweenOnCountdownSprite();
				yield return new WaitForSeconds(0.5f);
				ContentController.Instance.RequestTrack(config.MusicID, true);
			}
			else {
				yield return new WaitForSeconds(0.25f);
				countDownImage.sprite = countDownSprites[i];
				countDownImage.SetNativeSize();
				TweenOnCountdownSprite();
				yield return new WaitForSeconds(0.25f);
			}
			yield return new WaitForSeconds(0.5f);
		}
	}

	private void TweenOnCountdownSprite() {
		iTween.PunchScale(countDownRect.gameObject, new Vector3(0.8f, 0.8f, 0.8f), 0.25f);
	}

	private void TweenOffCountdownSprite() {
		Hashtable tweenArgs = iTween.Hash("from", countDownRect.anchoredPosition.x, "to", (canvasWidth + countDownRectWidth) * -1, 
			"onupdate", "OnCountdownTweenUpdate", "onupdatetarget", gameObject,
			"time", 0.25f);
		iTween.ValueTo(countDownRect.gameObject, tweenArgs);
	}

	private void OnCountdownTweenUpdate(float val) {
		countDownRect.anchoredPosition = new Vector2(countDownRect.anchoredPosition.x, val);
	}

	/// <summary>
	/// Timer and title slide together over 0.25 s. After 0.15 s the countdown rises to canvasHeight
	/// over 0.3 s, so it is still moving when this returns at 0.4 s.
	/// </summary>
	private IEnumerator TweenInTimerElements() {
		Hashtable tweenArgs = iTween.Hash("from", timerElementsRect.anchoredPosition.y, "to", timerElementsTargetYPos, 
			"onupdate", "OnTimerElementsTweenUpdate", "onupdatetarget", gameObject,
			"time", 0.25f);
		iTween.ValueTo(gameObject, tweenArgs);

		Hashtable titleTweenArgs = iTween.Hash("from", titleRect.anchoredPosition.y, "to", titleTargetYPos, 
			"onupdate", "OnTitleTweenUpdate", "onupdatetarget", gameObject,
			"time", 0.25f);
		iTween.ValueTo(gameObject, titleTweenArgs);

		yield return new WaitForSeconds(0.15f);

		Hashtable countdownTweenArgs = iTween.Hash("from", countDownRect.anchoredPosition.y, "to", canvasHeight, 
			"onupdate", "OnCountdownTweenUpdate", "onupdatetarget", gameObject,
			"time", 0.3f);
		iTween.ValueTo(gameObject, countdownTweenArgs);

		yield return new WaitForSeconds(0.25f);
	}

	private void OnTimerElementsTweenUpdate(float newVal) {
		timerElementsRect.anchoredPosition = new Vector2(timerElementsRect.anchoredPosition.x, newVal);
	}

	private void OnTitleTweenUpdate(float newVal) {
		titleRect.anchoredPosition = new Vector2(titleRect.anchoredPosition.x, newVal);
	}

	private void StartShow() {
		// A track with id -1 keeps its own length only when longer than 120 s; every other track
		// runs 120 s.
		if(currentTrack.id == -1 && currentTrack.clip.length > 120) {
			timer = (int)currentTrack.clip.length;
			fudgeTimer = true;
		}
		else {
			timer = 120;
			fudgeTimer = false;
		}

		// The slider (1→0) and the clock (timer→0) are both linear over the same span, so they
		// stay in step. The clock's completion calls OnTimerTweenFinished, which ends the show.
		Hashtable sliderTweenArgs = iTween.Hash("from", 1f, "to", 0f, 
			"onupdate", "OnSliderTweenUpdate", "onupdatetarget", gameObject,
			"time", timer, "easetype", iTween.EaseType.linear);
		iTween.ValueTo(gameObject, sliderTweenArgs);

		Hashtable timerTweenArgs = iTween.Hash("from", timer, "to", 0, 
			"onupdate", "OnTimerTweenUpdate", "onupdatetarget", gameObject,
			"time", timer, "easetype", iTween.EaseType.linear,
			"oncomplete", "OnTimerTweenFinished");
		iTween.ValueTo(gameObject, timerTweenArgs);

		countDownRect.gameObject.SetActive(false);

		StartCoroutine(TweenInSceneElements());
		currentCharacter.PlayDance(currentDance, createdChar);
		currentTrack.PlaySongForTwoMinutes(audioSourceForSong);
		// Skip is enabled only after the tweens, dance and song have all started.
		canSkip = true;

		Flurry_LogShowStart();
	}

	/// <summary>
	/// After the 0.5 s slides have landed, the parallax animation is enabled, following the
	/// character.
	/// </summary>
	private IEnumerator TweenInSceneElements() {
		Hashtable characterArgs = iTween.Hash("position", characterPosHelper.transform.position, "time", 0.5f, 
											"easetype", iTween.EaseType.easeOutQuad, "islocal", false);
		iTween.MoveTo(createdChar, characterArgs);

		Hashtable bgArgs = iTween.Hash("position", Vector3.zero, "islocal", true, "time", 0.5f, "easetype", iTween.EaseType.easeOutQuad);
		iTween.MoveTo(createdBG, bgArgs);

		yield return new WaitForSeconds(0.5f);
		backgroundAnim.EnableAnim(createdChar);
	}

	private void PauseShow() {
		canSkip = false;
		backgroundAnim.DisableAnim();
		isPaused = true;
		// isPaused is set before the pause screen is requested, so if this menu is hidden,
		// OnHideFinished keeps the scene.
		iTween.Pause(gameObject);
		currentCharacter.PauseDance(currentDance, createdChar);
		currentTrack.PausePlayback(audioSourceForSong);

		MenuController.Instance.ShowBrushNowPauseScreen();
	}

	private void ResumeShow() {
		canSkip = true;
		backgroundAnim.EnableAnim(createdChar);
		isPaused = false;
		currentCharacter.ResumeDance(currentDance, createdChar);
		currentTrack.ResumePlayback(audioSourceForSong);

		// Tweens resume last, after the dance and playback have restarted.
		iTween.Resume(gameObject);
	}

	private void ShowEnded() {
		backgroundAnim.DisableAnim();
		currentTrack.FadeOutTrack(audioSourceForSong);
		// A skipped show (canSkip cleared) was logged when skip was pressed.
		if(canSkip) {
			Flurry_LogShowEnd();
		}
		MenuController.Instance.ShowBrushEndScreen();
	}

	/// <summary>
	/// Playback is stopped only on request and only when a track exists. The layout is restored
	/// from the values cached in OnStart, the slider is filled, the created objects are destroyed,
	/// and isPaused is cleared so the next Init loads fresh content.
	/// </summary>
	public void ResetShow(bool includeStop = false) {
		if(includeStop && currentTrack != null) {
			currentTrack.StopPlayback(audioSourceForSong);
		}
		backgroundAnim.DisableAnim();

		isPaused = false;

		iTween.Stop(gameObject);
		countDownRect.anchoredPosition = new Vector2(countDownRect.anchoredPosition.x, initialCountDownRectY);
		titleRect.anchoredPosition = new Vector2(titleRect.anchoredPosition.x, initialTitleRectY);
		timerElementsRect.anchoredPosition = new Vector2(timerElementsRect.anchoredPosition.x, initialTimerRectY);
		slider.val = 1;
		timerText.text = string.Format("{0}:{1:00}", timer / 60, timer % 60);
		Destroy(createdChar);
		currentCharacter = null;

		Destroy(createdBG);
	}

	private void OnSliderTweenUpdate(float newVal) {
		slider.val = newVal;
	}

	/// <summary>
	/// Only the audio follows the app pause, and only while shown with a track received.
	/// </summary>
	void OnApplicationPause(bool pauseStatus) {
		if(isShown && currentTrack != null) {
			if(pauseStatus) {
				currentTrack.PausePlayback(audioSourceForSong);
			}
			else {
				currentTrack.ResumePlayback(audioSourceForSong);
			}
		}
	}

	/// <summary>
	/// With fudgeTimer and a 180 s clip, a value of 90 maps to 90/180 × 120 = 60, which shows
	/// "1:00" and the 60-second message. Every nonzero multiple of 10 below 120 punches the timer
	/// once. During a skip the run-out is scaled too: 5 maps to 3.33, which rounds to 3.
	/// </summary>
	private void OnTimerTweenUpdate(float newVal) {
		int intVal = Mathf.RoundToInt(newVal);
		if(fudgeTimer) {
			float newTime = MapFloat(newVal, 0, currentTrack.clip.length, 0, 120);
			intVal = Mathf.RoundToInt(newTime);
		}
		if(intVal != 120 && intVal != 0) {
			if(intVal % 10 == 0) {
				if(lastTimerTweenTime != intVal) {
					PlayTimerScaleTween();
					lastTimerTweenTime = intVal;
				}
			}
			if(lastCongratsTweenTime != intVal && congratsText.Any(e => e.time == intVal)) {
				PlayCongratulateTween(congratsText.First(e => e.time == intVal));
				lastCongratsTweenTime = intVal;
			}
		}

		flurry_showTime = intVal;
		timerText.text = string.Format("{0}:{1:00}", intVal / 60, intVal % 60);
	}

	/// <summary>
	/// Linear remap of value from the range [from1, to1] to [from2, to2]; for example, 90 in 0–180
	/// gives 60 in 0–120.
	/// </summary>
	private float MapFloat(float value, float from1, float to1, float from2, float to2) {
		return (((value - from1) / (to1 - from1)) * (to2 - from2)) + from2;
	}

	private void PlayTimerScaleTween() {
		Hashtable tweenArgs = iTween.Hash("amount", new Vector3(0.6f, 0.6f, 0.6f), "time", 0.5f);
		iTween.PunchScale(timerText.gameObject, tweenArgs);
	}

	/// <summary>
	/// Splits at the first space: "Great job today" becomes "Great" and "job today". With no space,
	/// or a space at index 0, the whole text goes on the first line. Needs at least two text
	/// objects.
	/// </summary>
	private void PlayCongratulateTween(CongratsText congratsText) {
		int firstSpaceInd = congratsText.text.IndexOf(' ');
		string first;
		string second;
		if(firstSpaceInd > 0) {
			first = congratsText.text.Substring(0, firstSpaceInd);
			second = congratsText.text.Substring(firstSpaceInd + 1);
		}
		else {
			first = congratsText.text;
			second = string.Empty;
		}

		congratsTextObjects[0].text = first;
		congratsTextObjects[1].text = second;

		congratsGroup.alpha = 1;

		Hashtable tweenArgs = iTween.Hash("amount", new Vector3(0.6f, 0.6f, 0.6f), "time", 0.5f, 
			"oncompletetarget", gameObject, "oncomplete", "CongratsTweenFinished");
		iTween.PunchScale(congratsGroup.gameObject, tweenArgs);
	}

	/// <summary>
	/// Second punch after a 2.5 s hold, then TweenOutCongratsFinished hides the group, so a message
	/// is visible for about 3.5 s.
	/// </summary>
	private void CongratsTweenFinished() {
		Hashtable tweenArgs = iTween.Hash("amount", new Vector3(0.75f, 0.75f, 0.75f), "time", 0.5f,
			"delay", 2.5f, "oncompletetarget", gameObject, "oncomplete", "TweenOutCongratsFinished");
		iTween.PunchScale(congratsGroup.gameObject, tweenArgs);
	}

	private void TweenOutCongratsFinished() {
		congratsGroup.alpha = 0;
	}

	void OnTimerTweenFinished() {
		ShowEnded();
	}

	/// <summary>
	/// Stopping all tweens on this GameObject cancels the running slider and clock. Both then run
	/// down over 5 s, from the slider's current value and from 5 seconds, so the clock jumps to
	/// 0:05.
	/// </summary>
	public void SkipButtonPressed() {
		if(canSkip) {
			iTween.Stop(gameObject);

			Hashtable sliderTweenArgs = iTween.Hash("from", slider.val, "to", 0f, 
				"onupdate", "OnSliderTweenUpdate", "onupdatetarget", gameObject,
				"time", 5f, "easetype", iTween.EaseType.linear);
			iTween.ValueTo(gameObject, sliderTweenArgs);

			Hashtable timerTweenArgs = iTween.Hash("from", 5f, "to", 0, 
				"onupdate", "OnTimerTweenUpdate", "onupdatetarget", gameObject,
				"time", 5f, "easetype", iTween.EaseType.linear,
				"oncomplete", "OnTimerTweenFinished");
			iTween.ValueTo(gameObject, timerTweenArgs);

			// Cleared so a second press cannot restart the run-out; the end is logged here, with the
			// time shown at the press, and not again by ShowEnded.
			canSkip = false;
			Flurry_LogShowEnd();
		}
	}

	public void PauseButtonPressed() {
		if(isPaused) {
			ResumeShow();
		}
		else {
			PauseShow();
		}
	}

	/// <summary>
	/// Names are looked up from the IDs in the active config.
	/// </summary>
	private void Flurry_LogShowStart() {
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("Character", ContentDownloadController.Instance.GetNameForID(config.CharacterID));
		parameters.Add("Background", ContentDownloadController.Instance.GetNameForID(config.BackgroundID));
		parameters.Add("Song", ContentDownloadController.Instance.GetNameForID(config.MusicID));
		parameters.Add("Dance", ContentDownloadController.Instance.GetNameForID(config.DanceID));
		FlurryAgent.Instance.logEvent("Started Brushing", parameters);
	}

	private void Flurry_LogShowEnd() {
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("Time", flurry_showTime.ToString());
		FlurryAgent.Instance.logEvent("Finished Brushing", parameters);
	}
}
