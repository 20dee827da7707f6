// Stand-in for UITableViewForUnity (namespace UIKit): a vertical table view over a ScrollRect. ReloadData asks the
// data source for the count and every row's length, sizes the content and loads the cells that the viewport shows
// (all of them while the viewport has no height); cells that leave the view go back to a reuse pool. The delegate
// hears WillAppear/DidDisappear. Row 0 is at the top of the content.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UIKit
{
    public enum UITableViewAlignment { Top, Middle, Bottom }

    public interface IUITableViewDataSource
    {
        int NumberOfCellsInTableView(UITableView tableView);
        float LengthForCellInTableView(UITableView tableView, int index);
        UITableViewCell CellAtIndexInTableView(UITableView tableView, int index);
    }

    public interface IUITableViewDelegate
    {
        void CellAtIndexInTableViewWillAppear(UITableView tableView, int index);
        void CellAtIndexInTableViewDidDisappear(UITableView tableView, int index);
    }

    public class UITableViewCell : UIBehaviour
    {
        internal string reuseIdentifier;
        internal int index = -1;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class UITableView : UIBehaviour
    {
        readonly Dictionary<int, UITableViewCell> loaded = new Dictionary<int, UITableViewCell>();
        readonly List<UITableViewCell> pool = new List<UITableViewCell>();
        readonly List<float> tops = new List<float>();
        float total;
        ScrollRect scroll;

        public IUITableViewDataSource dataSource { get; set; }
        public IUITableViewDelegate @delegate { get; set; }

        public ScrollRect scrollRect
        {
            get
            {
                if (scroll != null) return scroll;
                scroll = GetComponent<ScrollRect>() ?? gameObject.AddComponent<ScrollRect>();
                scroll.onValueChanged.AddListener(_ => ShowVisibleCells());
                return scroll;
            }
        }

        RectTransform Content()
        {
            ScrollRect s = scrollRect;
            if (s.content == null)
            {
                GameObject go = new GameObject("Content", typeof(RectTransform));
                go.transform.SetParent(transform, false);
                RectTransform rt = (RectTransform)go.transform;
                rt.anchorMin = new Vector2(0f, 1f);
                rt.anchorMax = new Vector2(1f, 1f);
                rt.pivot = new Vector2(0.5f, 1f);
                rt.sizeDelta = Vector2.zero;
                s.content = rt;
            }
            return s.content;
        }

        float ViewHeight()
        {
            return transform is RectTransform view ? view.rect.height : 0f;
        }

        public void ReloadData()
        {
            foreach (int i in new List<int>(loaded.Keys)) Unload(i);
            tops.Clear();
            total = 0f;
            int count = dataSource != null ? dataSource.NumberOfCellsInTableView(this) : 0;
            for (int i = 0; i < count; i++)
            {
                tops.Add(total);
                total += Mathf.Max(0f, dataSource.LengthForCellInTableView(this, i));
            }
            RectTransform content = Content();
            content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, total);
            ShowVisibleCells();
        }

        float Length(int index) => (index + 1 < tops.Count ? tops[index + 1] : total) - tops[index];

        void ShowVisibleCells()
        {
            if (dataSource == null) return;
            float view = ViewHeight();
            float from = 0f, to = float.MaxValue;
            if (view > 0f)
            {
                from = (1f - scrollRect.verticalNormalizedPosition) * Mathf.Max(0f, total - view);
                to = from + view;
            }
            for (int i = 0; i < tops.Count; i++)
            {
                bool visible = tops[i] + Length(i) >= from && tops[i] <= to;
                if (!visible && loaded.ContainsKey(i)) Unload(i);
                else if (visible && !loaded.ContainsKey(i)) Load(i);
            }
        }

        void Load(int index)
        {
            UITableViewCell cell = dataSource.CellAtIndexInTableView(this, index);
            if (cell == null) return;
            pool.Remove(cell);
            cell.index = index;
            loaded[index] = cell;
            RectTransform content = Content();
            if (cell.transform.parent != content) cell.transform.SetParent(content, false);
            if (cell.rectTransform != null)
            {
                // Stretched across the content's width, at the row's offset from its top.
                RectTransform rt = cell.rectTransform;
                rt.anchorMin = new Vector2(0f, 1f);
                rt.anchorMax = new Vector2(1f, 1f);
                rt.sizeDelta = new Vector2(0f, Length(index));
                rt.anchoredPosition = new Vector2(0f, -tops[index] - Length(index) * (1f - rt.pivot.y));
            }
            cell.gameObject.SetActive(true);
            @delegate?.CellAtIndexInTableViewWillAppear(this, index);
        }

        void Unload(int index)
        {
            UITableViewCell cell = loaded[index];
            loaded.Remove(index);
            if (cell == null) return;
            cell.gameObject.SetActive(false);
            cell.index = -1;
            pool.Add(cell);
            @delegate?.CellAtIndexInTableViewDidDisappear(this, index);
        }

        // A pooled cell with this reuse id, else a new copy of the prefab. The cells' bounds are set by the table,
        // so a reused cell is fine whatever its former size.
        public T ReuseOrCreateCell<T>(string reuseIdentifier, T prefab, bool reuseEvenWhenBoundsAreChanged = false) where T : UITableViewCell
        {
            for (int i = 0; i < pool.Count; i++)
                if (pool[i] != null && pool[i].reuseIdentifier == reuseIdentifier && pool[i] is T reused)
                {
                    pool.RemoveAt(i);
                    return reused;
                }
            T cell = Instantiate(prefab, Content(), false);
            cell.reuseIdentifier = reuseIdentifier;
            return cell;
        }

        public T GetLoadedCell<T>(int index) where T : UITableViewCell
            => loaded.TryGetValue(index, out UITableViewCell cell) ? cell as T : null;

        // Scrolls so the row sits at the top, middle or bottom of the viewport; the move is immediate.
        public void ScrollToCellAt(int index, float withDuration, UITableViewAlignment alignment, bool withMargin, float offset, Action onScrollingStopped)
        {
            if (index >= 0 && index < tops.Count)
            {
                float view = ViewHeight(), hidden = Mathf.Max(0f, total - view);
                float y = tops[index] + offset;
                if (alignment == UITableViewAlignment.Middle) y -= (view - Length(index)) * 0.5f;
                else if (alignment == UITableViewAlignment.Bottom) y -= view - Length(index);
                scrollRect.verticalNormalizedPosition = hidden > 0f ? 1f - Mathf.Clamp(y, 0f, hidden) / hidden : 1f;
                ShowVisibleCells();
            }
            onScrollingStopped?.Invoke();
        }
    }
}
