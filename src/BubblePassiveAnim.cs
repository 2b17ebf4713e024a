using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Idle wobble: scale oscillates on one axis, the bubble child rotates, and the position drifts
/// along the same axis.
/// </summary>
public class BubblePassiveAnim : MonoBehaviour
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
	RectTransform rect;
    bool squishHorizontal;

    // Use this for initialization
	void Start ()
	{
        if(this.bubble == null)
        {
            this.bubble = base.GetComponentInChildren<Image>().rectTransform;
        }
        mTime = startOffset;
        // An even startOffset squishes and drifts horizontally; an odd one does so vertically. A
        // float such as 2.5 leaves remainder 0.5, so it counts as vertical.
        squishHorizontal = startOffset%2 == 0;
		rect = this.transform as RectTransform;
		initAnchoredPosition = rect.anchoredPosition;
		initScale = this.transform.localScale;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(!this.isActiveAndEnabled)
        {
            return;
        }
		mTime += Time.deltaTime;
		// Oscillates around the initial scale of the squished axis. Initial scale 1 with amplitude
		// 0.1 ranges from 0.9 to 1.1.
		float scl = (squishHorizontal ? initScale.x : initScale.y) + (scaleAmplitude * Mathf.Sin(scaleSpeed*mTime));
        if (squishHorizontal)
        {
            this.transform.localScale = new Vector3(scl,initScale.y,initScale.z);

        }
        else
        {
            this.transform.localScale = new Vector3(initScale.x, scl, initScale.z);
        }
        
		bubble.localRotation = Quaternion.Euler(new Vector3(0, 0, Mathf.Sin(mTime)*rotationSpeed));
		angle = (mTime*movemenSpeed);
		// The offset is added to initAnchoredPosition, so the bubble swings within movementRadius
		// of its layout position.
		float xF = initAnchoredPosition.x + (Mathf.Sin(angle)*movementRadius);
		float yF = initAnchoredPosition.y + (Mathf.Cos(angle)*movementRadius);
        if (squishHorizontal)
        {
            rect.anchoredPosition = new Vector2(xF, rect.anchoredPosition.y);
        }
        else
        {
            rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, yF);
        }
	}
}
