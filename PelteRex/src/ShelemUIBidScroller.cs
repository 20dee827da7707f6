/*
 * Horizontal snapping picker for Shelem bids. Cell i holds firstBid + i * step, and the content's
 * x position maps to a fractional cell index via CurrentP. Refresh picks the nearest cell and
 * raises OnBidSelected when it changes. Each frame the selected cell widens while the others
 * shrink, and once dragging and fast scrolling stop, the content eases onto the nearest cell. Font
 * size and alpha fade with distance from the centre and grow with each cell's width.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ShelemUIBidScroller : MonoBehaviour, IBeginDragHandler, IEndDragHandler
{
    public ShelemUIBidManager bidManager;
    [Header("Values")]
    [SerializeField]
    private int firstBid = 100;

    [SerializeField]
    private int step = 5;

    [Header("Width")]
    [SerializeField] 
    private float normalWidth = 79;

    [SerializeField] 
    private float selectedWidth = 175;
    
    [SerializeField] 
    private float widthChangeTime = 0.1f;

    [Header("Font")]
    [SerializeField] 
    private float minFont = 22;
    [SerializeField] 
    private float maxFont = 70;
    [SerializeField] 
    private float selectedFont = 100;

    /// <summary>
    /// Distance in cells at which the font and alpha reach their minimum.
    /// </summary>
    [SerializeField]
    private float fontRange = 3.5f;

    [SerializeField]
    private AnimationCurve fontCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
    
    [Header("Alpha (Vertex Color A, 0-255)")]
    [SerializeField]
    private float minAlpha = 190;
    [SerializeField]
    private float maxAlpha = 240;
    [SerializeField]
    private float selectedAlpha = 255;

    [Header("Snap")]
    [SerializeField] 
    private float snapVelocity = 150;
    
    [SerializeField] 
    private float snapTime = 0.08f;

    [SerializeField] 
    private ScrollRect scrollRect;

    [SerializeField] 
    private RectTransform viewport;

    [SerializeField] 
    private RectTransform content;   

    [SerializeField] 
    private ShelemUIBidCell[] cells;

    private float[] _widths;
    /// <summary>
    /// Stays -1 until the first Refresh, which always sets it to a valid index when cells is
    /// non-empty.
    /// </summary>
    private int     _selectedIndex = -1;
    /// <summary>
    /// SmoothDamp velocity, kept across frames so the snap eases smoothly.
    /// </summary>
    private float   _snapVel;

    public bool _dragging { get; private set; }
    public event Action<int> OnBidSelected;

    private void Awake ()
    {
        _widths = new float[cells.Length];

        for (var i = 0; i < cells.Length; i++)
        {
            cells[i].Setup(i, firstBid + i * step);
            _widths[i] = normalWidth;
            cells[i].SetWidth(normalWidth);
        }

        // Side padding that centres the selected cell in the viewport. For example, a 600-wide
        // viewport gives (600 - 175) / 2 = 212.5.
        var pad       = (viewport.rect.width - selectedWidth) * 0.5f;   
        var hLayout   = content.GetComponent<HorizontalLayoutGroup>();
        hLayout.padding.left  = Mathf.RoundToInt(pad);
        hLayout.padding.right = Mathf.RoundToInt(pad);

        // For example, 10 cells with that pad: 425 + 9 * 79 + 175 = 1311.
        var totalWidth = pad * 2 + (cells.Length - 1) * normalWidth + selectedWidth;
        content.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, totalWidth);
        
        scrollRect.onValueChanged.AddListener(_ => Refresh());
    }

    private void Start()
    {
        // Refresh must run first so _selectedIndex is valid before it indexes _widths.
        Refresh();

        _widths[_selectedIndex] = selectedWidth;
        cells[_selectedIndex].SetWidth(selectedWidth);

        UpdateFontsAndColor();
    }

    public void OnBeginDrag (PointerEventData e)
    {
        _dragging = true;
        bidManager.SetRaiseButtonActivity(false);
    }
        
    public void OnEndDrag (PointerEventData e)
    {
        _dragging = false;
    }

    private void Update()
    {
        AnimateWidths();
        SnapIfIdle();
    }

    private void AnimateWidths()
    {
        // With the defaults, (175 - 79) / 0.1 = 960 units per second, so a width change takes
        // about 0.1 seconds.
        var speed = (selectedWidth - normalWidth) / widthChangeTime * Time.unscaledDeltaTime;
        var changed = false;

        for (int i = 0; i < cells.Length; i++)
        {
            float target = (i == _selectedIndex) ? selectedWidth : normalWidth;
            if (!Mathf.Approximately(_widths[i], target))
            {
                _widths[i] = Mathf.MoveTowards(_widths[i], target, speed);
                cells[i].SetWidth(_widths[i]);
                changed = true;
            }
        }
        if (changed)
        {
            UpdateFontsAndColor();
        }
    }

    private void SnapIfIdle()
    {
        if (_dragging) return;

        if (Mathf.Abs(scrollRect.velocity.x) > snapVelocity)
        {
            return;
        }

        // Target x of the nearest cell. For example, x = -200 gives P of about 2.53, which rounds
        // to 3 and gives -237.
        var endP = -Mathf.Clamp(Mathf.Round(CurrentP()), 0, cells.Length - 1) * normalWidth;

        var pos  = content.anchoredPosition;
        
        if (!(Mathf.Abs(pos.x - endP) < 0.1f))
        {
            // Stops inertia so it does not fight the eased movement.
            scrollRect.StopMovement();
            
            pos.x = Mathf.SmoothDamp(pos.x, endP, ref _snapVel, snapTime);
            content.anchoredPosition = pos;
            
            // Re-offers the selected value to the manager on every snap frame, which enables the
            // button only when the value is above the current bid.
            if (_selectedIndex > -1)
                bidManager.SetRaiseButtonActivity(true, cells[_selectedIndex].Value);
        }
    }

    public void SelectBid (int bid)
    {
        // Integer division truncates, so 112 maps to cell 2 (110), and out-of-range bids clamp to
        // the ends.
        var idx = Mathf.Clamp((bid - firstBid) / step, 0, cells.Length - 1);
        
        scrollRect.StopMovement();
        content.anchoredPosition = new Vector2(-idx * normalWidth, content.anchoredPosition.y);
        
        Refresh();
    }

    private float CurrentP() => -content.anchoredPosition.x / normalWidth;

    private void Refresh ()
    {
        UpdateFontsAndColor();

        var nearest = Mathf.RoundToInt(CurrentP());
        nearest = Mathf.Clamp(nearest, 0, cells.Length - 1);

        if (nearest != _selectedIndex)
        {
            _selectedIndex = nearest;
            // Fires only when the nearest cell changes, not on every scroll event.
            OnBidSelected?.Invoke(cells[nearest].Value);
        }
    }

    private void UpdateFontsAndColor()
    {
        float n = CurrentP();

        for (var i = 0; i < cells.Length; i++)
        {
            float dist = Mathf.Abs(i - n);
        
            // With the default curve, distance 0 gives 1 and distance 3.5 or more gives 0.
            float shaped = fontCurve.Evaluate(1f - Mathf.Clamp01(dist / fontRange));
            
            float t_widthProgress = Mathf.InverseLerp(normalWidth, selectedWidth, _widths[i]);

            float fStillGrowing = Mathf.Lerp(minFont, maxFont, shaped);
            float alphaFromDist = Mathf.Lerp(minAlpha, maxAlpha, shaped);

            // A fully widened cell gets selectedFont (100) and selectedAlpha (255) regardless of
            // distance.
            var font  = Mathf.Lerp(fStillGrowing, selectedFont, t_widthProgress);
            var alpha = Mathf.Lerp(alphaFromDist, selectedAlpha, t_widthProgress);

            cells[i].SetFontSize(font);
            cells[i].SetAlpha(alpha);
        }
    }
}
