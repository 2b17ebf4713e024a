using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Stands in the customise carousel for an item that can't be shown: a locked item (the lock, and
/// for the next unlock how many brushes are still needed) or an unlocked one that isn't
/// downloaded yet (a download button).
/// </summary>
public class LockedItem : MonoBehaviour
{
	public GameObject lockIcon;
	public Text brushesNeededText;
	public Button downloadButton;

	/// <summary>
	/// A negative brushesNeeded hides the count.
	/// </summary>
	public void SetupForLockedItem(int id, int brushesNeeded)
	{
		lockIcon.SetActive(true);
		downloadButton.gameObject.SetActive(false);
		downloadButton.onClick.RemoveAllListeners();

		bool showCount = brushesNeeded >= 0;
		brushesNeededText.gameObject.SetActive(showCount);
		if (showCount)
		{
			// "3 brushes to go", "1 brush to go".
			string brushes = brushesNeeded == 1
				? TextManager.GetTextForID(TextID.end_menu_brush)
				: TextManager.CheckForBrushesPluralSpecialRules(brushesNeeded);
			string toGo = brushesNeeded == 1
				? TextManager.GetTextForID(TextID.end_menu_brushes_left)
				: TextManager.GetBrushLeftPluralIfAvailable(brushesNeeded);
			brushesNeededText.text = TextManager.GetPrefixIfAvailable() + brushesNeeded + " " + brushes + " " + toGo;
		}
	}

	/// <summary>
	/// The download button calls onDownload with this item's id.
	/// </summary>
	public void SetupForUnlockedItem(int id, Action<int> onDownload)
	{
		lockIcon.SetActive(false);
		brushesNeededText.gameObject.SetActive(false);
		downloadButton.gameObject.SetActive(true);
		downloadButton.onClick.RemoveAllListeners();
		downloadButton.onClick.AddListener(() => onDownload(id));
	}
}
