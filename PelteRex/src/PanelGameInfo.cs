/*
 * Fills a game details panel from one game list entry. It shows the name, the icon and banner
 * (read from a local file, or downloaded and then cached), the player's stats and the start costs,
 * and it checks whether a running lottery covers the online game. SetData must run before the
 * click handlers, because most of them read the gameListForShow it stores, and the lottery flag it
 * sets decides the layout. The play buttons set the shared gamesManager.ActiveGame and open a
 * matchmaking or room config panel; closing the panel clears that game. The stats toggle animates
 * the frame between a closed and an open height. A guider overlay borrows the help button by
 * reparenting it, and the button is put back on close, on help or when the panel is disabled.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

public class PanelGameInfo : PanelBase
{
    [Space(20)]
    [SerializeField] private RawImage gameRawImageBanner;
    [SerializeField] private RawImage gameRawImageIcon;
    [SerializeField] private Text gameNameText;

    [Space(20)]
    [SerializeField] private Text gameUserLevelText;

    [Space(10)]
    [SerializeField] private Text gamePlayWinText;
    [SerializeField] private Text gamePlayCountText;
    [SerializeField] private Text monthlyScoreText;
    [SerializeField] private Text monthlyRankText;

    [Space(10)]
    [SerializeField] private float closeHeightGameInfoFramePanelWithLottery = 721f;
    [SerializeField] private float openHeightGameInfoFramePanelWithLottery = 1461; // 740 added

    [Space(10)]
    [SerializeField] private float closeHeightGameInfoFramePanel = 571f;
    [SerializeField] private float openHeightGameInfoFramePanel = 1311f;
    /// <summary>
    /// Arrow rotation for the collapsed state; the open angle below defaults to 0.
    /// </summary>
    [SerializeField] private float closeAngleShowStatsButton = 180f;

    [Space(20)]
    public Button panelGameBackgroundButton;

    [Space(10)]
    public Button closeButton;
    public Button helpButton;

    [Space(20)]
    [Header("Lottery")]
    public GameObject lottorySection;
    public Button showLottoryPanelButton;
    public Button playLottoryButton;
    public LotteryEventController lotteryEventController;

    [Space(10)]
    public bool thisGameHaveLottery;

    [Space(20)]
    [Header("Play Button")]
    public Button onlineButton;
    public Button offlineButton;
    [SerializeField] private Text onlineStartCostText;
    [SerializeField] private Text offlineStartCostText;

    [Space(20)]
    [Header("Animation")]
    public Button showStatsButton;
    public Animator gameInfoPanelAnimator;

    [Space(10)]
    [SerializeField] private RectTransform gameInfoFramePanelRect;

    [Space(10)]
    [SerializeField] private RectTransform showStatsButtonRect;

    [SerializeField] private float openAngleShowStatsButton;
    [Space(10)]
    [SerializeField] private float animationDuration = 0.3f;

    /// <summary>
    /// Stats toggle state; SetData resets it to false, together with the collapsed height and
    /// angle.
    /// </summary>
    [SerializeField] private bool isOpen;

    [Space(20)]
    [SerializeField] private GameListForShow gameListForShow;
    [SerializeField] private Game game;

    [Space(20)]
    [Header("UserGuider")]
    public GameObject userGuiderPanel;
    public Button userGuiderPanelCloseButton;
    /// <summary>
    /// Where the help button sat before ShowGuiderPanel moved it, so
    /// UserGuiderPanelCloseButtonClick can put it back at the same parent and index.
    /// </summary>
    public Transform keepOrginalParent;
    public int keepSiblingIndex;

    void Awake()
    {
    }
    void Start()
    {
        // The background and the close button share CloseButtonClick, so tapping outside the frame
        // acts like close, including closing only the guider when it is open.
        panelGameBackgroundButton.onClick.AddListener(CloseButtonClick);
        
        closeButton.onClick.AddListener(CloseButtonClick);
        helpButton.onClick.AddListener(HelpButtonClick);

        showLottoryPanelButton.onClick.AddListener(showLottoryPanelButtonClick);
        playLottoryButton.onClick.AddListener(playLottoryButtonClick);

        onlineButton.onClick.AddListener(OnlineButtonClick);
        offlineButton.onClick.AddListener(OfflineButtonClick);
        showStatsButton.onClick.AddListener(ShowStatsButtonClick);
        userGuiderPanelCloseButton.onClick.AddListener(UserGuiderPanelCloseButtonClick);

    }

    void OnEnable()
    {
    }

    void Update()
    {
    }

    /// <summary>
    /// Declared async void, so callers can't await it. Everything after the image downloads,
    /// including buttons, stats and layout, is applied only once those awaits finish.
    /// </summary>
    public async void SetData(GameListForShow gameListForShowTemp)
    {
        this.gameListForShow = gameListForShowTemp;
        var sh = LocalizationSettings.StringDatabase.GetLocalizedStringAsync("StingTabel",
            gameListForShow.Name + "GameName");
        if (sh.IsDone)
        {
            gameNameText.text = sh.Result;
        }

        // The shown name comes from Helper.GetFarsiGameName by id and falls back to the entry's
        // Name when that is empty.
        gameNameText.text = Helper.GetFarsiGameName(gameListForShow.Id);
        if (string.IsNullOrEmpty(gameNameText.text))
        {
            gameNameText.text = gameListForShow.Name;
        }

        if (!string.IsNullOrEmpty(gameListForShow.Icon))
        {
            // Local cache path for the icon; the same path is used for both the existence check
            // and the save below.
            string filePath = Application.persistentDataPath + "\\\\" + gameListForShow.Icon;
            if (SelvoroManager.Instance.fileManagerController.fileManager.CheckForExistFile(filePath))
            {
                SelvoroManager.Instance.fileManagerController.fileManager.GetRawImageFromFile(gameRawImageIcon, filePath);
            }
            else
            {
                // When no cached file exists, the bytes are downloaded, shown and written to that
                // path, so the next SetData for this game reads the file instead. A null result
                // leaves the previous texture as it was.
                var result = await SelvoroManager.Instance.appApi.DownloadImageAsync(gameListForShow.Icon );
                if (result != null)
                {
                    gameRawImageIcon.texture = Utility.ByteToTexture(result);
                    SelvoroManager.Instance.fileManagerController.fileManager.SaveByte(filePath, result);
                }
            }
        }

        // The banner goes through the same cache-then-download steps as the icon.
        if (!string.IsNullOrEmpty(gameListForShow.Banner))
        {
            string filePath = Application.persistentDataPath + "\\\\" + gameListForShow.Banner;
            if (SelvoroManager.Instance.fileManagerController.fileManager.CheckForExistFile(filePath))
            {
                SelvoroManager.Instance.fileManagerController.fileManager.GetRawImageFromFile(gameRawImageBanner, filePath);
            }
            else
            {
                var result = await SelvoroManager.Instance.appApi.DownloadImageAsync(gameListForShow.Banner );
                if (result != null)
                {
                    gameRawImageBanner.texture = Utility.ByteToTexture(result);
                    SelvoroManager.Instance.fileManagerController.fileManager.SaveByte(filePath, result);
                }
            }
        }

        thisGameHaveLottery = false;
        var enableOnlineBtn = false;
        var utcNow = Utility.GetUtcNow();
        var gameId = gameListForShow.gameOnline?.Id;
        // Every lottery is scanned; any one that includes the online game and is running now sets
        // the flag, and the last such match decides enableOnlineBtn. Example: two running
        // lotteries for the game, with enableOnlineBtn true and then false, leave it false.
        for (int i = 0; i < SelvoroManager.instance.userData.lotteryModel.Count; i++)
        {
            var lottery = SelvoroManager.instance.userData.lotteryModel[i];
            if (lottery != null && gameId != null && ( lottery.IncludesGame( gameId.Value ) ))
            {
                // Both bounds are strict, so a lottery is not counted at exactly its start or end
                // instant.
                if(lottery.startDateTime < utcNow && lottery.endDateTime > utcNow)
                {
                    thisGameHaveLottery = true;
                    enableOnlineBtn = lottery.enableOnlineBtn;
                }
            }
        }

        if (thisGameHaveLottery)
        {
            lottorySection.SetActive(true);
        }
        else
        {
            lottorySection.SetActive(false);
        }
        // Both buttons are hidden and both cost texts cleared first, so nothing from a previously
        // shown game stays visible when a mode is not Active.
        this.onlineButton.gameObject.SetActive(false);
        this.offlineButton.gameObject.SetActive(false);
        BindStartCostText(onlineStartCostText, null);
        BindStartCostText(offlineStartCostText, null);

        if (gameListForShow.gameOnline != null)
        {
            if (gameListForShow.gameOnline.State.HasValue && gameListForShow.gameOnline.State.Value == (int)GameState.Active)
            {
                // Example: a running lottery with enableOnlineBtn false hides the online button;
                // with no lottery, the button shows whenever the online game is Active.
                var enableOnlineButtonForLottery = !thisGameHaveLottery || enableOnlineBtn;
                this.onlineButton.gameObject.SetActive(enableOnlineButtonForLottery);
                if (enableOnlineButtonForLottery)
                {
                    BindStartCostText(onlineStartCostText, gameListForShow.gameOnline);
                }
            }
        }
        // The offline button depends only on the offline game being Active, whatever the lottery
        // state.
        if (gameListForShow.gameOffline != null)
        {
            if (gameListForShow.gameOffline.State.HasValue && gameListForShow.gameOffline.State.Value == (int)GameState.Active)
            {
                this.offlineButton.gameObject.SetActive(true);
                BindStartCostText(offlineStartCostText, gameListForShow.gameOffline);
            }
        }

        // Clears any saved guider position and hides the guider for the new game.
        this.keepSiblingIndex = -1;
        this.userGuiderPanel.SetActive(false);

        // These placeholders stay when no level entry matches the online game id. When several
        // entries match, the last one fills the texts.
        gamePlayWinText.text = "--";
        gamePlayCountText.text = "--";
        monthlyScoreText.text = "--";
        monthlyRankText.text = "--";
        gameUserLevelText.text = "--";

        for (int i = 0; i < SelvoroManager.Instance.userData.user.UserGameLevel.Count; i++)
        {
            if (SelvoroManager.Instance.userData.user.UserGameLevel[i].GameId == gameListForShow.gameOnline?.Id)
            {
                gamePlayWinText.text = SelvoroManager.Instance.userData.user.UserGameLevel[i].Winner.ToString();
                gamePlayCountText.text = SelvoroManager.Instance.userData.user.UserGameLevel[i].Played.ToString();
                monthlyScoreText.text = SelvoroManager.Instance.userData.user.UserGameLevel[i].GameScore.ToString();
                monthlyRankText.text = SelvoroManager.Instance.userData.user.UserGameLevel[i].GameRank.ToString();
                gameUserLevelText.text = SelvoroManager.Instance.userData.user.UserGameLevel[i].GameLevel.ToString();
            }
        }

        // The frame starts collapsed at the height for this lottery state; the lottery open height
        // becomes closed plus 740, so 721 gives 1461.
        if (thisGameHaveLottery)
        {
            gameInfoFramePanelRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,
                this.closeHeightGameInfoFramePanelWithLottery);
            openHeightGameInfoFramePanelWithLottery = this.closeHeightGameInfoFramePanelWithLottery + 740;
        }
        else if (!thisGameHaveLottery)
        {
            gameInfoFramePanelRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,
                this.closeHeightGameInfoFramePanel);
            openHeightGameInfoFramePanelWithLottery = this.closeHeightGameInfoFramePanel + 740;
        }

        // The arrow angle and isOpen are reset to match the collapsed height set above.
        this.showStatsButtonRect.localEulerAngles = new Vector3(0, 0, closeAngleShowStatsButton);
        this.isOpen = false;
        AnalyticsManager.LogEvent("GameInfo:" + gameListForShow.Name + ":Start");
    }

    /// <summary>
    /// SetData only activates lottorySection after matching a lottery to a non-null online game id,
    /// which this handler then reads.
    /// </summary>
    public void showLottoryPanelButtonClick()
    {
        lotteryEventController.gameObject.SetActive(true);
        lotteryEventController.InitializeByGameId(gameListForShow.gameOnline.Id);
    }

    /// <summary>
    /// The connection check returns before any sound plays. The End event is logged even when the
    /// online game is missing or not Active.
    /// </summary>
    public void playLottoryButtonClick()
    {
        AnalyticsManager.LogEvent("GameInfo:" + gameListForShow.Name + ":LotteryGameButton");
        if (NetworkConnectionCheck.Instance.IsOnline == false)
        {
            PopupManager.Instance.ShowAlert("قطع ارتباط", "دسترسی به سرور رازی ندارم!", "OK");
            return;
        }
        SoundManager.Instance.Play(SoundType.ButtonClick);

        if (gameListForShow.gameOnline != null)
        {
            if (gameListForShow.gameOnline.State.HasValue &&
                gameListForShow.gameOnline.State.Value == (int)GameState.Active)
            {
                // ActiveGame is set before the room is created and the match request sent, since
                // both read it. The chest id comes from the first chest game (0 when it has none),
                // so at least one chest game is expected.
                SelvoroManager.Instance.gamesManager.ActiveGame = gameListForShow.gameOnline;
                gameListForShow.gameOnline.room = new Room().CreateRoom(gameListForShow.gameOnline);
                SelvoroManager.Instance.socketController.QuickMatchWithLottery(SelvoroManager.Instance.gamesManager.ActiveGame , Helper.GetChestGameListFromGame(SelvoroManager.Instance.gamesManager.ActiveGame)[0].ChestId.GetValueOrDefault());
                SelvoroManager.Instance.uiManager.ShowPanel(PanelType.PanelQuickMatch130, true, -1);
                SoundManager.Instance.Play(SoundType.MainMenuBottomButton);
            }
        }
        AnalyticsManager.LogEvent("GameInfo:" + gameListForShow.Name + ":End");
    }


    /// <summary>
    /// Same steps as the lottery play, except that it calls QuickMatch and logs its End event
    /// before the game checks.
    /// </summary>
    public void OnlineButtonClick()
    {
        if (NetworkConnectionCheck.Instance.IsOnline == false)
        {
            PopupManager.Instance.ShowAlert("قطع ارتباط", "دسترسی به سرور رازی ندارم!", "OK");
            return;
        }
        AnalyticsManager.LogEvent("GameInfo:" + gameListForShow.Name + ":OnlineGameButton");
        AnalyticsManager.LogEvent("GameInfo:" + gameListForShow.Name + ":End");
        SoundManager.Instance.Play(SoundType.ButtonClick);

        if (gameListForShow.gameOnline != null)
        {
            if (gameListForShow.gameOnline.State.HasValue &&
                gameListForShow.gameOnline.State.Value == (int)GameState.Active)
            {
                SelvoroManager.Instance.gamesManager.ActiveGame = gameListForShow.gameOnline;
                gameListForShow.gameOnline.room = new Room().CreateRoom(gameListForShow.gameOnline);
                SelvoroManager.Instance.socketController.QuickMatch(SelvoroManager.Instance.gamesManager.ActiveGame , Helper.GetChestGameListFromGame(SelvoroManager.Instance.gamesManager.ActiveGame)[0].ChestId.GetValueOrDefault());
                SelvoroManager.Instance.uiManager.ShowPanel(PanelType.PanelQuickMatch130, true, -1);
                SoundManager.Instance.Play(SoundType.MainMenuBottomButton);
            }
        }

    }

    /// <summary>
    /// Has no connection check. It opens the room config panel for the offline game instead of
    /// matchmaking.
    /// </summary>
    public void OfflineButtonClick()
    {
        AnalyticsManager.LogEvent("GameInfo:" + gameListForShow.Name + ":OfflineGameButton");
        AnalyticsManager.LogEvent("GameInfo:" + gameListForShow.Name + ":End");
        SoundManager.Instance.Play(SoundType.ButtonClick);
        if (gameListForShow.gameOffline != null)
        {
            if (gameListForShow.gameOffline.State.HasValue &&
                gameListForShow.gameOffline.State.Value == (int)GameState.Active)
            {
                SelvoroManager.Instance.gamesManager.ActiveGame = gameListForShow.gameOffline;
                SelvoroManager.Instance.uiManager.ShowPanel(PanelType.PanelRoomConfig102, true, -1);
            }
        }

    }

    public void RunGame()
    {
    }

    /// <summary>
    /// Moves the help button onto the guider overlay, first saving its parent and sibling index so
    /// it can be restored later.
    /// </summary>
    public void ShowGuiderPanel()
    {
        keepSiblingIndex = helpButton.transform.GetSiblingIndex();
        keepOrginalParent = helpButton.transform.parent;
        helpButton.transform.parent = userGuiderPanel.transform;
        userGuiderPanel.SetActive(true);
        // Marks this game's info-panel tutorial as seen. It updates the existing record for the
        // online game id or adds a new one, then writes local data to disk so the flag persists.
        var temp = SelvoroManager.Instance.userData.localData.gameTutorial.FirstOrDefault(x => x.gameId == gameListForShow.gameOnline.Id);
        if (temp != null)
        {
            temp.seenGameInfoPanelTutorial = true;
        }
        else
        {
            var localGameTutorialTemp = new LocalData.GameTutorial();
            localGameTutorialTemp.gameId = this.gameListForShow.gameOnline.Id;
            localGameTutorialTemp.seenGameInfoPanelTutorial = true;
            SelvoroManager.Instance.userData.localData.gameTutorial.Add(localGameTutorialTemp);
        }

        SelvoroManager.Instance.fileManagerController.fileManager.SaveLocalDataOnFile(SelvoroManager.Instance.userData.localData);
    }

    /// <summary>
    /// Closes the guider first so the help button returns to its place. It then sets the online
    /// game as active and opens the tutorial on top of this panel.
    /// </summary>
    public void HelpButtonClick()
    {
        AnalyticsManager.LogEvent("GameInfo:" + gameListForShow.Name + ":HelpButton");
        UserGuiderPanelCloseButtonClick();
        SoundManager.Instance.Play(SoundType.ClosePanel);
        SelvoroManager.Instance.gamesManager.ActiveGame = gameListForShow.gameOnline;
        SelvoroManager.Instance.uiManager.ShowPanelOnThisPanel(PanelType.PanelTutorial80);
    }

    protected override bool AllowHardwareBack => true;

    /// <summary>
    /// Returns false while the panel is inactive, leaving the press unhandled; otherwise it is
    /// consumed.
    /// </summary>
    public override bool TryHandleHardwareBack()
    {
        if (!isActiveAndEnabled || !gameObject.activeInHierarchy)
            return false;

        CloseButtonClick();                 // same path the close button uses
        return true;
    }

    /// <summary>
    /// With the guider open, a first close only dismisses the guider; a second close logs, clears
    /// ActiveGame and hides the panel.
    /// </summary>
    public void CloseButtonClick()
    {
        if (userGuiderPanel.gameObject.activeSelf)
        {
            UserGuiderPanelCloseButtonClick();
        }
        else
        {
            AnalyticsManager.LogEvent("GameInfo:" + gameListForShow.Name + ":CloseButton");
            AnalyticsManager.LogEvent("GameInfo:" + gameListForShow.Name + ":End");
            SoundManager.Instance.Play(SoundType.ClosePanel);
            SelvoroManager.Instance.gamesManager.ActiveGame = null; ;
            this.gameObject.SetActive(false);
        }
    }

    public void ShowStatsButtonClick()
    {
        isOpen = !isOpen;

        // Stops any running resize, so a quick second tap starts the reverse animation from the
        // current height instead of fighting the first tween.
        gameInfoFramePanelRect.DOKill();
        float h = 0;
        // Example: with no lottery and isOpen now true, the frame animates to 1311; tapping again
        // returns it to 571. Only the height changes, and the width is kept.
        if (thisGameHaveLottery)
        {
            h = isOpen ? openHeightGameInfoFramePanelWithLottery : closeHeightGameInfoFramePanelWithLottery;
        }else if (!thisGameHaveLottery)
        {
            h = isOpen ? openHeightGameInfoFramePanel : closeHeightGameInfoFramePanel;
        }
        
        gameInfoFramePanelRect.DOSizeDelta(new Vector2(gameInfoFramePanelRect.sizeDelta.x, h), animationDuration)
            .SetEase(Ease.OutCubic);

        showStatsButtonRect.DOKill();
        float targetAngle = isOpen ? openAngleShowStatsButton : closeAngleShowStatsButton;
        showStatsButtonRect.DORotate(new Vector3(0, 0, targetAngle), animationDuration)
            .SetEase(Ease.OutCubic);
    }

    /// <summary>
    /// Acts only while the help button is parented to the guider, so calls from OnDisable or help
    /// when the guider was never opened change nothing.
    /// </summary>
    private void UserGuiderPanelCloseButtonClick()
    {
        if (helpButton.transform.parent == userGuiderPanel.transform)
        {
            helpButton.transform.parent = keepOrginalParent;
            helpButton.transform.SetSiblingIndex(keepSiblingIndex);
            userGuiderPanel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// A null text is skipped. A null game or an empty chest list hides the text; otherwise it
    /// shows the first chest's price, 0 when the price is null.
    /// </summary>
    private static void BindStartCostText(Text costText, Game game)
    {
        if (costText == null)
        {
            return;
        }

        if (game == null)
        {
            costText.text = string.Empty;
            costText.gameObject.SetActive(false);
            return;
        }

        var chestList = Helper.GetChestListFromChestGameList(Helper.GetChestGameListFromGame(game));
        if (chestList == null || chestList.Count == 0)
        {
            costText.text = string.Empty;
            costText.gameObject.SetActive(false);
            return;
        }

        costText.gameObject.SetActive(true);
        costText.text = chestList[0].Price.GetValueOrDefault().ToString();
    }

    /// <summary>
    /// Puts the help button back before the panel goes inactive, so the next opening finds it in
    /// its normal place.
    /// </summary>
    void OnDisable()
    {
        UserGuiderPanelCloseButtonClick();
    }
}
