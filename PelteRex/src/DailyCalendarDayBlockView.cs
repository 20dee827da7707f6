using DG.Tweening;
using Selvoro.Model.DailyCalendar;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RTLTMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// کامپوننت بصری هر بلوک روز در تقویم روزانه.
/// ابتدا Setup(dayNumber, onClaimCallback) و پس از هر رفرش state، ApplyState(dayData, ...) را فراخوانی کنید.
/// </summary>
public class DailyCalendarDayBlockView : MonoBehaviour
{
    [Header("UI Refs")]
    [SerializeField] private RTLTextMeshPro dayLabel;
    [SerializeField] private RTLTextMeshPro valueLabel;
    [SerializeField] private GameObject highlighter;
    [SerializeField] private GameObject checkIcon;
    [SerializeField] private GameObject lockIcon;
    [SerializeField] private Text coinAmount;
    [SerializeField] private Button claimButton;
    // اختیاری: اگر در پریفب وجود داشت، برای افکت بازشدن به CanvasGroup و/یا یک ریشه برای Scale متصل می‌شوند.
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private Transform visualRoot;

    [Header("Visual Tuning")]
    [Range(0.1f, 1f)][SerializeField] private float claimedAlpha = 0.7f;

    [Header("Highlighter Soft Fade Tuning")]
    [SerializeField] private float fadeDuration = 0.75f;
    [Range(0f, 1f)][SerializeField] private float minAlpha = 0.25f;
    [Range(0f, 1f)][SerializeField] private float maxAlpha = 1f;

    /// <summary>
    /// Zero until Setup runs; this value is compared with the server's current day and passed to
    /// the claim callback.
    /// </summary>
    private int _dayNumber;
    private Func<int, Task> _onClaimClickedCallback;

    private float _targetAlpha = 1f;
    private Tween _highlighterTween;
    private CanvasGroup _highlighterCanvasGroup;
    /// <summary>
    /// Copied from the day's value on each ApplyState and used as the coin amount flown on a
    /// successful claim; zero when dayData or its value is null.
    /// </summary>
    private int valueCurrency;
    private bool _canClaimThisDay;
    private bool _hasDefaultButtonColors;
    private ColorBlock _defaultButtonColors;
    // وقتی true است یعنی PrepareIntroAnimation قبلاً روی این آیتم فراخوانی شده و
    // PlayIntroAnimation هنوز مصرف نکرده؛ ApplyState نباید آلفا/اسکیل را مستقیماً
    // تنظیم یا انیمیت کند تا قبل از فرصت PlayIntroAnimation، بازی آن را نبیند.
    private bool _introPending = false;

    public int DayNumber => _dayNumber;
    public bool IntroPending => _introPending;

    /// <summary>
    /// راه‌اندازی اولیه کامپوننت با شماره روز و تابع بازگشت کلیک دکمه.
    /// باید یک بار هنگام ساخت/اتصال سل فراخوانی شود.
    /// </summary>
    public void Setup(int dayNumber, Func<int, Task> onClaimClicked)
    {
        _dayNumber = dayNumber;
        _onClaimClickedCallback = onClaimClicked;

        if (dayLabel != null)
        {
            dayLabel.text = "روز " + dayNumber;
        }

        if (claimButton != null)
        {
            CacheDefaultButtonColors();
            // جلوگیری از انباشت Listener در صورت بازاستفاده از پریفب
            claimButton.onClick.RemoveAllListeners();
            // The task is discarded because OnClaimClickedAsync catches its own exceptions and
            // always hides loading in its finally block.
            claimButton.onClick.AddListener(() => _ = OnClaimClickedAsync());
        }

        if (visualRoot == null)
        {
            // Falls back to this transform so the intro and claim-effect tweens always have a
            // target.
            visualRoot = transform;
        }

        // کش کردن CanvasGroup برای هایلایتر (اگر وجود نداشت می‌سازد)
        if (highlighter != null)
        {
            // Adds a CanvasGroup when the highlighter lacks one, so the pulsing fade can drive
            // alpha without a separate component in the prefab.
            _highlighterCanvasGroup = highlighter.GetComponent<CanvasGroup>()
                                    ?? highlighter.AddComponent<CanvasGroup>();
        }
    }

    private async Task OnClaimClickedAsync()
    {
        // A tap on a day that is not claimable right now shows a toast instead of calling back;
        // the button stays interactable so this path can be reached.
        if (!_canClaimThisDay)
        {
            ShowWaitUntilTomorrowToast();
            return;
        }

        if (_onClaimClickedCallback == null)
        {
            return;
        }

        if (PopupManager.Instance != null)
        {
            PopupManager.Instance.ShowLoading("Loading...");
        }

        try
        {
            await _onClaimClickedCallback(_dayNumber);
            // The callback reports a refused or failed claim by leaving the day claimable: no coins fly then.
            if (_canClaimThisDay)
            {
                return;
            }
            // The last argument reads the player's balance for main unit 1 after the claim has been awaited.
            CurrencyAnimationManager.Instance.PlayFromTransformToDefaultCurrencyPos(
                CurrencyType.Coin,
                transform.position,
                10,
                valueCurrency,
                GetCurrentPlayerValue(1));
        }
        catch (Exception exception)
        {
            SelvoroLog.Error("[DailyCalendar] Error on claim day " + _dayNumber + ": " + exception.Message);
        }
        finally
        {
            if (PopupManager.Instance != null)
            {
                PopupManager.Instance.HideLoading();
            }
        }
    }
    /// <summary>
    /// Returns 0 when user data, the unit list or the unit is missing, so the coin animation
    /// receives a number in every case.
    /// </summary>
    private long GetCurrentPlayerValue(int mainUnitId)
    {
        List<UserMainUnit> mainUnits = SelvoroManager.Instance?.userData?.userMainUnit;
        if (mainUnits == null)
        {
            return 0;
        }

        UserMainUnit mainUnit = mainUnits.FirstOrDefault(
            x => x.IdMainUnit == mainUnitId
        );

        return mainUnit?.Amount ?? 0;
    }
    /// <summary>
    /// حالت اولیه برای افکت بازشدن: قبل از پخش انیمیشن، برای جلوگیری از "چشمک زدن"
    /// اسکیل و آلفا را به صفر/مخفی می‌برد.
    /// </summary>
    public void PrepareIntroAnimation()
    {
        if (visualRoot == null)
        {
            visualRoot = transform;
        }

        // Stops running scale tweens first; otherwise an earlier intro or punch could keep scaling
        // after the scale is reset to zero.
        visualRoot.DOKill();
        visualRoot.localScale = Vector3.zero;
        _introPending = true;

        if (canvasGroup != null)
        {
            canvasGroup.DOKill();
            canvasGroup.alpha = 0f;
        }
    }

    /// <summary>
    /// انیمیت بازشدن سلول.
    /// </summary>
    public void PlayIntroAnimation(float delay)
    {
        // اگر فراخوانی مستقیمی بدون PrepareIntroAnimation قبلی شده باشد، حالت آماده را هم می‌سازیم.
        if (!_introPending)
        {
            // Guarantees the intro always starts from scale zero and alpha zero, even when no
            // prepare call was made.
            PrepareIntroAnimation();
        }

        _introPending = false;
        visualRoot.DOScale(Vector3.one, 0.5f).SetDelay(delay).SetEase(Ease.OutBack);

        if (canvasGroup != null)
        {
            // Fades toward _targetAlpha rather than 1, so claimed days settle at claimedAlpha
            // after the intro.
            canvasGroup.DOFade(_targetAlpha, 0.4f).SetDelay(delay).SetEase(Ease.OutQuad);
        }
    }

    /// <summary>
    /// تنظیم ظاهر بصری بلوک بر اساس داده‌های روز و وضعیت کلی تقویم.
    /// </summary>
    public void ApplyState(DailyCalendarDay dayData, int currentDay, bool canClaimToday, bool isInitialSetup)
    {
        // A null dayData counts as locked and shows an amount of 0.
        int coinAmount = dayData?.value ?? 0;
        string status = dayData?.status ?? "can_not_claim";

        this.valueCurrency = dayData?.value ?? 0;

        // ۱. تنظیم مبلغ
        if (valueLabel != null)
        {
            valueLabel.text = coinAmount.ToString();
        }

        // ۲. حالت‌های بصری دقیق بر اساس status بک‌اند و روز جاری
        bool isClaimed = status == "claimed";
        bool isClaimable = status == "can_claim";
        bool isLocked = status == "can_not_claim";

        // پاداشِ واقعاً قابل‌claim فقط یک‌روز است: status بک‌اند مربوط به همهٔ روزها
        // می‌تواند "can_claim" باشد، ولی اجازهٔ دریافت واقعی فقط وقتی canClaimToday=true
        // و روزِ این بلوک با روز جاری سرور یکی باشد وجود دارد.
        _canClaimThisDay = isClaimable && canClaimToday && _dayNumber == currentDay;
        ApplyClaimButtonVisual(_canClaimThisDay);

        UpdateHighlighter(isClaimable);

        if (lockIcon != null)
        {
            lockIcon.SetActive(isLocked);
        }

        // ۳. تیک پشت بادکنک (با انیمیشن در زمان کلیک زنده)
        UpdateCheckIcon(isClaimed, isInitialSetup);

        // ۴. آلفای بخش پس‌زمینه (برای روزهای دریافت شده = claimedAlpha)
        _targetAlpha = isClaimed ? claimedAlpha : 1f;
        if (canvasGroup != null)
        {
            // Kills any earlier fade, and any intro fade already playing, so two tweens never
            // fight over alpha.
            canvasGroup.DOKill();

            // وقتی intro هنوز منتظر پخش است، نگذارید ApplyState آن را به‌طور نابهنگام
            // قابل نمایش کند — PlayIntroAnimation خودش آلفا را هدایت می‌کند.
            if (!_introPending)
            {
                // On initial setup or scroll reuse, alpha is set at once; on a later refresh it
                // fades over 0.25 s.
                if (isInitialSetup)
                {
                    canvasGroup.alpha = _targetAlpha;
                }
                else
                {
                    canvasGroup.DOFade(_targetAlpha, 0.25f).SetEase(Ease.OutQuad);
                }
            }

            // Stays interactable even for locked days, so taps still reach the wait toast.
            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;
        }
    }

    private void ApplyClaimButtonVisual(bool canClaim)
    {
        if (claimButton == null)
        {
            return;
        }

        // The first call stores the prefab's original colours; later calls keep that copy, so the
        // locked tint never becomes the new default.
        CacheDefaultButtonColors();

        claimButton.interactable = true;
        if (canClaim)
        {
            claimButton.colors = _defaultButtonColors;
            return;
        }

        ColorBlock lockedColors = _defaultButtonColors;
        Color lockedColor = _defaultButtonColors.disabledColor;
        // Every state uses the disabled colour, so the button looks disabled while still receiving
        // clicks.
        lockedColors.normalColor = lockedColor;
        lockedColors.highlightedColor = lockedColor;
        lockedColors.pressedColor = lockedColor;
        lockedColors.selectedColor = lockedColor;
        claimButton.colors = lockedColors;
    }

    private void CacheDefaultButtonColors()
    {
        if (claimButton == null || _hasDefaultButtonColors)
        {
            return;
        }

        _defaultButtonColors = claimButton.colors;
        _hasDefaultButtonColors = true;
    }

    private static void ShowWaitUntilTomorrowToast()
    {
        if (PopupManager.Instance == null)
        {
            return;
        }

        PopupManager.Instance.ShowToast("الان قفله تا روزش باید صبر کنی", 2f);
    }

    /// <summary>
    /// مدیریت روشن/خاموش کردن و انیمیت هایلایتر زردرنگ روزهای Claimable.
    /// </summary>
    private void UpdateHighlighter(bool shouldShow)
    {
        if (highlighter == null)
        {
            return;
        }

        // Kills the running loop before any change; otherwise refreshes would stack infinite yoyo
        // tweens.
        _highlighterTween?.Kill();
        _highlighterTween = null;

        if (!shouldShow)
        {
            highlighter.SetActive(false);
            return;
        }

        highlighter.SetActive(true);

        if (_highlighterCanvasGroup != null)
        {
            // Starts at minAlpha so the yoyo pulses between minAlpha and maxAlpha, each half
            // lasting fadeDuration.
            _highlighterCanvasGroup.alpha = minAlpha;

            _highlighterTween = _highlighterCanvasGroup
                .DOFade(maxAlpha, fadeDuration)
                .SetEase(Ease.InOutSine)
                .SetLoops(-1, LoopType.Yoyo)
                .SetLink(gameObject);
        }
    }

    /// <summary>
    /// مدیریت نمایش تیک؛ در زمان دریافت زنده با انیمیشن ظاهر می‌شود.
    /// </summary>
    private void UpdateCheckIcon(bool isClaimed, bool isInitialSetup)
    {
        if (checkIcon == null)
        {
            return;
        }

        if (isInitialSetup)
        {
            // در زمان بازنشانی اولیه و اسکرول، بدون هیچ انیمیشنی بلافاصله سر جای خود قرار می‌گیرد
            checkIcon.SetActive(isClaimed);
        }
        else
        {
            // Animates only the switch from unclaimed to claimed; an icon that is already visible
            // is left alone so a refresh does not replay the pop.
            if (isClaimed && !checkIcon.activeSelf)
            {
                // زمان کلیک کردن و دریافت پاداش زنده: پاپ-آپ زیبا و انیمیت تیک پشت بادکنک
                checkIcon.SetActive(true);
                checkIcon.transform.localScale = Vector3.zero;
                checkIcon.transform.localRotation = Quaternion.Euler(0, 0, -45);

                checkIcon.transform.DOScale(Vector3.one, 0.35f).SetEase(Ease.OutBack);
                checkIcon.transform.DORotate(Vector3.zero, 0.35f, RotateMode.Fast).SetEase(Ease.OutBack);
            }
            else if (!isClaimed)
            {
                checkIcon.SetActive(false);
            }
        }
    }

    /// <summary>
    /// فراخوانی این متد در زمان کلیک روی دکمه Claim (با موفقیت) جهت ایجاد افکت زنده.
    /// </summary>
    public void PlayClaimSuccessEffect()
    {
        // 1. تکان کوچک و مسحورکننده برای کل بلوک بادکنک
        if (visualRoot != null)
        {
            // Brings any unfinished scale tween (such as the intro) to its end value, so the punch
            // runs from the final scale instead of adding to a half-finished one.
            visualRoot.DOComplete();
            visualRoot.DOPunchScale(new Vector3(0.1f, 0.1f, 0.1f), 0.4f, 8, 1f);
        }

        // 2. توقف و حذف فوری و امن هایلایتر زردرنگ پشت بادکنک
        _highlighterTween?.Kill();
        _highlighterTween = null;

        if (_highlighterCanvasGroup != null)
        {
            _highlighterCanvasGroup.DOFade(0f, 0.2f)
                .OnComplete(() => highlighter.SetActive(false));
        }
        else if (highlighter != null)
        {
            highlighter.SetActive(false);
        }
    }

    private void OnDestroy()
    {
        _highlighterTween?.Kill();
    }
}
