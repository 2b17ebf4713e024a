/*
 * Slides one bubble rect in and out using iTween value tweens. Awake records the bubble's layout
 * position and parks it at startPos. Animate slides it from there back to its layout position, and
 * AnimateUpThenHide flies it from wherever it is up to y 3000, then parks it again through Hide.
 * Each entry point stops this object's running tweens first, so only one tween moves the rect at a
 * time.
 */
using UnityEngine;
using System.Collections;

public class BubbleMovement : MonoBehaviour 
{
	public float scaleSpeed = 1f;
	public float scaleAmplitude = 1f;
	public float movementRadius = 10f;
	public float movemenSpeed = 1f;
	public float rotationSpeed = 1f;
    public RectTransform bubble;
    public float startOffset;

	Vector2 initAnchoredPosition = Vector2.zero;
	Vector3 initScale = Vector3.one;
	float angle;
	float mTime;
	/// <summary>
	/// The parking spot used by Hide and the starting point of Animate.
	/// </summary>
	Vector2 startPos = new Vector2(0, -400);
	RectTransform rect;
    bool squishHorizontal;
	private bool _initialized;

	void Awake()
	{
	    this._initialized = false;
		rect = this.transform as RectTransform;
		initAnchoredPosition = rect.anchoredPosition;
		initScale = this.transform.localScale;
		Hide();
	}

	public void Hide()
	{
		iTween.Stop(this.gameObject);
		rect.anchoredPosition = startPos;
	}
	
	public void AnimateUpThenHide()
	{
		// A slide-in still delayed or running is stopped so only this tween moves the bubble.
		iTween.Stop(this.gameObject);
		// The delay is startOffset hundredths of a second, so an offset of 3 waits 0.03 seconds.
		Hashtable config = iTween.Hash(
			"from", rect.anchoredPosition, "to", new Vector2(0, 3000), "speed", 800f, "islocal", true, "easetype", iTween.EaseType.easeOutExpo, "oncomplete", "BubbleUpAnimFinished",
			"oncompletetarget", this.gameObject, "onupdate", "OnBubbleUpTweenUpdate", "onupdatetarget", this.gameObject, "delay", this.startOffset * 0.01f);
		iTween.ValueTo(this.gameObject, config);
	}

	public void Animate()
	{
		mTime = startOffset;
	    this._initialized = false;
        squishHorizontal = startOffset%2 == 0;
		rect.anchoredPosition = startPos;
		iTween.Stop(this.gameObject);
		// The delay is startOffset tenths of a second, so offsets 0, 1 and 2 start 0.1 seconds
		// apart, staggering the bubbles.
		Hashtable config = iTween.Hash(
			"from", startPos, "to", initAnchoredPosition, "speed", 800f, "islocal", true, "easetype", iTween.EaseType.easeOutExpo, "oncomplete", "BubbleTweenFinished",
			"oncompletetarget", this.gameObject, "onupdate", "OnBubbleTweenUpdate", "onupdatetarget", this.gameObject, "delay", this.startOffset * 0.1f);
		iTween.ValueTo(this.gameObject, config);
	}

	void BubbleUpAnimFinished()
	{
		Hide();
	}

	void OnBubbleUpTweenUpdate(Vector2 pos)
	{
		rect.anchoredPosition = new Vector2(pos.x, pos.y);
	}

	/// <summary>
	/// A bubble disabled mid-tween stays where it stopped until Hide or Animate runs again.
	/// </summary>
	void OnDisable()
	{
		this._initialized = false;
		iTween.Stop(this.gameObject);
	}
	void BubbleTweenFinished()
	{
		this._initialized = true;
	}

	void OnBubbleTweenUpdate(Vector2 pos)
	{
		rect.anchoredPosition = new Vector2(pos.x, pos.y);
	}
}
