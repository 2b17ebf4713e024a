/*
 * Sizes a progress bar from the single value val (0 to 1) and keeps a label riding at the bar's
 * end. Start caches the fill rect and computes, once, the lowest anchor the label may take. Each
 * frame, Update marks both rects' anchors as driven by this component, sizes the fill, then pins
 * the label's horizontal anchors to the larger of val and that lowest anchor.
 */
using UnityEngine;
using UnityEngine.UI;

public class BrushNowSlider : MonoBehaviour
{

	DrivenRectTransformTracker tracker;

    [SerializeField]
    private Image fillImage;

    private RectTransform fillTransform;

    [SerializeField]
    private RectTransform timerText;
    [Range(-10f,10f)]
    public float timerTextLimitFudge = 0;
    /// <summary>
    /// Set only from Start, so later size changes of the label or fill are not reflected.
    /// </summary>
    private float timerTextLimit;

    [Range(0,1)]
    public float val = 0;

	// Use this for initialization
	void Start ()
	{
	    this.tracker = new DrivenRectTransformTracker();
        this.fillTransform = this.fillImage.rectTransform;
        this.CalculateTimerOffset();
	}

	void CalculateTimerOffset()
	{
        float textWidth = this.timerText.rect.size.x + this.timerTextLimitFudge;
        // Limit as a fraction of the fill width, wherever the fill sits. With text width 50 and
        // fill width 500, the text anchor never drops below 0.1.
        float perc = textWidth / this.fillTransform.rect.size.x;
        this.timerTextLimit = perc;
	}
	
	// Update is called once per frame
	void Update ()
	{
        this.tracker.Clear();
        this.tracker.Add(this, this.fillTransform, DrivenTransformProperties.AnchorMinY | DrivenTransformProperties.AnchorMinX | DrivenTransformProperties.AnchorMaxY | DrivenTransformProperties.AnchorMaxX);

        Vector2 anchorMax = Vector2.one;
        // A Filled image shows progress through fillAmount and keeps full anchors; any other image
        // is narrowed instead, so val 0.25 gives a quarter-width rect.
        if (this.fillImage != null && this.fillImage.type == Image.Type.Filled)
        {
            this.fillImage.fillAmount = this.val;
        }
        else
        {
            anchorMax[0] = this.val;
        }
        this.fillTransform.anchorMax = anchorMax;

        this.tracker.Add(this, this.timerText, DrivenTransformProperties.AnchorMinY | DrivenTransformProperties.AnchorMinX | DrivenTransformProperties.AnchorMaxY | DrivenTransformProperties.AnchorMaxX);
        Vector2 timerAnchorMin = Vector2.zero;
        Vector2 timerAnchorMax = Vector2.one;

        // With a limit of 0.1, val 0.05 leaves the label at 0.1 while val 0.6 moves it to 0.6, the
        // bar's end.
        float limit = Mathf.Max(this.timerTextLimit, this.val);
	    timerAnchorMin[0] = limit;
	    timerAnchorMax[0] = limit;

        this.timerText.anchorMin = timerAnchorMin;
        this.timerText.anchorMax = timerAnchorMax;

        
    }
}
