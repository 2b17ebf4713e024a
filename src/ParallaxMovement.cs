/*
 * Moves this object horizontally against the target's horizontal motion, scaled by
 * parallaxDistance. Start runs as a coroutine: it waits a frame, then waits until a target is set,
 * records the target's position and enables LateUpdate. For example, if the target moves 10 units
 * right with a distance of 0.5, this object moves 5 units left.
 */
using System.Collections;
using UnityEngine;

public class ParallaxMovement : MonoBehaviour
{
    public Transform target;
    public float parallaxDistance;

    private RectTransform rectTarget;
    private bool isRect = false;
    private bool init;
    private Vector3 oldPos;

    private IEnumerator Start()
    {
        yield return null;
        while (target == null)
            yield return null;
        oldPos = target.transform.position;
        init = true;
        if (target is RectTransform)
        {
            this.isRect = true;
            this.rectTarget = target as RectTransform;
        }
    }

    void LateUpdate()
    {
        if (init)
        {
            if (isRect)
            {
                if (this.rectTarget.position.x != this.oldPos.x)
                {
                    Vector3 offset = rectTarget.position - oldPos;
                    Vector3 newPos = transform.position;
                    newPos.x -= (offset.x*parallaxDistance);
                    transform.position = newPos;
                    // The stored position is refreshed only when x changes, so movement in y or z
                    // alone does not update it.
                    oldPos = rectTarget.position;
                }
            }
            else
            {
                if (target.position.x != oldPos.x)
                {
                    Vector3 offset = target.position - oldPos;
                    Vector3 newPos = transform.position;
                    newPos.x -= (offset.x*parallaxDistance);
                    transform.position = newPos;
                    oldPos = target.position;
                }
            }
        }
    }
}
