// Stand-in for Unity's engine: UnityEngine.UI layout components (GridLayoutGroup, LayoutElement); they keep values, no layout runs.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class LayoutGroup : UIBehaviour
    {
    }

    public class GridLayoutGroup : LayoutGroup
    {
        [SerializeField] protected Vector2 m_CellSize = new Vector2(100f, 100f);

        public Vector2 cellSize
        {
            get { return m_CellSize; }
            set { m_CellSize = value; }
        }
    }

    /// <summary>Size hints for a layout (-1 = unset).</summary>
    public class LayoutElement : UIBehaviour
    {
        public float minWidth { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
    }
}
