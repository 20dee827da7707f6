/*
 * Shows one lottery event from the user's cached lottery list: its header, which state panel is
 * visible, a progress bar, the prize list, the game shortcut keys and a live countdown.
 * InitializeByGameId or InitializeFirstActive first chooses currentLottery. RefreshUI then binds
 * every section from it, PlayEnableAnimation runs a DOTween intro over the bound UI, and a
 * background request later overwrites the ticket counts and progress. currentLottery,
 * timerCoroutine and introSequence are shared by all of these steps. ClearUI, ClosePanel and
 * OnDisable reset that shared state. The button handlers use the selected lottery to start a quick
 * match or open a game info page.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using DG.Tweening;
using RTLTMPro;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LotteryEventController : MonoBehaviour, IHardwareBackHandler
{
    [Header("Header UI")]
    [SerializeField] Image gameIcon;
    [SerializeField] RTLTextMeshPro descriptionText;
    [SerializeField] RTLTextMeshPro userTicketsText;
    [SerializeField] RTLTextMeshPro totalTicketsText;

    [Header("Help Panel")]
    [SerializeField] GameObject helpPanel;

    [Header("Progress UI")]
    [SerializeField] Image progressFillImage;
    [SerializeField] RTLTextMeshPro progressText;

    [Header("Event State Panels")]
    [SerializeField] GameObject eventActivePanel;
    [SerializeField] GameObject eventNotStartedPanel;
    [SerializeField] GameObject eventEndedPanel;
    [SerializeField] GameObject historyPanel;

    [Header("Timer UI")]
    [SerializeField] RTLTextMeshPro timerText;

    [Header("Prize List")]
    [SerializeField] Transform prizesContainer;
    [SerializeField] LotteryPrizeItemView prizeItemPrefab;

    [Header("Animated Main Sections")]
    [SerializeField] RectTransform headerSection;
    [SerializeField] RectTransform progressSection;
    [SerializeField] RectTransform stateSection;
    [SerializeField] RectTransform prizeListSection;

    [Header("Banner Center")]
    [SerializeField] RectTransform bannerRoot;

    [Header("Banner Left Side")]
    [SerializeField] RectTransform leftJoystick;
    [SerializeField] RectTransform leftSmallHorn;
    [SerializeField] RectTransform leftBigHorn;
    [SerializeField] RectTransform leftPrize;

    [Header("Banner Right Side")]
    [SerializeField] RectTransform rightJoystick;
    [SerializeField] RectTransform rightSmallHorn;
    [SerializeField] RectTransform rightBigHorn;
    [SerializeField] RectTransform rightPrize;

    [Header("CanvasGroups For Fade")]
    [SerializeField] CanvasGroup headerCanvasGroup;
    [SerializeField] CanvasGroup progressCanvasGroup;
    [SerializeField] CanvasGroup stateCanvasGroup;
    [SerializeField] CanvasGroup prizeListCanvasGroup;
    [SerializeField] CanvasGroup bannerCanvasGroup;

    /// <summary>
    /// The lottery every binding, timer tick and button handler reads. It is null after ClearUI,
    /// and RefreshUI treats null as a request to clear the UI.
    /// </summary>
    private LotteryModel currentLottery;
    /// <summary>
    /// Handle of the one-second countdown coroutine. StopTimer nulls it, so at most one tick loop
    /// is tracked at a time.
    /// </summary>
    private Coroutine timerCoroutine;
    /// <summary>
    /// Prize item instances created by BuildPrizeList. ClearPrizeItems destroys them all before
    /// every rebuild so rows are not duplicated.
    /// </summary>
    private readonly List<LotteryPrizeItemView> spawnedItems = new List<LotteryPrizeItemView>();
    private Sequence introSequence;
    /// <summary>
    /// First-seen anchored position of each animated RectTransform. Entries are never removed here,
    /// so that position stays the intro's resting point for the life of this component.
    /// </summary>
    private readonly Dictionary<RectTransform, Vector2> introBasePositions = new Dictionary<RectTransform, Vector2>();
    public PanelGameIcons PanelGame;
    /// <summary>
    /// Game id that OpenGamePanel uses for a quick match. It is taken from the selected lottery and
    /// is null when no lottery is selected.
    /// </summary>
    public int? gameIdForGamePanel;

    [Header("Animation Settings")]
    [SerializeField] float sectionFadeDuration = 0.35f;
    [SerializeField] float sectionMoveDuration = 0.45f;
    [SerializeField] float bannerElementDuration = 0.45f;
    [SerializeField] float sectionMoveOffset = 40f;
    [SerializeField] float sideMoveOffset = 120f;
    [SerializeField] float bannerPopScale = 0.8f;

    [Header("Game connect keys")]
    [Tooltip("Single-game connect / quick-match control (wired to OpenGamePanel).")]
    [SerializeField] GameObject singleGameConnectKey;
    [Tooltip("Root that holds the six multi-game keys.")]
    [SerializeField] GameObject multiGameKeysRoot;
    [SerializeField] GameObject snake;
    [SerializeField] GameObject mench;
    [SerializeField] GameObject dooz;
    [SerializeField] GameObject hokm;
    [SerializeField] GameObject backgammoon;
    [SerializeField] GameObject uno;

    /// <summary>
    /// Base ids of the six multi-game keys. LotteryIncludesGameFamily also accepts each base id
    /// plus one as the same key.
    /// </summary>
    private const int DoozGameId = 1;
    private const int SnakeGameId = 3;
    private const int MenchGameId = 5;
    private const int BackgammoonGameId = 7;
    private const int HokmGameId = 9;
    private const int UnoGameId = 25;

    /// <summary>
    /// Returns 0 when no lottery is selected.
    /// </summary>
    public int CurrentLotteryId => currentLottery?.id ?? 0;

    /// <summary>
    /// Calls OnDisable directly so the timer and the intro stop even when the object is already
    /// inactive. Unity may call OnDisable again on deactivation, which is harmless because both
    /// steps check for null.
    /// </summary>
    public void ClosePanel()
    {
        OnDisable();

        if(historyPanel != null)
        {
            historyPanel.SetActive(false);
        }

        if(helpPanel != null)
        {
            helpPanel.SetActive(false);
        }

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Closes the innermost layer first: help, then history, then the whole panel. It returns false
    /// only when this panel is not showing, so another back handler can take the press.
    /// </summary>
    public bool TryHandleHardwareBack()
    {
        if(!isActiveAndEnabled || !gameObject.activeInHierarchy)
            return false;

        if(helpPanel != null && helpPanel.activeInHierarchy)
        {
            CloseHelpPanel();
            return true;
        }

        if(historyPanel != null && historyPanel.activeInHierarchy)
        {
            historyPanel.SetActive(false);
            return true;
        }

        ClosePanel();
        return true;
    }

    /// <summary>
    /// Clearing the coroutine handle and the sequence here lets the next StartTimer or
    /// PlayEnableAnimation begin fresh. A killed intro leaves elements where they stopped, and the
    /// next intro resets them from the cached base positions.
    /// </summary>
    void OnDisable()
    {
        StopTimer();
        introSequence?.Kill();
        introSequence = null;
    }

    public void OpenHelpPanel()
    {
        if (helpPanel == null)
        {
            SelvoroLog.Warning("[LotteryEventController] Help Panel is not assigned in the inspector!");
            return;
        }
        helpPanel.SetActive(true);
    }

    public void CloseHelpPanel()
    {
        if (helpPanel == null)
        {
            SelvoroLog.Warning("[LotteryEventController] Help Panel is not assigned in the inspector!");
            return;
        }
        helpPanel.SetActive(false);
    }

    /// <summary>
    /// Chooses the lottery for a given game. A lottery whose own id equals gameId wins; otherwise
    /// the first lottery that includes that game is used. A null gameId matches neither, unless
    /// some lottery id compares equal to null.
    /// </summary>
    public void InitializeByGameId(int? gameId)
    {
        var lotteries = SelvoroManager.instance.userData.lotteryModel;
        
        if(historyPanel!=null)
        {
            historyPanel.SetActive(false);
        }

        if (lotteries == null || lotteries.Count == 0)
        {
            gameIdForGamePanel = null;
            ClearUI();
            return;
        }

        // Runs before the selection, so the phone-prompt counter reflects every cached lottery and
        // not only the one shown.
        ResetLotteryPhonePromptCountForLastDayLottery(lotteries);

        currentLottery = lotteries.FirstOrDefault(x => x.id == gameId) ??
                        lotteries.FirstOrDefault(x => gameId.HasValue && x.IncludesGame(gameId.Value));
        // Follows currentLottery, so this becomes null when no lottery matched.
        gameIdForGamePanel = currentLottery?.GetSingleGameId();

        // Starts on every call that has a non-empty lottery list, even when no lottery matched. It
        // does not start when the list is empty.
        TutorialManager.Instance.StartTutorial("LotteryPanel");

        if (currentLottery == null)
        {
            ClearUI();
            return;
        }
        
        // The intro must run after RefreshUI, because PlayEnableAnimation reads the bound fill
        // amount as its tween target.
        RefreshUI();
        PlayEnableAnimation();
        
        // سینک کردن بلیط‌ها در پس‌زمینه برای به‌روزرسانی اعداد منحنی و متن
        _ = FetchAndRefreshTicketsAsync(currentLottery.id);
    }

    /// <summary>
    /// Picks the lottery by GetBestLottery's priority instead of by game. It otherwise follows the
    /// same steps as InitializeByGameId, without the tutorial or the history reset.
    /// </summary>
    public void InitializeFirstActive()
    {
        var lotteries = SelvoroManager.instance.userData.lotteryModel;

        if (lotteries == null || lotteries.Count == 0)
        {
            ClearUI();
            return;
        }

        ResetLotteryPhonePromptCountForLastDayLottery(lotteries);

        currentLottery = GetBestLottery(lotteries);

        if (currentLottery == null)
        {
            gameIdForGamePanel = null;
            ClearUI();
            return;
        }

        gameIdForGamePanel = currentLottery.GetSingleGameId();

        RefreshUI();
        PlayEnableAnimation();
        
        // سینک کردن بلیط‌ها در پس‌زمینه برای به‌روزرسانی اعداد منحنی و متن
        _ = FetchAndRefreshTicketsAsync(currentLottery.id);
    }

    /// <summary>
    /// درخواست دریافت جوایز و بلیط‌های کاربر برای یک رویداد قرعه‌کشی به سرور و بروزرسانی مستقیم نمایشگر
    /// </summary>
    private async Task FetchAndRefreshTicketsAsync(int lotteryId)
    {
        try
        {
            // The call is not awaited by its callers, so any failure must be caught here and
            // logged. Otherwise it would be lost.
            if (SelvoroManager.instance != null && SelvoroManager.instance.selvoroApi != null)
            {
                var freshLotteries = await SelvoroManager.instance.selvoroApi.GetLotteryTickets(lotteryId);
                if (freshLotteries != null && freshLotteries.Count > 0)
                {
                    // Prefers the entry with the requested id and falls back to the first returned
                    // entry.
                    var freshLottery = freshLotteries.FirstOrDefault(x => x.id == lotteryId) ?? freshLotteries[0];
                    // By the time the response arrives the user may have selected another lottery.
                    // The counts are applied only if the same lottery is still shown.
                    if (currentLottery != null && currentLottery.id == lotteryId)
                    {
                        currentLottery.ticketsUser = freshLottery.ticketsUser;
                        currentLottery.ticketsTotal = freshLottery.ticketsTotal;

                        if (userTicketsText != null)
                        {
                            userTicketsText.text = $"{currentLottery.ticketsUser}";
                        }
                        if (totalTicketsText != null)
                        {
                            totalTicketsText.text = $"{currentLottery.ticketsTotal}";
                        }

                        // Only ticket counts change here. The prize list, the state panels and the
                        // timer keep what RefreshUI built.
                        UpdateProgress(currentLottery);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            SelvoroLog.Error($"[LotteryEventController] Error fetching lottery tickets for ID {lotteryId}: {ex.Message}");
        }
    }

    /// <summary>
    /// Binds every section from currentLottery and (re)starts the countdown. UpdateTimerDisplay
    /// also calls it when the event crosses its start or end time, so the state panels switch live.
    /// </summary>
    public void RefreshUI()
    {
        if (currentLottery == null)
        {
            ClearUI();
            return;
        }

        BindHeader(currentLottery);
        UpdateEventStateUI(currentLottery);
        
        // Activation must happen before StartTimer, because a coroutine cannot start on an
        // inactive object.
        if (!gameObject.activeSelf)
            gameObject.SetActive(true);
            
        UpdateProgress(currentLottery);
        BuildPrizeList(currentLottery);
        UpdateGameConnectKeys();
        StartTimer();
    }

    /// <summary>
    /// Always stops any previous loop first. An Ended lottery gets one static update and no
    /// coroutine, since its text shows elapsed time and is not ticked.
    /// </summary>
    private void StartTimer()
    {
        StopTimer();

        if (currentLottery == null || timerText == null)
            return;

        UpdateTimerDisplay();

        if (GetEventState(currentLottery) == LotteryEventState.Ended)
            return;

        // Live timer only runs while the event is Active/NotStarted. Starting a coroutine
        // on an inactive MonoBehaviour is a no-op, so guard here too.
        if (!isActiveAndEnabled)
            return;

        timerCoroutine = StartCoroutine(UpdateTimerCoroutine());
    }

    /// <summary>
    /// Re-syncs the ticking countdown when this panel is shown again.
    /// </summary>
    public void ResumeTimer()
    {
        if (!isActiveAndEnabled)
            return;

        StartTimer();
    }

    private void StopTimer()
    {
        if (timerCoroutine != null)
        {
            StopCoroutine(timerCoroutine);
            timerCoroutine = null;
        }
    }

    /// <summary>
    /// The loop never exits by itself. It ends through StopTimer, which is called from OnDisable,
    /// from ClearUI, from RefreshUI restarting the timer, or from the Ended branch of
    /// UpdateTimerDisplay.
    /// </summary>
    private IEnumerator UpdateTimerCoroutine()
    {
        while (true)
        {
            UpdateTimerDisplay();
            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// The displayed text depends on GetEventState at the moment of the tick. When a countdown
    /// reaches zero or below, RefreshUI rebuilds the panel for the next state instead of showing a
    /// negative time.
    /// </summary>
    private void UpdateTimerDisplay()
    {
        if (currentLottery == null || timerText == null)
            return;

        var now = DateTime.Now;
        var state = GetEventState(currentLottery);

        switch (state)
        {
            case LotteryEventState.NotStarted:
                if (currentLottery.startDateTime.HasValue)
                {
                    // GetEventState read the clock separately, so this difference can already be
                    // zero or negative by now. That case goes to the else branch.
                    TimeSpan timeToStart = currentLottery.startDateTime.Value - now;
                    if (timeToStart.TotalSeconds > 0)
                    {
                        timerText.text = "شروع تا: " + FormatTimeSpan(timeToStart);
                    }
                    else
                    {
                        // RefreshUI restarts the timer through StartTimer, which replaces the
                        // coroutine currently running this tick with a new one.
                        RefreshUI(); // Switch to active
                    }
                }
                else
                {
                    timerText.text = "زمان شروع نامشخص";
                }
                break;

            case LotteryEventState.Active:
                // A lottery with no end date counts as Active indefinitely, so only a fixed label
                // is shown.
                if (currentLottery.endDateTime.HasValue)
                {
                    TimeSpan timeToEnd = currentLottery.endDateTime.Value - now;
                    if (timeToEnd.TotalSeconds > 0)
                    {
                        timerText.text = $"{FormatTimeSpan(timeToEnd)}";
                    }
                    else
                    {
                        RefreshUI(); // Switch to ended
                    }
                }
                else
                {
                    timerText.text = "زمان پایان نامشخص";
                }
                break;

            case LotteryEventState.Ended:
                if (currentLottery.endDateTime.HasValue)
                {
                    // Example: an end date 3 hours 20 minutes ago gives a timeSinceEnd of 3:20,
                    // which FormatTimeSpanPast renders as 3 hours.
                    TimeSpan timeSinceEnd = now - currentLottery.endDateTime.Value;
                    timerText.text = "پایان یافته " + FormatTimeSpanPast(timeSinceEnd) + " پیش";
                }
                else
                {
                    timerText.text = "رویداد پایان یافته";
                }
                // Ends the tick loop once the Ended text is shown. StartTimer does not restart it
                // for an Ended lottery.
                StopTimer();
                break;
        }
    }

    /// <summary>
    /// Shows the two largest units. Examples: 1 day 5 h 30 m gives days and hours, 2 h 5 m gives
    /// hours and minutes, 3 m 20 s gives minutes and seconds, and 45.9 s gives 45 seconds. The
    /// leading unit is truncated from the Total value, so 50 hours shows as 2 days and 2 hours.
    /// </summary>
    private string FormatTimeSpan(TimeSpan timeSpan)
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
            // Inside this branch the span is under one hour, so the Minutes component equals the
            // whole minute count.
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

    /// <summary>
    /// Gives only the single largest whole unit, rounded down. Example: 1 day 23 h shows as 1 day.
    /// Anything under a minute gets a fixed phrase.
    /// </summary>
    private string FormatTimeSpanPast(TimeSpan timeSpan)
    {
        if (timeSpan.TotalDays >= 1)
        {
            int days = (int)timeSpan.TotalDays;
            return $"{days} روز";
        }
        else if (timeSpan.TotalHours >= 1)
        {
            int hours = (int)timeSpan.TotalHours;
            return $"{hours} ساعت";
        }
        else if (timeSpan.TotalMinutes >= 1)
        {
            int minutes = (int)timeSpan.TotalMinutes;
            return $"{minutes} دقیقه";
        }
        else
        {
            return "چند لحظه";
        }
    }

    /// <summary>
    /// Selection order: the Active lottery with the earliest start, where a missing start sorts
    /// last; otherwise the NotStarted lottery starting soonest; otherwise the lottery with the
    /// latest end date. Only the lists are sorted, so the order of the cached list does not matter.
    /// </summary>
    private LotteryModel GetBestLottery(List<LotteryModel> lotteries)
    {
        // اولویت ۱: رویدادهای در حال اجرا (Active)
        // زمان فعلی باید بین startDateTime و endDateTime باشد
        var now = DateTime.Now;
        // Uses GetEventState, so a lottery without dates counts as Active and can win here.
        var activeLotteries = lotteries.Where(x =>
            GetEventState(x) == LotteryEventState.Active)
            .OrderBy(x => x.startDateTime ?? DateTime.MaxValue)
            .ToList();

        if (activeLotteries.Count > 0)
            return activeLotteries[0];

        // اولویت ۲: رویدادهای شروع‌نشده (NotStarted)
        // زمان شروع > زمان فعلی
        var notStartedLotteries = lotteries.Where(x =>
            x.startDateTime.HasValue && x.startDateTime.Value > now)
            .OrderBy(x => x.startDateTime.Value)
            .ToList();

        // Reached only when nothing is Active. Each remaining lottery with a future start is a
        // candidate.
        if (notStartedLotteries.Count > 0)
            return notStartedLotteries[0];

        // اولویت ۳: رویدادهای دارای زمان پایان، جدیدترین پایان اول
        var endedLotteries = lotteries.Where(x =>
            x.endDateTime.HasValue)
            .OrderByDescending(x => x.endDateTime.Value)
            .ToList();

        // Returns null only if no lottery fell into any of the three groups.
        return endedLotteries.Count > 0 ? endedLotteries[0] : null;
    }

    /// <summary>
    /// Stricter than GetEventState: both dates must exist, and both bounds are inclusive. A lottery
    /// with open-ended dates is therefore not considered active here.
    /// </summary>
    private bool IsEventActive(LotteryModel lottery, DateTime now)
    {
        if (lottery == null)
            return false;

        if (!lottery.startDateTime.HasValue || !lottery.endDateTime.HasValue)
            return false;

        // زمان فعلی باید بعد یا مساوی startDateTime و قبل یا مساوی endDateTime باشد
        return now >= lottery.startDateTime.Value && now <= lottery.endDateTime.Value;
    }

    /// <summary>
    /// Finds the active lottery that ends soonest within the next 24 hours. Example: one lottery
    /// ends in 5 h and another in 20 h, so the 5 h one is chosen. If its id differs from the stored
    /// id, the prompt display count drops to 0, the id is stored and local data is saved. If it
    /// matches, the count is kept.
    /// </summary>
    private void ResetLotteryPhonePromptCountForLastDayLottery(List<LotteryModel> lotteries)
    {
        var localData = SelvoroManager.Instance?.userData?.localData;
        if (localData == null || lotteries == null)
            return;

        var now = DateTime.Now;

        var currentLastDayLottery = lotteries
            .Where(lottery => IsEventActive(lottery, now) && (lottery.endDateTime.Value - now) <= TimeSpan.FromHours(24))
            .OrderBy(lottery => lottery.endDateTime.Value)
            .FirstOrDefault();

        if (currentLastDayLottery == null)
            return;

        // همان قرعه‌ی قبلیِ «آخرین روز» هنوز است → شمارنده نگه داشته می‌شود
        if (localData.lotteryPhonePromptResetLotteryId == currentLastDayLottery.id)
            return;

        // Both fields change together, so this reset happens at most once per last-day lottery.
        localData.lotteryPhonePromptDisplayCount = 0;
        localData.lotteryPhonePromptResetLotteryId = currentLastDayLottery.id;
        SelvoroManager.Instance.fileManagerController?.fileManager?.SaveLocalDataOnFile(localData);
    }

    /// <summary>
    /// Boundaries are inclusive for Active: exactly at the start time or exactly at the end time
    /// the state is still Active. A missing start never yields NotStarted, and a missing end never
    /// yields Ended.
    /// </summary>
    private LotteryEventState GetEventState(LotteryModel lottery)
    {
        DateTime now = DateTime.Now;
        if (lottery.startDateTime.HasValue && now < lottery.startDateTime.Value)
            return LotteryEventState.NotStarted;
        if (lottery.endDateTime.HasValue && now > lottery.endDateTime.Value)
            return LotteryEventState.Ended;
        return LotteryEventState.Active;
    }

    /// <summary>
    /// Runs without being awaited, so the icon may load after RefreshUI has returned. The ticket
    /// texts set here are later overwritten by FetchAndRefreshTicketsAsync.
    /// </summary>
    private async void BindHeader(LotteryModel lottery)
    {
        if (descriptionText != null)
            descriptionText.text = lottery.description ?? string.Empty;

        if (userTicketsText != null)
            userTicketsText.text = $"{lottery.ticketsUser}";

        if (totalTicketsText != null)
            totalTicketsText.text = $"{lottery.ticketsTotal}";

        if (gameIcon != null)
        {
            // The icon is hidden for multi-game lotteries. For a single-game lottery it is looked
            // up by id among the user's server games.
            bool showSingleGameIcon = !lottery.IsMultiGameLottery();
            gameIcon.gameObject.SetActive(showSingleGameIcon);

            if (showSingleGameIcon)
            {
                var gameId = lottery.GetSingleGameId();
                var game = gameId.HasValue
                    ? SelvoroManager.instance.userData.ServerGames.FirstOrDefault(g => g.Id == gameId.Value)
                    : null;
                if (game != null && !string.IsNullOrEmpty(game.Icon))
                {
                    await LoadImage(gameIcon, game.Icon);
                }
                else
                {
                    SelvoroLog.Warning($"[LotteryEventController] Game icon not found for Game ID: {gameId}");
                }
            }
        }
    }

    /// <summary>
    /// Activates exactly one of the three state panels, subject to the self-deactivation guard in
    /// SetEventStatePanelActive.
    /// </summary>
    private void UpdateEventStateUI(LotteryModel lottery)
    {
        LotteryEventState state = GetEventState(lottery);
        SetEventStatePanelActive(eventActivePanel, state == LotteryEventState.Active);
        SetEventStatePanelActive(eventNotStartedPanel, state == LotteryEventState.NotStarted);
        SetEventStatePanelActive(eventEndedPanel, state == LotteryEventState.Ended);
    }

    private void SetEventStatePanelActive(GameObject panel, bool active)
    {
        if (panel == null)
            return;

        // LotteryEventController is attached to multiple state panels (Active/NotStarted/Ended).
        // Showing one panel must not deactivate the component that keeps Refresh running.
        if (!active && (panel == gameObject || transform.IsChildOf(panel.transform)))
            return;

        panel.SetActive(active);
    }

    /// <summary>
    /// The text compares total tickets with the highest prize requirement. Example: prizes needing
    /// 10, 20 and 40 tickets with 25 total give the text 25/40. The bar comes from
    /// CalculateProgressFillAmount and is not a plain 25/40 ratio.
    /// </summary>
    private void UpdateProgress(LotteryModel lottery)
    {
        if (lottery == null || lottery.prizes == null || lottery.prizes.Count == 0)
        {
            if (progressFillImage != null)
                progressFillImage.fillAmount = 0;

            if (progressText != null)
                progressText.text = "0/0";
            return;
        }

        // Sorting makes the last element the highest requirement and gives
        // CalculateProgressFillAmount ascending sections.
        var sortedPrizes = lottery.prizes.OrderBy(p => p.ticketRequired).ToList();
        int currentTickets = lottery.ticketsTotal;
        int maxTickets = sortedPrizes[sortedPrizes.Count - 1].ticketRequired;

        float fillAmount = CalculateProgressFillAmount(sortedPrizes, currentTickets);

        if (progressFillImage != null)
            progressFillImage.fillAmount = fillAmount;

        if (progressText != null)
            progressText.text = $"{currentTickets}/{maxTickets}";
    }

    /// <summary>
    /// Splits the bar into equal sections, one per prize. The first section spans 0 to the first
    /// requirement, and each later section spans two consecutive requirements. Example:
    /// requirements 10, 20 and 40 with 25 tickets land in the second gap at (25-20)/(40-20) = 0.25,
    /// giving 2/3 + 0.25/3 = 0.75. With 5 tickets the fill is 0.5/3, about 0.167.
    /// </summary>
    private float CalculateProgressFillAmount(List<LotteryPrizeItemModel> sortedPrizes, int currentTickets)
    {
        if (sortedPrizes.Count == 0)
            return 0f;

        // اگر هنوز به اولین جایزه نرسیده‌ایم
        if (currentTickets < sortedPrizes[0].ticketRequired)
        {
            float ticketProgress = (float)currentTickets / sortedPrizes[0].ticketRequired;
            float sectionSize = 1f / sortedPrizes.Count;
            return ticketProgress * sectionSize;
        }

        // اگر به جایزه آخر ریسیده‌ایم یا گذشته‌ایم
        if (currentTickets >= sortedPrizes[sortedPrizes.Count - 1].ticketRequired)
        {
            // At or past the highest requirement the bar is full, whatever the prize count.
            return 1f;
        }

        // محاسبه بین جوایز متوالی
        for (int i = 0; i < sortedPrizes.Count - 1; i++)
        {
            int currentPrizeReq = sortedPrizes[i].ticketRequired;
            int nextPrizeReq = sortedPrizes[i + 1].ticketRequired;

            // Two prizes with equal requirements form an empty range that never matches. The loop
            // then moves on to the next distinct gap.
            if (currentTickets >= currentPrizeReq && currentTickets < nextPrizeReq)
            {
                float ticketProgress = (float)(currentTickets - currentPrizeReq) / (nextPrizeReq - currentPrizeReq);
                float sectionSize = 1f / sortedPrizes.Count;
                return (i + 1) * sectionSize + ticketProgress * sectionSize;
            }
        }

        return 1f;
    }

    /// <summary>
    /// Builds the rows from the highest requirement down, so the first spawned child is the
    /// highest-requirement prize, marked isEnd.
    /// </summary>
    private void BuildPrizeList(LotteryModel lottery)
    {
        ClearPrizeItems();

        if (lottery == null || lottery.prizes == null || lottery.prizes.Count == 0)
            return;

        var sortedPrizes = lottery.prizes.OrderBy(p => p.ticketRequired).ToList();

        // Clamped to at least 1, so a first prize requiring 0 tickets still produces increasing
        // numbers.
        int ticketStep = Mathf.Max(1, sortedPrizes[0].ticketRequired);

        // Stays -1 when no prize is unlocked, and then no row gets an active connector.
        int lastUnlockedIndex = -1;
        for (int i = 0; i < sortedPrizes.Count; i++)
        {
            if (sortedPrizes[i].isUnlock)
                lastUnlockedIndex = i;
        }

        for (int i = sortedPrizes.Count - 1; i >= 0; i--)
        {
            var prize = sortedPrizes[i];

            int prizeNumber = i + 1;
            // The shown ticket number is the first prize's requirement times the row position, not
            // this prize's own requirement. Example: with a first requirement of 10, the third
            // prize shows 30.
            int ticketNumber = ticketStep * prizeNumber;

            LotteryPrizeUnlockState state = prize.isUnlock
                ? LotteryPrizeUnlockState.Unlocked
                : LotteryPrizeUnlockState.Locked;

            bool isConnectorActive = i == lastUnlockedIndex;
            bool isEnd = i == sortedPrizes.Count - 1;

            var item = Instantiate(prizeItemPrefab, prizesContainer);
            item.Bind(
                prize,
                state,
                isEnd,
                isConnectorActive,
                lottery.ticketsTotal,
                ticketNumber
            );
            spawnedItems.Add(item);
        }
    }
    /// <summary>
    /// The null check skips items already destroyed elsewhere, because Unity's null comparison
    /// treats destroyed objects as null.
    /// </summary>
    private void ClearPrizeItems()
    {
        for (int i = 0; i < spawnedItems.Count; i++)
        {
            if (spawnedItems[i] != null)
                Destroy(spawnedItems[i].gameObject);
        }
        spawnedItems.Clear();
    }

    /// <summary>
    /// Setting currentLottery to null first makes later RefreshUI, timer and button calls treat the
    /// panel as empty. All game keys are hidden along with the text and the state panels.
    /// </summary>
    private void ClearUI()
    {
        currentLottery = null;

        ClearPrizeItems();
        StopTimer();

        if(descriptionText!=null)
        {
            descriptionText.text = string.Empty;
        }
        if(userTicketsText!=null)
        {
            userTicketsText.text = string.Empty;
        }
        if(totalTicketsText!=null)
        {
            totalTicketsText.text = string.Empty;
        }
        if(timerText!=null)
        {
            timerText.text = string.Empty;
        }
        if(progressFillImage!=null)
        {
            progressFillImage.fillAmount = 0;
        }
        if(progressText!=null)
        {
            progressText.text = "0/0";
        }
        if(eventActivePanel!=null)
        {
            eventActivePanel.SetActive(false);
        }
        if(eventNotStartedPanel!=null)
        {
            eventNotStartedPanel.SetActive(false);
        }
        if(eventEndedPanel!=null)
        {
            eventEndedPanel.SetActive(false);
        }

        SetGameObjectActive(multiGameKeysRoot, false);
        SetGameObjectActive(singleGameConnectKey, false);
        SetGameObjectActive(snake, false);
        SetGameObjectActive(mench, false);
        SetGameObjectActive(dooz, false);
        SetGameObjectActive(hokm, false);
        SetGameObjectActive(backgammoon, false);
        SetGameObjectActive(uno, false);
    }

    /// <summary>
    /// Kills any running intro and resets every animated element before building a new timeline, so
    /// repeated calls never stack tweens. The sequence is then played in order.
    /// </summary>
    private void PlayEnableAnimation()
    {
        introSequence?.Kill();
        introSequence = null;

        ResetAnimatedState();

        introSequence = DOTween.Sequence();
        // Runs on unscaled time, so the intro plays even when Time.timeScale is 0.
        introSequence.SetUpdate(true);

        if (bannerRoot != null)
        {
            introSequence.Append(
                bannerRoot.DOScale(1f, 0.35f)
                    .From(0.92f)
                    .SetEase(Ease.OutBack)
            );
        }

        // Side elements start at 0, 0.03, 0.06 and 0.09 seconds, giving a staggered pop-in that
        // mirrors left and right.
        AddSideElementAnimation(introSequence, leftJoystick, true, 0f);
        AddSideElementAnimation(introSequence, leftSmallHorn, true, 0.03f);
        AddSideElementAnimation(introSequence, leftBigHorn, true, 0.06f);
        AddSideElementAnimation(introSequence, leftPrize, true, 0.09f);

        AddSideElementAnimation(introSequence, rightJoystick, false, 0f);
        AddSideElementAnimation(introSequence, rightSmallHorn, false, 0.03f);
        AddSideElementAnimation(introSequence, rightBigHorn, false, 0.06f);
        AddSideElementAnimation(introSequence, rightPrize, false, 0.09f);

        // Sections fade in one after another at 0.10, 0.18, 0.26 and 0.34 seconds, top to bottom.
        AddSectionAnimation(introSequence, headerSection, headerCanvasGroup, 0.10f);
        AddSectionAnimation(introSequence, progressSection, progressCanvasGroup, 0.18f);
        AddSectionAnimation(introSequence, stateSection, stateCanvasGroup, 0.26f);
        AddSectionAnimation(introSequence, prizeListSection, prizeListCanvasGroup, 0.34f);

        if (progressFillImage != null)
        {
            // RefreshUI has already set the real fill amount. It is captured as the target and
            // then zeroed, so the bar grows from empty starting at 0.45 s over 0.7 s.
            float targetFill = progressFillImage.fillAmount;
            progressFillImage.fillAmount = 0f;
            introSequence.Insert(
                0.45f,
                DOTween.To(
                    () => progressFillImage.fillAmount,
                    x => progressFillImage.fillAmount = x,
                    targetFill,
                    0.7f
                ).SetEase(Ease.OutCubic)
            );
        }

        introSequence.Play();
    }

    /// <summary>
    /// Puts every animated element at its intro start pose. The Add*Animation methods read these
    /// shifted positions to compute targets that land back on the cached base positions.
    /// </summary>
    private void ResetAnimatedState()
    {
        ResetSection(headerSection, headerCanvasGroup);
        ResetSection(progressSection, progressCanvasGroup);
        ResetSection(stateSection, stateCanvasGroup);
        ResetSection(prizeListSection, prizeListCanvasGroup);

        ResetBannerElement(leftJoystick, true);
        ResetBannerElement(leftSmallHorn, true);
        ResetBannerElement(leftBigHorn, true);
        ResetBannerElement(leftPrize, true);

        ResetBannerElement(rightJoystick, false);
        ResetBannerElement(rightSmallHorn, false);
        ResetBannerElement(rightBigHorn, false);
        ResetBannerElement(rightPrize, false);

        if (bannerRoot != null)
        {
            bannerRoot.localScale = Vector3.one * 0.92f;
        }

        if (bannerCanvasGroup != null)
        {
            // The banner group only gets full opacity here and no fade. The banner's entrance
            // comes from the bannerRoot scale and the individual elements.
            bannerCanvasGroup.alpha = 1f;
        }
    }

    /// <summary>
    /// The position recorded on the first reset: the intro offsets from it, so a killed intro does not
    /// shift the starting point of the next one.
    /// </summary>
    private Vector2 IntroBasePosition(RectTransform part)
    {
        if (!introBasePositions.TryGetValue(part, out var basePosition))
            introBasePositions[part] = basePosition = part.anchoredPosition;
        return basePosition;
    }

    private void ResetSection(RectTransform section, CanvasGroup canvasGroup)
    {
        if (section != null)
        {
            // Shifted down by sectionMoveOffset from the base. AddSectionAnimation moves it up by
            // the same offset. Example: base y 100 with offset 40 starts at 60 and ends at 100.
            section.anchoredPosition = IntroBasePosition(section) - new Vector2(0f, sectionMoveOffset);
            section.localScale = Vector3.one * 0.98f;
        }

        if (canvasGroup != null)
        {
            canvasGroup.alpha = 0f;
        }
    }

    private void ResetBannerElement(RectTransform element, bool isLeft)
    {
        if (element == null)
            return;

        float direction = isLeft ? -1f : 1f;
        // Left elements start further left and right elements further right, both 20 units low.
        // AddSideElementAnimation reverses exactly this offset.
        element.anchoredPosition = IntroBasePosition(element) + new Vector2(direction * sideMoveOffset, -20f);
        element.localScale = Vector3.one * bannerPopScale;

        // A CanvasGroup is added on demand so each banner element can be faded without extra setup
        // in the prefab.
        var canvasGroup = element.GetComponent<CanvasGroup>();
        if (canvasGroup == null)
            canvasGroup = element.gameObject.AddComponent<CanvasGroup>();

        canvasGroup.alpha = 0f;
    }


    /// <summary>
    /// The target y is the current (reset) y plus the offset, so this must run after ResetSection
    /// for the section to land on its base position. A missing CanvasGroup only skips the fade.
    /// </summary>
    private void AddSectionAnimation(Sequence sequence, RectTransform section, CanvasGroup canvasGroup, float atTime)
    {
        if (section == null)
            return;

        sequence.Insert(
            atTime,
            section.DOAnchorPosY(section.anchoredPosition.y + sectionMoveOffset, sectionMoveDuration)
                .SetEase(Ease.OutCubic)
        );

        sequence.Insert(
            atTime,
            section.DOScale(1f, sectionMoveDuration)
                .SetEase(Ease.OutBack)
        );

        if (canvasGroup != null)
        {
            sequence.Insert(
                atTime,
                canvasGroup.DOFade(1f, sectionFadeDuration)
            );
        }
    }

    /// <summary>
    /// Moves the element back by sideMoveOffset toward the centre and up 20. This undoes
    /// ResetBannerElement's offset while it scales to 1. The fade finishes at 80% of the move
    /// duration.
    /// </summary>
    private void AddSideElementAnimation(Sequence sequence, RectTransform element, bool isLeft, float delay)
    {
        if (element == null)
            return;

        float startX = element.anchoredPosition.x;
        float startY = element.anchoredPosition.y;

        var canvasGroup = element.GetComponent<CanvasGroup>();
        if (canvasGroup == null)
            canvasGroup = element.gameObject.AddComponent<CanvasGroup>();

        sequence.Insert(
            delay,
            element.DOAnchorPos(
                    new Vector2(startX + (isLeft ? sideMoveOffset : -sideMoveOffset), startY + 20f),
                    bannerElementDuration
                )
                .SetEase(Ease.OutBack)
        );

        sequence.Insert(
            delay,
            element.DOScale(1f, bannerElementDuration)
                .SetEase(Ease.OutBack)
        );

        sequence.Insert(
            delay,
            canvasGroup.DOFade(1f, bannerElementDuration * 0.8f)
        );
    }

    /// <summary>
    /// A single-game lottery shows one connect key. A multi-game lottery shows the key root plus
    /// each of the six keys whose game family it includes. With no lottery, both the single key and
    /// the root are hidden.
    /// </summary>
    private void UpdateGameConnectKeys()
    {
        bool isMultiGame = currentLottery != null && currentLottery.IsMultiGameLottery();

        SetGameObjectActive(singleGameConnectKey, currentLottery != null && !isMultiGame);
        SetGameObjectActive(multiGameKeysRoot, isMultiGame);

        if (!isMultiGame)
        {
            SetGameObjectActive(snake, false);
            SetGameObjectActive(mench, false);
            SetGameObjectActive(dooz, false);
            SetGameObjectActive(hokm, false);
            SetGameObjectActive(backgammoon, false);
            SetGameObjectActive(uno, false);
            return;
        }

        SetGameObjectActive(snake, LotteryIncludesGameFamily(SnakeGameId));
        SetGameObjectActive(mench, LotteryIncludesGameFamily(MenchGameId));
        SetGameObjectActive(dooz, LotteryIncludesGameFamily(DoozGameId));
        SetGameObjectActive(hokm, LotteryIncludesGameFamily(HokmGameId));
        SetGameObjectActive(backgammoon, LotteryIncludesGameFamily(BackgammoonGameId));
        SetGameObjectActive(uno, LotteryIncludesGameFamily(UnoGameId));
    }

    /// <summary>
    /// A family is matched by its base id or the id right after it. Example: base id 3 matches a
    /// lottery that includes game 3 or game 4.
    /// </summary>
    private bool LotteryIncludesGameFamily(int onlineGameId)
    {
        if (currentLottery == null)
            return false;

        return currentLottery.IncludesGame(onlineGameId) || currentLottery.IncludesGame(onlineGameId + 1);
    }

    private static void SetGameObjectActive(GameObject target, bool active)
    {
        if (target != null)
            target.SetActive(active);
    }

    /// <summary>
    /// Returns true once the toast is shown, so button handlers stop instead of opening anything
    /// for a finished lottery.
    /// </summary>
    private bool TryShowEndedLotteryToast()
    {
        if (currentLottery == null || GetEventState(currentLottery) != LotteryEventState.Ended)
            return false;

        PopupManager.Instance.ShowToast(ToastRequest.Success("رویداد جایزه ویژه به پایان رسید", 2f));
        return true;
    }

    /// <summary>
    /// Quick-match entry for a single-game lottery. Multi-game lotteries return silently because
    /// their own keys call OpenGameInfoPage. A missing game id or game list closes the panel. Being
    /// offline shows an alert and keeps the panel open.
    /// </summary>
    public void OpenGamePanel()
    {
        if (TryShowEndedLotteryToast())
        {
            return;
        }

        if (currentLottery != null && currentLottery.IsMultiGameLottery())
        {
            return;
        }

        AnalyticsManager.LogEvent("lottery_open_quickmatch_panel");

        if (!gameIdForGamePanel.HasValue || PanelGame == null || PanelGame.gameListForShow == null)
        {
            ClosePanel();
            return;
        }

        // Matches on the online game id only, unlike OpenGameInfoPage, which also accepts the list
        // entry's own id.
        var gameListForShow = PanelGame.gameListForShow.FirstOrDefault(g => g.gameOnline != null && g.gameOnline.Id == gameIdForGamePanel.Value);
        if (gameListForShow == null)
        {
            ClosePanel();
            return;
        }

        if(!NetworkConnectionCheck.Instance.IsOnline)
        {
            PopupManager.Instance.ShowAlert("قطع ارتباط", "دسترسی به سرور رازی ندارم!", "OK");
            return;
        }

        SoundManager.Instance.Play(SoundType.ButtonClick);

        if (gameListForShow.gameOnline != null)
        {
            // Only an entry whose online state equals 1 starts a match. In every other case the
            // panel just closes below.
            if (gameListForShow.gameOnline.State == 1)
            {
                SelvoroManager.Instance.gamesManager.ActiveGame = gameListForShow.gameOnline;
                gameListForShow.gameOnline.room = new Room().CreateRoom(gameListForShow.gameOnline);
                // Takes the chest id of the first chest entry for the active game. A missing chest
                // id becomes 0 through GetValueOrDefault.
                SelvoroManager.Instance.socketController.QuickMatchWithLottery(SelvoroManager.Instance.gamesManager.ActiveGame,
                    Helper.GetChestGameListFromGame(SelvoroManager.Instance.gamesManager.ActiveGame)[0].ChestId.GetValueOrDefault());
                SelvoroManager.Instance.uiManager.ShowPanel(PanelType.PanelQuickMatch130);
                SoundManager.Instance.Play(SoundType.MainMenuBottomButton);
            }
        }


        ClosePanel();
    }

    public void OpenSnakeGamePanel() => OpenGameInfoPage(SnakeGameId, "snake");

    public void OpenMenchGamePanel() => OpenGameInfoPage(MenchGameId, "mench");

    public void OpenDoozGamePanel() => OpenGameInfoPage(DoozGameId, "dooz");

    public void OpenHokmGamePanel() => OpenGameInfoPage(HokmGameId, "hokm");

    public void OpenBackgammoonGamePanel() => OpenGameInfoPage(BackgammoonGameId, "backgammoon");

    public void OpenUnoGamePanel() => OpenGameInfoPage(UnoGameId, "uno");

    /// <summary>
    /// Each multi-game key routes here with its base id and a name used in the analytics event and
    /// the warning log. An entry matches by its own id or by its online game's id, and the lottery
    /// panel is closed before the info panel opens.
    /// </summary>
    private void OpenGameInfoPage(int onlineGameId, string keyName)
    {
        if (TryShowEndedLotteryToast())
        {
            return;
        }

        AnalyticsManager.LogEvent("lottery_open_game_info_" + keyName);
        SoundManager.Instance.Play(SoundType.ButtonClick);

        if (PanelGame == null || PanelGame.gameListForShow == null)
        {
            ClosePanel();
            return;
        }

        var gameListForShow = PanelGame.gameListForShow.FirstOrDefault(g =>
            g != null && (g.Id == onlineGameId || (g.gameOnline != null && g.gameOnline.Id == onlineGameId)));

        if (gameListForShow == null)
        {
            SelvoroLog.Warning($"[LotteryEventController] GameListForShow not found for key={keyName} id={onlineGameId}");
            ClosePanel();
            return;
        }

        // Close lottery panel first, then open the game info page.
        ClosePanel();

        // The lottery panel is already closed at this point, so a missing info panel leaves
        // nothing open.
        if (SelvoroManager.Instance == null ||
            SelvoroManager.Instance.uiManager == null ||
            SelvoroManager.Instance.uiManager.PanelDictionary == null ||
            !SelvoroManager.Instance.uiManager.PanelDictionary.ContainsKey(PanelType.PanelGameInfo21))
        {
            return;
        }

        var panelObj = SelvoroManager.Instance.uiManager.PanelDictionary[PanelType.PanelGameInfo21].gameObject;
        panelObj.SetActive(true);
        var panel = panelObj.GetComponent<PanelGameInfo>();
        panel.SetData(gameListForShow);
    }

    /// <summary>
    /// Looks for a cached copy under persistentDataPath first and loads it at 250x250. Otherwise it
    /// downloads the bytes, builds the sprite and saves the bytes to the same path for next time.
    /// An empty download logs an error and leaves the sprite unchanged.
    /// </summary>
    private async Task LoadImage(Image image, string imagePath)
    {
        if (image == null || string.IsNullOrEmpty(imagePath))
            return;

        string localPath = System.IO.Path.Combine(Application.persistentDataPath, imagePath);

        if (SelvoroManager.instance != null
            && SelvoroManager.instance.fileManagerController != null
            && SelvoroManager.instance.fileManagerController.fileManager != null
            && SelvoroManager.instance.fileManagerController.fileManager.CheckForExistFile(localPath))
        {
            var sprite = SelvoroManager.instance.fileManagerController.fileManager.GetSpriteFromFile(localPath, 250, 250);
            image.sprite = sprite;
        }
        else if (SelvoroManager.instance != null && SelvoroManager.instance.appApi != null)
        {
            var bytes = await SelvoroManager.instance.appApi.DownloadImageAsync(imagePath);
            if (bytes != null && bytes.Length > 0)
            {
                var sprite = Utility.ByteToSprite(bytes);
                image.sprite = sprite;
                SelvoroManager.instance.fileManagerController.fileManager.SaveByte(localPath, bytes);
            }
            else
            {
                SelvoroLog.Error("Failed to load image from path: " + imagePath);
            }
        }
    }
    /// <summary>
    /// Opening returns immediately, and the warning is logged only when no history panel is
    /// assigned.
    /// </summary>
    public void OpenHistoryPanel()
    {
        if(historyPanel != null)
        {
            historyPanel.SetActive(true);
            return;
        }

        SelvoroLog.Warning("[LotteryEventController] History Panel is not assigned in the inspector!");
    }

}
