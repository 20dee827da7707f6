// Stand-in for UnityEngine.UI's layout: Horizontal/Vertical/GridLayoutGroup, LayoutElement, ContentSizeFitter and
// LayoutRebuilder. ForceRebuildLayoutImmediate lays the subtree out: from the leaves up it sizes what a
// ContentSizeFitter fits to its preferred size, and places a group's active children in its rect.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // What a component tells the layout about its own size (text and images measure their content).
    public interface ILayoutElement
    {
        float preferredWidth { get; }
        float preferredHeight { get; }
    }

    public class LayoutElement : UIBehaviour
    {
        public float preferredWidth { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        RectOffset pad = new RectOffset();
        public RectOffset padding { get => pad; set => pad = value ?? new RectOffset(); }
        public TextAnchor childAlignment { get; set; }
        protected RectTransform rectTransform => transform as RectTransform;

        protected List<RectTransform> Children()
        {
            List<RectTransform> list = new List<RectTransform>();
            foreach (Transform t in transform)
                if (t is RectTransform rt && t.gameObject.activeInHierarchy)
                    list.Add(rt);
            return list;
        }

        internal abstract Vector2 Preferred();

        // Puts a child at an inset from the parent's top-left corner, anchored there, with the given size.
        internal static void Place(RectTransform c, float left, float top, Vector2 size)
        {
            c.anchorMin = c.anchorMax = new Vector2(0f, 1f);
            c.sizeDelta = size;
            c.anchoredPosition = new Vector2(left + size.x * c.pivot.x, -top - size.y * (1f - c.pivot.y));
        }
        internal abstract void Arrange();

        // Where a block of the given size sits in the free room on one axis (0 start, 0.5 middle, 1 end).
        protected float AlignX => (int)childAlignment % 3 * 0.5f;
        protected float AlignY => (int)childAlignment / 3 * 0.5f;
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
        internal abstract bool Vertical { get; }

        Vector2 ChildSize(RectTransform c) => new Vector2(childControlWidth ? LayoutRebuilder.Preferred(c).x : c.rect.width,
                                                          childControlHeight ? LayoutRebuilder.Preferred(c).y : c.rect.height);

        internal override Vector2 Preferred()
        {
            float along = 0f, across = 0f;
            List<RectTransform> list = Children();
            foreach (RectTransform c in list)
            {
                Vector2 s = ChildSize(c);
                along += Vertical ? s.y : s.x;
                across = Mathf.Max(across, Vertical ? s.x : s.y);
            }
            if (list.Count > 1) along += spacing * (list.Count - 1);
            return Vertical ? new Vector2(across + padding.horizontal, along + padding.vertical)
                            : new Vector2(along + padding.horizontal, across + padding.vertical);
        }

        /// <summary>
        /// Force-expand here only stretches children across the main axis; Unity also shares spare
        /// room along the axis among children with flexible or force-expanded sizes.
        /// </summary>
        internal override void Arrange()
        {
            List<RectTransform> list = Children();
            Rect r = rectTransform.rect;
            Vector2 inner = new Vector2(r.width - padding.horizontal, r.height - padding.vertical);
            Vector2 total = Preferred() - new Vector2(padding.horizontal, padding.vertical);
            float cursor = Vertical ? padding.top + (inner.y - total.y) * AlignY : padding.left + (inner.x - total.x) * AlignX;
            foreach (RectTransform c in list)
            {
                Vector2 s = ChildSize(c);
                if (Vertical && childControlWidth && childForceExpandWidth) s.x = inner.x;
                if (!Vertical && childControlHeight && childForceExpandHeight) s.y = inner.y;
                if (Vertical)
                {
                    Place(c, padding.left + (inner.x - s.x) * AlignX, cursor, s);
                    cursor += s.y + spacing;
                }
                else
                {
                    Place(c, cursor, padding.top + (inner.y - s.y) * AlignY, s);
                    cursor += s.x + spacing;
                }
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { internal override bool Vertical => false; }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { internal override bool Vertical => true; }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible }
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; }
        public Constraint constraint { get; set; }

        // Flexible: as many columns as fit in the width.
        int Columns(int count)
        {
            float width = rectTransform.rect.width - padding.horizontal;
            return Math.Max(1, (int)Math.Floor((width + spacing.x + 0.001f) / (cellSize.x + spacing.x)));
        }

        internal override Vector2 Preferred()
        {
            int n = Children().Count, cols = Columns(n), rows = n == 0 ? 0 : (n + cols - 1) / cols;
            int shownCols = Math.Min(cols, n);
            return new Vector2(padding.horizontal + shownCols * cellSize.x + Math.Max(0, shownCols - 1) * spacing.x,
                               padding.vertical + rows * cellSize.y + Math.Max(0, rows - 1) * spacing.y);
        }

        /// <summary>
        /// Cells always fill from the top-left, row by row, and childAlignment is ignored; Unity's
        /// grid also honours startCorner, startAxis and childAlignment, and offers fixed column or
        /// row counts.
        /// </summary>
        internal override void Arrange()
        {
            List<RectTransform> list = Children();
            int cols = Columns(list.Count);
            for (int i = 0; i < list.Count; i++)
                Place(list[i], padding.left + i % cols * (cellSize.x + spacing.x), padding.top + i / cols * (cellSize.y + spacing.y), cellSize);
        }
    }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            // Children are laid out before their parent resizes them, and not again afterwards;
            // Unity computes sizes from the leaves up but sets them from the root down.
            foreach (Transform child in layoutRoot)
                if (child is RectTransform rt && child.gameObject.activeInHierarchy) ForceRebuildLayoutImmediate(rt);
            ContentSizeFitter fitter = layoutRoot.GetComponent<ContentSizeFitter>();
            if (fitter != null && fitter.enabled)
            {
                Vector2 p = Preferred(layoutRoot);
                // MinSize fits to the preferred size here too; Unity fits it to the minimum size.
                if (fitter.horizontalFit != ContentSizeFitter.FitMode.Unconstrained) layoutRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, p.x);
                if (fitter.verticalFit != ContentSizeFitter.FitMode.Unconstrained) layoutRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, p.y);
            }
            LayoutGroup group = layoutRoot.GetComponent<LayoutGroup>();
            if (group != null && group.enabled) group.Arrange();
        }

        // A LayoutElement's preferred size wins, then a layout group's, then what the content measures.
        internal static Vector2 Preferred(RectTransform rt)
        {
            Vector2 p = Vector2.zero;
            LayoutGroup group = rt.GetComponent<LayoutGroup>();
            if (group != null && group.enabled) p = group.Preferred();
            else
                foreach (ILayoutElement e in rt.GetComponents<ILayoutElement>())
                    p = new Vector2(Mathf.Max(p.x, e.preferredWidth), Mathf.Max(p.y, e.preferredHeight));
            LayoutElement le = rt.GetComponent<LayoutElement>();
            if (le != null && le.enabled)
            {
                if (le.preferredWidth >= 0f) p.x = le.preferredWidth;
                if (le.preferredHeight >= 0f) p.y = le.preferredHeight;
            }
            return p;
        }
    }
}
