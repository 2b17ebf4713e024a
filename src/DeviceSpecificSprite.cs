using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class DeviceSpecificSprite : MonoBehaviour
{
	public Sprite iOSSprite;
	public Sprite androidSprite;

	// Use this for initialization

	void Start ()
	{
		// Assigns the Android sprite once, then removes this component; the Image keeps the
		// sprite.
		Image i = GetComponent<Image>();
		i.sprite = androidSprite;
		Destroy(this);
	}
}
