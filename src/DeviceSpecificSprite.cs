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
		// Assigns the iOS sprite on iOS and the Android sprite elsewhere, once, then removes this
		// component; the Image keeps the sprite.
		Image i = GetComponent<Image>();
#if UNITY_IOS
		i.sprite = iOSSprite;
#else
		i.sprite = androidSprite;
#endif
		Destroy(this);
	}
}
