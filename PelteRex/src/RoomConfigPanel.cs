/*
 * Drives a room-settings screen. When enabled, it picks a flow from the active game's mode and the
 * reconfigPanel flag, prepares game.room, and shows only the setting rows listed under the game's
 * Id. Each *Initialize method turns on one row and fills its control from game.room; some of them
 * also write the shown choice back into the room. Each Get* method copies one control back into
 * game.room, and the confirm handler wired in InitializePanel runs the matching Get pass before
 * acting. Online creation and reconfiguration send the room through the socket controller and open
 * the room panel. The offline flow seats the user and bots, saves local data and loads the game
 * scene additively; all methods share the private game field, which a create or offline pass must
 * set first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Selvoro;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using static Constants;


/// <summary>
/// Each setting row pairs a root GameObject, switched with SetActive, with a control; the controls
/// also act as the store the Get methods read back at confirm time.
/// </summary>
public class RoomConfigPanel : PanelBase
{
    // ------------ Variable ------------

    [Space(20f)][Header("Top Button")]
    public Button backButton;


    [Space(20f)][Header("EnterChestItem")]
    public GameObject enterChestItem;
    /// <summary>
    /// Its onValueChanged passes the option index to EnterChestItemChange, which treats that number
    /// as a chest id.
    /// </summary>
    public Dropdown enterChestItemDropdown;
    public Button enterChestItemButton;
    public Image enterChestItemChestImage;
    public Text enterChestItemChestPriceText;
    public Text enterChestItemChestNameText;
    /// <summary>
    /// Opened by EnterChestItemButtonClick with EnterChestItemChange as its callback, and hidden
    /// again every time InitializePanel runs.
    /// </summary>
    public ChestChoicePanel chestChoicePanel;
    /// <summary>
    /// Indexed by chest Id minus one, so chest 1 uses element 0 and chest 3 uses element 2.
    /// </summary>
    public Sprite[] chestImage;
    /// <summary>
    /// The chosen chest id, written by EnterChestItemInitialize and EnterChestItemChange and copied
    /// into room.ChestId by GetEnterChestItem.
    /// </summary>
    public int enterChestItemChestId;

    [Space(5f)][Header("PrivateItem")]
    public GameObject privateItem;
    public Toggle privateItemToggle;

    [Space(5f)][Header("RoomLevelItem")]
    public GameObject roomLevelItem;
    /// <summary>
    /// Its float value is truncated to an int when GetRoomLevelItem stores it.
    /// </summary>
    public Slider roomLevelItemSlider;
    public Text roomLevelItemSliderLabelText;
    public Text roomLevelItemLabelText;

    [Space(5f)][Header("MinPlayerNumberItem")]
    public GameObject minPlayerNumberItem;
    public Dropdown minPlayerNumberItemDropdown;

    [Space(5f)][Header("MaxPlayerNumberItem")]
    public GameObject maxPlayerNumberItem;
    public Dropdown maxPlayerNumberItemDropdown;

    [Space(5f)][Header("TimeItem")]
    public GameObject timeItem;
    public Dropdown timeItemDropdown;

    [Space(5f)][Header("RoundNumberItem")]
    public GameObject roundNumberItem;
    public Dropdown roundNumberItemDropdown;

    [Space(5f)][Header("DifficultyGradeItem")]
    public GameObject difficultyGradeItem;
    public Dropdown difficultyGradeItemDropdown;

    [Space(5f)][Header("BotItem")]
    public GameObject botItem;
    public Toggle botItemToggle;

    [Space(5f)][Header("ChatItem")]
    public GameObject chatItem;
    public Toggle chatItemToggle;

    [Space(5f)][Header("VoiceItem")]
    public GameObject voiceItem;
    public Toggle voiceItemToggle;

    [Space(5f)][Header("ShowItem")]
    public GameObject showItem;
    public Toggle showItemToggle;

    [Space(20f)][Header("Bottom Button")]
    public Button confirmButton;

    /// <summary>
    /// Read only in InitializePanel's online branch. True selects the reconfigure flow, which
    /// neither builds a new room nor assigns game.
    /// </summary>
    public bool reconfigPanel = false;

    /// <summary>
    /// The game whose room this panel edits. Every Initialize and Get method dereferences
    /// game.room, so this must be assigned before any of them runs.
    /// </summary>
    private Game game;

    // ------------ MonoBehaviour ------------

    void Awake()
    {
        // Listeners are added once here rather than in OnEnable, so re-enabling the panel does not
        // stack handlers. The confirm button is the exception and is rewired in InitializePanel.
        backButton.onClick.AddListener(BackButtonClick);

        enterChestItemDropdown.onValueChanged.AddListener(EnterChestItemChange);
        enterChestItemButton.onClick.AddListener(EnterChestItemButtonClick);

        privateItemToggle.onValueChanged.AddListener(PrivateItemChange);

        roomLevelItemSlider.onValueChanged.AddListener(RoomLevelItemSliderChange);
        // Calls the slider handler once by hand so both '+' labels match the slider's starting
        // value. This also plays the dropdown sound.
        RoomLevelItemSliderChange(roomLevelItemSlider.value);

        minPlayerNumberItemDropdown.onValueChanged.AddListener(MinPlayerNumberItemChange);

        maxPlayerNumberItemDropdown.onValueChanged.AddListener(MaxPlayerNumberItemChange);

        timeItemDropdown.onValueChanged.AddListener(TimeItemChange);

        roundNumberItemDropdown.onValueChanged.AddListener(RoundNumberItemChange);

        difficultyGradeItemDropdown.onValueChanged.AddListener(DifficultyGradeItemChange);

        botItemToggle.onValueChanged.AddListener(BotItemChange);

        chatItemToggle.onValueChanged.AddListener(ChatItemChange);

        voiceItemToggle.onValueChanged.AddListener(VoiceItemChange);

        showItemToggle.onValueChanged.AddListener(ShowItemChange);
    }

    void OnEnable()
    {
        // Rows are rebuilt on every enable, so each opening starts from the room that
        // InitializePanel prepares.
        InitializePanel();
        // The tutorial starts after a one-second wait. Unity stops the coroutine if the object is
        // deactivated before then, so a panel closed quickly skips the tutorial.
        StartCoroutine(startTutorialWithDelay());
        AnalyticsManager.LogEvent($"RoomConfig:{SelvoroManager.Instance.gamesManager.ActiveGame.Name}:Start");
    }

    private IEnumerator startTutorialWithDelay()
    {
        yield return new WaitForSeconds(1);
        TutorialManager.Instance.StartTutorial("roomConfig");
    }


    public  void InitializePanel()
    {
        // Cleared first because each branch below adds exactly one confirm handler; without this,
        // reopening the panel would also fire the handlers added earlier.
        confirmButton.onClick.RemoveAllListeners();
        // Only the Online and Offline modes are handled. Any other mode leaves the confirm button
        // without a listener and game unchanged.
        if (SelvoroManager.Instance.gamesManager.ActiveGame.GameMode==(int)GameMode.Online)
        {
            // Concatenates the game object itself, so this event name depends on Game's ToString,
            // unlike the Name used in the other events.
            AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame+":onlineMode");

            if (!reconfigPanel)
            {
                confirmButton.onClick.AddListener(ConfirmCreateButtonClick);
                // Replaces ActiveGame.room with a fresh room built from the game each time the
                // create flow opens. It must come before SetRoomCreatorUser and SetUiItemOnline,
                // which both read game.room through game.
                SelvoroManager.Instance.gamesManager.ActiveGame.room = new Room().CreateRoom(SelvoroManager.Instance.gamesManager.ActiveGame);
                game = SelvoroManager.Instance.gamesManager.ActiveGame;

                SetRoomCreatorUser(); 
                

                SetUiItemOnline();

            }
            else if (reconfigPanel)
            {
                // The existing room and the game field from an earlier pass are kept, and only the
                // rows a reconfiguration offers are shown.
                confirmButton.onClick.AddListener(ConfirmReconfigButtonClick);
                
                SetReconfigUiItemOnline();
            }
           
        }
        else if (SelvoroManager.Instance.gamesManager.ActiveGame.GameMode==(int)GameMode.Offline)
        {
            AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame+":offlineMode");
           
           confirmButton.onClick.AddListener(ConfirmOfflineButtonClick);
           // Same preparation as the online create flow: new room, game assigned, creator set,
           // then rows shown.
           SelvoroManager.Instance.gamesManager.ActiveGame.room = new Room().CreateRoom(SelvoroManager.Instance.gamesManager.ActiveGame);
           game = SelvoroManager.Instance.gamesManager.ActiveGame;
           
           SetRoomCreatorUser();
           

           SetUiItemOfflline();
        }
      
        // The chest chooser is closed on every initialisation, and the confirm button is shown
        // whichever branch ran.
        chestChoicePanel.gameObject.SetActive(false);
        confirmButton.gameObject.SetActive(true);
    }


    /// <summary>
    /// Hides all twelve rows, then shows the subset for game.Id. An Id with no case leaves every
    /// row hidden.
    /// </summary>
    public void SetUiItemOnline()
    {
        enterChestItem.SetActive(false);

        privateItem.SetActive(false);

        roomLevelItem.SetActive(false);

        minPlayerNumberItem.SetActive(false);

        maxPlayerNumberItem.SetActive(false);


        timeItem.SetActive(false);

        roundNumberItem.SetActive(false);

        difficultyGradeItem.SetActive(false);

        botItem.SetActive(false);

        chatItem.SetActive(false);

        voiceItem.SetActive(false);

        showItem.SetActive(false);
        
        // Hokm, TakhteNard, Domino and Chess show time and round rows. Chaarbarogh, MiniHokm and
        // Tarneeb show a max-player row in place of rounds. All seven also show the chest, bot,
        // chat, voice and show rows.
        switch (game.Id)
        {

            case (int) GameId.HokmOnline:
                EnterChestItemInitialize();

                // TimeItemInitialize and RoundNumberItemInitialize write their shown choice into
                // game.room, so the room holds a value even if the user changes nothing.
                TimeItemInitialize();

                RoundNumberItemInitialize();

                BotItemInitialize();

                ChatItemInitialize();

                VoiceItemInitialize();

                ShowItemInitialize();


                break;
           

            case (int) GameId.ChaarbaroghOnline:
                EnterChestItemInitialize();

                MaxPlayerNumberItemInitialize();

                TimeItemInitialize();

                BotItemInitialize();

                ChatItemInitialize();

                VoiceItemInitialize();

                ShowItemInitialize();


                break;
           
            case (int) GameId.MiniHokmOnline:
                EnterChestItemInitialize();

                MaxPlayerNumberItemInitialize();

                TimeItemInitialize();

                BotItemInitialize();

                ChatItemInitialize();

                VoiceItemInitialize();

                ShowItemInitialize();


                break;

            case (int) GameId.TakhteNardOnline:
                EnterChestItemInitialize();

                TimeItemInitialize();

                RoundNumberItemInitialize();

                BotItemInitialize();

                ChatItemInitialize();

                VoiceItemInitialize();

                ShowItemInitialize();


                break;

            case (int) GameId.DominoOnline:
                EnterChestItemInitialize();

                TimeItemInitialize();

                RoundNumberItemInitialize();

                BotItemInitialize();

                ChatItemInitialize();

                VoiceItemInitialize();

                ShowItemInitialize();


                break;

            case (int) GameId.ChessOnline:
                EnterChestItemInitialize();
                
                TimeItemInitialize();

                RoundNumberItemInitialize();

                BotItemInitialize();

                ChatItemInitialize();

                VoiceItemInitialize();

                ShowItemInitialize();


                break;

            case (int) GameId.TarneebOnline:
                EnterChestItemInitialize();

                MaxPlayerNumberItemInitialize();

                TimeItemInitialize();

                BotItemInitialize();

                ChatItemInitialize();

                VoiceItemInitialize();

                ShowItemInitialize();


                break;
        }
    }


    /// <summary>
    /// Same hiding pass as SetUiItemOnline, but the chest and time rows are never shown.
    /// ConfirmReconfigButtonClick reads back only the rows left active here.
    /// </summary>
    public void SetReconfigUiItemOnline()
    {
        enterChestItem.SetActive(false);

        privateItem.SetActive(false);

        roomLevelItem.SetActive(false);

        minPlayerNumberItem.SetActive(false);

        maxPlayerNumberItem.SetActive(false);


        timeItem.SetActive(false);

        roundNumberItem.SetActive(false);

        difficultyGradeItem.SetActive(false);

        botItem.SetActive(false);

        chatItem.SetActive(false);

        voiceItem.SetActive(false);

        showItem.SetActive(false);
        
        // Hokm, TakhteNard, Domino and Chess get the round row; Chaarbarogh, MiniHokm and Tarneeb
        // get the max-player row. Each also gets the bot, chat, voice and show rows.
        switch (game.Id)
        {

            case (int) GameId.HokmOnline:
                
                RoundNumberItemInitialize();

                BotItemInitialize();

                ChatItemInitialize();

                VoiceItemInitialize();

                ShowItemInitialize();


                break;
           

            case (int) GameId.ChaarbaroghOnline:
                
                MaxPlayerNumberItemInitialize();

                BotItemInitialize();

                ChatItemInitialize();

                VoiceItemInitialize();

                ShowItemInitialize();


                break;
          
            case (int) GameId.MiniHokmOnline:
                
                MaxPlayerNumberItemInitialize();

                BotItemInitialize();

                ChatItemInitialize();

                VoiceItemInitialize();

                ShowItemInitialize();


                break;

            case (int) GameId.TakhteNardOnline:
                
                RoundNumberItemInitialize();

                BotItemInitialize();

                ChatItemInitialize();

                VoiceItemInitialize();

                ShowItemInitialize();


                break;

            case (int) GameId.DominoOnline:
                
                RoundNumberItemInitialize();

                BotItemInitialize();

                ChatItemInitialize();

                VoiceItemInitialize();

                ShowItemInitialize();


                break;

            case (int) GameId.ChessOnline:
                
                RoundNumberItemInitialize();

                BotItemInitialize();

                ChatItemInitialize();

                VoiceItemInitialize();

                ShowItemInitialize();


                break;

            case (int) GameId.TarneebOnline:
                
                MaxPlayerNumberItemInitialize();

                BotItemInitialize();

                ChatItemInitialize();

                VoiceItemInitialize();

                ShowItemInitialize();


                break;
        }
    }


    /// <summary>
    /// Offline rows have no chest or social toggles, and only Hokm shows the difficulty row.
    /// GetUiItemOffline still reads the difficulty dropdown for several other games, taking
    /// whatever option it currently holds.
    /// </summary>
    public void SetUiItemOfflline()
    {
        enterChestItem.SetActive(false);

        privateItem.SetActive(false);

        roomLevelItem.SetActive(false);

        minPlayerNumberItem.SetActive(false);

        maxPlayerNumberItem.SetActive(false);


        timeItem.SetActive(false);

        roundNumberItem.SetActive(false);

        difficultyGradeItem.SetActive(false);

        botItem.SetActive(false);

        chatItem.SetActive(false);

        voiceItem.SetActive(false);

        showItem.SetActive(false);
        
        switch (game.Id)
        {

            case (int) GameId.HokmOffline:
                RoundNumberItemInitialize();
                DifficultyGradeItemInitialize();

                break;

            case (int) GameId.ChaarbaroghOffline:
                MaxPlayerNumberItemInitialize();

                break;

            case (int) GameId.MiniHokmOffline:
                MaxPlayerNumberItemInitialize();

                break;

            case (int) GameId.TakhteNardOffline:
                RoundNumberItemInitialize();

                break;

            case (int) GameId.DominoOffline:
                RoundNumberItemInitialize();

                break;

            case (int) GameId.ChessOffline:
                RoundNumberItemInitialize();

                break;
            
            case (int) GameId.TarneebOffline:
                MaxPlayerNumberItemInitialize();

                break;

            case (int) GameId.DoozOffline:
                RoundNumberItemInitialize();
                break;

            // Mensch and SnakesAndLadders share one case, because the empty label falls through.
            case (int) GameId.MenschOffline:
            case (int) GameId.SnakesAndLaddersOffline:
                MaxPlayerNumberItemInitialize();
                break;
        }
    }


    // EnterChestItem
    public void EnterChestItemInitialize()
    {
        enterChestItem.SetActive(true);

        // A room with no ChestId gives 0 here. Only a user chest whose Id matches updates the
        // image and labels; with no match they keep their previous content.
        enterChestItemChestId = game.room.ChestId.GetValueOrDefault();

        // The loop does not stop at a match, so if two chests shared an Id, the later one's image
        // and text would remain.
        for (int i = 0; i < SelvoroManager.Instance.userData.chest.Count; i++)
        {
            if (enterChestItemChestId == SelvoroManager.Instance.userData.chest[i].Id)
            {
                // Example: chest Id 3 shows chestImage[2]. A chest with no Price displays as 0.
                enterChestItemChestImage.sprite = chestImage[SelvoroManager.Instance.userData.chest[i].Id - 1];
                enterChestItemChestNameText.text = SelvoroManager.Instance.userData.chest[i].Name;
                enterChestItemChestPriceText.text = SelvoroManager.Instance.userData.chest[i].Price.GetValueOrDefault().ToString();
                
            }
        }
    }
    
    // PrivateItem
    public void PrivateItemInitialize()
    {
        privateItem.SetActive(true);

        // A null IsPrivate shows as off.
        privateItemToggle.isOn = game.room.IsPrivate.GetValueOrDefault();
    }
    
    // RoomLevelItem


    public void RoomLevelItemInitialize()
    {
        roomLevelItem.SetActive(true);

        // A null RoomLevel sets 0, which Unity clamps into the slider's range. Setting value fires
        // RoomLevelItemSliderChange, which updates the labels and plays a sound.
        roomLevelItemSlider.value = game.room.RoomLevel.GetValueOrDefault();
    }
    
    // MinPlayerNumberItem
    
    
    public void MinPlayerNumberItemInitialize()
    {
        minPlayerNumberItem.SetActive(true);

        // Options are the entries Utility.BreakBinaryCode returns for game.PlayerNumber, shown as
        // text. GetMinPlayerNumberItem later stores 2 raised to the chosen entry.
        List<int> breakBinaryCode = Utility.BreakBinaryCode(game.PlayerNumber);

        minPlayerNumberItemDropdown.ClearOptions();
        for (int i = 0; i < breakBinaryCode.Count; i++)
        {
            minPlayerNumberItemDropdown.options.Add(new Dropdown.OptionData(string.Format("{0}", breakBinaryCode[i])));
        }
        if(game.room.MinPlayerNumber!=null)
        {

            // The stored room value is turned back into an entry by taking the first element of
            // BreakBinaryCode for it, then matched by text. With no match or a null value, the
            // dropdown keeps its previous index.
            for (int i = 0; i < minPlayerNumberItemDropdown.options.Count; i++)
            {
                if (minPlayerNumberItemDropdown.options[i].text ==
                    Utility.BreakBinaryCode(game.room.MinPlayerNumber)[0].ToString())
                {
                    minPlayerNumberItemDropdown.value = i;
                    break;
                }
            }
        }

        // Needed because the options list was edited directly, and the caption does not follow
        // such edits until refreshed.
        minPlayerNumberItemDropdown.RefreshShownValue();
    }


    // MaxPlayerNumberItem
    public void MaxPlayerNumberItemInitialize()
    {
        maxPlayerNumberItem.SetActive(true);
        
        
        // Built and matched the same way as the min row. Unlike the round and difficulty rows, the
        // choice is not written back here, so room.MaxPlayerNumber changes only in
        // GetMaxPlayerNumberItem.
        List<int> breakBinaryCode = Utility.BreakBinaryCode(game.PlayerNumber);

        maxPlayerNumberItemDropdown.ClearOptions();
        for (int i = 0; i < breakBinaryCode.Count; i++)
        {
            maxPlayerNumberItemDropdown.options.Add(new Dropdown.OptionData(string.Format("{0}", breakBinaryCode[i])));
        }
        if(game.room.MaxPlayerNumber!=null)
        {

            for (int i = 0; i < maxPlayerNumberItemDropdown.options.Count; i++)
            {
                if (maxPlayerNumberItemDropdown.options[i].text ==
                    Utility.BreakBinaryCode(game.room.MaxPlayerNumber)[0].ToString())
                {
                    maxPlayerNumberItemDropdown.value = i;
                    break;
                }
            }
        }

        maxPlayerNumberItemDropdown.RefreshShownValue();
    }
    
    
    // TimeItem
    
    
    public void TimeItemInitialize()
    {
        timeItem.SetActive(true);

        timeItemDropdown.ClearOptions();

        // With null gameLengths the row is shown with no options, and room.GameLengthId is left
        // untouched.
        if(game.gameLengths!=null)
        {
            for (int i = 0; i < game.gameLengths.Count; i++)
            {
                // LengthTime is divided by 1000 with integer division, so 90000 shows as '90' and
                // 1500 shows as '1'.
                timeItemDropdown.options.Add(new Dropdown.OptionData(string.Format("{0}", game.gameLengths[i].LengthTime / 1000)));
            }

            if (game.room.GameLengthId!=null)
            {
                for (int i = 0; i < game.gameLengths.Count; i++)
                {
                    // Matching is by Id rather than text, so two lengths that display the same
                    // number stay distinct.
                    if (game.gameLengths[i].Id == game.room.GameLengthId.GetValueOrDefault())
                    {
                        timeItemDropdown.value = i;
                        break;
                    }
                }
            }

            

            timeItemDropdown.RefreshShownValue();

            // Writes back the Id behind the selected option, so a room without a GameLengthId
            // takes the entry at the dropdown's current index.
            game.room.GameLengthId = game.gameLengths[timeItemDropdown.value].Id;
        }
    }
    
    // RoundNumberItem
    
    
    public void RoundNumberItemInitialize()
    {
        roundNumberItem.SetActive(true);
        
        // Options come from BreakBinaryCode of game.GameRound. Unlike the player rows, the entries
        // are stored and matched as plain numbers, not powers of two: choosing '3' sets GameRound
        // to 3.
        List<int> breakBinaryCode = Utility.BreakBinaryCode(game.GameRound);

        roundNumberItemDropdown.ClearOptions();
        for (int i = 0; i < breakBinaryCode.Count; i++)
        {
            roundNumberItemDropdown.options.Add(new Dropdown.OptionData(string.Format("{0}", breakBinaryCode[i])));
        }
        if(game.room.GameRound!=null)
        {

            for (int i = 0; i < roundNumberItemDropdown.options.Count; i++)
            {
                // Compared with the room's GameRound as text, so a stored 5 selects the option
                // '5'.
                if (roundNumberItemDropdown.options[i].text ==game.room.GameRound.Value.ToString())
                {
                    roundNumberItemDropdown.value = i;
                    break;
                }
            }
        }

        roundNumberItemDropdown.RefreshShownValue();


        // The selection is written back at once. int.Parse needs every option's text to be a plain
        // integer.
        game.room.GameRound = int.Parse(roundNumberItemDropdown.options[roundNumberItemDropdown.value].text);
    }
    
    // DifficultyGradeItem
    
    
    public   void DifficultyGradeItemInitialize()
    {
        difficultyGradeItem.SetActive(true);


        // Built like the round row, but the value is stored as a byte.
        List<int> breakBinaryCode = Utility.BreakBinaryCode(game.DifficultyGrade);

        difficultyGradeItemDropdown.ClearOptions();
        for (int i = 0; i < breakBinaryCode.Count; i++)
        {
            difficultyGradeItemDropdown.options.Add(new Dropdown.OptionData(string.Format("{0}", breakBinaryCode[i])));
        }
        if(game.room.DifficultyGrade!=null)
        {

            for (int i = 0; i < difficultyGradeItemDropdown.options.Count; i++)
            {
                if (difficultyGradeItemDropdown.options[i].text == game.room.DifficultyGrade.Value.ToString())
                {
                    difficultyGradeItemDropdown.value = i;
                    break;
                }
            }
        }

        difficultyGradeItemDropdown.RefreshShownValue();


        // byte.Parse accepts only 0 to 255, so any option outside that range throws
        // OverflowException here and in GetDifficultyGradeItem.
        game.room.DifficultyGrade = byte.Parse(difficultyGradeItemDropdown.options[difficultyGradeItemDropdown.value].text);
    }
    
    // BotItem
    
    
    public void BotItemInitialize()
    {
        botItem.SetActive(true);

        // A null flag shows as off; the chat, voice and show rows follow the same rule.
        botItemToggle.isOn = game.room.IsBot.GetValueOrDefault();
    }
    
    // ChatItem
    
    
    public void ChatItemInitialize()
    {
        chatItem.SetActive(true);

        chatItemToggle.isOn = game.room.IsChat.GetValueOrDefault();
    }
    
    // VoiceItem
    
    
    public void VoiceItemInitialize()
    {
        voiceItem.SetActive(true);

        voiceItemToggle.isOn = game.room.IsVoice.GetValueOrDefault();
    }

    
    // ShowItem
    
    
    public void ShowItemInitialize()
    {
        showItem.SetActive(true);

        showItemToggle.isOn = game.room.IsShow.GetValueOrDefault();
    }


    /// <summary>
    /// Reads every row named in the game's case, whether or not SetUiItemOnline showed it. Hidden
    /// rows such as private, room level and min players supply whatever their control currently
    /// holds, and the repeated bot, chat and voice calls write the same values again.
    /// </summary>
    public void GetUiItemOnline()
    {
        switch (game.Id)
        {
            case (int) GameId.HokmOnline:
                GetEnterChestItem();

                GetPrivateItem();

                GetRoomLevelItem();

                GetTimeItem();

                GetRoundNumberItem();

                GetBotItem();

                GetChatItem();

                GetVoiceItem();

                GetShowItem();

                GetBotItem();

                GetChatItem();

                GetVoiceItem();

                break;

            case (int) GameId.ChaarbaroghOnline:
                GetEnterChestItem();

                GetPrivateItem();

                GetRoomLevelItem();

                GetMinPlayerNumberItem();

                GetMaxPlayerNumberItem();

                GetTimeItem();

                GetBotItem();

                GetChatItem();

                GetVoiceItem();

                GetShowItem();

                GetBotItem();

                GetChatItem();

                GetVoiceItem();

                break;

            case (int) GameId.MiniHokmOnline:
                GetEnterChestItem();

                GetPrivateItem();

                GetRoomLevelItem();

                GetMinPlayerNumberItem();

                GetMaxPlayerNumberItem();

                GetTimeItem();

                GetBotItem();

                GetChatItem();

                GetVoiceItem();

                GetShowItem();

                GetBotItem();

                GetChatItem();

                GetVoiceItem();

                break;

            case (int) GameId.TakhteNardOnline:
                GetEnterChestItem();

                GetPrivateItem();

                GetRoomLevelItem();

                GetRoundNumberItem();

                GetTimeItem();

                GetBotItem();

                GetChatItem();

                GetVoiceItem();

                GetShowItem();

                GetBotItem();

                GetChatItem();

                GetVoiceItem();

                break;

            case (int) GameId.DominoOnline:
                GetEnterChestItem();

                GetPrivateItem();

                GetRoomLevelItem();

                GetTimeItem();

                GetRoundNumberItem();

                GetBotItem();

                GetChatItem();

                GetVoiceItem();

                GetShowItem();

                GetBotItem();

                GetChatItem();

                GetVoiceItem();

                break;

            case (int) GameId.ChessOnline:
                GetEnterChestItem();

                GetPrivateItem();

                GetRoomLevelItem();

                GetTimeItem();

                GetRoundNumberItem();

                GetBotItem();

                GetChatItem();

                GetVoiceItem();

                GetShowItem();

                GetBotItem();

                GetChatItem();

                GetVoiceItem();

                break;

            case (int) GameId.TarneebOnline:
                GetEnterChestItem();

                GetPrivateItem();

                GetRoomLevelItem();

                GetMinPlayerNumberItem();

                GetMaxPlayerNumberItem();

                GetTimeItem();

                GetBotItem();

                GetChatItem();

                GetVoiceItem();

                GetShowItem();

                GetBotItem();

                GetChatItem();

                GetVoiceItem();

                break;
        }
    }

    /// <summary>
    /// As in the online pass, hidden rows are still read. Every case except Dooz, Mensch and
    /// SnakesAndLadders stores the difficulty dropdown's current option.
    /// </summary>
    public void GetUiItemOffline()
    {
        switch (game.Id)
        {
            case (int) GameId.HokmOffline:
                GetRoundNumberItem();
                GetDifficultyGradeItem();

                break;

            case (int) GameId.ChaarbaroghOffline:
                GetMaxPlayerNumberItem();
                GetDifficultyGradeItem();

                break;

            case (int) GameId.MiniHokmOffline:
                GetMaxPlayerNumberItem();
                GetDifficultyGradeItem();

                break;

            case (int) GameId.TakhteNardOffline:
                GetRoundNumberItem();
                GetDifficultyGradeItem();

                break;

            case (int) GameId.DominoOffline:
                GetRoundNumberItem();
                GetDifficultyGradeItem();

                break;

            case (int) GameId.ChessOffline:
                GetRoundNumberItem();
                GetDifficultyGradeItem();

                break;
            
            case (int) GameId.TarneebOffline:
                GetMaxPlayerNumberItem();
                GetDifficultyGradeItem();

                break;

            case (int) GameId.DoozOffline:
                GetRoundNumberItem();
                break;

            case (int) GameId.MenschOffline:
            case (int) GameId.SnakesAndLaddersOffline:
                GetMaxPlayerNumberItem();
                break;
        }
    }

    // EnterChestItem
    public void GetEnterChestItem()
    {
        // Stores the id held in the field, not the dropdown's index.
        game.room.ChestId = enterChestItemChestId;
    }
    
    // PrivateItem
    public void GetPrivateItem()
    {
        game.room.IsPrivate = privateItemToggle.isOn;
    }
    
    // RoomLevelItem


    public void GetRoomLevelItem()
    {
        // The cast truncates the float slider value: 4.8 becomes 4.
        game.room.RoomLevel = (int?) roomLevelItemSlider.value;

    }
    
    // MinPlayerNumberItem
    
    
    public void GetMinPlayerNumberItem()
    {

            // Stores 2 raised to the chosen number: option '2' gives 4, and option '3' gives 8.
            game.room.MinPlayerNumber =
                (int) Math.Pow(2, int.Parse(minPlayerNumberItemDropdown.options[minPlayerNumberItemDropdown.value].text));
        

        
    }


    // MaxPlayerNumberItem
    public void GetMaxPlayerNumberItem()
    {

            // Same encoding as the min row. This encoded value is what
            // MaxPlayerNumberItemInitialize matches against and what SetBots passes to
            // Utility.MaxValueFromBinaryList.
            game.room.MaxPlayerNumber =
                (int) Math.Pow(2, int.Parse(maxPlayerNumberItemDropdown.options[maxPlayerNumberItemDropdown.value].text));
        


    }
    
    
    // TimeItem
    
    
    public void GetTimeItem()
    {


        // Skipped when lengths are null or empty, which leaves room.GameLengthId as it was.
        if(game.gameLengths!=null && game.gameLengths.Count>0)
        {

            game.room.GameLengthId = game.gameLengths[timeItemDropdown.value].Id;
        }
    }
    
    // RoundNumberItem
    
    
    public void GetRoundNumberItem()
    {


        // Unlike the player rows, the plain option number is stored, with no power of two.
        game.room.GameRound = int.Parse(roundNumberItemDropdown.options[roundNumberItemDropdown.value].text);
    }
    
    // DifficultyGradeItem
    
    
    public   void GetDifficultyGradeItem()
    {

        game.room.DifficultyGrade = byte.Parse(difficultyGradeItemDropdown.options[difficultyGradeItemDropdown.value].text);
       
    }
    
    // BotItem
    
    
    public void GetBotItem()
    {
        
        game.room.IsBot = botItemToggle.isOn;
    }
    
    // ChatItem
    
    
    public void GetChatItem()
    {
        
        
        game.room.IsChat = chatItemToggle.isOn;

    }
    
    // VoiceItem
    
    
    public void GetVoiceItem()
    {
       
        game.room.IsVoice = voiceItemToggle.isOn;

    }

    
    // ShowItem
    
    
    public void GetShowItem()
    {

        game.room.IsShow = showItemToggle.isOn;

    }


    /// <summary>
    /// Receives both the dropdown's option index and the value chestChoicePanel passes back, and
    /// treats either as a chest id. The field changes in every case; the display changes only for a
    /// matching user chest.
    /// </summary>
    public void EnterChestItemChange(int chestId)
    {
        enterChestItemChestId = chestId;
        for (int i = 0; i < SelvoroManager.Instance.userData.chest.Count; i++)
        {
            if (enterChestItemChestId == SelvoroManager.Instance.userData.chest[i].Id)
            {
                enterChestItemChestImage.sprite = chestImage[SelvoroManager.Instance.userData.chest[i].Id - 1];
                enterChestItemChestNameText.text = SelvoroManager.Instance.userData.chest[i].Name;
                enterChestItemChestPriceText.text = SelvoroManager.Instance.userData.chest[i].Price.GetValueOrDefault().ToString();
            }
        }
        SoundManager.Instance.Play(SoundType.DropdownList);
    }

    public void EnterChestItemButtonClick()
    {
        // The callback is set before the chooser is shown and initialised, so a choice made there
        // lands in EnterChestItemChange.
        chestChoicePanel.SetCallback(EnterChestItemChange);
        chestChoicePanel.gameObject.SetActive(true);
        chestChoicePanel.InitializePanel(game);
        SoundManager.Instance.Play(SoundType.DropdownList);
    }

    /// <summary>
    /// This and the later toggle and dropdown handlers only play a sound. Values are read from the
    /// controls at confirm time rather than tracked here.
    /// </summary>
    public void PrivateItemChange(bool isOn)
    {
        SoundManager.Instance.Play(SoundType.ToggleButton);
    }
    
    

    public void RoomLevelItemChange(int value)
    {
        
    }

    public void RoomLevelItemSliderChange(float value)
    {
        // Both labels show the value with a leading plus, so 5 becomes '+5'.
        roomLevelItemSliderLabelText.text = "+" + value.ToString();
        roomLevelItemLabelText.text ="+" + value.ToString();

        SoundManager.Instance.Play(SoundType.DropdownList);
    }

    public void MinPlayerNumberItemChange(int value)
    {
        SoundManager.Instance.Play(SoundType.DropdownList);
    }

    public void MaxPlayerNumberItemChange(int value)
    {
        SoundManager.Instance.Play(SoundType.DropdownList);

    }

    public void TimeItemChange(int value)
    {
        SoundManager.Instance.Play(SoundType.DropdownList);
    }

    public void RoundNumberItemChange(int value)
    {
        SoundManager.Instance.Play(SoundType.DropdownList);
    }

    public void DifficultyGradeItemChange(int value)
    {
        SoundManager.Instance.Play(SoundType.DropdownList);
    }

    public void BotItemChange(bool isOn)
    {
        SoundManager.Instance.Play(SoundType.ToggleButton);
    }

    public void ChatItemChange(bool isOn)
    {
        SoundManager.Instance.Play(SoundType.ToggleButton);
    }

    public void VoiceItemChange(bool isOn)
    {
        SoundManager.Instance.Play(SoundType.ToggleButton);
    }

    public void ShowItemChange(bool isOn)
    {
        SoundManager.Instance.Play(SoundType.ToggleButton);
    }

    void SetRoomCreatorUser()
    {
        // Requires game.room to exist already. Records the current user as creator by id and by
        // object, and marks that creator as a logged-in user.
        game.room.CreatorUserId = SelvoroManager.Instance.userData.user.Id;
        game.room.CreatorUser= SelvoroManager.Instance.userData.user;
        game.room.CreatorUser.typeUser = TypeUser.LoginedUser;
    }
    
   void ConfirmCreateButtonClick()
    {
        // Controls are copied into game.room before any send, so CreateRoom sees the final
        // choices.
        GetUiItemOnline();

        // Every listed Id and the default case send the room the same way. Only OnlinePanja sends
        // nothing, yet the panel still closes and PanelRoom100 opens below.
        switch (game.Id)
        {
            case (int) GameId.HokmOnline:
                SelvoroManager.Instance.socketController.CreateRoom(game.room);
               
                break;
             
            case (int) GameId.ChaarbaroghOnline:
                SelvoroManager.Instance.socketController.CreateRoom(game.room);
                

                break;
            
            case (int) GameId.MiniHokmOnline:
                SelvoroManager.Instance.socketController.CreateRoom(game.room);

                
                break;

            case (int) GameId.TakhteNardOnline:
                SelvoroManager.Instance.socketController.CreateRoom(game.room);
                

                break;

            case (int) GameId.DominoOnline:
                SelvoroManager.Instance.socketController.CreateRoom(game.room);


                break;

            case (int) GameId.ChessOnline:
                SelvoroManager.Instance.socketController.CreateRoom(game.room);
               

                break;
            
            case (int) GameId.TarneebOnline:
                SelvoroManager.Instance.socketController.CreateRoom(game.room);
                

                break;
 
            
            case (int) GameId.OnlineShisheh:
                SelvoroManager.Instance.socketController.CreateRoom(game.room);
                

                break;
            case (int) GameId.OnlinePanja:


                break;


            case (int) GameId.HokmOffline:
                SelvoroManager.Instance.socketController.CreateRoom(game.room);

                break;


            case (int) GameId.ChaarbaroghOffline:
                SelvoroManager.Instance.socketController.CreateRoom(game.room);

                break;


            case (int) GameId.MiniHokmOffline:
                SelvoroManager.Instance.socketController.CreateRoom(game.room);

                break;


            case (int) GameId.TakhteNardOffline:
                SelvoroManager.Instance.socketController.CreateRoom(game.room);

                break;


            case (int) GameId.DominoOffline:
                SelvoroManager.Instance.socketController.CreateRoom(game.room);

                break;


            case (int) GameId.ChessOffline:
                SelvoroManager.Instance.socketController.CreateRoom(game.room);

                break;
            
            case (int) GameId.TarneebOffline:
                SelvoroManager.Instance.socketController.CreateRoom(game.room);

                break;
            default:
                SelvoroManager.Instance.socketController.CreateRoom(game.room);
                break;
        }
        AnalyticsManager.LogEvent($"RoomConfig:{SelvoroManager.Instance.gamesManager.ActiveGame.Name}:ConfirmOnlineButton");
           AnalyticsManager.LogEvent($"RoomConfig:{SelvoroManager.Instance.gamesManager.ActiveGame.Name}:End");
        gameObject.SetActive(false);
        SelvoroManager.Instance.uiManager.PanelDictionary[PanelType.PanelRoom100].gameObject.SetActive(true);
        SoundManager.Instance.Play(SoundType.ButtonClick);
    }
   void ConfirmReconfigButtonClick()
    {
        // Reads back only the rows SetReconfigUiItemOnline left active, so hidden settings keep
        // the values already in game.room.
        if (roundNumberItem.activeSelf) GetRoundNumberItem();
        if (maxPlayerNumberItem.activeSelf) GetMaxPlayerNumberItem();
        if (botItem.activeSelf) GetBotItem();
        if (chatItem.activeSelf) GetChatItem();
        if (voiceItem.activeSelf) GetVoiceItem();
        if (showItem.activeSelf) GetShowItem();
     
        // No default case: an unlisted Id sends nothing, and so does OnlinePanja, though the panel
        // still closes below.
        switch (game.Id)
        {
            case (int) GameId.HokmOnline:
                SelvoroManager.Instance.socketController.CreateRoom(game.room);
               
                break;
             
            case (int) GameId.ChaarbaroghOnline:
                SelvoroManager.Instance.socketController.CreateRoom(game.room);
                

                break;
            
            case (int) GameId.MiniHokmOnline:
                SelvoroManager.Instance.socketController.CreateRoom(game.room);

                
                break;

            case (int) GameId.TakhteNardOnline:
                SelvoroManager.Instance.socketController.CreateRoom(game.room);
                

                break;

            case (int) GameId.DominoOnline:
                SelvoroManager.Instance.socketController.CreateRoom(game.room);


                break;

            case (int) GameId.ChessOnline:
                SelvoroManager.Instance.socketController.CreateRoom(game.room);
               

                break;
            
            case (int) GameId.TarneebOnline:
                SelvoroManager.Instance.socketController.CreateRoom(game.room);
                

                break;

            case (int) GameId.OnlineShisheh:
                SelvoroManager.Instance.socketController.CreateRoom(game.room);
                

                break;

            case (int) GameId.OnlinePanja:
                

                break;

            case (int) GameId.HokmOffline:
                SelvoroManager.Instance.socketController.CreateRoom(game.room);

                break;


            case (int) GameId.ChaarbaroghOffline:
                SelvoroManager.Instance.socketController.CreateRoom(game.room);

                break;


            case (int) GameId.MiniHokmOffline:
                SelvoroManager.Instance.socketController.CreateRoom(game.room);

                break;


            case (int) GameId.TakhteNardOffline:
                SelvoroManager.Instance.socketController.CreateRoom(game.room);

                break;


            case (int) GameId.DominoOffline:
                SelvoroManager.Instance.socketController.CreateRoom(game.room);

                break;


            case (int) GameId.ChessOffline:
                SelvoroManager.Instance.socketController.CreateRoom(game.room);

                break;
            
            case (int) GameId.TarneebOffline:
                SelvoroManager.Instance.socketController.CreateRoom(game.room);

                break;
        }
        AnalyticsManager.LogEvent($"RoomConfig:{SelvoroManager.Instance.gamesManager.ActiveGame.Name}:ReconfigButton");
        AnalyticsManager.LogEvent($"RoomConfig:{SelvoroManager.Instance.gamesManager.ActiveGame.Name}:End");
        gameObject.SetActive(false);
        SelvoroManager.Instance.uiManager.PanelDictionary[PanelType.PanelRoom100].gameObject.SetActive(true);
        SoundManager.Instance.Play(SoundType.ButtonClick);
    }

    async void ConfirmOfflineButtonClick()
    {
        // Settings are read before the await, so room.MaxPlayerNumber already holds the final
        // choice when SetBots reads it.
        GetUiItemOffline();
        // Awaited so that SetPlayer runs only after an empty bot cache has been filled. This is an
        // async void handler, so nothing awaits it and the button does not see its failures.
        await CheckBotList();

        // Every case, including the default, calls SetPlayer, so all offline games get the same
        // seating.
        switch (game.Id)
        {
            case (int) GameId.HokmOffline:
                SetPlayer();
                break;

            case (int) GameId.ChaarbaroghOffline:
                SetPlayer();
                break;

            case (int) GameId.MiniHokmOffline:
                SetPlayer();
                break;

            case (int) GameId.TakhteNardOffline:
                SetPlayer();
                break;

            case (int) GameId.DominoOffline:
                SetPlayer();
                break;

            case (int) GameId.ChessOffline:
                SetPlayer();
                break;

            case (int) GameId.TarneebOffline:
                SetPlayer();
                break;

            default:
                SetPlayer();
                break;
        }
        AnalyticsManager.LogEvent($"RoomConfig:{SelvoroManager.Instance.gamesManager.ActiveGame.Name}:ConfirmOfflineButton");
        AnalyticsManager.LogEvent($"RoomConfig:{SelvoroManager.Instance.gamesManager.ActiveGame.Name}:End");
        // Music stops and the panel hides. ActiveGame and ActiveRoom are assigned, and the
        // incremented played-games counter is saved to file, all before the scene named after the
        // game is loaded additively.
        SoundManager.Instance.StopBackgroundMusic(true);
        gameObject.SetActive(false);
        SelvoroManager.Instance.gamesManager.ActiveGame = game;
        SelvoroManager.Instance.gamesManager.ActiveRoom = game.room;
        SelvoroManager.Instance.userData.localData.rateUsGamePlayedCounter++;
        AnalyticsManager.LogEvent("RateUsGamePlayedCounter:"+SelvoroManager.Instance.userData.localData.rateUsGamePlayedCounter);
        SelvoroManager.Instance.fileManagerController.fileManager.SaveLocalDataOnFile(SelvoroManager.Instance.userData.localData);
        SelvoroManager.Instance.SceneManage.loadScene(game.Name,LoadSceneMode.Additive);
        SoundManager.Instance.Play(SoundType.ButtonClick);
    }
    
    User CreateUserBot()
    {
        
        // Random id drawn between 2147482647 and int.MaxValue, which are 1000 apart. Username and
        // Name both embed it, for example 'Bot2147483000'.
        int idBot=Utility.RandomNumber(2147482647,int.MaxValue);
        
        User user = new User()
        {
            Id = idBot,
            Username = $"Bot{idBot}",
            Name = $"Bot{idBot}",
            Description = "SelvoroBot",
            UserCoin =(long?) Utility.RandomNumber(0, 1300000),
            UserLevel =(long?) Utility.RandomNumber(0, 200000),
            UserGem =(long?) Utility.RandomNumber(0, 200000) 
            

        };
        return user;
    }
    Present CreatePresent(User user=null)
    {
        // Draws its own random id from the same range as bot users. With a user given it links
        // that user; otherwise it creates a bot user and links that one.
        int idPresent=Utility.RandomNumber(2147482647,int.MaxValue);
        Present present = new Present()
        {
            Id = idPresent,
            
        };
        if (user!=null)
        {
            present.user = user;
            present.UserId = user.Id;
        }
        else
        {
            present.user = CreateUserBot();
            present.UserId = present.user.Id;
        }

        return present;
    }
    /// <summary>
    /// A non-empty cached BotList is reused as is. Whatever GetAllBot returns, even an empty list,
    /// is stored as the new cache.
    /// </summary>
    async System.Threading.Tasks.Task CheckBotList()
    {
        if (SelvoroManager.Instance.BotList == null||SelvoroManager.Instance.BotList.Count==0)
        {
            // Fetched only when the cached list is missing or empty; awaited before seats are
            // filled, without blocking the main thread.
            SelvoroManager.Instance.BotList = await SelvoroManager.Instance.botApi.GetAllBot();
        }

    }
   /// <summary>
   /// With no cached bots it logs an error and adds nobody, leaving only the user's seat.
   /// </summary>
   void SetBots()
    {
        Bot bot = null;
        if (SelvoroManager.Instance.BotList == null || SelvoroManager.Instance.BotList.Count == 0)
        {
            SelvoroLog.Error("List Bot Is Null,Create a Bot Random Or Get List Bot");
            return;
        }
        else
        {
            // Only the first bot in the list is used, for every remaining seat.
            bot = SelvoroManager.Instance.BotList[0];
        }
        // Starts at 1 because seat 0 is the user added by SetPlayer. If MaxValueFromBinaryList
        // returns 4, three bot entries are added for seats 1 to 3.
        for (int i = 1; i < Utility.MaxValueFromBinaryList(game.room.MaxPlayerNumber); i++)
        {
            // The random-bot branch runs only when the list's first entry is null; each pass then
            // creates a separate random user for players and another for the present.
            if (bot != null)
            {
                game.players.Add(bot.user);
                game.room.Presents.Add(CreatePresent(bot.user));
            }
            else
            {
                game.players.Add(CreateUserBot());
                game.room.Presents.Add(CreatePresent());
            }
        }
    }
   void SetPlayer()
   {
       // Presents is replaced with a new list, while game.players is appended to, not cleared. The
       // user is added first so that the user's present takes chair 0.
       game.room.Presents = new List<Present>();
       game.players.Add(SelvoroManager.Instance.userData.user);
       
       game.room.Presents.Add(CreatePresent(SelvoroManager.Instance.userData.user));
       SetBots();
       // Every present, user and bots alike, is marked seated and ready, with ChairNumber equal to
       // its list position: four presents get chairs 0, 1, 2 and 3.
       for (int i = 0; i < game.room.Presents.Count; i++)
       {
           game.room.Presents[i].IsSeat = true;
           game.room.Presents[i].IsReady = true;
           game.room.Presents[i].ChairNumber = (byte) i;

           
       }
   }


    // ------------ IPanel ------------

    protected override bool AllowHardwareBack => true;

    /// <summary>
    /// Logs the back and end events first. Online returns to PanelRoom100 and Offline to the main
    /// menu; any other mode only logs and plays the sound, leaving this panel open.
    /// </summary>
    public override  void BackButtonClick()
    {
        AnalyticsManager.LogEvent($"RoomConfig:{SelvoroManager.Instance.gamesManager.ActiveGame.Name}:BackButton");
        AnalyticsManager.LogEvent($"RoomConfig:{SelvoroManager.Instance.gamesManager.ActiveGame.Name}:End");
        if (SelvoroManager.Instance.gamesManager.ActiveGame.GameMode==(int)GameMode.Online)
        {
            gameObject.SetActive(false);
            SelvoroManager.Instance.uiManager.PanelDictionary[PanelType.PanelRoom100].gameObject.SetActive(true);
        }
        else if (SelvoroManager.Instance.gamesManager.ActiveGame.GameMode==(int)GameMode.Offline)
        {
            gameObject.SetActive(false);
            SelvoroManager.Instance.uiManager.PanelDictionary[PanelType.PanelMainMenu20].gameObject.SetActive(true);


        }
        SoundManager.Instance.Play(SoundType.BackButton);
    }
}
