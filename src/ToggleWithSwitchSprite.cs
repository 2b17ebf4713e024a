using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A settings switch: its image shows the on or the off sprite.
/// </summary>
public class ToggleWithSwitchSprite : Toggle
{
	public Image switchImage;
	public Sprite onSprite;
	public Sprite offSprite;

	void Awake()
	{
		onValueChanged.AddListener(UpdateSprite);
		UpdateSprite(isOn);
	}

	private void UpdateSprite(bool on)
	{
		if (switchImage != null)
		{
			switchImage.sprite = on ? onSprite : offSprite;
		}
	}
}
