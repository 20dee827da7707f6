/*
 * Runs the main menu screen. It has a bottom bar of five toggles that slide tab panels in and out,
 * a header that shows the user's coin, diamond and ticket counts, and a pop-out menu with
 * shortcuts, audio switches, sharing and exit. Start wires every listener, builds the _tabs list
 * and turns the game toggle on, which opens the first tab. Each toggle change animates its icon
 * and calls SetActivePanel. That method picks a tab index and hands it to SwipeToPanel, which
 * keeps _currentTabIndex as the only record of the visible tab. OnEnable shows cached currency
 * data, fetches fresh data in the background and queues delayed checks for the tutorial and inbox
 * banners.
 */
using System.Collections;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Selvoro.Model.Referral;
using Selvoro;
using PelteRex.Domain.StoreCore;
using PelteRex.Domain.StoreCore.Channels;
using RTLTMPro;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class MainMenuPanel : PanelBase
{
    [Space(20)]
    [Header("--------------------------------->  Base Panel Setting")]
    public ProfileImage profileImage;
    [Space(20)]
    public Button diamondButton;
    public Text diamondLabelText;
    public Button coinButton;
    public Text coinLabelText;
    public Button ticketButton;
    public Text ticketLabelText;

    [Space(10)]
    public Button menuButton;
    public Button dailyRewardButton;

    [Space(10)]
    public GameObject dailyRewardPanel;

    [Space(20)]
    public GameObject leaderBoardPanel;
    public GameObject socialPanel;
    public GameObject gamePanel;
    public GameObject shopPanel;
    public GameObject supportPanel;
    public GameObject inboxPanel;


    [Space(20)]
    public Toggle leaderBoardButton;
    public Toggle socialButton;
    public Toggle gameButton;
    public Toggle shopButton;
    public Toggle supportButton;

    [Space(30)]
    [Header("Menu")]
    public GameObject mainMenuMenuPanel;
    public Button menuBackgroundCloseButton;
    public Button menuItemProfileButton;
    public Button menuItemProfileButton_InProfileImage;
    public Button menuItemInboxButton;
    public Button menuItemStoreButton;
    public Button menuItemContactButton;
    public Button menuItemSupportButton;
    public Button menuItemShareButton;
    public Button menuItemFriendsButton;
    public Button menuItemSettingButton;
    public Button menuItemMusicOffButton;
    public Button menuItemMusicOnButton;
    public Button menuItemSoundOffButton;
    public Button menuItemSoundOnButton;
    public Button menuItemReportBugButton;
    public Button menuItemExitButton;
    public RTLTextMeshPro selvoroVersionText;


    [Space(20)]
    public GameObject reportBugPanel;

    // ----------------------------
    // UI LOGIC PROPERTY
    // ----------------------------
    private bool leaderBoardButtonIsOn { get; set; }
    /// <summary>
    /// These flags copy each toggle's last reported state and are written by the value-changed
    /// handlers. Tab selection in SetActivePanel reads Toggle.isOn directly and does not use them.
    /// </summary>
    private bool socialButtonIsOn { get; set; }
    private bool gameButtonIsOn { get; set; }
    private bool shopButtonIsOn { get; set; }
    private bool supportButtonIsOn { get; set; }

    // ----------------------------
    // TOGGLE ANIMATION (reactive, press state driven by toggle.isOn)
    // ----------------------------
    [Header("Menu Animation Settings")]
    [SerializeField] private float menuItemAnimDuration = 0.25f;
    /// <summary>
    /// This is the extra delay, in seconds, added for each visible menu item, so items pop in one
    /// after another rather than all at once.
    /// </summary>
    [SerializeField] private float menuItemStaggerDelay = 0.035f;
    [SerializeField] private float toggleDeselectedScale = 0.8f;
    [Space(10)]
    public float toggleLiftAmount = 20f;
    public float toggleAnimDuration = 0.25f;
    /// <summary>
    /// Holds each bottom toggle's icon Y position, keyed by toggle. Registering the same toggle
    /// again overwrites its entry.
    /// </summary>
    private readonly Dictionary<Toggle, float> _toggleOriginalY = new();

    /// <summary>
    /// Captures each toggle's original icon Y position once, at Start, before any
    /// animation touches it.
    /// </summary>
    private void RegisterToggle(Toggle toggle)
    {
        // Child index 2 is taken to be the icon, so each toggle needs at least three children or
        // GetChild throws.
        var icon = toggle.transform.GetChild(2).GetComponent<RectTransform>();
        if (icon != null)
        {
            _toggleOriginalY[toggle] = icon.anchoredPosition.y;
        }
    }

    /// <summary>
    /// Core toggle animation, driven by the toggle's current state rather than
    /// by imperative "do the other animation" calls. Selected: scale to 1.
    /// Deselected: scale smoothly shrinks to <see cref="toggleDeselectedScale"/>.
    /// </summary>
    private void AnimateToggle(Toggle toggle, bool isOn)
    {
        // Uses the same child index 2 as RegisterToggle, so both methods must agree on the
        // toggle's hierarchy.
        var icon = toggle.transform.GetChild(2).GetComponent<RectTransform>();
        if (icon == null)
        {
            return;
        }
        
        // Only X and Y shrink. With the default 0.8, a deselected icon settles at 80% size, while
        // a selected one returns to full size with a slight OutBack overshoot.
        var scale = isOn ? Vector3.one : new Vector3(toggleDeselectedScale, toggleDeselectedScale, 1f);

        icon.DOScale(scale, toggleAnimDuration).SetEase(Ease.OutBack);
    }


    // ----------------------------
    // TAB PANEL SWIPE ANIMATION
    // ----------------------------
    private readonly List<(Toggle toggle, GameObject panel)> _tabs = new();
    /// <summary>
    /// A value of -1 means no tab has been shown yet, and SwipeToPanel treats that as having no old
    /// panel to animate out.
    /// </summary>
    private int _currentTabIndex = -1;

    /// <summary>
    /// The order of these entries fixes the tab indices 0 to 4, and those indices must match the
    /// ones SetActivePanel assigns in its priority chain.
    /// </summary>
    private void InitTabs()
    {
        _tabs.Clear();
        _tabs.Add((leaderBoardButton, leaderBoardPanel));
        _tabs.Add((socialButton,      socialPanel));
        _tabs.Add((gameButton,        gamePanel));
        _tabs.Add((shopButton,        shopPanel));
        _tabs.Add((supportButton,     supportPanel));
    }

    /// <summary>
    /// Swipe to <paramref name="newIndex"/> tab: animates current panel out
    /// to whichever edge it's headed for, then brings the new panel in.
    /// Feels like a swipe gesture between navigation tabs.
    /// </summary>
    private void SwipeToPanel(int newIndex)
    {
        // Reselecting the current tab does nothing, so repeated value-changed events for the same
        // tab do not restart the slide.
        if (newIndex == _currentTabIndex)
        {
            return;
        }

        int oldIndex = _currentTabIndex;
        // The slide distance is this panel's own width, so tab panels are assumed to be as wide as
        // the main menu. Direction follows the index. On the first call oldIndex is -1, so any tab
        // counts as going right and enters from the right edge.
        float panelWidth = (transform as RectTransform).rect.width;
        bool goingRight = newIndex > oldIndex;

        // Animate OUT the old panel
        if (oldIndex >= 0 && oldIndex < _tabs.Count)
        {
            // When moving from tab 2 to tab 4 (going right), the old panel slides to -width and
            // the new one starts at +width. When moving from 4 to 1 both directions flip.
            GameObject oldPanel = _tabs[oldIndex].panel;
            RectTransform oldRect = oldPanel?.GetComponent<RectTransform>();
            if (oldRect != null)
            {
                // DOKill stops a slide still running from a quick earlier switch, so two tweens do
                // not fight over the same position. It also drops that tween's OnComplete, so the
                // panel is not deactivated by an older callback.
                oldRect.DOKill();
                CanvasGroup oldContent = oldPanel.transform.GetChild(0).GetComponent<CanvasGroup>();
                if (oldContent is not null)
                {
                    oldContent.DOFade(0f, toggleAnimDuration * 0.5f);
                }

                oldRect.DOAnchorPosX(goingRight ? -panelWidth : panelWidth, toggleAnimDuration)
                    .SetEase(Ease.InOutCubic)
                    .OnComplete(() =>
                    {
                        oldPanel.SetActive(false);
                        // Reset content alpha so the panel is clean for its
                        // next activation.
                        if (oldContent != null) oldContent.alpha = 1f;
                    });
            }
        }

        // Animate IN the new panel
        GameObject newPanel = _tabs[newIndex].panel;
        // Each tab panel needs at least one child, because GetChild(0) is read for its
        // CanvasGroup. A missing CanvasGroup only skips the fade.
        if (newPanel != null)
        {
            RectTransform panelRect = newPanel.GetComponent<RectTransform>();
            panelRect.DOKill();

            // Only X animates, so the panel keeps whatever Y it already had and always comes to
            // rest at X 0.
            float restY = panelRect.anchoredPosition.y;

            newPanel.SetActive(true);
            CanvasGroup newContent = newPanel.transform.GetChild(0).GetComponent<CanvasGroup>();
            if (newContent != null)
            {
                newContent.alpha = 0f;
            }

            // Start from its off-screen resting slot…
            panelRect.anchoredPosition = new Vector2(goingRight ? panelWidth : -panelWidth, restY);

            // Animate to its natural rest position
            panelRect.DOAnchorPosX(0, toggleAnimDuration).SetEase(Ease.InOutCubic);
            // With the default duration of 0.25 s, the content fades in over 0.15 s after a 0.1 s
            // delay and finishes as the slide ends. The old content fades out in 0.125 s.
            if (newContent is not null) newContent.DOFade(1f, toggleAnimDuration * 0.6f).SetDelay(toggleAnimDuration * 0.4f);
        }

        // The index updates at once rather than when the slide finishes, so a switch made
        // mid-animation treats this tab as the old one.
        _currentTabIndex = newIndex;
    }

    // ----------------------------
    //  UNITY LIFECYCLE
    // ----------------------------
    void Start()
    {
        // map buttons to functions
        diamondButton.onClick.AddListener(DiamondButtonClick);
        // The currency button handlers are empty, so these listeners are wired but have no effect.
        coinButton.onClick.AddListener(CoinButtonClick);
        ticketButton.onClick.AddListener(TicketButtonClick);
        dailyRewardButton.onClick.AddListener(DailyRewardButtonClick);
        menuButton.onClick.AddListener(MenuButtonClick);

        leaderBoardButton.onValueChanged.AddListener(LeaderBoardButtonOnValueChanged);
        socialButton.onValueChanged.AddListener(SocialButtonOnValueChanged);
        gameButton.onValueChanged.AddListener(GameButtonOnValueChanged);
        shopButton.onValueChanged.AddListener(ShopButtonOnValueChanged);
        supportButton.onValueChanged.AddListener(SupportButtonOnValueChanged);

        menuBackgroundCloseButton.onClick.AddListener(menuBackgroundCloseButtonClick);
        menuItemProfileButton.onClick.AddListener(MenuItemProfileButtonClick);
        menuItemProfileButton_InProfileImage.onClick.AddListener(MenuItemProfileButtonClick);
        menuItemInboxButton.onClick.AddListener(MenuItemInboxButtonClick);
        menuItemStoreButton.onClick.AddListener(MenuItemStoreButtonClick);
        menuItemContactButton.onClick.AddListener(MenuItemContactButtonClick);
        menuItemSupportButton.onClick.AddListener(MenuItemSupportButtonClick);
        menuItemShareButton.onClick.AddListener(MenuItemShareButtonClick);
        menuItemSettingButton.onClick.AddListener(MenuItemSettingButtonClick);
        menuItemMusicOffButton.onClick.AddListener(MenuItemMusicOffButtonClick);
        menuItemMusicOnButton.onClick.AddListener(MenuItemMusicOnButtonClick);
        menuItemSoundOffButton.onClick.AddListener(MenuItemSoundOffButtonClick);
        menuItemSoundOnButton.onClick.AddListener(MenuItemSoundOnButtonClick);
        menuItemFriendsButton.onClick.AddListener(MenuItemFriendsButtonClick);
        menuItemReportBugButton.onClick.AddListener(MenuItemReportBugButtonClick);
        menuItemExitButton.onClick.AddListener(MenuItemExitButtonClick);
        // The version label shows "V " followed by the application version.
        selvoroVersionText.text = "V " + Application.version;

        // This registration runs before any toggle is changed below, so the icon positions
        // recorded are the untouched layout values.
        RegisterToggle(leaderBoardButton);
        RegisterToggle(socialButton);
        RegisterToggle(gameButton);
        RegisterToggle(shopButton);
        RegisterToggle(supportButton);
        WarnIfPanelRefsInvalid();

        InitTabs();

        // Unity's Toggle raises onValueChanged only when the value actually changes. The explicit
        // SetActivePanel call therefore covers the case where the game toggle was already on in
        // the scene. If the handler did fire, the second call exits early because the index is
        // unchanged.
        gameButton.isOn = true;
        SetActivePanel();
    }

    /// <summary>
    /// Profile navigation deactivates this object, so this method runs again each time the panel
    /// comes back. Every return refreshes the data, restarts the music and requeues the coroutines.
    /// </summary>
    void OnEnable()
    {
        AnalyticsManager.LogEvent("MainMenu:Start");
        SelvoroManager.instance.gamesManager.ActiveGame = null;
        // Cached currency values appear immediately. GetUserMainUnit then replaces them after the
        // server reply, without blocking this method.
        UpdateUi();
        GetUserMainUnit().Forget();
        mainMenuMenuPanel.SetActive(false);
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.PlayBackgroundMusic(MusicType.MainMenu, loop: true );
        }

        // Check for rate us popup - only if UI manager is initialized
        if (SelvoroManager.Instance.uiManager.PanelDictionary.Count > 0 && SelvoroManager.Instance.uiManager.ShowPanelOnThisPanel(PanelType.PopupRateUs23))
        {
            // ShowPanelOnThisPanel is called inside the condition, so the popup is put on screen
            // first. Its RateUsPopup is asked to check only when that call returns true.
            SelvoroManager.instance?.uiManager?.PanelDictionary?[PanelType.PopupRateUs23]?.gameObject?.GetComponent<RateUsPopup>()?.CheckShowRateUsPopup();
        }

        // The welcome tutorial is only queued for accounts registered less than 7 days ago.
        if ((System.DateTime.UtcNow - SelvoroManager.instance.userData.user.RegisterDateTime).TotalDays < 7)
        {
            // An account registered 3.5 days ago gives TotalDays 3.5, which is below 7, so the
            // tutorial is queued. At 7.0 days or more it is not.
            StartCoroutine(startTutorialWithDelay());
        }

        // Backup check for pending inbox banners once the main menu is visible.
        StartCoroutine(ShowPendingInboxBannersWhenReady());
    }

    /// <summary>
    /// Waits 2 s of real time, so the delay still runs while Time.timeScale is 0, then looks up the
    /// banner component, including inactive objects.
    /// </summary>
    private IEnumerator ShowPendingInboxBannersWhenReady()
    {
        yield return new WaitForSecondsRealtime(2f);

		// FindObjectsInactive.Include also finds a banner component sitting on a disabled object.
		var autoShower = FindFirstObjectByType<InboxBannerAutoShower>(FindObjectsInactive.Include);
		if (autoShower == null)
		{
			SelvoroLog.Log($"[MainMenuPanel] InboxBannerAutoShower not found");
			yield break;
        }
		SelvoroLog.Log($"[MainMenuPanel] backup: CheckAndShowPendingBanners");
		autoShower.CheckAndShowPendingBanners();
    }

    /// <summary>
    /// Uses scaled time, unlike the banner check, so a zero timeScale stalls this wait.
    /// </summary>
    private IEnumerator startTutorialWithDelay()
    {
        // Wait for a few seconds to give the panel time to fully load
        yield return new WaitForSeconds(1f);

        // Check if the panel is still active
        if (gameObject.activeSelf)
        {
            // The activeSelf check skips the tutorial if the panel was hidden during the
            // one-second wait.
            TutorialManager.Instance.StartTutorial("welcome");
        }
    }

    /// <summary>
    /// Opts this panel into hardware back handling through the PanelBase override below.
    /// </summary>
    protected override bool AllowHardwareBack => true;

    /// <summary>
    /// Back presses are handled from the innermost layer outward: close the pop-out menu, then the
    /// daily reward panel, then let the inbox detail view consume the press. Only after that is the
    /// menu opened.
    /// </summary>
    public override bool TryHandleHardwareBack()
    {
        if (!isActiveAndEnabled || !gameObject.activeInHierarchy)
        {
            return false;
        }

        // A second back press therefore closes the menu that the previous press opened, so the key
        // toggles the menu.
        if (mainMenuMenuPanel != null && mainMenuMenuPanel.activeSelf)
        {
            mainMenuMenuPanel.SetActive(false);
            SoundManager.Instance.Play(SoundType.PopUp);
            return true;
        }

        if (dailyRewardPanel != null && dailyRewardPanel.activeSelf)
        {
            dailyRewardPanel.SetActive(false);
            return true;
        }

        // The `true` argument lets GetComponentInChildren find the detail panel even when it is
        // inactive. The detail panel's own TryHandleHardwareBack decides whether it consumed the
        // press.
        if (inboxPanel != null)
        {
            InboxDetailPanel detailPanel = inboxPanel.GetComponentInChildren<InboxDetailPanel>(true);
            if (detailPanel != null && detailPanel.TryHandleHardwareBack())
            {
                return true;
            }
        }

        // Whenever the menu reference is set, this branch ends every remaining press, so the final
        // return is reached only without a menu.
        if (mainMenuMenuPanel != null)
        {
            mainMenuMenuPanel.SetActive(true);
            SoundManager.Instance.Play(SoundType.PopUp);
            return true;
        }

        // Do NOT close here; swallow the press instead of closing the main menu.
        return true;
    }

    // ----------------------------
    //  GET USER DATA
    // ----------------------------
    public async UniTaskVoid GetUserMainUnit()
    {
        // Exits quietly when the manager, API or user is not ready yet, for example when the panel
        // is enabled during startup.
        if (SelvoroManager.Instance == null || SelvoroManager.Instance.selvoroApi == null || SelvoroManager.Instance.userData?.user == null)
        {
            SelvoroLog.Warning("[MainMenuPanel] GetUserMainUnit skipped — SelvoroManager / selvoroApi / user not ready.");
            return;
        }

        // A null reply leaves the previous currency list and labels as they were.
        var unit = await SelvoroManager.Instance.selvoroApi.GetUserMainUnits(SelvoroManager.Instance.userData.user.Id);
        if (unit is not null)
        {
            SelvoroLog.Success($"Get UserMainUnit data from server");
            SelvoroManager.Instance.userData.userMainUnit = unit;
            UpdateUi();
        }
    }

    // ----------------------------
    //  UPDATE UI
    // ----------------------------
    public void UpdateUi()
    {
        // The profile image updates even when no currency data exists yet, because the early
        // return for missing units comes after it.
        if (SelvoroManager.Instance == null || SelvoroManager.Instance.userData == null)
        {
            return;
        }

        if (SelvoroManager.Instance.userData.user != null && profileImage != null)
        {
            profileImage.SetImageByUser(SelvoroManager.Instance.userData.user);
        }

        var userMainUnits = SelvoroManager.Instance.userData.userMainUnit;
        if (userMainUnits is null)
        {
            return;
        }

        // Main unit id 1 goes to coins, 2 to diamonds and 3 to tickets. A null Amount shows as 0,
        // other ids are ignored, and if an id appears twice the later entry wins.
        for (int i = 0; i < userMainUnits.Count; i++)
        {
            if (userMainUnits[i] == null)
            {
                continue;
            }

            if (userMainUnits[i].IdMainUnit == 1 && coinLabelText != null)
            {
                coinLabelText.text = FormatNumber(userMainUnits[i].Amount ?? 0);
            }
            if (userMainUnits[i].IdMainUnit == 2 && diamondLabelText != null)
            {
                diamondLabelText.text = FormatNumber(userMainUnits[i].Amount ?? 0);
            }

            if (userMainUnits[i].IdMainUnit == 3 && ticketLabelText != null)
            {
                ticketLabelText.text = FormatNumber(userMainUnits[i].Amount ?? 0);
            }
        }
    }

    // ----------------------------
    // BUTTON CLICK EVENTS
    // ----------------------------
    public void DiamondButtonClick()
    {
    }

    public void CoinButtonClick()
    {
    }
    public void TicketButtonClick()
    {
    }
    // ----------------------------
    // TOGGLE BUTTON MAIN MENU EVENT
    // ----------------------------
    public void LeaderBoardButtonOnValueChanged(bool isOn)
    {
        // Each handler follows the same pattern: record the state, animate the icon, re-evaluate
        // the visible tab, and play the navigation sound only for the toggle that turned on.
        leaderBoardButtonIsOn = isOn;
        AnimateToggle(leaderBoardButton, isOn);
        SetActivePanel();
        if (isOn) PlayBottomNavSound();
    }
    public void SocialButtonOnValueChanged(bool isOn)
    {
        socialButtonIsOn = isOn;
        AnimateToggle(socialButton, isOn);
        SetActivePanel();
        if (isOn) PlayBottomNavSound();
    }

    public void GameButtonOnValueChanged(bool isOn)
    {
        gameButtonIsOn = isOn;
        AnimateToggle(gameButton, isOn);
        SetActivePanel();
        if (isOn) PlayBottomNavSound();
    }

    public void ShopButtonOnValueChanged(bool isOn)
    {
        shopButtonIsOn = isOn;
        AnimateToggle(shopButton, isOn);
        SetActivePanel();
        if (isOn) PlayBottomNavSound();
    }

    public void SupportButtonOnValueChanged(bool isOn)
    {
        supportButtonIsOn = isOn;
        AnimateToggle(supportButton, isOn);
        SetActivePanel();
        if (isOn) PlayBottomNavSound();
    }

    /// <summary>
    /// The sound manager may be absent, in which case the navigation sound is skipped.
    /// </summary>
    private void PlayBottomNavSound()
    {
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.Play(SoundType.MainMenuBottomButton);
        }
    }

    /// <summary>
    /// Reads isOn from all five toggles rather than the event argument, so the result is the same
    /// whichever handler calls it.
    /// </summary>
    private void SetActivePanel()
    {
        int newTabIndex = -1;

        // The order acts as a priority. If two toggles report on at once, the lower index wins,
        // for example leaderboard over game.
        if (leaderBoardButton != null && leaderBoardButton.isOn) { newTabIndex = 0; }
        else if (socialButton != null && socialButton.isOn) { newTabIndex = 1; }
        else if (gameButton != null && gameButton.isOn) { newTabIndex = 2; }
        else if (shopButton != null && shopButton.isOn) { newTabIndex = 3; }
        else if (supportButton != null && supportButton.isOn) { newTabIndex = 4; }

        // When every toggle is off, the current panel stays as it is instead of sliding away.
        if (newTabIndex < 0)
        {
            return;
        }

        // The index chosen here must match the order of _tabs built in InitTabs.
        SwipeToPanel(newTabIndex);
    }

    /// <summary>
    /// These checks only log. A panel shared between tabs would be slid out and in by both tabs.
    /// </summary>
    private void WarnIfPanelRefsInvalid()
    {
        if (leaderBoardPanel == null)
        {
            SelvoroLog.Error("[MainMenuPanel] leaderBoardPanel is Missing/None — Leaderboard tab cannot open.");
        }
        if (leaderBoardButton == null)
        {
            SelvoroLog.Error("[MainMenuPanel] leaderBoardButton is Missing/None.");
        }
        // Uses Unity's == on objects, so this catches two tab slots referencing the same
        // GameObject.
        if (leaderBoardPanel != null && gamePanel != null && leaderBoardPanel == gamePanel)
        {
            SelvoroLog.Error("[MainMenuPanel] leaderBoardPanel and gamePanel point to the SAME object.");
        }
        if (leaderBoardPanel != null && supportPanel != null && leaderBoardPanel == supportPanel)
        {
            SelvoroLog.Error("[MainMenuPanel] leaderBoardPanel and supportPanel point to the SAME object.");
        }
        if (leaderBoardPanel != null && socialPanel != null && leaderBoardPanel == socialPanel)
        {
            SelvoroLog.Error("[MainMenuPanel] leaderBoardPanel and socialPanel point to the SAME object.");
        }
        if (leaderBoardPanel != null && shopPanel != null && leaderBoardPanel == shopPanel)
        {
            SelvoroLog.Error("[MainMenuPanel] leaderBoardPanel and shopPanel point to the SAME object.");
        }
    }

    // ----------------------------
    // MAIN MENU BUTTON EVENTS
    // ----------------------------
    public void DailyRewardButtonClick()
    {
        // The daily reward panel just becomes active. The back handler and its own controls are
        // what close it.
        dailyRewardPanel.SetActive(true);
        SoundManager.Instance.Play(SoundType.ButtonClick);
    }
    /// <summary>
    /// The order matters: the menu must be active and its items' visibility set before the entrance
    /// animation. The animation skips hidden items and numbers only the visible ones for its
    /// stagger.
    /// </summary>
    public void MenuButtonClick()
    {
        mainMenuMenuPanel.SetActive(true);
        UpdateMenuUi();
        PlayMenuEntranceAnimation();
        SoundManager.Instance.Play(SoundType.ButtonClick);
    }

    // ----------------------------
    // MENU METHODS
    // ----------------------------
    void UpdateMenuUi()
    {
        // The share button's visibility is never set here, so it keeps whatever state the scene
        // gave it.
        menuItemProfileButton.gameObject.SetActive(true);
        menuItemInboxButton.gameObject.SetActive(true);
        menuItemStoreButton.gameObject.SetActive(true);
        menuItemContactButton.gameObject.SetActive(true);
        menuItemSupportButton.gameObject.SetActive(true);
        menuItemSettingButton.gameObject.SetActive(true);

        // The Off button shows while music is on, so the visible button is always the action it
        // would take next. The same pattern applies to sound.
        if (SelvoroManager.instance.userData.user.Music == true)
        {
            menuItemMusicOffButton.gameObject.gameObject.SetActive(true);
            menuItemMusicOnButton.gameObject.gameObject.SetActive(false);
        }
        else if (SelvoroManager.instance.userData.user.Music == false)
        {
            menuItemMusicOffButton.gameObject.gameObject.SetActive(false);
            menuItemMusicOnButton.gameObject.gameObject.SetActive(true);
        }
        if (SelvoroManager.instance.userData.user.SoundEffect == true)
        {
            menuItemSoundOffButton.gameObject.gameObject.SetActive(true);
            menuItemSoundOnButton.gameObject.gameObject.SetActive(false);
        }
        else if (SelvoroManager.instance.userData.user.SoundEffect == false)
        {
            menuItemSoundOffButton.gameObject.gameObject.SetActive(false);
            menuItemSoundOnButton.gameObject.gameObject.SetActive(true);
        }

        // The friends item is always hidden here, so the entrance animation skips it.
        menuItemFriendsButton.gameObject.SetActive(false);
        menuItemReportBugButton.gameObject.SetActive(true);
        menuItemExitButton.gameObject.SetActive(true);
    }

    // ----------------------------
    // MENU BUTTON EVENTS
    // ----------------------------
    public void menuBackgroundCloseButtonClick()
    {
        // Only the pop-out menu closes; the tab panels and this panel stay as they were.
        mainMenuMenuPanel.SetActive(false);
        SoundManager.Instance.Play(SoundType.ClosePanel);
    }
    /// <summary>
    /// This handler is also wired to the profile image button in Start.
    /// </summary>
    public void MenuItemProfileButtonClick()
    {
        // Opens the user profile panel through the shared UI manager.
        SelvoroManager.Instance.uiManager.ShowPanelOnThisPanel(PanelType.PanelUserProfile200);
        mainMenuMenuPanel.SetActive(false);
        // Hiding this whole panel means OnEnable runs again when the user comes back from the
        // profile.
        gameObject.SetActive(false);
        SoundManager.Instance.Play(SoundType.PopUp);
    }
    /// <summary>
    /// The inbox opens as a child panel of this menu rather than through the UI manager.
    /// </summary>
    public void MenuItemInboxButtonClick()
    {
        inboxPanel.SetActive(true);
        mainMenuMenuPanel.SetActive(false);
        SoundManager.Instance.Play(SoundType.ButtonClick);
    }

    /// <summary>
    /// Closes the pop-out menu only if it exists, after switching to the shop tab.
    /// </summary>
    public void MenuItemStoreButtonClick()
    {
        // Goes through the shop toggle, so the usual toggle animation, slide and navigation sound
        // all run as for a direct tap.
        OpenShopTab();

        // شناور منو اگر باز بود ببند
        if (mainMenuMenuPanel != null)
        {
            mainMenuMenuPanel.SetActive(false);
        }

        SoundManager.Instance.Play(SoundType.ButtonClick);
    }

    /// <summary>
    /// Public, so other code can bring the shop tab forward. If the shop is already selected,
    /// setting isOn raises no event and nothing moves.
    /// </summary>
    public void OpenShopTab()
    {
        if (shopButton == null)
        {
            SelvoroLog.Warning("[MainMenuPanel] OpenShopTab: shopButton is null");
            return;
        }
        // Setting isOn fires ShopButtonOnValueChanged, which calls SetActivePanel and
        // SwipeToPanel.
        shopButton.isOn = true;
    }

    public void MenuItemContactButtonClick()
    {
        SelvoroManager.Instance.uiManager.ShowPanel(PanelType.PanelContact22);
        mainMenuMenuPanel.SetActive(false);
        SoundManager.Instance.Play(SoundType.ButtonClick);
    }

    /// <summary>
    /// Opens the support tab through its toggle, which fires the usual toggle handler.
    /// </summary>
    public void MenuItemSupportButtonClick()
    {
        // Goes through the toggle, like the store item, so the support tab slides in by the normal
        // path.
        supportButton.isOn = true;
        mainMenuMenuPanel.SetActive(false);
        SoundManager.Instance.Play(SoundType.ButtonClick);
    }
    /// <summary>
    /// Builds a share message from the user's referral code and offers it through the current store
    /// channel's share feature. The same text is copied to the clipboard whenever it is non-empty.
    /// </summary>
    public async void MenuItemShareButtonClick()
    {
        // The controller may sit on an inactive object, because the search includes inactive
        // objects.
        var referral = FindFirstObjectByType<ReferralController>(FindObjectsInactive.Include);
        if (referral == null)
        {
            PopupManager.Instance.ShowNotification("","ReferralController یافت نشد",1);
            StoreLog.Warning("MainMenuPanel: share needs a ReferralController in the scene.");
            return;
        }

        // Prefers the code already loaded on the controller and falls back to a server request.
        // Null or empty aborts with a notification.
        string code = await ResolveReferralCodeAsync(referral);
        if (string.IsNullOrEmpty(code))
        {
            PopupManager.Instance.ShowNotification("","کد معرف در دسترس نیست",1);
            return;
        }

        string body = referral.FormatShareMessage(code);
        // The payload is the message plus the channel's share link on a new line, or the message
        // alone when the channel has no link.
        IStoreChannel channel = StoreChannelManager.Current;
        string payload = string.IsNullOrEmpty(channel.ShareUrl)
            ? body
            : body + "\n" + channel.ShareUrl;

        // Channels without share support produce Unsupported without calling ShareApp.
        StoreChannelActionResult shareResult = channel.SupportsShare
            ? channel.ShareApp(payload)
            : StoreChannelActionResult.Unsupported;

        // The clipboard copy happens regardless of the share result, so the user can still paste
        // the text if the share sheet fails or is missing.
        if (!string.IsNullOrEmpty(payload))
        {
            UniClipboard.SetText(payload);
            PopupManager.Instance.ShowNotification("","متن اشتراک گزاری کپی شد",1);
        }

        // The unsupported notice only appears when there is neither a share link nor any text to
        // copy. Otherwise the clipboard copy already gave feedback.
        if (shareResult == StoreChannelActionResult.Unsupported && string.IsNullOrEmpty(channel.ShareUrl))
        {
            StoreLog.Warning($"MainMenuPanel: share unsupported on {channel.DisplayName}.");
            if (string.IsNullOrEmpty(payload))
            {
                PopupManager.Instance.ShowNotification("","اشتراک‌گذاری در این نسخه پشتیبانی نمی‌شود",1);
            }
        }
        else if (shareResult == StoreChannelActionResult.Failed)
        {
            // A failed share sheet is only logged, because the text was already copied above.
            StoreLog.Warning($"MainMenuPanel: share sheet failed on {channel.DisplayName}; clipboard used.");
        }
    }

    /// <summary>
    /// Returns the cached referral code if present. Otherwise it asks the invite API, using the
    /// manager's instance or creating a new InviteApi, and returns null when the manager is
    /// missing, the call fails or the code is empty.
    /// </summary>
    private async Task<string> ResolveReferralCodeAsync(ReferralController referral)
    {
        // The cached code on the controller is used whenever it is non-empty, which avoids a
        // network call.
        if (referral?.Me != null && !string.IsNullOrEmpty(referral.Me.referralCode))
        {
            return referral.Me.referralCode;
        }

        // Without a manager there is nothing to build an InviteApi from, so the method returns
        // null.
        SelvoroManager manager = SelvoroManager.Instance;
        if (manager == null)
        {
            return null;
        }

        // The request uses CancellationToken.None, so closing the menu does not cancel it.
        InviteApi inviteApi = manager.inviteApi ?? new InviteApi(manager);
        ApiResult<InviteMeDto> result = await inviteApi.GetMyInvitesAsync(CancellationToken.None);
        if (result.IsSuccess && result.Value != null && !string.IsNullOrEmpty(result.Value.referralCode))
        {
            return result.Value.referralCode;
        }
        return null;
    }

    /// <summary>
    /// Opens the settings panel through the UI manager and closes the pop-out menu.
    /// </summary>
    public void MenuItemSettingButtonClick()
    {
        SelvoroManager.Instance.uiManager.ShowPanel(PanelType.Panel_Setting);
        mainMenuMenuPanel.SetActive(false);
        SoundManager.Instance.Play(SoundType.ButtonClick);
    }

    /// <summary>
    /// Each audio toggle updates the user flag, refreshes which On/Off button shows, then sends the
    /// whole user record to the server. Only the music pair also sets the volume directly, to 0 or
    /// 1.
    /// </summary>
    public void MenuItemMusicOffButtonClick()
    {
        // The flag is written before UpdateMenuUi, because that method reads it to choose which
        // button stays visible.
        SelvoroManager.instance.userData.user.Music = false;
        SoundManager.Instance.SetMusicVolume(0f);
        UpdateMenuUi();
        SelvoroManager.Instance.userApi.UpdateSetting(SelvoroManager.instance.userData.user);
    }
    public void MenuItemMusicOnButtonClick()
    {
        SelvoroManager.instance.userData.user.Music = true;
        SoundManager.Instance.SetMusicVolume(1f);
        UpdateMenuUi();
        SelvoroManager.Instance.userApi.UpdateSetting(SelvoroManager.instance.userData.user);
    }
    /// <summary>
    /// Sound effects change only the flag. Whatever reads SoundEffect decides playback elsewhere.
    /// </summary>
    public void MenuItemSoundOffButtonClick()
    {
        // The flag is set before UpdateMenuUi, so the Sound On button becomes the visible one.
        SelvoroManager.instance.userData.user.SoundEffect = false;
        UpdateMenuUi();
        SelvoroManager.Instance.userApi.UpdateSetting(SelvoroManager.instance.userData.user);
    }
    public void MenuItemSoundOnButtonClick()
    {
        SelvoroManager.instance.userData.user.SoundEffect = true;
        UpdateMenuUi();
        SelvoroManager.Instance.userApi.UpdateSetting(SelvoroManager.instance.userData.user);
    }
    public void MenuItemFriendsButtonClick()
    {
    }
    /// <summary>
    /// Opens the shared report panel, then closes the pop-out menu.
    /// </summary>
    public void MenuItemReportBugButtonClick()
    {

        // The report panel is reached through its static Instance rather than the reportBugPanel
        // field.
        ReportBugPanel.Instance.ShowPanel();
        mainMenuMenuPanel.SetActive(false);
        SoundManager.Instance.Play(SoundType.PopUp);
    }

    /// <summary>
    /// Shows a two-button confirmation dialog. The first button cancels and the second quits, each
    /// wired to a handler below.
    /// </summary>
    public void MenuItemExitButtonClick()
    {
        // Creating the custom dialog using PopupManager
        var dialogRequest = DialogRequest.Create("می خواهید خارج شوید؟")
            .AddButton("خیر", DialogButtonStyle.Purple, PopupExitBtnRightCancelClick)
            .AddButton("خروج", DialogButtonStyle.Purple, PopupExitBtnLeftExitClick)
            .Build();

        // Show the dialog
        PopupManager.Instance.ShowDialog(dialogRequest);
        // The popup sound plays once the dialog request has been passed to the PopupManager.
        SoundManager.Instance.Play(SoundType.PopUp);


    }

    /// <summary>
    /// Quits the application, then logs the analytics event and plays the confirm sound.
    /// </summary>
    public void PopupExitBtnLeftExitClick()
    {
        // Application.Quit has no effect in the Unity editor, so the lines that follow still run
        // there.
        Application.Quit();
        AnalyticsManager.LogEvent("MainMenu:Quit");
        SoundManager.Instance.Play(SoundType.ConfirmButton);
    }
    /// <summary>
    /// Cancelling only plays a sound. The dialog's own handling is left to the PopupManager.
    /// </summary>
    public void PopupExitBtnRightCancelClick()
    {
        SoundManager.Instance.Play(SoundType.CancelButton);
    }

    /// <summary>
    /// 1,500,000 becomes "1.5M", 2,345 becomes "2.3K", and 999 becomes "999". Negative values skip
    /// both branches and use N0. The separators follow the current culture.
    /// </summary>
    private string FormatNumber(long value)
    {
        // F1 rounds the scaled value to one decimal place, so 1,250,000 shows as "1.3M" or "1.2M"
        // depending on float rounding of 1.25.
        if (value >= 1000000) return $"{value / 1000000f:F1}M";
        if (value >= 1000) return $"{value / 1000f:F1}K";
        return value.ToString("N0");
    }

    /// <summary>
    /// Every visible item starts at scale zero and grows to full size. The tenth visible item
    /// starts 9 × 0.035 = 0.315 s after the first. SetUpdate(true) runs the tweens on unscaled
    /// time, so they still play while the game is paused.
    /// </summary>
    private void PlayMenuEntranceAnimation()
    {
        // Stops any entrance tween left from an earlier opening, so it cannot override the scale
        // reset below.
        KillMenuTweens();

        // This list must match the one in KillMenuTweens so every animated item can also be
        // stopped.
        var buttons = new Button[] {
            menuItemProfileButton, menuItemInboxButton,
            menuItemStoreButton, menuItemContactButton,
            menuItemSupportButton, menuItemShareButton,
            menuItemFriendsButton, menuItemSettingButton,
            menuItemMusicOffButton, menuItemMusicOnButton,
            menuItemSoundOffButton, menuItemSoundOnButton,
            menuItemReportBugButton, menuItemExitButton
        };

        // Only visible items advance the index, so hidden ones leave no gap in the stagger.
        int index = 0;
        foreach (Button btn in buttons)
        {
            // Hidden items (the friends entry and the unused music or sound button) are skipped,
            // so they keep their scale and add no delay.
            if (btn == null || !btn.gameObject.activeSelf)
            {
                continue;
            }
            var t = btn.transform;
            // Scale is reset before the tween, so even a delayed item stays invisible until its
            // turn.
            t.localScale = Vector3.zero;
            // The 1.3 overshoot makes each item grow slightly past full size and then settle.
            t.DOScale(Vector3.one, menuItemAnimDuration)
                .SetEase(Ease.OutBack, 1.3f)
                .SetDelay(index * menuItemStaggerDelay)
                .SetUpdate(true);
            index++;
        }
    }

    /// <summary>
    /// Stops every running scale tween on the menu items before a fresh entrance starts.
    /// </summary>
    private void KillMenuTweens()
    {
        // The same fourteen buttons as in PlayMenuEntranceAnimation, including hidden ones, so
        // their tweens are stopped too.
        var buttons = new Button[] {
            menuItemProfileButton, menuItemInboxButton,
            menuItemStoreButton, menuItemContactButton,
            menuItemSupportButton, menuItemShareButton,
            menuItemFriendsButton, menuItemSettingButton,
            menuItemMusicOffButton, menuItemMusicOnButton,
            menuItemSoundOffButton, menuItemSoundOnButton,
            menuItemReportBugButton, menuItemExitButton
        };
        foreach (var btn in buttons)
        {
            if (btn == null)
            {
                continue;
            }
            // DOKill targets the transform, which is where DOScale attaches its tweens, so it
            // stops them all.
            btn.transform.DOKill();
        }
    }
}
