using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Resize toggler elements, based on its width and height
/// </summary>
[RequireComponent(typeof(LayoutElement))]
public class ResizeToggleSeperator : MonoBehaviour
{
    private const float defaultWidth = 53f;
    private const float defaultHeight = 78f;

    public RectTransform parentUIElement;
    LayoutElement mLayoutElement;
    void Start () {

        mLayoutElement = GetComponent<LayoutElement> ();
        // Sizes are set once here, so later parent resizes are ignored. A parent of 444.67 width
        // gives 0.5, lerped to 0.75, so the height is 58.5.
        float aspectModifier = parentUIElement.rect.width/889.3333f;
        aspectModifier = Mathf.Lerp(aspectModifier, 1f, 0.5f); //50% lerp
        mLayoutElement.preferredHeight = defaultHeight * aspectModifier;
        mLayoutElement.minWidth = defaultWidth * aspectModifier;
    }
	
	// Update is called once per frame
	void Update () {
	
	}
}
