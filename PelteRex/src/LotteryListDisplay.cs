/*
 * Shows the user's lotteries as a swipeable carousel of banners, one at a time, with page dots, a
 * live countdown and a floating animated image. LoadAndDisplayLotteries reads the list from
 * SelvoroManager, builds the dots and shows index 0 straight away. Swipes and a repeating
 * auto-slide coroutine change currentIndex and call UpdateBannerUI, which either applies the data
 * directly or runs a DOTween slide that swaps the data at its midpoint. SetData loads images
 * asynchronously, and bannerVersion, which goes up on each SetData and on disable, lets stale
 * loads discard their results. isAnimating blocks swipes and auto-slides while a slide runs.
 */
using RTLTMPro;
using UnityEngine;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using System.Collections;
using UnityEngine.EventSystems;
using DG.Tweening;
using Selvoro;

/// <summary>
/// Implements the drag handler interfaces so the EventSystem sends pointer drags over this object
/// here, where they are used to detect swipes.
/// </summary>
public class LotteryListDisplay : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    [SerializeField] private RTLTextMeshPro timerText;
    [SerializeField] private Button detailButton;
    [SerializeField] private RectTransform contentRoot;
    
    [Header("Pagination (Dots)")]
    [SerializeField] private Transform dotsContainer;
    [SerializeField] private GameObject dotPrefab;
    [SerializeField] private Sprite activeDotSprite;
    [SerializeField] private Sprite inactiveDotSprite;

    [Header("Banner UI References")]
    [SerializeField] private Image gameIcon;
    [SerializeField] private Image prizeIcon;
    [SerializeField] private Image prizeIconFrame;
    [SerializeField] private Image animationBanner;
    [SerializeField] private GameObject upcomingTournamentImage;
    [SerializeField] private GameObject finishedTournamentImage;

    [Header("Banner Animation")]
    [SerializeField] private Vector2 floatingStartPosition = Vector2.zero;
    [SerializeField] private float floatingDuration = 2.5f;
    [SerializeField] private float floatingMoveOffsetY = 20f;
    [SerializeField] private float floatingRotationZ = 4f;
    [SerializeField] private LoopType floatingLoopType = LoopType.Yoyo;
    [SerializeField] private Ease floatingEase = Ease.InOutSine;

    private Tween prizeFloatTween;
    private Tween animFloatTween;
    
    [Header("Swipe Settings")]
    [SerializeField] private float swipeThreshold = 50f;
    [SerializeField] private float animDuration = 0.4f;
    [SerializeField] LotteryEventController lotteryEventController;

    private List<LotteryModel> currentLotteryList;
    private int currentIndex = 0;
    private List<Image> dotImages = new List<Image>();
    
    private Vector2 fingerStartPos;
    private bool isAnimating = false;
    private Coroutine autoSlideCoroutine;
    /// <summary>
    /// Seconds between auto-slides; it is read at every wait, so a change applies from the next
    /// interval.
    /// </summary>
    public float sliderTimer = 4f;
    private Coroutine bannerTutorialCoroutine;
    /// <summary>
    /// Generation counter: SetData takes a new value before awaiting image loads, and any
    /// continuation whose captured value no longer matches returns without touching the UI.
    /// </summary>
    private int bannerVersion;
    private Sequence slideSequence;
    /// <summary>
    /// Resting anchored position of contentRoot; every slide and reset returns it here.
    /// </summary>
    private Vector2 contentRootStartPosition;

    private Coroutine timerCoroutine;

    private void Awake()
    {
        if (contentRoot != null)
        {
            // Captured once, before any tween can move the content, so later resets go back to the
            // editor layout.
            contentRootStartPosition = contentRoot.anchoredPosition;
        }
    }

    private void OnEnable()
    {
        ResetSliderVisualState();
        LoadAndDisplayLotteries();
        // Removing before adding leaves exactly one registration even if OnEnable runs more than
        // once.
        detailButton.onClick.RemoveListener(OnDetailClicked);
        detailButton.onClick.AddListener(OnDetailClicked);
    }

    private void OnDisable()
    {
        // Invalidates any SetData still awaiting an image load, so it returns instead of writing
        // to a disabled object.
        bannerVersion++;

        if (bannerTutorialCoroutine != null)
        {
            StopCoroutine(bannerTutorialCoroutine);
            bannerTutorialCoroutine = null;
        }

        if (timerCoroutine != null)
        {
            StopCoroutine(timerCoroutine);
            timerCoroutine = null;
        }

        if (autoSlideCoroutine != null)
        {
            StopCoroutine(autoSlideCoroutine);
            autoSlideCoroutine = null;
        }

        slideSequence?.Kill();
        slideSequence = null;

        prizeFloatTween?.Kill();
        prizeFloatTween = null;

        animFloatTween?.Kill();
        animFloatTween = null;

        isAnimating = false;
        ResetSliderVisualState();

        detailButton.onClick.RemoveListener(OnDetailClicked);
    }

    private void ResetSliderVisualState()
    {
        if (contentRoot != null)
        {
            // A running slide tween would overwrite the snapped position on its next update, so it
            // is killed first.
            contentRoot.DOKill();
            contentRoot.anchoredPosition = contentRootStartPosition;
        }

        if (animationBanner != null)
        {
            RectTransform animRt = animationBanner.GetComponent<RectTransform>();
            animRt.DOKill();
            animRt.anchoredPosition = floatingStartPosition;
            animRt.localRotation = Quaternion.identity;
        }

        isAnimating = false;
    }

    /// <summary>
    /// Rebuilds the carousel from the current user data; it first stops the tutorial wait, the
    /// auto-slide and any slide, so calling it again restarts everything from index 0.
    /// </summary>
    public void LoadAndDisplayLotteries()
    {
        if (bannerTutorialCoroutine != null)
        {
            StopCoroutine(bannerTutorialCoroutine);
            bannerTutorialCoroutine = null;
        }

        if (autoSlideCoroutine != null)
        {
            StopCoroutine(autoSlideCoroutine);
            autoSlideCoroutine = null;
        }

        slideSequence?.Kill();
        slideSequence = null;

        ResetSliderVisualState();

        if (SelvoroManager.instance == null || SelvoroManager.instance.userData == null)
        {
            SelvoroLog.Error("SelvoroManager or UserData is not available!");
            return;
        }
        
        currentLotteryList = SelvoroManager.instance.userData.lotteryModel; 
        
        if (currentLotteryList == null || currentLotteryList.Count == 0)
        {
            SelvoroLog.Warning("No lotteries found to display.");
            // With a null or empty list the whole display hides itself, which also runs OnDisable
            // and its cleanup.
            gameObject.SetActive(false);
            return;
        }
        AnalyticsManager.LogEvent("lottery_list_loaded");
        // Set before SetupDots because the dot sprites are chosen by comparing against
        // currentIndex.
        currentIndex = 0;
        SetupDots();
        UpdateBannerUI(false); 
        bannerTutorialCoroutine = StartCoroutine(ShowBannerTutorialWhenReady());

        // A single lottery never auto-slides; two or more start the repeating timer.
        if (currentLotteryList.Count > 1)
        {
            autoSlideCoroutine = StartCoroutine(AutoSlideCoroutine());
        }
    }

    /// <summary>
    /// Waits 1.5 s of real time, then polls every frame while the object stays active, until the
    /// tutorial key is completed or no other tutorial is active and this one is started; if
    /// TutorialManager is missing it keeps polling.
    /// </summary>
    private IEnumerator ShowBannerTutorialWhenReady()
    {
        // Give layout/startup popups a moment to settle, then wait for an explicit slot.
        yield return new WaitForSecondsRealtime(1.5f);

        while (isActiveAndEnabled && gameObject.activeInHierarchy)
        {
            var tutorial = TutorialManager.Instance;
            if (tutorial != null)
            {
                if (tutorial.IsTutorialCompleted("LotteryBanner"))
                {
                    break;
                }

                if (!tutorial.IsTutorialActive)
                {
                    tutorial.StartTutorialOnceWhenShown("LotteryBanner");
                    break;
                }
            }

            yield return null;
        }

        // Cleared on normal exit so the field shows that no tutorial wait is running.
        bannerTutorialCoroutine = null;
    }

    private void SetupDots()
    {
        // Destroy takes effect at the end of the frame, so old dots still exist briefly but are no
        // longer tracked in dotImages.
        foreach (Transform child in dotsContainer) Destroy(child.gameObject);
        dotImages.Clear();

        for (int i = 0; i < currentLotteryList.Count; i++)
        {
            GameObject dotObj = Instantiate(dotPrefab, dotsContainer);
            Image img = dotObj.GetComponent<Image>();
            dotImages.Add(img);
            img.sprite = (i == currentIndex) ? activeDotSprite : inactiveDotSprite;
        }
    }

    /// <summary>
    /// Shows the item at currentIndex, either immediately or by sliding; direction 1 moves the
    /// content out to the left (next) and -1 to the right (previous); an index out of range does
    /// nothing.
    /// </summary>
    private void UpdateBannerUI(bool animate, int direction = 0)
    {
        if (currentLotteryList == null || currentIndex >= currentLotteryList.Count) return;
        
        LotteryModel targetData = currentLotteryList[currentIndex];

        if (!animate)
        {
            SetData(targetData);
            UpdateDots();
        }
        else
        {
            AnimateTransition(targetData, direction);
        }
    }
    
    /// <summary>
    /// Fills the banner for one lottery: it hides the prize and animation images, sets the upcoming
    /// and finished overlays, then awaits the game icon, main banner and animation banner in that
    /// order. After each await it returns if the object was disabled or a newer SetData began, so
    /// the countdown and float animation restart only when all loads have finished.
    /// </summary>
    private async void SetData(LotteryModel data)
    {
        if (!isActiveAndEnabled || data == null) return;

        int version = ++bannerVersion;

        if (prizeIcon != null)
            prizeIcon.enabled = false;

        if (animationBanner != null)
            animationBanner.enabled = false;

        bool isUpcoming = IsUpcomingLottery(data);
        bool isFinished = IsFinishedLottery(data);

        if (upcomingTournamentImage != null)
            upcomingTournamentImage.SetActive(isUpcoming);

        if (finishedTournamentImage != null)
            finishedTournamentImage.SetActive(isFinished);

        // Both banner paths come from the last prize in the list; with no prizes they are empty
        // and those loads are skipped.
        string mainBannerPath = data.prizes != null && data.prizes.Count > 0 ? data.prizes.Last().prize?.assetBannerMain : "";
        string animBannerPath = data.prizes != null && data.prizes.Count > 0 ? data.prizes.Last().prize?.assetBannerAnimation : "";

        if (gameIcon != null)
        {
            // The game icon appears only for single-game lotteries, and its sprite is looked up by
            // that game's id in the server game list.
            bool showGameIcon = !data.IsMultiGameLottery();
            gameIcon.gameObject.SetActive(showGameIcon);

            if (showGameIcon &&
                data.GetSingleGameId().HasValue &&
                SelvoroManager.Instance != null &&
                SelvoroManager.Instance.userData?.ServerGames != null)
            {
                int gameId = data.GetSingleGameId().Value;

                Game game = SelvoroManager.Instance.userData.ServerGames
                    .FirstOrDefault(g => g.Id == gameId);

                if (game != null && !string.IsNullOrEmpty(game.Icon))
                {
                    await LoadImage(gameIcon, game.Icon, version);

                    if (!isActiveAndEnabled || version != bannerVersion)
                        return;
                }
            }
        }
        
        if (prizeIcon != null && !string.IsNullOrWhiteSpace(mainBannerPath))
        {
            await LoadImage(prizeIcon, mainBannerPath, version, true);

            if (!isActiveAndEnabled || version != bannerVersion)
                return;

            if (prizeIconFrame != null)
            {
                prizeIconFrame.SetNativeSize();
                prizeIconFrame.rectTransform.sizeDelta = new Vector2(736, 464);
            }
        }
        
        if (animationBanner != null && !string.IsNullOrWhiteSpace(animBannerPath))
        {
            await LoadImage(
                animationBanner,
                animBannerPath,
                version,
                true
            );

            if (!isActiveAndEnabled || version != bannerVersion)
                return;
        }

        // Stops the previous lottery's countdown so only one coroutine writes timerText.
        if (timerCoroutine != null)
        {
            StopCoroutine(timerCoroutine);
            timerCoroutine = null;
        }

        timerCoroutine = StartCoroutine(UpdateBannerTimer(data));

        StartFloatingAnimation();
    }
    
    /// <summary>
    /// Only the start point is stored and intermediate drag events are ignored, so a swipe is
    /// judged on its start and end points alone.
    /// </summary>
    public void OnBeginDrag(PointerEventData eventData) => fingerStartPos = eventData.position;
    public void OnDrag(PointerEventData eventData) { }
    
    public void OnEndDrag(PointerEventData eventData)
    {
        // Swipes during a slide are dropped entirely, including the auto-slide reset.
        if (isAnimating) return;

        // Example: start x 300, end x 220 gives -80; with a threshold of 50 that is a left swipe
        // to the next item.
        float dragDistance = eventData.position.x - fingerStartPos.x;

        if (Mathf.Abs(dragDistance) > swipeThreshold)
        {
            // Manual swipes stop at both ends and do not wrap, unlike the auto-slide.
            if (dragDistance > 0) 
            {
                // Swiped Right → Go to PREVIOUS slide
                if (currentIndex > 0)
                {
                    currentIndex--;
                    UpdateBannerUI(true, -1);
                }
            }
            else 
            {
                // Swiped Left → Go to NEXT slide
                if (currentIndex < currentLotteryList.Count - 1)
                {
                    currentIndex++;
                    UpdateBannerUI(true, 1);
                }
            }
            // Any swipe past the threshold restarts the auto-slide wait, even at the first or last
            // item where the index did not change.
            ResetAutoSlide(); 
        }
    }
    
    /// <summary>
    /// An upcoming lottery only shows a toast with the time left until its start; any other lottery
    /// logs a click and opens the event controller with the lottery's id.
    /// </summary>
    private void OnDetailClicked()
    {
        if (currentLotteryList == null || currentLotteryList.Count == 0) return;

        var selectedLottery = currentLotteryList[currentIndex];

        if (IsUpcomingLottery(selectedLottery))
        {
            System.TimeSpan remaining = selectedLottery.startDateTime.Value - System.DateTime.Now;
            PopupManager.Instance.ShowToast(ToastRequest.Success($"{FormatTimeSpan(remaining)} تا شروع ایونت", 2f));
            return;
        }

        AnalyticsManager.LogEvent("lottery_banner_clicked");
        
        lotteryEventController.gameObject.SetActive(true);
        lotteryEventController.InitializeByGameId(selectedLottery.id);
    }

    private void UpdateDots()
    {
        for (int i = 0; i < dotImages.Count; i++)
            dotImages[i].sprite = (i == currentIndex) ? activeDotSprite : inactiveDotSprite;
    }
    
    /// <summary>
    /// Two-phase slide with a width of 800 and direction 1: the content eases out to x -800, the
    /// data and dots are swapped, it jumps to x 800 and eases back to rest; Y stays at the resting
    /// value.
    /// </summary>
    private void AnimateTransition(LotteryModel newData, int direction)
    {
        if (contentRoot == null)
            return;

        // Killing the previous sequence and any stray tweens keeps two slides from fighting over
        // the position.
        slideSequence?.Kill();
        contentRoot.DOKill();

        isAnimating = true;

        float moveDistance = GetSlideDistance() * direction;
        float startY = contentRootStartPosition.y;

        slideSequence = DOTween.Sequence();

        slideSequence.Append(
            contentRoot
                .DOAnchorPos(
                    new Vector2(-moveDistance, startY),
                    animDuration
                )
                .SetEase(Ease.InSine)
        );

        // SetData starts while the content is off screen; its images may finish loading after the
        // slide back in.
        slideSequence.AppendCallback(() =>
        {
            SetData(newData);
            UpdateDots();

            contentRoot.anchoredPosition = new Vector2(moveDistance, startY);
        });

        slideSequence.Append(
            contentRoot
                .DOAnchorPos(
                    contentRootStartPosition,
                    animDuration
                )
                .SetEase(Ease.OutSine)
        );

        // OnKill also fires when the sequence is killed early by disable or a reload, so
        // isAnimating cannot stay set.
        slideSequence.OnKill(() =>
        {
            isAnimating = false;
        });

        slideSequence.OnComplete(() =>
        {
            isAnimating = false;
            slideSequence = null;
            contentRoot.anchoredPosition = contentRootStartPosition;
        });
    }

    /// <summary>
    /// Uses the parent's width if positive, otherwise contentRoot's own width, otherwise a fixed
    /// fallback, so a layout that is not yet sized still slides.
    /// </summary>
    private float GetSlideDistance()
    {
        RectTransform parentRt = contentRoot.parent as RectTransform;

        if (parentRt != null)
        {
            if (parentRt.rect.width > 0f)
                return parentRt.rect.width;
        }

        if (contentRoot.rect.width > 0f)
            return contentRoot.rect.width;

        return 800f;
    }

    
    /// <summary>
    /// Refreshes the countdown once per second of scaled time and runs until SetData or OnDisable
    /// stops it.
    /// </summary>
    private IEnumerator UpdateBannerTimer(LotteryModel lottery)
    {
        while (true)
        {
            UpdateTimerText(lottery);
            yield return new WaitForSeconds(1f);
        }
    }
    
    /// <summary>
    /// Three states from local time: before the start it shows the time to start with a suffix,
    /// during the event the time to the end, and after the end (or with no usable dates) a fixed
    /// end text.
    /// </summary>
    private void UpdateTimerText(LotteryModel lottery)
    {
        if (timerText == null || lottery == null) return;

        System.DateTime now = System.DateTime.Now;
        string displayResult = "";

        if (lottery.startDateTime.HasValue && now < lottery.startDateTime.Value)
        {
            System.TimeSpan timeUntilStart = lottery.startDateTime.Value - now;
            displayResult = FormatTimeSpan(timeUntilStart) + " تا شروع ایونت";
        }
        else if (lottery.endDateTime.HasValue && now < lottery.endDateTime.Value)
        {
            System.TimeSpan timeRemaining = lottery.endDateTime.Value - now;
            displayResult = FormatTimeSpan(timeRemaining);
        }
        else
        {
            displayResult = "پایان";
        }

        timerText.text = displayResult;
    }

    /// <summary>
    /// Picks the two largest units. Example: 1 day 5 h 30 m gives days 1 and hours 5, and the
    /// minutes are dropped. The minutes branch can use the Minutes component because the span is
    /// under an hour.
    /// </summary>
    private string FormatTimeSpan(System.TimeSpan timeSpan)
    {
        if (timeSpan.TotalDays >= 1)
        {
            int days = (int)timeSpan.TotalDays;
            int hours = timeSpan.Hours;
            return $"{days} روز و {hours} ساعت";
        }
        else if (timeSpan.TotalHours >= 1)
        {
            int hours = (int)timeSpan.TotalHours;
            int minutes = timeSpan.Minutes;
            return $"{hours} ساعت و {minutes} دقیقه";
        }
        else if (timeSpan.TotalMinutes >= 1)
        {
            int minutes = timeSpan.Minutes;
            int seconds = timeSpan.Seconds;
            return $"{minutes} دقیقه و {seconds} ثانیه";
        }
        else
        {
            int seconds = (int)timeSpan.TotalSeconds;
            return $"{seconds} ثانیه";
        }
    }
    
    private void StartFloatingAnimation()
    {
        if (animationBanner == null) return;

        animFloatTween?.Kill();

        RectTransform animRt = animationBanner.GetComponent<RectTransform>();
        animRt.anchoredPosition = floatingStartPosition;
        animRt.localRotation = Quaternion.identity;

        Tween moveTween = animRt
            .DOAnchorPosY(floatingStartPosition.y + floatingMoveOffsetY, floatingDuration)
            .SetEase(floatingEase);

        Tween rotateTween = animRt
            .DORotate(new Vector3(0f, 0f, floatingRotationZ), floatingDuration)
            .SetEase(floatingEase);

        // Move and rotate are joined in one sequence that loops forever, so a single Kill stops
        // both.
        animFloatTween = DOTween.Sequence()
            .Join(moveTween)
            .Join(rotateTween)
            .SetLoops(-1, floatingLoopType);
    }
    
    /// <summary>
    /// Reads from the cache first: a file under persistentDataPath with the same relative path is
    /// used if it exists; otherwise the bytes are downloaded, shown and saved for next time. A
    /// sprite is assigned only if the caller's version is still current.
    /// </summary>
    private async System.Threading.Tasks.Task LoadImage(
        Image image,
        string imagePath,
        int version,
        bool showWhenLoaded = false
    )
    {
        if (image == null || string.IsNullOrEmpty(imagePath))
            return;

        if (SelvoroManager.Instance == null ||
            SelvoroManager.Instance.fileManagerController == null ||
            SelvoroManager.Instance.fileManagerController.fileManager == null)
        {
            SelvoroLog.Warning("[LotteryListDisplay] FileManager not ready; skip image load.");
            return;
        }

        string localPath = System.IO.Path.Combine(Application.persistentDataPath, imagePath);
        var fileManager = SelvoroManager.Instance.fileManagerController.fileManager;

        if (fileManager.CheckForExistFile(localPath))
        {
            Sprite localSprite = fileManager.GetSpriteFromFile(localPath, 250, 250);

            if (localSprite != null && isActiveAndEnabled && version == bannerVersion)
            {
                image.sprite = localSprite;

                if (showWhenLoaded)
                    image.enabled = true;
            }

            return;
        }

        if (SelvoroManager.Instance.appApi == null)
            return;

        byte[] imageBytes = await SelvoroManager.Instance.appApi.DownloadImageAsync(imagePath);

        if (imageBytes != null && imageBytes.Length > 0)
        {
            Sprite sprite = Utility.ByteToSprite(imageBytes);

            if (sprite != null && isActiveAndEnabled && version == bannerVersion)
            {
                image.sprite = sprite;

                if (showWhenLoaded)
                    image.enabled = true;
            }

            // The downloaded bytes are cached even when the version check above rejected showing
            // them.
            fileManager.SaveByte(localPath, imageBytes);
        }
        else
        {
            SelvoroLog.Error($"Failed to load image from path: {imagePath}");
        }
    }
    
    /// <summary>
    /// After each interval it skips the step if a slide is running, otherwise it advances; from the
    /// last item it wraps to index 0 but still slides left, so with 3 items, index 2 goes to 0.
    /// </summary>
    private IEnumerator AutoSlideCoroutine()
    {
        while (true)
        {
            yield return new WaitForSeconds(sliderTimer);

            if (!isAnimating && currentLotteryList != null && currentLotteryList.Count > 1)
            {
                // Boundary checks for automatic looping
                if (currentIndex < currentLotteryList.Count - 1) 
                {
                    currentIndex++;
                    UpdateBannerUI(true, 1); // Direction: Left (Next)
                }
                else
                {
                    // Loop back to index 0 automatically
                    currentIndex = 0; 
                    UpdateBannerUI(true, 1); // Direction: Left (Looping back) 
                }
            }
        }
    }
    
    /// <summary>
    /// Restarting the coroutine resets its wait to a full sliderTimer interval.
    /// </summary>
    private void ResetAutoSlide()
    {
        if (autoSlideCoroutine != null) StopCoroutine(autoSlideCoroutine);
        autoSlideCoroutine = StartCoroutine(AutoSlideCoroutine());
    }
    
    /// <summary>
    /// A lottery with no start time is never upcoming; between start and end it is neither upcoming
    /// nor finished.
    /// </summary>
    private bool IsUpcomingLottery(LotteryModel lottery)
    {
        return lottery != null &&
               lottery.startDateTime.HasValue &&
               System.DateTime.Now < lottery.startDateTime.Value;
    }

    private bool IsFinishedLottery(LotteryModel lottery)
    {
        return lottery != null &&
               lottery.endDateTime.HasValue &&
               System.DateTime.Now >= lottery.endDateTime.Value;
    }
}
