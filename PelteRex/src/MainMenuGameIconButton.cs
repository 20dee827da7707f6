/*
 * Fills one main-menu game tile from a GameListForShow record and opens that game's info panel
 * when it is clicked. SetData sets the display name, then loads the icon and then the banner, each
 * from a local file cache or else by download. It then sets the button's interactability and state
 * overlay from the game state, and shows the lottery sign if a current lottery includes the game.
 * ButtonClick reuses the record stored by SetData, so SetData must run first.
 */
using System;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;


public class MainMenuGameIconButton : PanelBase
{
    public Button button;
    [Space(20)]
    [Header("Object requiment to initialize")]
    [SerializeField] private Image gameImageIcon;
    [SerializeField] private Image gameImageBanner;
    [SerializeField] private Text gameNameText;
    
    [Space(20f)]
    [Header("Lottery Sign")]
    [SerializeField] private GameObject lotterySignPlace;
    private bool thisGameHaveLottery = false;

    [Space(20f)]
    [Header("Game State Panel")]
    [SerializeField] private GameObject gameComingsoonPanel;
    [SerializeField] private GameObject gameInworkPanel;
    [SerializeField] private GameObject gameClosePanel;

    [Space(20f)]
    [Header("Object Data")]
    [SerializeField] private GameListForShow gameListForShow;
    


    private void Awake()
    {
        // Discards any record assigned in the Inspector, so the tile shows only what SetData
        // passes in.
        gameListForShow = null;
    }


    /// <summary>
    /// Because this is async void, callers cannot await it. Code before the first download runs at
    /// once. Everything after a download, including the state panels and the lottery sign, waits
    /// until that download finishes.
    /// </summary>
    public async void SetData(GameListForShow gameListForShowtemp)
    {
        gameListForShow = gameListForShowtemp;
        
        gameObject.name = gameListForShow.Name ?? "";
        LocalizationSettings.StringDatabase.GetLocalizedStringAsync("StingTabel", gameListForShow.Name+"GameName");
        // Falls back to the raw record name when the helper returns null or an empty string.
        gameNameText.text = Helper.GetFarsiGameName(gameListForShow.Id);
        if (string.IsNullOrEmpty(gameNameText.text))
        {
            gameNameText.text = gameListForShow.Name;
        }
        
        
        
        // -------------------------------------- Icon -------------------
        string path;
        if (!string.IsNullOrEmpty(gameListForShow.Icon))
        {
            path = Application.persistentDataPath + "\\\\" + gameListForShow.Icon;
            // A cached file is loaded as a 250x250 sprite and nothing is downloaded.
            if (SelvoroManager.Instance.fileManagerController.fileManager.CheckForExistFile(path)) //  اگر فایلی وجود داشت
            {
                if (gameImageIcon != null)
                {
                    gameImageIcon.sprite = SelvoroManager.Instance.fileManagerController.fileManager.GetSpriteFromFile(path, 250, 250);
                }
            }
            else
            {

                // Unity's overloaded == makes this == null true once the component is destroyed
                // during the await. The method then returns before touching any UI, which also
                // skips the banner, the state panels and the lottery sign.
                byte[] ima = await SelvoroManager.Instance.appApi.DownloadImageAsync(gameListForShow.Icon);
                
                //must check for excuted 
                if (this==null)
                {
                    return;
                }
                // If the download gives null bytes or a sprite cannot be built, nothing is shown
                // or cached, so the next SetData downloads again.
                var imageSprite = ima != null ? Utility.ByteToSprite(ima) : null;
                if (imageSprite != null)
                {
                    if (gameImageIcon != null)
                    {
                        gameImageIcon.sprite = imageSprite;
                    }
                    // Bytes are cached only after they produce a sprite, so later calls take the
                    // file path above.
                    SelvoroManager.Instance.fileManagerController.fileManager.SaveByte(path, ima);
                }
            }
        }
        // -------------------------------------- Banner  -------------------
        if (!string.IsNullOrEmpty(gameListForShow.Banner))
        {
            path = Application.persistentDataPath + "\\\\" + gameListForShow.Banner;
            if (SelvoroManager.Instance.fileManagerController.fileManager.CheckForExistFile(path)) //  اگر فایلی وجود داشت
            {
                if (gameImageBanner != null)
                {
                    gameImageBanner.sprite = SelvoroManager.Instance.fileManagerController.fileManager.GetSpriteFromFile(path, 250, 250);
                }
            }
            else
            {
                // Same cache-or-download flow as the icon, with the same early return if the tile
                // is destroyed during the await.
                byte[] ima = await SelvoroManager.Instance.appApi.DownloadImageAsync(gameListForShow.Banner);
                
                //must check for excuted 
                if (this==null)
                {
                    return;
                }

                var imageSprite = ima != null ? Utility.ByteToSprite(ima) : null;
                if (imageSprite != null)
                {
                    if (gameImageBanner != null)
                    {
                        gameImageBanner.sprite = imageSprite;
                    }
                    SelvoroManager.Instance.fileManagerController.fileManager.SaveByte(path, ima);
                }
            }
        }
        // بر اساس وضیعت بازی فعال یا غیر فعال می شود 

        if (gameListForShow.State==(int)GameState.Active)
        {
            // Only the Active state leaves the button clickable with all overlays hidden. Soon and
            // InWork each show their own panel.
            button.interactable = true;
            gameComingsoonPanel.SetActive(false);
            gameInworkPanel.SetActive(false);
            gameClosePanel.SetActive(false);



        }
        else if (gameListForShow.State== (int)GameState.Soon)
        {
            button.interactable = false;
            gameComingsoonPanel.SetActive(true);
            gameInworkPanel.SetActive(false);
            gameClosePanel.SetActive(false);
        }
        else if (gameListForShow.State == (int)GameState.InWork)
        {
            button.interactable = false;
            gameComingsoonPanel.SetActive(false);
            gameInworkPanel.SetActive(true);
            gameClosePanel.SetActive(false);
        }
        else if (gameListForShow.State == (int)GameState.Private || gameListForShow.State == (int)GameState.Close)
        {
            button.interactable = false;
            gameComingsoonPanel.SetActive(false);
            gameInworkPanel.SetActive(false);
            gameClosePanel.SetActive(true);
        }
        else
        {
            // Any state value not listed above is treated like Close: the close panel is shown and
            // the button is disabled.
            button.interactable = false;
            gameComingsoonPanel.SetActive(false);
            gameInworkPanel.SetActive(false);
            gameClosePanel.SetActive(true);
        }
        // Reset before the scan so a tile given new data does not keep an earlier game's lottery
        // sign.
        thisGameHaveLottery = false;
        DateTime BanTime = Utility.GetUtcNow();
        // If gameOnline is null, the id is null and every lottery is skipped, so no sign is shown.
        var temp_gameId = gameListForShow.gameOnline?.Id;
        for (int i = 0; i < SelvoroManager.instance.userData.lotteryModel.Count; i++)
        {
             var itemLottery = SelvoroManager.instance.userData.lotteryModel[i];
                if(itemLottery==null||temp_gameId==null||!itemLottery.IncludesGame(temp_gameId.Value)) continue;
                // Both bounds are strict. For a lottery from 10:00 to 12:00 UTC, a check at
                // exactly 10:00 or 12:00 does not count.
                if (itemLottery.startDateTime < BanTime  && itemLottery.endDateTime > BanTime)
                {
                    thisGameHaveLottery = true;
                }
        }
       
        // One matching lottery is enough. Further matches only set the same flag again.
        if (thisGameHaveLottery)
        {
            lotterySignPlace.SetActive(true);
        }
        else
        {
            lotterySignPlace.SetActive(false);
        }
    }
    

    public void ButtonClick()
    {
        // Requires SetData to have run, because Awake leaves gameListForShow null.
        AnalyticsManager.LogEvent("ClickGamesButton:ChooseGame" + gameListForShow.Name);

        SoundManager.Instance.Play(SoundType.ButtonClick);
        
        // The info panel is activated first and then given this tile's game record.
        SelvoroManager.Instance.uiManager.PanelDictionary[PanelType.PanelGameInfo21].gameObject.SetActive(true);
        SelvoroManager.Instance.uiManager.PanelDictionary[PanelType.PanelGameInfo21].gameObject.GetComponent<PanelGameInfo>()
            .SetData(gameListForShow);
    }
    
}
