using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A scrolling list of rows, one per item, each showing the item's strings. A tapped row raises
/// OnListItemClicked, the back button OnBack, and scrolling to the bottom ScrollingReachedEnd.
/// </summary>
public class ListView : MonoBehaviour
{
	// A row: a Button with a Text child.
	[SerializeField]
	private GameObject rowPrefab;
	// Where the rows go (the scroll view's content).
	[SerializeField]
	private Transform content;

	public event Action<ListViewItemData> OnListItemClicked;
	public event Action OnBack;
	public event Action ScrollingReachedEnd;

	private List<GameObject> rows = new List<GameObject>();

	/// <summary>
	/// Replaces the rows with these items; null leaves the list empty.
	/// </summary>
	public void NewPage(List<ListViewItemData> items)
	{
		foreach (GameObject row in rows)
		{
			row.SetActive(false);
			Destroy(row);
		}
		rows.Clear();
		AddToCurrentPage(items);
	}

	public void AddToCurrentPage(List<ListViewItemData> items)
	{
		if (items == null)
		{
			return;
		}
		foreach (ListViewItemData item in items)
		{
			rows.Add(CreateRow(item));
		}
	}

	private GameObject CreateRow(ListViewItemData item)
	{
		GameObject row = Instantiate(rowPrefab, content);
		row.name = item.strings != null && item.strings.Length > 0 ? item.strings[0] : "Row";
		row.SetActive(true);

		Text text = row.GetComponentInChildren<Text>();
		if (text != null)
		{
			text.text = item.strings != null ? string.Join(" - ", item.strings) : string.Empty;
		}

		Button button = row.GetComponent<Button>();
		if (button != null)
		{
			button.onClick.AddListener(() =>
			{
				if (OnListItemClicked != null)
				{
					OnListItemClicked(item);
				}
			});
		}
		return row;
	}

	public void BackPressed()
	{
		if (OnBack != null)
		{
			OnBack();
		}
	}

	/// <summary>
	/// For the scroll view's value change: y 0 is the bottom of the list.
	/// </summary>
	public void OnScrollValueChanged(Vector2 normalizedPosition)
	{
		if (normalizedPosition.y <= 0f && ScrollingReachedEnd != null)
		{
			ScrollingReachedEnd();
		}
	}
}
