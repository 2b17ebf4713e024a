/*
 * Runs in edit mode and play mode. In Start it sets the grid cell width once to the canvas's
 * sizeDelta width and keeps the cell height.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class GridWidthSetter : MonoBehaviour 
{
    [SerializeField]
    private GridLayoutGroup grid;
    [SerializeField]
    private RectTransform canvas;

	// Use this for initialization
	public void Start () 
    {
        grid.cellSize = new Vector2(canvas.sizeDelta.x, grid.cellSize.y);
	}
}
