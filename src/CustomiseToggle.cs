using UnityEngine.UI;

/// <summary>
/// One of the customise menu's tabs (character, background, song, dance, brush). Switching it on,
/// by a tap or from code, tells the menu once.
/// </summary>
public class CustomiseToggle : Toggle
{
	public int groupIndex;
	public CustomiseMenu customiseMenu;

	void Awake()
	{
		onValueChanged.AddListener(HandleValueChanged);
	}

	private void HandleValueChanged(bool isOn)
	{
		if (isOn && customiseMenu != null)
		{
			customiseMenu.SubMenuToggleChanged();
		}
	}
}
