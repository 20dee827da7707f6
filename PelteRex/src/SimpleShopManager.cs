/*
 * Builds a tabbed shop screen from the catalog held by SelvoroManager. The catalog is filtered for
 * the active store and sorted with special offers first. Special offers are bound into a separate
 * stack of rows, and every other item is instantiated into the grid of the category whose
 * categoryId equals its IdMainUnit. Tab 0 previews every category, while tab n shows
 * categories[n-1] in full. After each tab switch a coroutine waits for the frame's layout,
 * positions the special stack and each visible panel by hand, sizes the scroll content, scrolls to
 * the top and fades items in.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class SimpleShopManager : MonoBehaviour
{
    /// <summary>
    /// Inspector description of one section of the shop. items is filled at load time in catalog
    /// order, and viewMoreButton is created only for non-home categories that hold more than
    /// PREVIEW_COUNT items.
    /// </summary>
    [System.Serializable]
    public class CategoryPanel
    {
        public string name;
        public RectTransform panel; // CategoryPanel (مثل ابزارها / منابع)
        public RectTransform grid;  // GridSlots/donut/Grid
        /// <summary>
        /// GetCategoryById returns the first panel whose categoryId matches, so when two panels
        /// share an id the later one never receives items.
        /// </summary>
        public int categoryId;      // MainUnit id (gem=2, donut=3, …) or 4 per Inspector
        public bool showAllInPreview; // When true: show all items in preview (no first-5 limit). Use for برنده ابزارها and منابع.
        public RectTransform header; // اختیاری: هدر دسته‌ای که نباید با آیتم‌های grid مخلوط شود

        /// <summary>
        /// Both runtime fields are rebuilt by LoadShopItemsCoroutine and CreateViewMoreButtons
        /// rather than edited in the Inspector.
        /// </summary>
        [HideInInspector]
        public GameObject viewMoreButton;
        [HideInInspector]
        public List<GameObject> items = new List<GameObject>();
    }

    [Header("=== Main References ===")]
    public ScrollRect scrollRect;
    /// <summary>
    /// CalculateContentHeight sets this rect's height to the padding plus the special stack plus
    /// every visible panel, and places each panel by anchoredPosition measured down from its top.
    /// </summary>
    public RectTransform content;
    public GameObject shopItemPrefab;
    public GameObject viewMoreButtonPrefab;

    [Header("=== Special Offer ===")]
    [Tooltip("Parent for stacked پیشنهاد ویژه rows (VerticalLayoutGroup recommended). Hidden when there are no specials. If empty, clones spawn next to Special Offer Box.")]
    [SerializeField] private RectTransform specialOffersContainer;

    /// <summary>
    /// BindSpecialOffers uses this prefab as the row template in preference to specialOfferBox.
    /// </summary>
    [Tooltip("Row prefab with ItemManager. If empty, Special Offer Box is used as the template.")]
    [SerializeField] private GameObject specialOfferItemPrefab;

    /// <summary>
    /// Without a prefab this object is the template. Without a container, the first offer is bound
    /// into it directly and later offers are cloned beside it.
    /// </summary>
    [Tooltip("Legacy single box / scene template (ItemManager). Still used when Prefab is empty.")]
    [SerializeField] private GameObject specialOfferBox;

    /// <summary>
    /// Its only use here is as the gap below the special-offer stack when
    /// specialOfferToCategorySpacing is negative.
    /// </summary>
    [SerializeField] private float headerToGridSpacing = 8f;
    [Tooltip("Gap between the special-offer stack and the first shop category (coins). Uses headerToGridSpacing when < 0.")]
    [SerializeField] private float specialOfferToCategorySpacing = -1f;

    /// <summary>
    /// When the value is negative and the stack root carries a VerticalLayoutGroup, that group's
    /// spacing is used instead of itemSpacingY.
    /// </summary>
    [Tooltip("Gap between stacked پیشنهاد ویژه rows. <0 uses itemSpacingY.")]
    [SerializeField] private float specialOfferStackSpacing = -1f;

    [Header("=== Tabs ===")]
    public Button[] tabButtons;
    public Sprite activeTabSprite;
    public Sprite inactiveTabSprite;
    public float activeTabScale = 1.15f;

    [Header("=== Categories ===")]
    public CategoryPanel[] categories; // tabs[1..n]

    [Header("=== Grid Settings ===")]
    public int columnCount = 3;
    public float itemHeight = 200f;
    /// <summary>
    /// This value is the fallback gap between stacked special-offer rows.
    /// </summary>
    public float itemSpacingY = 15f;
    public float categorySpacing = 30f;
    public float contentPadding = 20f;
    /// <summary>
    /// This many items per category stay visible on tab 0 before a view-more button is added.
    /// </summary>
    private const int PREVIEW_COUNT = 5;

    [Header("=== Animation ===")]
    public float animDuration = 0.3f;

    [Header("=== Switch Tab Animation ===")]
    public float itemFadeDuration = 0.25f; // مدت جابجایی هر آیتم
    public float itemMoveOffset = 30f;     // چقدر آیتم‌ها از پایین/بالا شروع شوند
    public Ease itemEase = Ease.OutCubic;

    /// <summary>
    /// Starts at -1 so the first ShowTab(0) is never rejected as a repeat of the current tab.
    /// </summary>
    private int currentTab = -1;
    /// <summary>
    /// True only when at least one offer row received data. When false, LayoutSpecialOfferRows
    /// returns 0 and ApplySpecialOfferBoxVisibility keeps the stack hidden.
    /// </summary>
    private bool hasBoundSpecialOffer;
    /// <summary>
    /// Prevents a second set of onClick listeners, because OnEnable and Start both call
    /// EnsureTabsWired.
    /// </summary>
    private bool tabsWired;
    /// <summary>
    /// Set before the load coroutine starts, so another OnEnable during loading cannot start a
    /// second load. It is cleared again when the filtered catalog turns out to be empty.
    /// </summary>
    private bool itemsLoaded;

    /// <summary>
    /// Offer rows instantiated and owned by this component. They are destroyed on every rebind. A
    /// reused scene box is never added here.
    /// </summary>
    private readonly List<GameObject> spawnedSpecialOffers = new List<GameObject>();

    /// <summary>
    /// Handle to the pending layout pass, so that a fast tab switch or a disable cancels the
    /// earlier pass before it runs.
    /// </summary>
    private Coroutine layoutAnimRoutine;

    /// <summary>
    /// OnEnable runs before Start on first activation, so whichever call first finds a non-empty
    /// catalog performs the load and the flags turn the other into a no-op.
    /// </summary>
    private void Start()
    {
        EnsureTabsWired();
        TryLoadShopItems();
    }

    private void OnEnable()
    {
        EnsureTabsWired();
        // Retries the load on every re-enable for as long as no earlier attempt found a catalog.
        if (!itemsLoaded)
            TryLoadShopItems();
    }

    private void OnDisable()
    {
        // Clearing the handle keeps ShowTab from later stopping a coroutine that no longer exists.
        if (layoutAnimRoutine != null)
        {
            StopCoroutine(layoutAnimRoutine);
            layoutAnimRoutine = null;
        }
    }

    private void EnsureTabsWired()
    {
        if (tabsWired)
            return;

        SetupTabButtons();
        tabsWired = true;
    }

    /// <summary>
    /// Only the raw catalog is checked here. The store filter runs inside the coroutine, which
    /// clears itemsLoaded again when filtering leaves nothing.
    /// </summary>
    private void TryLoadShopItems()
    {
        if (itemsLoaded)
            return;

        // Reading through the null-conditional operator gives null, not an exception, when the
        // manager or its userData is not ready yet.
        List<MainUnitShopItem> catalog = SelvoroManager.instance != null ? SelvoroManager.instance.userData?.mainUnitShopItem : null;
        if (catalog == null || catalog.Count == 0)
            return;

        itemsLoaded = true;
        StartCoroutine(LoadShopItemsCoroutine());
    }

    private void SetupTabButtons()
    {
        for (int i = 0; i < tabButtons.Length; i++)
        {
            // Each lambda needs its own copy of the index, because a C# for-loop variable is
            // shared by every closure made inside the loop.
            int index = i;
            tabButtons[i].onClick.AddListener(() =>
            {
                ShowTab(index);
            });
        }
    }

    /// <summary>
    /// Runs the whole build once: filter, sort, bind specials, fill the grids, add view-more
    /// buttons, then show tab 0. The yields between steps let Unity lay out freshly instantiated
    /// objects before sizes are read.
    /// </summary>
    private System.Collections.IEnumerator LoadShopItemsCoroutine()
    {
        var rawCatalog = SelvoroManager.instance.userData?.mainUnitShopItem;
        LogRawCatalogSpecialCandidates(rawCatalog);

        // The duplicate-Id log in LogRawCatalogSpecialCandidates describes this filter as keeping
        // one row per Id.
        var catalog = ShopCatalogFilter.ForActiveStore(rawCatalog);

        if (catalog == null || catalog.Count == 0)
        {
            itemsLoaded = false;
            SelvoroLog.Warning("Shop items is null or empty!");
            yield break;
        }

        // Special offers come first, then items by ascending Order with a null Order last
        // (int.MaxValue), then by Id. Example: {Id 5, Order null}, {Id 3, Order 2} and special {Id
        // 9, Order 2} come out as 9, 3, 5.
        var items = catalog
            .OrderBy(x => IsSpecialOffer(x) ? 0 : 1)
            .ThenBy(x => x.Order ?? int.MaxValue)
            .ThenBy(x => x.Id)
            .ToList();

        LogSpecialOfferDiagnostics(items);

        // پیشنهاد ویژه جدا از آیتم‌ها (order آغاز ۰)؛ جعبهٔ مخصوص در Inspector
        bool useDedicatedSpecialBox = BindSpecialOffers(items);
        SelvoroLog.Warning(
            $"[ShopSpecial] after bind: useDedicatedBox={useDedicatedSpecialBox} " +
            $"hasBound={hasBoundSpecialOffer} spawned={spawnedSpecialOffers.Count} " +
            $"rootActive={IsSpecialOffersRootActive()}");

        // useDedicatedSpecialBox is false only when BindSpecialOffers found no template or no
        // parent. In that case special offers fall through to the category grids below instead of
        // being skipped.
        foreach (var item in items)
        {
            if (useDedicatedSpecialBox && IsSpecialOffer(item))
            {
                SelvoroLog.Warning(
                    $"[ShopSpecial] SKIP grid (dedicated stack) id={item.Id} " +
                    $"name='{item.Name}' order={item.Order} idMainUnit={item.IdMainUnit}");
                continue;
            }

            // An item without an IdMainUnit cannot be matched to any category, so it is logged and
            // left out.
            if (item.IdMainUnit == null)
            {
                SelvoroLog.Warning(
                    $"[SimpleShopManager] skip shop item id={item.Id} name='{item.Name}': " +
                    "IdMainUnit is null (no MainUnit reward / shopItems.idMainUnit).");
                continue;
            }

            CategoryPanel targetCategory = GetCategoryById(item.IdMainUnit.Value);
            if (targetCategory == null || targetCategory.grid == null)
            {
                SelvoroLog.Warning(
                    $"[SimpleShopManager] skip shop item id={item.Id} name='{item.Name}': " +
                    $"no category for IdMainUnit={item.IdMainUnit.Value} " +
                    "(Inspector CategoryPanel.categoryId must match MainUnit id, e.g. gem=2).");
                continue;
            }

            // This point is reached only when the dedicated stack was unavailable, so the special
            // offer is placed in an ordinary grid.
            if (IsSpecialOffer(item))
            {
                SelvoroLog.Warning(
                    $"[ShopSpecial] FALLBACK into grid '{targetCategory.name}' " +
                    $"(categoryId={targetCategory.categoryId}) id={item.Id} name='{item.Name}' " +
                    $"order={item.Order} — special offer root/template was null at bind time");
            }

            GameObject itemObj = Instantiate(shopItemPrefab, targetCategory.grid);

            // اطلاعات پک ریکوئست به UI میره
            var itemManager = itemObj.GetComponent<ItemManager>();
            if (itemManager != null)
                itemManager.setData(item);

            // پیشنهاد ویژه دستی: همیشه خانه اول آن دسته‌بندی
            if (IsSpecialOffer(item))
            {
                // Inserting at index 0 in both the list and the sibling order keeps a fallback
                // special within the first PREVIEW_COUNT slots. Because specials arrive already
                // sorted, each later one lands in front of the earlier ones.
                targetCategory.items.Insert(0, itemObj);
                itemObj.transform.SetAsFirstSibling();
            }
            else
            {
                targetCategory.items.Add(itemObj);
            }
        }

        // Waits one frame so new grid children exist in the layout before the canvas is forced to
        // update.
        yield return null;
        Canvas.ForceUpdateCanvases();

        // View-more buttons must be created after every item is placed, because they depend on the
        // final counts and are instantiated as the last child of the grid.
        CreateViewMoreButtons();

        // A second frame lets the new buttons settle before tab visibility is decided and tab 0 is
        // first shown.
        yield return null;
        UpdateTabVisibility();
        SelvoroLog.Warning(
            $"[ShopSpecial] before ShowTab(0): hasBound={hasBoundSpecialOffer} " +
            $"rootActive={IsSpecialOffersRootActive()} spawned={spawnedSpecialOffers.Count}");
        ShowTab(0);
        SelvoroLog.Warning(
            $"[ShopSpecial] after ShowTab(0): hasBound={hasBoundSpecialOffer} " +
            $"rootActive={IsSpecialOffersRootActive()} currentTab={currentTab}");

        // Pending-purchase recovery is started without awaiting it, and only when the store kind
        // is not Personal, after the catalog is on screen.
        if (PelteRex.Domain.StoreCore.StoreManager.Instance.StoreKind != PelteRex.Domain.StoreCore.StoreKind.Personal)
            ShopPendingPurchaseRecovery.RunAsync(null, "catalog-load");
    }

    /// <summary>
    /// The home category is skipped, and categories with showAllInPreview never get a button.
    /// Example: 8 items, showAllInPreview off, gives one button, because 8 &gt; 5.
    /// </summary>
    private void CreateViewMoreButtons()
    {
        foreach (var category in categories)
        {
            if (category == categories[0])
                continue;
            if (!category.showAllInPreview && category.items.Count > PREVIEW_COUNT)
            {
                GameObject viewMore = Instantiate(viewMoreButtonPrefab, category.grid);
                category.viewMoreButton = viewMore;

                Button btn = viewMore.GetComponent<Button>();
                if (btn != null)
                {
                    // The button captures the category id, not the index, and GoToCategory later
                    // maps that id back to a tab.
                    int catId = category.categoryId;
                    btn.onClick.AddListener(() =>
                    {
                        GoToCategory(catId);
                    });
                }
            }
        }
    }

    /// <summary>
    /// The tab index is the category's array index plus 1. When no category has the id, nothing
    /// happens.
    /// </summary>
    private void GoToCategory(int categoryId)
    {
        for (int i = 0; i < categories.Length; i++)
        {
            if (categories[i].categoryId == categoryId)
            {
                ShowTab(i + 1);
                return;
            }
        }
    }

    /// <summary>
    /// Linear search that returns the first panel with the id, or null, in which case the caller
    /// skips the item.
    /// </summary>
    private CategoryPanel GetCategoryById(int id)
    {
        foreach (var c in categories)
            if (c.categoryId == id)
                return c;
        return null;
    }

    /// <summary>
    /// Panel and item visibility change at once, while measuring and positioning wait for
    /// DelayedCalculateHeight. Calling again with the current tab does nothing.
    /// </summary>
    public void ShowTab(int tabIndex)
    {
        if (currentTab == tabIndex) return;

        currentTab = tabIndex;
        UpdateTabs(tabIndex);

        if (tabIndex == 0)
            ShowAllCategories();
        else
            ShowSingleCategory(tabIndex);

        // 🌟 متحرک‌سازی layout با DOTween + Coroutine
        if (layoutAnimRoutine != null)
            StopCoroutine(layoutAnimRoutine);

        // Any earlier layout pass was stopped above, so only the latest tab's layout runs.
        layoutAnimRoutine = StartCoroutine(DelayedCalculateHeight());
    }

    // محاسبه محتوا با انیمیشن layout
    private System.Collections.IEnumerator DelayedCalculateHeight()
    {
        yield return null; // اجازه بده GameObject فعال شوند
        // Waiting for the end of the frame, then forcing a canvas update and a layout rebuild,
        // makes grid and row rects current before CalculateContentHeight reads their sizes.
        yield return new WaitForEndOfFrame();

        Canvas.ForceUpdateCanvases();
        if (content != null)
            LayoutRebuilder.ForceRebuildLayoutImmediate(content);

        CalculateContentHeight();
        ResetScroll();

        // Only panels left active by the tab switch fade in. Hidden panels are not animated.
        foreach (var cat in categories)
            if (cat?.panel != null && cat.panel.gameObject.activeSelf)
                AnimateCategory(cat, true);

        // Clearing the handle marks that no layout pass is pending.
        layoutAnimRoutine = null;
    }

    // تب فعال
    private void UpdateTabs(int activeIndex)
    {
        // Each tab gets the active or inactive sprite when that sprite is assigned, and tweens to
        // activeTabScale or back to 1.
        if (tabButtons == null) return;

        for (int i = 0; i < tabButtons.Length; i++)
        {
            var tab = tabButtons[i];
            if (tab == null) continue;

            bool isActive = i == activeIndex;

            // تغییر Sprite تب
            var image = tab.GetComponent<Image>();
            if (image != null)
            {
                if (isActive && activeTabSprite != null)
                    image.sprite = activeTabSprite;
                else if (!isActive && inactiveTabSprite != null)
                    image.sprite = inactiveTabSprite;
            }

            // انیمیشن Scale
            float targetScale = isActive ? activeTabScale : 1f;
            // Killing the running scale tween stops rapid switches from stacking tweens.
            // SetUpdate(true) runs the tween in unscaled time, so it still plays while
            // Time.timeScale is 0.
            tab.transform.DOKill();
            tab.transform
                .DOScale(targetScale, animDuration)
                .SetEase(Ease.OutBack).SetUpdate(true);
        }
    }

    // نمایش همه دسته‌ها (پیش‌نمایش)
    private void ShowAllCategories()
    {
        SelvoroLog.Warning(
            $"[ShopSpecial] ShowAllCategories enter: hasBound={hasBoundSpecialOffer} " +
            $"rootActive={IsSpecialOffersRootActive()}");

        // The preview shows the home category and showAllInPreview categories in full and every
        // other category cut to PREVIEW_COUNT items. A panel stays visible only if something in it
        // is active.
        foreach (var category in categories)
        {
            if (category?.panel == null) continue;

            // A panel that is also the special-offer root is shown or hidden only by the
            // special-offer code, so this loop leaves its active state alone.
            if (IsSpecialOfferPanel(category))
            {
                // Special offer panel/root is the same GameObject as a CategoryPanel — never toggle it here.
                SelvoroLog.Warning(
                    $"[ShopSpecial] ShowAllCategories skip category '{category.name}' " +
                    "(same GO as special-offer root) — not toggling panel");
                continue;
            }

            bool isHomeCategory = category == categories[0];

            if (category.showAllInPreview || isHomeCategory)
            {
                foreach (var item in category.items)
                    item.SetActive(true);

                if (category.viewMoreButton)
                    category.viewMoreButton.SetActive(false);
            }
            else
            {
                // Example: 8 items show items 0 to 4, hide items 5 to 7, and turn the view-more
                // button on.
                for (int i = 0; i < category.items.Count; i++)
                    category.items[i].SetActive(i < PREVIEW_COUNT);

                if (category.viewMoreButton)
                    category.viewMoreButton.SetActive(category.items.Count > PREVIEW_COUNT);
            }

            // HasAnyVisibleItem also counts an active view-more button, so a panel is hidden only
            // when nothing in it is showing.
            bool hasVisibleItems = HasAnyVisibleItem(category);

            category.panel.gameObject.SetActive(hasVisibleItems);
        }

        // The special-offer stack appears only on the preview tab.
        ApplySpecialOfferBoxVisibility(true);
        SelvoroLog.Warning(
            $"[ShopSpecial] ShowAllCategories exit: hasBound={hasBoundSpecialOffer} " +
            $"rootActive={IsSpecialOffersRootActive()}");
    }

    // نمایش یک دسته‌ی خاص فقط اگر آیتم دارد
    private void ShowSingleCategory(int tabIndex)
    {
        // Tab 1 maps to categories[0]. An out-of-range tab leaves selected null, which hides every
        // ordinary panel.
        int categoryIndex = tabIndex - 1;
        CategoryPanel selected = categoryIndex >= 0 && categoryIndex < categories.Length
            ? categories[categoryIndex]
            : null;

        foreach (var category in categories)
        {
            if (category?.panel == null)
                continue;

            if (IsSpecialOfferPanel(category))
                continue;

            // An empty selected category is hidden as well, so the tab shows only whatever special
            // stack or padding remains.
            if (selected != null && category == selected && category.items.Count > 0)
            {
                category.panel.gameObject.SetActive(true);
                foreach (var item in category.items)
                    item.SetActive(true);

                // The category is shown in full here, so its view-more button would lead back to
                // the same tab.
                if (category.viewMoreButton)
                    category.viewMoreButton.SetActive(false);
            }
            else
            {
                category.panel.gameObject.SetActive(false);
            }
        }

        // The special stack is hidden on every single-category tab.
        ApplySpecialOfferBoxVisibility(false);
    }

    // نمایش تب‌ها فقط اگر دسته آیتم دارد
    private void UpdateTabVisibility()
    {
        // Tab 0 is always visible. Tab i+1 is shown only when categories[i] has items. Tabs beyond
        // the categories array and tabs of the special-offer panel are left unchanged.
        if (tabButtons == null || tabButtons.Length == 0) return;

        if (tabButtons[0] != null)
            tabButtons[0].gameObject.SetActive(true);

        for (int i = 0; i < categories.Length; i++)
        {
            if (IsSpecialOfferPanel(categories[i]))
                continue;

            int tabIndex = i + 1;
            if (tabIndex < tabButtons.Length && tabButtons[tabIndex] != null)
            {
                bool hasItems = categories[i].items.Count > 0;
                tabButtons[tabIndex].gameObject.SetActive(hasItems);
            }
        }
    }

    /// <summary>
    /// Lays out the content manually from the top. y is the running distance downward, starting at
    /// contentPadding.
    /// </summary>
    private void CalculateContentHeight()
    {
        float y = contentPadding;

        // Returns 0 when nothing is bound or the stack root is inactive, which is always the case
        // on single-category tabs, so the first category then starts at the padding.
        float specialOfferRowsHeight = LayoutSpecialOfferRows();
        if (specialOfferRowsHeight > 0f)
        {
            RectTransform specialRoot = GetSpecialOffersLayoutRoot();
            if (specialRoot != null)
                specialRoot.anchoredPosition = new Vector2(specialRoot.anchoredPosition.x, -y);

            // Example: padding 20, stack 615 high, specialOfferToCategorySpacing -1 and
            // headerToGridSpacing 8 put the first category at y = 643.
            float specialGap = specialOfferToCategorySpacing >= 0f
                ? specialOfferToCategorySpacing
                : headerToGridSpacing;
            y += specialOfferRowsHeight + specialGap;
        }

        foreach (var category in categories)
        {
            if (category?.panel == null || !category.panel.gameObject.activeSelf)
                continue;

            if (IsSpecialOfferPanel(category))
                continue;

            if (category.grid == null)
                continue;

            // Every active child is counted, including the view-more button, so the button
            // occupies a grid cell.
            int visibleChildCount = 0;
            foreach (Transform child in category.grid)
                if (child.gameObject.activeSelf)
                    visibleChildCount++;

            if (visibleChildCount == 0) continue;

            var grid = category.grid.GetComponent<GridLayoutGroup>();
            if (grid == null) continue;

            // Example: 6 visible children, 3 columns, cellSize.y 200 and spacing.y 15 give 2 rows
            // and gridHeight = 400 + 15 = 415.
            int rows = Mathf.CeilToInt(visibleChildCount / (float)columnCount);

            float gridHeight = rows * grid.cellSize.y + Mathf.Max(0, rows - 1) * grid.spacing.y;
            // The header height comes from sizeDelta.y, so a header whose height comes from
            // stretched anchors counts as that offset.
            float headerHeight = category.header != null ? category.header.sizeDelta.y : 0f;

            if (category.header != null)
                category.header.anchoredPosition = Vector2.zero; // دیگر پوزیشن روی گرید تغییر نمی‌خورد

            // The grid sits directly below the header inside the panel, so the header cannot
            // overlap grid items.
            category.grid.anchoredPosition = new Vector2(0, -headerHeight);
            category.grid.sizeDelta = new Vector2(category.grid.sizeDelta.x, gridHeight);

            // ارتفاع کل دسته‌بندی = گرید + هدر
            float categoryTotalHeight = headerHeight + gridHeight;

            category.panel.sizeDelta = new Vector2(category.panel.sizeDelta.x, categoryTotalHeight);
            category.panel.anchoredPosition = new Vector2(0, -y);

            // categorySpacing is added after every panel, including the last. Example: padding 20,
            // one panel of 415 and spacing 30 end with content height 20 + 415 + 30 + 20 = 485.
            y += categoryTotalHeight + categorySpacing;
        }

        content.sizeDelta = new Vector2(content.sizeDelta.x, y + contentPadding);
    }

    // ریست اسکرول اینجاست
    private void ResetScroll()
    {
        // A normalized vertical position of 1 is the top of the scroll view. Any earlier scroll
        // tween is killed first.
        if (scrollRect == null) return;

        scrollRect.DOKill();
        scrollRect
            .DOVerticalNormalizedPos(1f, animDuration)
            .SetEase(Ease.OutQuad)
            .SetUpdate(true);
    }

    /// <summary>
    /// With show set, inactive items are skipped. A CanvasGroup is added on first use and then
    /// stays on the item.
    /// </summary>
    private void AnimateCategory(CategoryPanel category, bool show)
    {
        if (category?.items == null) return;

        foreach (var item in category.items)
        {
            if (item == null) continue;
            if (!item.activeSelf && show) continue;

            // گرفتن یا اضافه کردن CanvasGroup برای Fade
            CanvasGroup cg = item.GetComponent<CanvasGroup>();
            if (cg == null)
                cg = item.AddComponent<CanvasGroup>();

            Transform rt = item.transform;

            // Kill tweenها برای جلوگیری از کرش
            cg.DOKill();
            rt.DOKill();

            if (show)
            {
                // Each item starts fully transparent at 95% scale and tweens to opaque at full
                // size over itemFadeDuration, in unscaled time.
                cg.alpha = 0f; // شفافیت اولیه
                rt.localScale = Vector3.one * 0.95f; // اندازه اولیه

                // Fade In + Scale In همزمان
                cg.DOFade(1f, itemFadeDuration).SetUpdate(true);
                rt.DOScale(1f, itemFadeDuration).SetEase(itemEase).SetUpdate(true);
            }
            else
            {
                // می‌تونی آیتم‌ها رو Fade Out ببری اگر خواستی
                cg.DOFade(0f, itemFadeDuration).SetUpdate(true);
                rt.DOScale(0.95f, itemFadeDuration).SetUpdate(true);
            }
        }
    }

    // بررسی اینکه آیا حداقل یک آیتم در دسته فعال است
    private bool HasAnyVisibleItem(CategoryPanel category)
    {
        // Checks activeSelf only, so an item counts as visible even when its panel is inactive.
        foreach (var item in category.items)
        {
            if (item.activeSelf)
                return true;
        }
        if (category.viewMoreButton != null && category.viewMoreButton.activeSelf)
            return true;
        return false;
    }

    /// <summary>
    /// Returns false only when there is no template or no parent, which tells the caller to put
    /// special offers into the grids. Every other path returns true, including the paths with no
    /// offers or no bound rows.
    /// </summary>
    private bool BindSpecialOffers(List<MainUnitShopItem> sortedItems)
    {
        // The flag is reset and earlier clones are destroyed, so a rebind never leaves old rows in
        // the stack.
        hasBoundSpecialOffer = false;
        ClearSpawnedSpecialOffers();

        // The prefab wins. Otherwise the scene box itself becomes the template.
        GameObject template = specialOfferItemPrefab != null
            ? specialOfferItemPrefab
            : specialOfferBox;

        if (template == null)
        {
            SelvoroLog.Warning("[ShopSpecial] BindSpecialOffers: no template (specialOfferItemPrefab / specialOfferBox) → specials fall back into grids");
            SetSpecialOffersRootActive(false);
            return false;
        }

        // Offers keep the catalog's sort order. Items that only resemble specials are logged with
        // a reason but not bound.
        List<MainUnitShopItem> offers = new List<MainUnitShopItem>();
        if (sortedItems != null)
            for (int i = 0; i < sortedItems.Count; i++)
            {
                MainUnitShopItem item = sortedItems[i];
                if (IsSpecialOffer(item))
                    offers.Add(item);
                else if (LooksLikeSpecialCandidate(item))
                    SelvoroLog.Warning(
                        $"[ShopSpecial] NOT special (filtered out of stack) " +
                        $"id={item?.Id} name='{item?.Name}' " +
                        $"order={item?.Order?.ToString() ?? "null"} " +
                        $"productId='{item?.ProductId}' " +
                        $"reason={DescribeSpecialRejectReason(item)}");
            }

        SelvoroLog.Warning(
            $"[ShopSpecial] BindSpecialOffers: offerCount={offers.Count} " +
            $"template='{template.name}' container={(specialOffersContainer != null ? specialOffersContainer.name : "null")} " +
            $"legacyBox={(specialOfferBox != null ? specialOfferBox.name : "null")} " +
            $"spawnAllAsInstances={specialOffersContainer != null}");
        for (int i = 0; i < offers.Count; i++)
            SelvoroLog.Warning(
                $"[ShopSpecial] offerToBind[{i}] id={offers[i].Id} name='{offers[i].Name}' " +
                $"order={offers[i].Order} idMainUnit={offers[i].IdMainUnit} " +
                $"platformId={offers[i].MarketPlatformId} productId='{offers[i].ProductId}'");

        // With no offers, both the legacy box and the root are hidden, and true is returned
        // because no special needs a grid slot.
        if (offers.Count == 0)
        {
            if (specialOfferBox != null)
                specialOfferBox.SetActive(false);
            SetSpecialOffersRootActive(false);
            return true;
        }

        // Without a parent transform, hasBoundSpecialOffer stays false and the caller places
        // specials into the grids.
        Transform parent = ResolveSpecialOfferParent(template);
        if (parent == null)
        {
            SelvoroLog.Warning("[ShopSpecial] BindSpecialOffers: no parent transform — cannot spawn stack");
            return false;
        }

        SelvoroLog.Warning($"[ShopSpecial] spawn parent='{parent.name}' childCountBefore={parent.childCount}");

        // reuseSceneBox means the scene box is the template because no prefab was assigned.
        // Combined with a missing container, that is the one-object legacy layout.
        bool reuseSceneBox = specialOfferBox != null &&
                             template == specialOfferBox;
        bool hasRowsContainer = specialOffersContainer != null;

        SetSpecialOffersRootActive(true);
        int boundCount = 0;

        for (int i = 0; i < offers.Count; i++)
        {
            GameObject row;
            string mode;

            // In the legacy layout the first offer is bound into the scene box itself. With a
            // container, every offer gets a fresh clone.
            if (!hasRowsContainer && reuseSceneBox && i == 0)
            {
                row = specialOfferBox;
                mode = "reuse-legacy-box";
            }
            else
            {
                row = Instantiate(template, parent);
                // The offer Id is appended to the row name so that rows in the hierarchy and the
                // logs can be matched to catalog entries.
                row.name = $"{template.name}_Special_{offers[i].Id}";
                spawnedSpecialOffers.Add(row);
                mode = "instantiate";

                // Prefab box: keep cloned rows next to the inspector root when we are on the legacy 1-object layout.
                if (reuseSceneBox && !hasRowsContainer)
                {
                    // Clones are kept directly after the scene box among its siblings. Example:
                    // box at sibling index 4 puts offer 1 at 5 and offer 2 at 6.
                    int rootIndex = specialOfferBox.transform.GetSiblingIndex();
                    row.transform.SetSiblingIndex(rootIndex + i);
                }
            }

            // The row is activated before binding. Rows without an ItemManager are deactivated
            // again and not counted.
            row.SetActive(true);

            // The ItemManager is looked up on the row first, then in its children, including
            // inactive ones.
            ItemManager itemManager = row.GetComponent<ItemManager>() ?? row.GetComponentInChildren<ItemManager>(true);
            if (itemManager == null)
            {
                SelvoroLog.Warning(
                    $"[ShopSpecial] BindSpecialOffers: row '{row.name}' has no ItemManager (mode={mode})");
                row.SetActive(false);
                continue;
            }

            itemManager.setData(offers[i]);
            boundCount++;
            SelvoroLog.Warning(
                $"[ShopSpecial] BOUND[{i}] mode={mode} id={offers[i].Id} " +
                $"name='{offers[i].Name}' order={offers[i].Order} " +
                $"productId='{offers[i].ProductId}' row='{row.name}' " +
                $"activeSelf={row.activeSelf} activeInHierarchy={row.activeInHierarchy}");
        }

        // Legacy box may sit under a rows container parent — hide the scene template so only instances show.
        if (hasRowsContainer && reuseSceneBox && specialOfferBox != null &&
            specialOfferBox.transform.IsChildOf(specialOffersContainer))
        {
            // When the template lives inside the container, the template is hidden so that only
            // the bound instances count as rows.
            specialOfferBox.SetActive(false);
            SelvoroLog.Warning("[ShopSpecial] hid scene template that lives under specialOffersContainer");
        }

        // Laying the rows out right away gives the stack height for the log. The height is
        // computed again in CalculateContentHeight on each tab switch.
        hasBoundSpecialOffer = boundCount > 0;
        float stackedHeight = hasBoundSpecialOffer ? LayoutSpecialOfferRows() : 0f;
        SelvoroLog.Warning(
            $"[ShopSpecial] BindSpecialOffers DONE boundCount={boundCount}/{offers.Count} " +
            $"spawnedList={spawnedSpecialOffers.Count} " +
            $"parentChildCount={parent.childCount} " +
            $"parentActive={parent.gameObject.activeSelf} " +
            $"stackedHeight={stackedHeight}");
        // With no row bound, the root is hidden, but true is still returned, so those specials do
        // not appear in any grid.
        if (!hasBoundSpecialOffer)
        {
            SelvoroLog.Warning("[ShopSpecial] BindSpecialOffers: no row bound successfully");
            SetSpecialOffersRootActive(false);
        }

        return true;
    }

    /// <summary>Stack visible special-offer rows vertically inside the container; returns total height.</summary>
    private float LayoutSpecialOfferRows()
    {
        // Places active rows top to bottom by hand and returns the stack height. Any
        // VerticalLayoutGroup is turned off so it cannot overwrite these positions.
        if (!hasBoundSpecialOffer)
            return 0f;

        RectTransform root = GetSpecialOffersLayoutRoot();
        if (root == null || !root.gameObject.activeSelf)
            return 0f;

        float spacing = specialOfferStackSpacing >= 0f
            ? specialOfferStackSpacing
            : itemSpacingY;

        // With a negative specialOfferStackSpacing, the disabled group's own spacing replaces
        // itemSpacingY as the gap.
        VerticalLayoutGroup vlg = root.GetComponent<VerticalLayoutGroup>();
        if (vlg != null)
        {
            if (specialOfferStackSpacing < 0f)
                spacing = vlg.spacing;
            vlg.enabled = false;
        }

        List<RectTransform> rows = CollectSpecialOfferRowRects();
        if (rows.Count == 0)
            return 0f;

        // Example: two rows of 300 at scale 1 with spacing 15 are placed at 0 and -315 and give a
        // total of 615. No gap follows the last row.
        float y = 0f;
        for (int i = 0; i < rows.Count; i++)
        {
            RectTransform rt = rows[i];
            float designHeight = ResolveRowHeight(rt);
            // A scale near zero is treated as 1, so a collapsed row does not pull the next row
            // onto it.
            float scaleY = Mathf.Abs(rt.localScale.y);
            if (scaleY < 0.01f)
                scaleY = 1f;
            // The step uses the scaled height, while sizeDelta keeps the unscaled design height.
            float step = designHeight * scaleY;
            float width = rt.sizeDelta.x;

            // Stretching across the top with a top pivot makes anchoredPosition.y measure down
            // from the root's top edge. With stretched anchors, the kept sizeDelta.x becomes an
            // offset from the parent's width.
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = new Vector2(1f, 1f);
            rt.pivot = new Vector2(0.5f, 1f);
            rt.sizeDelta = new Vector2(width, designHeight);
            rt.anchoredPosition = new Vector2(0f, -y);

            SelvoroLog.Log(
                $"[ShopSpecial] layout row[{i}] '{rt.name}' h={designHeight:0.##} scaleY={scaleY:0.##} " +
                $"step={step:0.##} y={-y:0.##} active={rt.gameObject.activeSelf}");

            y += step;
            if (i < rows.Count - 1)
                y += spacing;
        }

        // When the root is itself one of the rows, as with the legacy box, resizing it would
        // overwrite the row height that was just set.
        if (!rows.Contains(root))
            root.sizeDelta = new Vector2(root.sizeDelta.x, y);
        SelvoroLog.Log($"[ShopSpecial] layout stack done rows={rows.Count} totalHeight={y:0.##} spacing={spacing:0.##}");
        return y;
    }

    private List<RectTransform> CollectSpecialOfferRowRects()
    {
        List<RectTransform> rows = new List<RectTransform>();

        // With a container, every active child counts as a row, whether or not it was spawned for
        // an offer.
        if (specialOffersContainer != null)
        {
            for (int i = 0; i < specialOffersContainer.childCount; i++)
            {
                RectTransform child = specialOffersContainer.GetChild(i) as RectTransform;
                if (child != null && child.gameObject.activeSelf)
                    rows.Add(child);
            }

            return rows;
        }

        // Without a container, the scene box comes first, followed by the active spawned clones in
        // spawn order.
        if (specialOfferBox != null && specialOfferBox.activeSelf)
        {
            RectTransform box = specialOfferBox.transform as RectTransform;
            if (box != null && (specialOffersContainer == null || specialOfferBox != specialOffersContainer.gameObject))
                rows.Add(box);
        }

        for (int i = 0; i < spawnedSpecialOffers.Count; i++)
        {
            GameObject go = spawnedSpecialOffers[i];
            if (go == null || !go.activeSelf)
                continue;

            RectTransform rt = go.transform as RectTransform;
            if (rt != null)
                rows.Add(rt);
        }

        return rows;
    }

    /// <summary>
    /// The height is taken from sizeDelta, then rect.height, then LayoutElement.preferredHeight,
    /// and 200 is used when all of these are below 1.
    /// </summary>
    private static float ResolveRowHeight(RectTransform rt)
    {
        if (rt == null)
            return 0f;

        float height = Mathf.Abs(rt.sizeDelta.y);
        if (height < 1f)
            height = rt.rect.height;
        if (height < 1f)
        {
            LayoutElement le = rt.GetComponent<LayoutElement>();
            if (le != null && le.preferredHeight > 1f)
                height = le.preferredHeight;
        }

        if (height < 1f)
            height = 200f;

        return height;
    }

    /// <summary>
    /// Only logs the unfiltered catalog: its size, entries that are or resemble specials, the
    /// special count and any Id that appears more than once.
    /// </summary>
    private static void LogRawCatalogSpecialCandidates(List<MainUnitShopItem> rawCatalog)
    {
        int count = rawCatalog != null ? rawCatalog.Count : 0;
        SelvoroLog.Warning($"[ShopSpecial] RAW catalog count={count}");
        if (rawCatalog == null)
            return;

        int specialCount = 0;
        Dictionary<int, int> idCounts = new Dictionary<int, int>();
        for (int i = 0; i < rawCatalog.Count; i++)
        {
            MainUnitShopItem item = rawCatalog[i];
            if (item == null)
                continue;

            // Counts how often each Id occurs, so that Ids seen more than once can be reported
            // after the loop.
            if (!idCounts.ContainsKey(item.Id))
                idCounts[item.Id] = 0;
            idCounts[item.Id]++;

            bool isSpecial = ShopCatalogFilter.IsSpecialOffer(item);
            bool looksSeg = LooksLikeSpecialCandidate(item);
            if (!isSpecial && !looksSeg)
                continue;

            if (isSpecial)
                specialCount++;

            SelvoroLog.Warning(
                $"[ShopSpecial] RAW[{i}] id={item.Id} name='{item.Name}' " +
                $"order={(item.Order?.ToString() ?? "null")} " +
                $"idMainUnit={(item.IdMainUnit?.ToString() ?? "null")} " +
                $"platformId={item.MarketPlatformId} productId='{item.ProductId}' " +
                $"isSpecial={isSpecial} " +
                $"segSku={ShopCatalogFilter.IsSegmentSku(item.ProductId)} " +
                $"reject={(isSpecial ? "-" : DescribeSpecialRejectReason(item))}");
        }

        SelvoroLog.Warning($"[ShopSpecial] RAW specialCount={specialCount}");

        foreach (var kv in idCounts)
        {
            if (kv.Value <= 1)
                continue;
            SelvoroLog.Warning(
                $"[ShopSpecial] RAW duplicate Id={kv.Key} appears {kv.Value} times " +
                "(ForActiveStore keeps ONE row per Id — extras are dropped)");
        }
    }

    /// <summary>
    /// Broad heuristic used only for logging. It accepts real specials, segment SKUs, a name
    /// containing SEG or a product id containing seg in any case, and Order 1 or lower.
    /// </summary>
    private static bool LooksLikeSpecialCandidate(MainUnitShopItem item)
    {
        if (item == null)
            return false;
        if (ShopCatalogFilter.IsSpecialOffer(item))
            return true;
        if (ShopCatalogFilter.IsSegmentSku(item.ProductId))
            return true;
        if (!string.IsNullOrEmpty(item.Name) && item.Name.IndexOf("SEG", System.StringComparison.OrdinalIgnoreCase) >= 0)
            return true;
        if (!string.IsNullOrEmpty(item.ProductId) && item.ProductId.IndexOf("seg", System.StringComparison.OrdinalIgnoreCase) >= 0)
            return true;
        if (item.Order.HasValue && item.Order.Value <= 1)
            return true;
        return false;
    }

    /// <summary>
    /// Produces log text only. Its result never changes which items are bound.
    /// </summary>
    private static string DescribeSpecialRejectReason(MainUnitShopItem item)
    {
        if (item == null)
            return "null-item";
        if (item.Order == null)
            return "order=null and productId not seg*";
        if (item.Order.Value > 0)
            return $"order={item.Order.Value} (>0) and productId not seg*";
        return "unknown";
    }

    /// <summary>
    /// Uses the container if assigned. Otherwise it uses the scene box's parent, so clones become
    /// siblings of the box, or the box itself when it has no parent. The template's parent is the
    /// last resort.
    /// </summary>
    private Transform ResolveSpecialOfferParent(GameObject template)
    {
        // One explicit stack for all پیشنهاد ویژه rows (preferred).
        if (specialOffersContainer != null)
            return specialOffersContainer;

        // Legacy single box fallback.
        if (specialOfferBox != null)
            return specialOfferBox.transform.parent != null
                ? specialOfferBox.transform.parent
                : specialOfferBox.transform;

        if (template != null)
            return template.transform.parent;

        return null;
    }

    /// <summary>
    /// Clears the list once the clones are destroyed, so later loops never touch destroyed rows.
    /// </summary>
    private void ClearSpawnedSpecialOffers()
    {
        for (int i = 0; i < spawnedSpecialOffers.Count; i++)
        {
            if (spawnedSpecialOffers[i] != null)
                Destroy(spawnedSpecialOffers[i]);
        }
        spawnedSpecialOffers.Clear();
    }

    /// <summary>
    /// The container when assigned, otherwise the scene box. This is the rect that gets positioned
    /// and shown or hidden as one block.
    /// </summary>
    private RectTransform GetSpecialOffersLayoutRoot()
    {
        if (specialOffersContainer != null)
            return specialOffersContainer;

        if (specialOfferBox != null)
            return specialOfferBox.transform as RectTransform;

        return null;
    }

    /// <summary>
    /// Reports activeSelf only, which feeds the diagnostic logs.
    /// </summary>
    private bool IsSpecialOffersRootActive()
    {
        RectTransform root = GetSpecialOffersLayoutRoot();
        return root != null && root.gameObject.activeSelf;
    }

    /// <summary>
    /// When a container exists, only the container is toggled and the scene box keeps its own
    /// state.
    /// </summary>
    private void SetSpecialOffersRootActive(bool active)
    {
        if (specialOffersContainer != null)
        {
            specialOffersContainer.gameObject.SetActive(active);
            return;
        }

        if (specialOfferBox != null)
            specialOfferBox.SetActive(active);
    }

    /// <summary>
    /// Measuring also repositions the rows and disables any VerticalLayoutGroup on the root, as
    /// LayoutSpecialOfferRows does.
    /// </summary>
    private float MeasureSpecialOffersHeight()
    {
        return LayoutSpecialOfferRows();
    }

    /// <summary>
    /// Logs the special-offer references, every category with its panel, grid and whether it shares
    /// the special root, then the first eight sorted items plus every special.
    /// </summary>
    private void LogSpecialOfferDiagnostics(List<MainUnitShopItem> sortedItems)
    {
        SelvoroLog.Warning(
            $"[ShopSpecial] === diagnostics === container={(specialOffersContainer != null ? specialOffersContainer.name : "null")} " +
            $"prefab={(specialOfferItemPrefab != null ? specialOfferItemPrefab.name : "null")} " +
            $"box={(specialOfferBox != null ? specialOfferBox.name : "null")} " +
            $"categories={(categories != null ? categories.Length : 0)}");

        if (categories != null)
        {
            for (int ci = 0; ci < categories.Length; ci++)
            {
                CategoryPanel c = categories[ci];
                if (c == null)
                {
                    SelvoroLog.Warning($"[ShopSpecial] categories[{ci}]=null");
                    continue;
                }

                SelvoroLog.Warning(
                    $"[ShopSpecial] categories[{ci}] name='{c.name}' " +
                    $"categoryId={c.categoryId} " +
                    $"panel={(c.panel != null ? c.panel.name : "null")} " +
                    $"grid={(c.grid != null ? c.grid.name : "null")} " +
                    $"sameAsSpecialRoot={IsSpecialOfferPanel(c)}");
            }
        }

        int specialCount = 0;
        if (sortedItems != null)
        {
            for (int i = 0; i < sortedItems.Count; i++)
            {
                MainUnitShopItem item = sortedItems[i];
                if (item == null)
                    continue;

                bool special = IsSpecialOffer(item);
                if (special)
                    specialCount++;

                if (special || i < 8)
                {
                    SelvoroLog.Warning(
                        $"[ShopSpecial] catalog[{i}] id={item.Id} name='{item.Name}' " +
                        $"order={(item.Order.HasValue ? item.Order.Value.ToString() : "null")} " +
                        $"idMainUnit={(item.IdMainUnit.HasValue ? item.IdMainUnit.Value.ToString() : "null")} " +
                        $"isSpecial={special} productId='{item.ProductId}'");
                }
            }
        }

        SelvoroLog.Warning($"[ShopSpecial] specialCount={specialCount}");
    }

    /// <summary>
    /// True when the category's panel is the same GameObject as the container or the scene box.
    /// Those categories are skipped by tab switching, tab visibility and height layout.
    /// </summary>
    private bool IsSpecialOfferPanel(CategoryPanel category)
    {
        if (category?.panel == null)
            return false;

        GameObject panelGo = category.panel.gameObject;
        if (specialOffersContainer != null && panelGo == specialOffersContainer.gameObject)
            return true;
        if (specialOfferBox != null && panelGo == specialOfferBox)
            return true;
        return false;
    }

    // فقط تب اول پیشنهاد ویژه را نشان بده
    private void ApplySpecialOfferBoxVisibility(bool showOnThisTab)
    {
        // The stack shows only when something is bound and the caller is the preview tab.
        bool wantActive = hasBoundSpecialOffer && showOnThisTab;
        SetSpecialOffersRootActive(wantActive);

        // No row container → spawned clones must be toggled at the scroll content level.
        if (specialOffersContainer == null)
        {
            // Without a container, clones are siblings of the scene box, so toggling the box does
            // not affect them and each clone is toggled separately.
            for (int i = 0; i < spawnedSpecialOffers.Count; i++)
            {
                if (spawnedSpecialOffers[i] != null)
                    spawnedSpecialOffers[i].SetActive(wantActive);
            }
        }
        SelvoroLog.Warning(
            $"[ShopSpecial] ApplyVisibility: wantActive={wantActive} " +
            $"(hasBound={hasBoundSpecialOffer} showOnThisTab={showOnThisTab}) " +
            $"rootActive={IsSpecialOffersRootActive()} spawned={spawnedSpecialOffers.Count}");
    }

    /// <summary>
    /// Every special-offer check in this class goes through this one rule from ShopCatalogFilter.
    /// </summary>
    private static bool IsSpecialOffer(MainUnitShopItem item)
    {
        return ShopCatalogFilter.IsSpecialOffer(item);
    }
}
