using System;
using UnityEngine;

/// <summary>
/// Spots a horizontal swipe across the screen (touches arrive as the mouse): a release more than
/// 15% of the screen width away from the press, and more sideways than up or down.
/// </summary>
public class SwipeGesture : MonoBehaviour
{
	private const float MIN_SWIPE_FRACTION = 0.15f;

	public static event Action OnSwipedLeft;
	public static event Action OnSwipedRight;

	private Vector3 pressPosition;
	private bool pressed;

	void Update()
	{
		if (Input.GetMouseButtonDown(0))
		{
			pressPosition = Input.mousePosition;
			pressed = true;
		}

		if (pressed && Input.GetMouseButtonUp(0))
		{
			pressed = false;
			Vector3 delta = Input.mousePosition - pressPosition;
			if (Mathf.Abs(delta.x) > Screen.width * MIN_SWIPE_FRACTION && Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
			{
				Action swiped = delta.x < 0 ? OnSwipedLeft : OnSwipedRight;
				if (swiped != null)
				{
					swiped();
				}
			}
		}
	}
}
