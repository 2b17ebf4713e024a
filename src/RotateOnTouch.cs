/*
 * Spins the object about its Y axis from the first touch's horizontal drag, then lets the spin
 * ease toward zero after release.
 */
using UnityEngine;

/// <summary>
/// Rotate based on touch speed,
/// for a virtually "realistic" rotation effect
/// </summary>
public class RotateOnTouch : MonoBehaviour
{
    private Vector3 theSpeed;
    private Vector3 avgSpeed;
    private float rotationSpeed = 3.5f;
    private float lerpSpeed = 1f;
    private bool touching;
    private Vector2 touchPos;

    void Update()
    {
        touching = true;
        if (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Moved)
            touchPos = Input.GetTouch(0).deltaPosition / 10;
        else
            touching = false;

        if (touching)
            theSpeed = new Vector3(-touchPos.x, 0, 0);
        else
            theSpeed = Vector3.Lerp(theSpeed, Vector3.zero, Time.deltaTime * 20);

        transform.rotation *= Quaternion.Euler(0, theSpeed.x * rotationSpeed, 0);
    }
}
