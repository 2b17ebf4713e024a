using UnityEngine.EventSystems;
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

	// As with the menu's centre tap, no other tab is picked while a locked or missing item is shown.
	public override void OnPointerClick(PointerEventData eventData)
	{
		if (customiseMenu == null || !customiseMenu.IsViewingLockedAsset())
		{
			base.OnPointerClick(eventData);
		}
	}

	private void HandleValueChanged(bool isOn)
	{
		if (isOn && customiseMenu != null)
		{
			customiseMenu.SubMenuToggleChanged();
		}
	}
}
