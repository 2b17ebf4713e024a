using UnityEngine;

public class CanvasGroupBlocker : MonoBehaviour
{

    CanvasGroup group;

	// Use this for initialization
	void Start ()
	{
        group = GetComponent< CanvasGroup >();
	}
	
	// Update is called once per frame
	void Update ()
	{
	
        // Any alpha below 1, including mid-fade, lets clicks pass through; only a fully opaque
        // group blocks.
        if(group.alpha < 1)
        {
            group.blocksRaycasts = false;
        }
        else
        {
            group.blocksRaycasts = true;
        }

	}
}
