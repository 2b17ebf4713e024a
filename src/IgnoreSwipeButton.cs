/*
 * A Button that ignores a click when the pointer moved sideways by more than 15% of the screen
 * width between press and release, for example 200 pixels on a 1080-pixel-wide screen, which is
 * 0.185. It also accepts only left-button clicks. The positions come from Input.mousePosition
 * rather than from the event data.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class IgnoreSwipeButton : Button
{
	private float distanceMoved;
    private Vector2 startPos;
    private Vector2 endPos;
	
	public override void OnPointerClick (PointerEventData eventData)
	{
	    Vector2 startEndDif = this.startPos - this.endPos;
	    float perc = (startEndDif.x / Screen.width);

		if(Mathf.Abs(perc) > 0.15f)
        {
            return;
        }
	    if (eventData.button != PointerEventData.InputButton.Left)
	        return;
		
		base.OnPointerClick (eventData);
	}

	public override void OnPointerDown (PointerEventData eventData)
	{
        this.startPos = Input.mousePosition;

		base.OnPointerDown (eventData);
	}
	
	public override void OnPointerUp (PointerEventData eventData)
	{
        this.endPos = Input.mousePosition;

		base.OnPointerUp (eventData);
	}
	
}
