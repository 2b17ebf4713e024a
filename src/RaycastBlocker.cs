/*
 * A raycast filter that lets pointer hits land on this UI object only when its graphic is fully
 * opaque; any alpha below 1 lets hits pass through. If no graphic is assigned, Awake uses this
 * object's own Graphic.
 */
using UnityEngine;
using UnityEngine.UI;

public class RaycastBlocker : MonoBehaviour, ICanvasRaycastFilter 
{
    public Graphic graphic;
    
    void Awake()
    {
        if(graphic == null)
        {
            graphic = GetComponent<Graphic>();
        }
    }

    public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
    {
        if (graphic.color.a < 1)
        {
            return false;
        }

        return true;
    }
}
