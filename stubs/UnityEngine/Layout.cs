// Stand-in for the Unity engine: UnityEngine.UI auto layout (HorizontalLayoutGroup, VerticalLayoutGroup,
// GridLayoutGroup, ContentSizeFitter), reduced to what the views use: children aligned to the upper left, keeping their
// own sizes (grid cells take cellSize); laid out in LateUpdate, so before the end of the frame as in Unity.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class LayoutGroup : UIBehaviour
    {
        protected RectTransform rectTransform => transform as RectTransform;

        // The active RectTransform children, as Unity's rectChildren.
        protected List<RectTransform> rectChildren
        {
            get
            {
                var list = new List<RectTransform>();
                for (int i = 0; i < transform.childCount; i++)
                    if (transform.GetChild(i) is RectTransform c && c.gameObject.activeSelf) list.Add(c);
                return list;
            }
        }

        internal abstract Vector2 PreferredSize { get; }
        protected abstract void Arrange();

        void LateUpdate() => Arrange();

        // A driven child is anchored to the upper left corner, x and y being its offsets from there.
        protected static void Place(RectTransform child, float x, float y, Vector2 size)
        {
            child.anchorMin = child.anchorMax = new Vector2(0, 1);
            child.sizeDelta = size;
            child.anchoredPosition = new Vector2(x + size.x * child.pivot.x, -y - size.y * (1 - child.pivot.y));
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;

        int Axis => this is VerticalLayoutGroup ? 1 : 0;

        internal override Vector2 PreferredSize
        {
            get
            {
                Vector2 size = Vector2.zero;
                var children = rectChildren;
                foreach (var c in children)
                {
                    // Children count with their current rect sizes, not with the min, preferred
                    // and flexible sizes that Unity's layout groups read from them.
                    Vector2 s = c.rect.size;
                    size[Axis] += s[Axis];
                    size[1 - Axis] = Mathf.Max(size[1 - Axis], s[1 - Axis]);
                }
                if (children.Count > 1) size[Axis] += spacing * (children.Count - 1);
                return size;
            }
        }

        protected override void Arrange()
        {
            float pos = 0;
            foreach (var c in rectChildren)
            {
                Vector2 s = c.rect.size;
                Place(c, Axis == 0 ? pos : 0, Axis == 1 ? pos : 0, s);
                pos += s[Axis] + spacing;
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize = new Vector2(100, 100);
        public Vector2 spacing = Vector2.zero;

        int Columns => Mathf.Max(1, Mathf.FloorToInt((rectTransform.rect.width + spacing.x + 0.001f) / (cellSize.x + spacing.x)));

        internal override Vector2 PreferredSize
        {
            get
            {
                int n = rectChildren.Count, cols = Mathf.Min(Columns, Mathf.Max(n, 1)), rows = (n + Columns - 1) / Columns;
                return new Vector2(cols * (cellSize.x + spacing.x) - spacing.x, Mathf.Max(0, rows * (cellSize.y + spacing.y) - spacing.y));
            }
        }

        protected override void Arrange()
        {
            var children = rectChildren;
            int cols = Columns;
            for (int i = 0; i < children.Count; i++)
                Place(children[i], i % cols * (cellSize.x + spacing.x), i / cols * (cellSize.y + spacing.y), cellSize);
        }
    }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained = 0, MinSize = 1, PreferredSize = 2 }

        public FitMode horizontalFit;
        public FitMode verticalFit;

        // Sized from the layout group on the same object.
        void LateUpdate()
        {
            var group = GetComponent<LayoutGroup>();
            var rt = transform as RectTransform;
            // Only a LayoutGroup on this object sizes it, whereas Unity's fitter also reads
            // preferred sizes from other layout elements such as Text or Image. Here those
            // elements leave the rect unchanged.
            if (group == null || rt == null) return;
            Vector2 size = group.PreferredSize;
            // MinSize is handled like PreferredSize here, whereas Unity sizes that axis to the
            // minimum size.
            if (horizontalFit != FitMode.Unconstrained) rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size.x);
            if (verticalFit != FitMode.Unconstrained) rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size.y);
        }
    }
}
