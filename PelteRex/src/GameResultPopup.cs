/*
 * Shows the end-of-game reward popup for the signed-in user and drives it through fade-in, idle
 * and fade-out. Update polls the shared user data each frame. When a result list arrives,
 * InitialGameResultPopup picks this user's entry, chooses one of four popups (win or lose, lottery
 * or not) and wraps it in a PopupView. It then fills the reward texts and starts the animator.
 * Close-button taps first speed up the fade-in, then start the fade-out. The fade-out flies
 * currency icons, waits, hides everything and starts a watcher that launches the daily prize
 * tutorial. activePopup and the two coroutine fields are the state these steps share.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

public class GameResultPopup : MonoBehaviour
{
    /// <summary>
    /// Animator parameter names: the integer "state" selects the popup phase and the float "speed"
    /// scales playback.
    /// </summary>
    private const string ParamState = "state";
    private const string ParamSpeed = "speed";

    /// <summary>
    /// Values written to the "state" parameter: Show writes 1, SpeedUpFadeIn writes 2 and
    /// StartFadeOut writes 3.
    /// </summary>
    private const int StateFadeIn = 1;
    private const int StateFastForward = 2;
    private const int StateFadeOut = 3;

    private const float SpeedNormal = 1f;
    /// <summary>
    /// The fast-forward multiplier: at 3, a fade-in plays in a third of its normal time.
    /// </summary>
    private const float SpeedFast = 3f;

    /// <summary>
    /// WaitForFadeOutAndHide waits this long in scaled time before deactivating the popups. It does
    /// not read the clip length, so the fade-out animation must fit inside it.
    /// </summary>
    private const float FadeOutWaitSeconds = 1f;

    /// <summary>
    /// GetPopupView builds a new one for each result. The state name strings must match the
    /// Animator's state names, because the IsIn methods compare names on layer 0.
    /// </summary>
    [System.Serializable]
    public class PopupView
    {
        public GameObject root;
        public Animator animator;

        public AudioClip fadeInClip;
        public AudioClip fadeOutClip;

        [Header("Reward Texts")]
        public Text coinText;
        public Text gemText;
        public Text ticketText;
        public Text rankText;
        public Text scoreText;

        [Header("Animation State Names")]
        public string animStateFadeIn = "GameResultWinPopupAnimationFadeIn";
        public string animStateIdle = "GameResultWinPopupAnimationIdle";
        public string animStateFadeOut = "GameResultWinPopupAnimationFadeOut";

        /// <summary>
        /// Only StartFadeOut sets this, and Show and Hide clear it. Once set, it blocks further
        /// speed-up and fade-out requests.
        /// </summary>
        public bool IsClosing { get; private set; }

        public void Show()
        {
            IsClosing = false;

            if (root != null)
                root.SetActive(true);

            if (animator == null)
                return;

            // Rebind plus a zero-length Update puts the animator back in its default state at
            // once. A popup reused after an earlier result therefore restarts its fade-in from the
            // beginning.
            animator.Rebind();
            animator.Update(0f);
            animator.SetFloat(ParamSpeed, SpeedNormal);
            animator.SetInteger(ParamState, StateFadeIn);
        }

        public void Hide()
        {
            IsClosing = false;

            if (root != null)
                root.SetActive(false);
        }

        public bool IsInFadeIn()
        {
            if (animator == null)
                return false;

            // Reads only the current state of layer 0, so during a transition it still reports the
            // state being left.
            return animator.GetCurrentAnimatorStateInfo(0).IsName(animStateFadeIn);
        }

        public bool IsInIdle()
        {
            if (animator == null)
                return false;

            return animator.GetCurrentAnimatorStateInfo(0).IsName(animStateIdle);
        }

        public bool IsInFadeOut()
        {
            if (animator == null)
                return false;

            return animator.GetCurrentAnimatorStateInfo(0).IsName(animStateFadeOut);
        }

        public void SpeedUpFadeIn()
        {
            // Ignored once closing has begun, so a late tap cannot push a fading-out animator back
            // into fast-forward.
            if (animator == null || IsClosing)
                return;

            animator.SetFloat(ParamSpeed, SpeedFast);
            animator.SetInteger(ParamState, StateFastForward);
        }

        public void StartFadeOut()
        {
            if (animator == null || IsClosing)
                return;

            IsClosing = true;
            animator.SetFloat(ParamSpeed, SpeedNormal);
            animator.SetInteger(ParamState, StateFadeOut);
        }

        /// <summary>
        /// Maps main unit ids to text slots: 1 coin, 2 gem, 3 ticket, 4 rank, 9 score. Any other
        /// id, or a slot this view left unset, gives null, and callers skip that prize.
        /// </summary>
        public Text GetText(int unitId)
        {
            switch (unitId)
            {
                case 1: return coinText;
                case 2: return gemText;
                case 3: return ticketText;
                case 4: return rankText;
                case 9: return scoreText;
                default: return null;
            }
        }
    }

    [Header("Win")]
    [Space(20)]
    public GameObject gameResultWinPopup;
    public Animator gameResultWinPopupAnaimator;

    public AudioClip winPopupFadeInAudioClip;
    public AudioClip winPopupFadeOutAudioClip;

    public Text winPopupCoinText;
    public Text winPopupGemText;
    public Text winPopupTicketText;
    public Text winPopupRankText;
    public Text winPopupScoreText;

    [Header("Lose")]
    [Space(20)]
    public GameObject gameResultLosePopup;
    public Animator gameResultLosePopupAnaimator;

    public AudioClip losePopupFadeInAudioClip;
    public AudioClip losePopupFadeOutAudioClip;

    public Text losePopupCoinText;
    public Text losePopupGemText;
    public Text losePopupTicketText;
    public Text losePopupRankText;
    public Text losePopupScoreText;

    [Header("Lottery Result")]
    [Space(20)]
    public bool isLottery;

    [Header("Lottery Win")]
    [Space(20)]
    public GameObject gameResultLotteryWinPopup;
    public Animator gameResultLotteryWinPopupAnaimator;

    public Text lotteryWinPopupTicketText;
    public Text lotteryWinPopupRankText;
    public Text lotteryWinPopupScoreText;

    [Header("Lottery Lose")]
    [Space(20)]
    public GameObject gameResultLotteryLosePopup;
    public Animator gameResultLotteryLosePopupAnaimator;

    public Text lotteryLosePopupTicketText;
    public Text lotteryLosePopupRankText;
    public Text lotteryLosePopupScoreText;

    [Space(20)]
    public Button closeButton;

    /// <summary>
    /// Index in gameResults of the entry whose UserId matches the signed-in user. It stays -1 until
    /// a match is found, and HasValidCurrentResult checks it before every use.
    /// </summary>
    private int userGameResultIndex = -1;
    private List<GameResult> gameResults = new List<GameResult>();
    /// <summary>
    /// The view now on screen, or null when none is shown. StartDailyPrizeTutorialWhenReady waits
    /// for it to become null.
    /// </summary>
    private PopupView activePopup;
    /// <summary>
    /// Ensures only one wait-and-hide runs at a time.
    /// </summary>
    private bool fadeOutCompletionRunning;
    private Coroutine resultTutorialCoroutine;
    private Coroutine dailyPrizeTutorialCoroutine;

    /// <summary>
    /// The listener added here is removed in OnDestroy.
    /// </summary>
    private void Start()
    {
        if (closeButton != null)
            closeButton.onClick.AddListener(OnCloseButtonClick);
    }

    private void OnDestroy()
    {
        if (closeButton != null)
            closeButton.onClick.RemoveListener(OnCloseButtonClick);
    }

    /// <summary>
    /// Clearing the shared list before handling it means each delivered result list is processed
    /// once, not every frame.
    /// </summary>
    private void Update()
    {
        var gameresult = SelvoroManager.Instance?.userData?.gameResult;
        if (gameresult == null || gameresult.Count == 0)
            return;

        SelvoroManager.Instance.userData.gameResult = null;
        // Reset here so InitialGameResultPopup recomputes it from the new result.
        isLottery = false;
        OnGameResultReceived(gameresult);
    }

    public void OnGameResultReceived(List<GameResult> results)
    {
        if (results == null || results.Count == 0)
            return;

        // Stopping the daily prize watcher keeps that tutorial from starting under the new popup.
        // Restarting the result tutorial coroutine counts its two seconds from this result.
        if (dailyPrizeTutorialCoroutine != null)
        {
            StopCoroutine(dailyPrizeTutorialCoroutine);
            dailyPrizeTutorialCoroutine = null;
        }

        if (resultTutorialCoroutine != null)
            StopCoroutine(resultTutorialCoroutine);

        gameResults = results;
        InitialGameResultPopup();
        resultTutorialCoroutine = StartCoroutine(StartTutorialWithDelay());
    }

    public void InitialGameResultPopup()
    {
        int? currentUserId = SelvoroManager.Instance?.userData?.user?.Id;
        if (currentUserId == null || gameResults == null || gameResults.Count == 0)
            return;

        // FindIndex gives -1 when no entry belongs to the user. HasValidCurrentResult then stops
        // here, with gameResults already replaced but nothing shown.
        userGameResultIndex = gameResults.FindIndex(r => r != null && r.UserId == currentUserId);
        if (!HasValidCurrentResult())
            return;
        AnalyticsManager.LogEvent("GameReward:Start");

        if (closeButton != null)
            closeButton.gameObject.SetActive(true);

        // All four popups are hidden and every text reset first, so no popup or amount from an
        // earlier result shows through.
        HideAllPopups();
        ResetAllTexts();

        GameResult gameResult = gameResults[userGameResultIndex];
        List<PrizeGameResult> prizes = gameResult.prizeGameResults;

        isLottery = CheckThisGameResultIsLotteryResult(gameResult);

        var localData = SelvoroManager.Instance?.userData?.localData;
        if (isLottery)
        {
            // The phone prompt appears at most twice across sessions. It needs
            // Utility.IsValidPhone to return null for the user's phone number and local data to
            // exist. The count is incremented and saved to file before the dialog opens.
            if (Utility.IsValidPhone(SelvoroManager.Instance?.userData?.user?.PhoneNumber)==null && localData != null && localData.lotteryPhonePromptDisplayCount < 2)
            {
                localData.lotteryPhonePromptDisplayCount++;
                SelvoroManager.Instance.fileManagerController?.fileManager?.SaveLocalDataOnFile(localData);
                DialogRequest dialogResult = DialogRequest.Create("برای ورود به لاتاری شمارتو وارد کن").AddButton("بعدا", DialogButtonStyle.Red).AddButton("باشه", DialogButtonStyle.Purple, EditProfilePhoneNumberButtonClick).SetCloseOnBackground(true).Build();
                PopupManager.Instance.ShowDialog(dialogResult);
            }
        }

        // For a state other than Win or Lose, the view has no root or animator. Show then only
        // resets IsClosing, and close taps match no animator state.
        activePopup = GetPopupView(gameResult.GameState, isLottery);
        if (activePopup == null)
            return;

        FillPrizeTexts(activePopup, prizes);
        activePopup.Show();
        // Clips are chosen by win or lose alone, so lottery popups play the same sounds as regular
        // ones.
        PlaySound(gameResult.GameState, true);
    }

    void EditProfilePhoneNumberButtonClick()
    {
        SelvoroManager.Instance?.uiManager?.ShowPanelOnThisPanel(PanelType.PanelProfileUpdatePhoneNumber205);
    }

    /// <summary>
    /// A tap during fade-in only speeds it up; a tap in idle closes the popup. Taps while closing
    /// or in any other state are ignored, so skipping straight to close takes two taps.
    /// </summary>
    private void OnCloseButtonClick()
    {
        if (!HasValidCurrentResult() || activePopup == null)
            return;

        if (activePopup.IsClosing || activePopup.IsInFadeOut())
            return;

        if (activePopup.IsInFadeIn())
        {
            activePopup.SpeedUpFadeIn();
            return;
        }

        if (activePopup.IsInIdle())
            StartCloseSequence();
    }

    private void StartCloseSequence()
    {
        // Repeats the tap guards because this method can also be reached without a tap. The
        // IsClosing check makes a repeated call do nothing.
        if (!HasValidCurrentResult() || activePopup == null || activePopup.IsClosing)
            return;

        // Stops a pending result tutorial so it cannot start over a popup that is closing.
        if (resultTutorialCoroutine != null)
        {
            StopCoroutine(resultTutorialCoroutine);
            resultTutorialCoroutine = null;
        }

        GameResult gameResult = gameResults[userGameResultIndex];
        List<PrizeGameResult> prizes = gameResult.prizeGameResults;

        // Icons start from the reward texts' positions, so they are launched before the fade-out
        // moves or hides those texts.
        PlayCurrencyAnimations(activePopup, prizes);
        PlaySound(gameResult.GameState, false);

        activePopup.StartFadeOut();
        // Not awaited: the method returns at once, and the hide happens after the delay.
        WaitForFadeOutAndHide();
    }

    private async UniTaskVoid WaitForFadeOutAndHide()
    {
        if (fadeOutCompletionRunning)
            return;

        fadeOutCompletionRunning = true;
        AnalyticsManager.LogEvent("GameReward:End");

        if (closeButton != null)
            closeButton.gameObject.SetActive(false);

        // Uses scaled time, so lowering Time.timeScale stretches the wait.
        await UniTask.Delay(System.TimeSpan.FromSeconds(FadeOutWaitSeconds), ignoreTimeScale: false);

        HideAllPopups();
        // Clearing activePopup is what lets the daily prize watcher loop run. StartCoroutine
        // cannot start on an inactive behaviour, hence the isActiveAndEnabled check.
        activePopup = null;
        fadeOutCompletionRunning = false;

        if (isActiveAndEnabled)
            dailyPrizeTutorialCoroutine = StartCoroutine(StartDailyPrizeTutorialWhenReady());
    }

    /// <summary>
    /// Writes each prize amount into the text slot for its unit. Zero amounts and unmapped units
    /// keep the "_" from ResetAllTexts, and a later prize with the same unit overwrites an earlier
    /// one.
    /// </summary>
    private void FillPrizeTexts(PopupView popup, List<PrizeGameResult> prizes)
    {
        if (prizes == null)
            return;

        foreach (var prize in prizes)
        {
            if (prize == null)
                continue;

            if (prize.Amount == 0)
                continue;

            if (!prize.MainUnitId.HasValue)
                continue;

            Text targetText = popup.GetText(prize.MainUnitId.Value);
            if (targetText != null)
                targetText.text = prize.Amount.ToString();
        }
    }

    /// <summary>
    /// Flies one icon per unit won from the reward text to the currency display. Only prizes that
    /// are nonzero, have a currency type and have a text slot in this view take part.
    /// </summary>
    private void PlayCurrencyAnimations(PopupView popup, List<PrizeGameResult> prizes)
    {
        if (prizes == null || CurrencyAnimationManager.Instance == null)
            return;

        foreach (var prize in prizes)
        {
            if (prize == null)
                continue;

            if (prize.Amount == 0)
                continue;

            if (!prize.MainUnitId.HasValue)
                continue;

            int mainUnitId = prize.MainUnitId.Value;
            CurrencyType? currencyType = GetCurrencyType(mainUnitId);

            if (currencyType == null)
                continue;

            Text targetText = popup.GetText(mainUnitId);
            if (targetText == null)
                continue;

            // A null Amount is not equal to 0, so it passes the check above and becomes 0 here.
            long winAmount = prize.Amount.GetValueOrDefault();
            // The display starts from the balance before the reward. A player who now holds 150
            // coins and won 50 starts the count at 100.
            long previousValue = GetCurrentPlayerValue(mainUnitId) - winAmount;

            CurrencyAnimationManager.Instance.PlayFromTransformToDefaultCurrencyPos(
                type: currencyType.Value,
                worldPos: targetText.transform.position,
                iconCount: (int)winAmount,
                totalAmount: winAmount,
                currentPlayerValue: previousValue
            );
        }
    }

    /// <summary>
    /// Only coin, diamond and ticket map to a currency type, so rank (4) and score (9) prizes never
    /// animate.
    /// </summary>
    private static CurrencyType? GetCurrencyType(int unitId)
    {
        switch (unitId)
        {
            case 1:
                return CurrencyType.Coin;
            case 2:
                return CurrencyType.Diamond;
            case 3:
                return CurrencyType.Ticket;
            default:
                return null;
        }
    }

    private void PlaySound(GameResult.State state, bool fadeIn)
    {
        AudioClip clip;

        if (fadeIn)
            clip = state == GameResult.State.Win ? winPopupFadeInAudioClip : losePopupFadeInAudioClip;
        else
            clip = state == GameResult.State.Win ? winPopupFadeOutAudioClip : losePopupFadeOutAudioClip;

        if (clip != null)
            SoundManager.Instance?.Play(clip);
    }

    /// <summary>
    /// The field is cleared before the tutorial starts, so later StopCoroutine calls no longer
    /// target this finished coroutine.
    /// </summary>
    IEnumerator StartTutorialWithDelay()
    {
        const float delayTutorial = 2f;
        yield return new WaitForSeconds(delayTutorial);

        resultTutorialCoroutine = null;
        var tutorialManager = TutorialManager.Instance;
        if (tutorialManager == null)
            yield break;

        tutorialManager.StartTutorial("gameResult");
    }

    /// <summary>
    /// Checks once per frame while no popup is shown. It ends when the daily prize tutorial is
    /// already completed or has just been started. It keeps waiting while the TutorialManager is
    /// missing, another tutorial is running or no registered daily prize button is active in the
    /// hierarchy.
    /// </summary>
    IEnumerator StartDailyPrizeTutorialWhenReady()
    {
        while (isActiveAndEnabled && activePopup == null)
        {
            TutorialManager tutorialManager = TutorialManager.Instance;
            if (tutorialManager != null)
            {
                if (tutorialManager.IsTutorialCompleted("DailyPrize"))
                    break;

                List<RectTransform> dailyPrizeTargets = TutorialTargetRegistry.GetHighlightTargets("DailyPrizeButton");
                bool hasDailyPrizeTarget = dailyPrizeTargets != null && dailyPrizeTargets.Any(target => target != null && target.gameObject.activeInHierarchy);

                if (!tutorialManager.IsTutorialActive && hasDailyPrizeTarget)
                {
                    tutorialManager.StartTutorial("DailyPrize");
                    break;
                }
            }

            yield return null;
        }

        dailyPrizeTutorialCoroutine = null;
    }

    /// <summary>
    /// Returns a new view that copies the serialized references. Lottery views get only ticket,
    /// rank and score slots and no clips, so coin and gem prizes are not shown in them.
    /// </summary>
    private PopupView GetPopupView(GameResult.State state, bool lottery)
    {
        PopupView popup = new PopupView();

        if (state == GameResult.State.Win)
        {
            if (lottery)
            {
                popup.root = gameResultLotteryWinPopup;
                popup.animator = gameResultLotteryWinPopupAnaimator;

                popup.ticketText = lotteryWinPopupTicketText;
                popup.rankText = lotteryWinPopupRankText;
                popup.scoreText = lotteryWinPopupScoreText;

                popup.animStateFadeIn = "GameResultLotteryWinPopupAnimationFadeIn";
                popup.animStateIdle = "GameResultLotteryWinPopupAnimationIdle";
                popup.animStateFadeOut = "GameResultLotteryWinPopupAnimationFadeOut";
            }
            else
            {
                popup.root = gameResultWinPopup;
                popup.animator = gameResultWinPopupAnaimator;

                popup.fadeInClip = winPopupFadeInAudioClip;
                popup.fadeOutClip = winPopupFadeOutAudioClip;

                popup.coinText = winPopupCoinText;
                popup.gemText = winPopupGemText;
                popup.ticketText = winPopupTicketText;
                popup.rankText = winPopupRankText;
                popup.scoreText = winPopupScoreText;
            }
        }
        else if (state == GameResult.State.Lose)
        {
            if (lottery)
            {
                popup.root = gameResultLotteryLosePopup;
                popup.animator = gameResultLotteryLosePopupAnaimator;

                popup.ticketText = lotteryLosePopupTicketText;
                popup.rankText = lotteryLosePopupRankText;
                popup.scoreText = lotteryLosePopupScoreText;

                popup.animStateFadeIn = "GameResultLotteryWinPopupAnimationFadeIn";
                popup.animStateIdle = "GameResultLotteryWinPopupAnimationIdle";
                popup.animStateFadeOut = "GameResultLotteryWinPopupAnimationFadeOut";
            }
            else
            {
                popup.root = gameResultLosePopup;
                popup.animator = gameResultLosePopupAnaimator;

                popup.fadeInClip = losePopupFadeInAudioClip;
                popup.fadeOutClip = losePopupFadeOutAudioClip;

                popup.coinText = losePopupCoinText;
                popup.gemText = losePopupGemText;
                popup.ticketText = losePopupTicketText;
                popup.rankText = losePopupRankText;
                popup.scoreText = losePopupScoreText;
            }
        }

        return popup;
    }

    /// <summary>
    /// A result counts as lottery when flagged, or when it holds a ticket prize (unit 3) whose
    /// Amount is not 0, a null Amount included.
    /// </summary>
    private bool CheckThisGameResultIsLotteryResult(GameResult gameResult)
    {
        if (gameResult == null)
            return false;

        if (gameResult.IsLottery)
            return true;

        // A null prize list, as in FillPrizeTexts, holds no ticket prize.
        if (gameResult.prizeGameResults == null)
            return false;

        foreach (var prize in gameResult.prizeGameResults)
        {
            if (prize == null)
                continue;

            if (!prize.MainUnitId.HasValue)
                continue;

            if (prize.MainUnitId.Value == 3 && prize.Amount!=0)
                return true;
        }

        return false;
    }

    /// <summary>
    /// True only when the index points inside the list at a non-null entry. Every use of
    /// gameResults[userGameResultIndex] checks this first.
    /// </summary>
    private bool HasValidCurrentResult()
    {
        return gameResults != null &&
               userGameResultIndex >= 0 &&
               userGameResultIndex < gameResults.Count &&
               gameResults[userGameResultIndex] != null;
    }

    /// <summary>
    /// Returns the first matching unit's amount. A missing list, a missing unit or a null amount
    /// gives 0.
    /// </summary>
    private long GetCurrentPlayerValue(int mainUnitId)
    {
        List<UserMainUnit> userMainUnits = SelvoroManager.Instance?.userData?.userMainUnit;
        if (userMainUnits == null)
            return 0;

        UserMainUnit unit = userMainUnits.FirstOrDefault(x => x.IdMainUnit == mainUnitId);
        if (unit == null)
            return 0;

        return unit.Amount.GetValueOrDefault();
    }

    private void HideAllPopups()
    {
        if (gameResultWinPopup != null)
            gameResultWinPopup.SetActive(false);

        if (gameResultLosePopup != null)
            gameResultLosePopup.SetActive(false);

        if (gameResultLotteryWinPopup != null)
            gameResultLotteryWinPopup.SetActive(false);

        if (gameResultLotteryLosePopup != null)
            gameResultLotteryLosePopup.SetActive(false);
    }

    /// <summary>
    /// Puts "_" in every slot of all four popups, so any prize that FillPrizeTexts skips still
    /// shows a placeholder.
    /// </summary>
    private void ResetAllTexts()
    {
        SetTextSafe(winPopupCoinText, "_");
        SetTextSafe(winPopupGemText, "_");
        SetTextSafe(winPopupTicketText, "_");
        SetTextSafe(winPopupRankText, "_");
        SetTextSafe(winPopupScoreText, "_");

        SetTextSafe(losePopupCoinText, "_");
        SetTextSafe(losePopupGemText, "_");
        SetTextSafe(losePopupTicketText, "_");
        SetTextSafe(losePopupRankText, "_");
        SetTextSafe(losePopupScoreText, "_");

        SetTextSafe(lotteryWinPopupTicketText, "_");
        SetTextSafe(lotteryWinPopupRankText, "_");
        SetTextSafe(lotteryWinPopupScoreText, "_");

        SetTextSafe(lotteryLosePopupTicketText, "_");
        SetTextSafe(lotteryLosePopupRankText, "_");
        SetTextSafe(lotteryLosePopupScoreText, "_");
    }

    private static void SetTextSafe(Text text, string value)
    {
        if (text != null)
            text.text = value;
    }
}
