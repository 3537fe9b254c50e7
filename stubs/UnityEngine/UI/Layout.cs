// Stand-in for the Unity engine's UI layout components: plain holders of their settings, no layout is done.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
}

namespace UnityEngine.UI
{
    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding = new RectOffset();
        public TextAnchor childAlignment = TextAnchor.UpperLeft;
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
        public Vector2 cellSize = new Vector2(100, 100);
        public Vector2 spacing = Vector2.zero;
        public Constraint constraint = Constraint.Flexible;
    }

    public class LayoutElement : UIBehaviour
    {
        public float minWidth = -1;
        public float minHeight = -1;
    }

    /// <summary>
    /// Empty in this stub, unlike Unity's ScrollRect, which has content, viewport and scroll
    /// settings and scrolls its content.
    /// </summary>
    public class ScrollRect : UIBehaviour { }
}
