/*
 * Runs a four-seat Hokm-style trick-taking table in Unity. It has two modes. Offline, a local
 * HokmeLogic in server deals, picks turns and counts tricks, and seats 1 to 3 are AI. Online,
 * HokmeNetwork supplies cards, turns, trick counts and round counts. Awake fixes the mode, builds
 * the cards, seats the players and fills the profile UI. Choosing a trump mode (NormalHokm, Saras,
 * Naras) deals 13 cards per seat through SetPlayersCard, animates them into seat 0's hand and
 * hands the turn on. After a trick, UpdateData flies the table cards to the winner's seat and
 * GetDasts updates counts, retires the cards and starts the next move. The fields _target_position
 * and Result carry data across tween callbacks, and a pool of hand-point RectTransforms is reused
 * across deals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using RTLTMPro;

public class HokmeManager : MonoBehaviour
{
    /// <summary>
    /// The order matters here because later steps branch on Game_Mode: the mode must be settled
    /// before cards are created, seats are assigned and the UI is filled. This instance becomes
    /// _head only when no manager is registered yet.
    /// </summary>
    private void Awake()
    {
        uiCamera = Camera.main;
        if (_head != null)
        {
            Destroy(_head);
        }
        else
        {
            _head = this;
        }

        gamestatusdebugger = new GameStatusDebugger();

        // An ActiveGame.GameMode of 2 (the same value as GameMode.Offline) switches to offline and
        // destroys the network component. Any other value keeps the Online default set on the
        // field.
        if (SelvoroManager.Instance.gamesManager.ActiveGame.GameMode == 2)
        {
            Game_Mode = Game_Mode = GameMode.Offline;
            Destroy(network);
        }


        creator.CreateCards();
        // The room's round number goes both into the logic object and into the on-screen round
        // label.
        server.Round = SelvoroManager.Instance.gamesManager.ActiveRoom.GameRound;
        round_text.text = SelvoroManager.Instance.gamesManager.ActiveRoom.GameRound.ToString();
        // Online seating comes from the room's ready players. Offline, the local user always
        // counts as a player rather than a viewer, and seats 1 to 3 get their AI controllers
        // powered.
        if (Game_Mode == GameMode.Online)
        {
            SitPlayers();
        }
        else if (Game_Mode == GameMode.Offline)
        {
            IsClientPlayer = true;
            PlayerList[1].AIController.Power = true;
            PlayerList[2].AIController.Power = true;
            PlayerList[3].AIController.Power = true;
        }

        // Setui runs after seating because its online branch reads each seat's index, which
        // SitPlayers assigns.
        Setui();

        HokmePanel.SetActive(false);

        PlayMusic(musicAudioClip);
    }

    /// <summary>
    /// Team identifiers. RestartKing compares these values with HokmeKing.
    /// </summary>
    public enum king
    {
        none = 0,
        team1 = 1,
        team2 = 2

    }

    /// <summary>
    /// The explicit values matter: Offline = 2 is the value Awake checks against the active game's
    /// mode number.
    /// </summary>
    public enum GameMode
    {
        Offline = 2,
        Online = 32
    }

    [Header("Basic Class")]
    public GameStatusDebugger gamestatusdebugger;
    public HokmeNetwork network;
    /// <summary>
    /// Static handle to the manager registered in Awake.
    /// </summary>
    public static HokmeManager _head;
    /// <summary>
    /// Local rules engine. Offline branches read turns, deals, trump choice and trick or round
    /// counts from it, and Awake seeds its Round in both modes.
    /// </summary>
    public HokmeLogic server = new HokmeLogic(1);
    public PassorCardCreator creator;


    [Header("Public Methods")]
    public List<ProfileImage> PlayerPrefabList = new List<ProfileImage>();

    public List<RTLTextMeshPro> PlayerTextList = new List<RTLTextMeshPro>();


    [Header("Whether the player has Viewer or not")]
    public bool IsClientPlayer = false;
    public bool IsClientGetAllData = false;
    public GameObject PanelBlocker;

    /// <summary>
    /// Four seats. Index 0 is the local user's seat: its cards are turned face up, sorted and
    /// animated into hand points. Seats 1 to 3 get their cards through OtherClientsAddCard.
    /// </summary>
    public List<HokmePlayer> PlayerList = new List<HokmePlayer>();

    /// <summary>
    /// Whole deck, indexed by the card numbers that server or network hand out. GiveCard uses those
    /// numbers directly as list indices.
    /// </summary>
    public List<PassoreCard> PassoreCards = new List<PassoreCard>();
    /// <summary>
    /// Cards retired from finished tricks. Only the offline branch of removeuesedcards adds to it.
    /// </summary>
    public List<PassoreCard> UselessCard = new List<PassoreCard>();
    /// <summary>
    /// Refilled with the whole deck in RestartCards and shrunk as tricks are retired.
    /// </summary>
    public List<PassoreCard> PlayersCard = new List<PassoreCard>();

    public List<string> Offlinelogs = new List<string>();

    public Present ClientPlayer;

    [Header("Game Class")]
    public HokmeTurnPanel turn_panel;
    public GameMode Game_Mode = GameMode.Online;
    public HokmePlayer StarterPlayer;
    public HokmePlayer KingPlayer;
    public HokmeMenu menu;
    public HokmeVectoryPanel win_panel;
    public HokmeResetRoundPanel Reset_panel;

    public HokmeWaittingForPickHokme hokmewaittingforpickhokme;
    public RectTransform DragAndDropPanel;
    public GameObject HokmePanel;

    public GameObject Vectory;
    public GameObject History_btn;

    public HokmeTable table;

    /// <summary>
    /// Team holding the king role. RestartKing compares it with a round's winning team.
    /// </summary>
    public king HokmeKing;
    /// <summary>
    /// Trump mode picked offline in NormalHokm. Every card of this mode has its Score multiplied by
    /// 100.
    /// </summary>
    public PassoreCard.CardMode HokmeMode;

    private int _turn_index;
    /// <summary>
    /// Seat index of the last trick winner, set in GetDasts.
    /// </summary>
    public int PlayerTurnIndex;
    public Text round_text;
    public GameObject ChoiceHokmeOpition;

    public GameObject WaitingForHokme;
    public List<ProfileImage> PlayerProfile_0 = new List<ProfileImage>();
    public List<ProfileImage> PlayerProfile_1 = new List<ProfileImage>();
    public List<ProfileImage> PlayerProfile_2 = new List<ProfileImage>();
    public List<ProfileImage> PlayerProfile_3 = new List<ProfileImage>();
    public List<RTLTextMeshPro> PlayerText_0 = new List<RTLTextMeshPro>();
    public List<RTLTextMeshPro> PlayerText_1 = new List<RTLTextMeshPro>();
    public List<RTLTextMeshPro> PlayerText_2 = new List<RTLTextMeshPro>();
    public List<RTLTextMeshPro> PlayerText_3 = new List<RTLTextMeshPro>();

    /// <summary>
    /// The local user's chair index and user id, both filled in SitPlayers.
    /// </summary>
    public int Client_Index;
    public long Client_ID;

    /// <summary>
    /// Winning seat index held across the card flight, so that the DOTween completion in
    /// MoveDastCards can pass it on to GetDasts.
    /// </summary>
    int Result;

    [Header("Sounds")]
    public AudioSource musicAudioSource;

    public AudioClip musicAudioClip;

    public AudioSource soundAudioSource;

    public AudioClip StartTurn;

    public AudioClip GetDast;

    public AudioClip Hokm_Boridan;

    public AudioClip Hokm_End_Round;

    public AudioClip Hokm_Show_Hokm;

    public AudioClip Loos;

    public AudioClip PutCardOnTheTable;

    public AudioClip PutDownCard;

    public AudioClip PutUpCard;

    public AudioClip Win;


    [Header("For Move Objects")]
    public Camera uiCamera;
    /// <summary>
    /// Shared tween target for MoveDastCards and MoveCrown. Their completion callbacks clear it, so
    /// MoveCrown does nothing until a new target is set.
    /// </summary>
    public PassoreCard _selected_card;
    public RectTransform _target_position;
    public RectTransform players_Layer;
    public RectTransform Crown;
    public RectTransform StartCardsParent;
    public RectTransform EmptyHandPointParent;

    [Header("MoveCard With Drag And Drop")]

    public HokmeCard_Draggable card_draggable;
    public RectTransform card_rectTransform;
    public Canvas canvas;
    public bool IsCardSelectForDrag = false;
    public bool isDragging = false;
    public Vector2 mousePosition;

    /// <summary>
    /// Pool of spare hand-point RectTransforms parented under EmptyHandPointParent. GetPoint takes
    /// from the front and StoringPoint appends.
    /// </summary>
    public List<RectTransform> EmptyHandPoints = new List<RectTransform>();


    /// <summary>
    /// Drag-following runs on the fixed physics tick, not once per rendered frame.
    /// </summary>
    private void FixedUpdate()
    {
        MoveCardWithDragging();
    }

    /// <summary>
    /// Converts the mouse's screen position into the canvas's local space, using the canvas's
    /// worldCamera, and pins the dragged card's anchored position there. Nothing moves unless
    /// isDragging is set and a card RectTransform is held. SetTurnOnTable clears card_rectTransform
    /// to stop the following.
    /// </summary>
    public void MoveCardWithDragging()
    {
        if (isDragging)
        {
            if (card_rectTransform != null)
            {
                RectTransformUtility.ScreenPointToLocalPointInRectangle(
                     canvas.transform as RectTransform,
                     Input.mousePosition,
                     canvas.worldCamera,
                     out mousePosition);
                card_rectTransform.anchoredPosition = mousePosition;
            }
        }

    }


    public void MoveCard()
    {
    }


    /// <summary>
    /// All four table cards tween to the winner's timer over the same 0.2 s, so the completion on
    /// the fourth card fires once every card has arrived. That callback clears the shared target
    /// and continues with GetDasts(Result). The method expects four table cards and a set
    /// _target_position, as MoveCardsDastsStart provides.
    /// </summary>
    public void MoveDastCards()
    {
        table.Cards[0].trans.DOLocalMove(_target_position.localPosition, 0.2f, false);
        table.Cards[1].trans.DOLocalMove(_target_position.localPosition, 0.2f, false);
        table.Cards[2].trans.DOLocalMove(_target_position.localPosition, 0.2f, false);
        table.Cards[3].trans.DOLocalMove(_target_position.localPosition, 0.2f, false).OnComplete(() =>
        {
            _target_position = null;
            GetDasts(Result);
        });

    }

    /// <summary>
    /// Flies the crown to _target_position over 0.5 s, then hides it and the turn panel's king
    /// icon. It does nothing when the crown is inactive or no target is set.
    /// </summary>
    public void MoveCrown()
    {

        if (Crown.gameObject.activeInHierarchy)
        {

            if (_target_position != null)
            {
                Crown.DOLocalMove(_target_position.localPosition, 0.5f, false).OnComplete(() =>
                {
                    _target_position = null;
                    Crown.gameObject.SetActive(false);
                    turn_panel.SetPlayerKingIcon(false);
                });
            }

        }

    }


    /// <summary>
    /// Any drag in progress is cancelled first, so the dragged card stops following the mouse and
    /// the cancel area hides before the next move.
    /// </summary>
    public void SetTurnOnTable()
    {

        if (card_draggable != null)
        {
            card_rectTransform = null;
            card_draggable.Pointer = false;
            card_draggable.isDragging = false;
            table.CancelDragPlace.gameObject.SetActive(false);
        }


        // Offline, the seat whose list position equals server.UserTurn is asked to move.
        if (Game_Mode == GameMode.Offline)
        {
            PlayerList[server.UserTurn].move();
        }
        else if (Game_Mode == GameMode.Online)
        {
            // Every network player is stamped with the same start time and time limit before the
            // current player moves, so all timers count from the same moment.
            for (int i = 0; i < network.Players.Count; i++)
            {
                network.Players[i].StartMove = network.StartTime;
                network.Players[i].MovementTime = network.TimeToPlay;
            }

            network.Players[network.Turn].move();
            // A setwinner above -1 means the network has reported a trick winner. The cards on the
            // table are then retired and the table list emptied.
            if (network.setwinner > -1)
            {
                removeuesedcards(table.Cards);
                table.Cards.Clear();
            }

        }


    }

    /// <summary>
    /// Hand points from the previous deal go back to the pool before dealing, so every seat starts
    /// with an empty HandPoints list. GiveCard deals to every seat even though seat 0 is passed.
    /// </summary>
    public void SetPlayersCard(int value)
    {
        ReturnAllHandPointsToPool(); // اطمینان از بازگشت همه پوینت‌ها

        GiveCard(PlayerList[0], value);
    }

    /// <summary>
    /// Consumes card numbers front to back, value numbers per seat in seat order. For example,
    /// value 13 with four seats uses 52 numbers: seat 0 gets numbers 0 to 12, seat 1 gets 13 to 25,
    /// and so on. A card a seat already holds is not added again, but its number is still consumed.
    /// Cards dealt to the owner's seat are turned face up, and the deal ends by starting the hand
    /// animation.
    /// </summary>
    public void GiveCard(HokmePlayer Hand, int value)
    {
        List<int> PlayerCards = new List<int>();

        if (Game_Mode == GameMode.Offline)
        {
            // Offline deals come from the logic object's shuffle.
            PlayerCards.AddRange(server.GetPlayersCard(value));
            for (int i = 0; i < PlayerList.Count; i++)
            {
                for (int k = 0; k < value; k++)
                {
                    PassoreCard Card2 = PassoreCards[PlayerCards[0]];

                    if (!PlayerList[i].Cards.Contains(Card2))
                    {
                        PlayerList[i].Cards.Add(Card2);
                        if (PlayerList[i].IsOwner)
                        {
                            Card2.FrontCardActivity(true);
                        }
                    }

                    PlayerCards.RemoveAt(0);
                }


            }


        }
        else if (Game_Mode == GameMode.Online)
        {
            // Online deals come from the network's card list, dealt to the network's own seat
            // list.
            PlayerCards.AddRange(network.Cards);
            List<HokmePlayer> Players = network.Players;

            for (int i = 0; i < Players.Count; i++)
            {
                for (int k = 0; k < value; k++)
                {
                    PassoreCard Card2 = PassoreCards[PlayerCards[0]];
                    if (!Players[i].Cards.Contains(Card2))
                    {
                        Players[i].Cards.Add(Card2);
                        if (Players[i].IsOwner)
                        {
                            Card2.FrontCardActivity(true);
                        }

                    }
                    PlayerCards.RemoveAt(0);
                }


            }


        }

        StartCoroutine(MoveStartCards());

    }

    /// <summary>
    /// Online only; offline it does nothing. Replaces one player's hand with the first value
    /// numbers of network.Cards and removes each dealt card's listindex from network.Cards. Because
    /// the loop reads a copy, the removals do not shift the indices being read.
    /// </summary>
    public void GiveCardSingle(HokmePlayer player, int value)
    {
        List<int> PlayerCards = new List<int>();

        if (Game_Mode == GameMode.Online)
        {
            PlayerCards.AddRange(network.Cards);
            player.Cards.Clear();

            List<HokmePlayer> Players = network.Players;
            for (int k = 0; k < value; k++)
            {
                PassoreCard Card2 = PassoreCards[PlayerCards[k]];
                player.Cards.Add(Card2);
                network.Cards.Remove(Card2.listindex);
                Card2.Myplayer = player;
                if (Card2.Myplayer.IsOwner)
                {
                    Card2.FrontCardActivity(true);
                }
            }

        }

    }


    /// <summary>
    /// Opponents add their cards without sorting. Seat 0's cards enter the sorting system, and each
    /// card not yet in hand flies to the hand point with the same position, with a 0.05 s stagger.
    /// After that the method waits for the last flight and sorts the hand. SetCardOnHand keeps
    /// cards that are already placed from animating again.
    /// </summary>
    public IEnumerator MoveStartCards()
    {
        float TimeToMoveCards = 0.5f;
        float smallWaitting = 0.3f;
        float waitting_Time = 0.05f;
        int CardCount = 0;

        if (Game_Mode == GameMode.Offline)
        {
            for (int i = 1; i < PlayerList.Count; i++)
            {
                PlayerList[i].OtherClientsAddCard();
            }

            // Client حریف ها سورت نداشته باشند


            PlayerList[0].sortingcardssystem.AddCards(PlayerList[0].Cards);
            //Client کلاینت سورت داشته باشه

            for (int i = 0; i < PlayerList[0].Cards.Count; i++)
            {
                if (PlayerList[0].IsOwner)
                {
                    if (!PlayerList[0].Cards[i].SetCardOnHand)
                    {
                        CardCount++;
                        PlayerList[0].Cards[i].MoveCardToTarget(PlayerList[0].HandPoints[i], Ease.InOutBack, TimeToMoveCards, true);
                        PlayerList[0].Cards[i].SetCardOnHand = true;
                        PlayerList[0].Cards[i].cardState = PassoreCard.CardState.InPlayerHand;
                        yield return new WaitForSeconds(waitting_Time);
                    }

                }
            }
            // The wait after the staggered loop is count × 0.05 + 0.5 s. For example, 13 new cards
            // give 0.65 + 0.5 = 1.15 s before sorting starts.
            float Timeneed = (CardCount * waitting_Time) + TimeToMoveCards;
            yield return new WaitForSeconds(Timeneed);

            PlayerList[0].SortingCardOnHandsPoints(true);
            yield return new WaitForSeconds(smallWaitting);
        }
        else if (Game_Mode == GameMode.Online)
        {
            for (int i = 1; i < PlayerList.Count; i++)
            {
                PlayerList[i].OtherClientsAddCard();
            }

            // Client حریف ها سورت نداشته باشند

            PlayerList[0].sortingcardssystem.AddCards(PlayerList[0].Cards);
            //Client کلاینت سورت داشته باشه

            for (int i = 0; i < PlayerList[0].Cards.Count; i++)
            {
                if (PlayerList[0].IsOwner)
                {
                    if (!PlayerList[0].Cards[i].SetCardOnHand)
                    {
                        CardCount++;

                        PlayerList[0].Cards[i].MoveCardToTarget(PlayerList[0].HandPoints[i], Ease.InOutBack, TimeToMoveCards, true);
                        PlayerList[0].Cards[i].SetCardOnHand = true;
                        // Online cards also record seat 0 as their owner here. In the offline
                        // branch, dealing does not set the owner.
                        PlayerList[0].Cards[i].Myplayer = PlayerList[0];
                        PlayerList[0].Cards[i].cardState = PassoreCard.CardState.InPlayerHand;

                        yield return new WaitForSeconds(waitting_Time);
                    }

                }
            }
            float Timeneed = (CardCount * waitting_Time) + TimeToMoveCards;
            yield return new WaitForSeconds(Timeneed);

            PlayerList[0].SortingCardOnHandsPoints(true);
            yield return new WaitForSeconds(smallWaitting);
        }




    }

    /// <summary>
    /// Offline, the logic records the trump and every card of that mode has its Score multiplied by
    /// 100. RestartCards later restores Score from Cardvalue. The starter is the seat at
    /// server.UserTurn: it gets the trump icon, 13 cards are dealt and play begins. Online, only
    /// the choice is posted and the network drives what follows.
    /// </summary>
    public void NormalHokm(int mode)
    {
        if (Game_Mode == GameMode.Offline)
        {
            LogicLog();
            HokmePanel.SetActive(false);
            HokmeMode = (PassoreCard.CardMode)(server.PickNormalHokme(mode));
            foreach (PassoreCard card in PassoreCards)
            {
                if (card.mode == HokmeMode)
                {
                    card.Score *= 100;
                }
            }
            StarterPlayer = PlayerList[server.UserTurn];
            StarterPlayer.SetHokmeIcon(mode, true);

            SetPlayersCard(13);
            SetTurnOnTable();
        }
        else if (Game_Mode == GameMode.Online)
        {
            network.PostHokmeMode(mode);


        }

    }

    /// <summary>
    /// Same flow as NormalHokm with mode -1 and icon 4, but no card scores are changed. Online,
    /// only -1 is posted.
    /// </summary>
    public void Saras()
    {
        if (Game_Mode == GameMode.Offline)
        {
            server.PickNormalHokme(-1);
            network.SarasNaras = true;
            StarterPlayer.SetHokmeIcon(4, true);
            HokmePanel.SetActive(false);
            SetPlayersCard(13);
            SetTurnOnTable();
        }
        else if (Game_Mode == GameMode.Online)
        {
            network.PostHokmeMode(-1);
        }
    }

    /// <summary>
    /// Mode -2 with icon 5. Card scores are rewritten in deck order, counting down from 13 and
    /// restarting every 13 cards. For example, card 0 scores 13, card 12 scores 1 and card 13
    /// scores 13 again.
    /// </summary>
    public void Naras()
    {
        if (Game_Mode == GameMode.Offline)
        {
            server.PickNormalHokme(-2);
            network.SarasNaras = true;
            int cardvalue = 13;
            for (int i = 0; i < PassoreCards.Count; i++)
            {
                PassoreCards[i].Score = cardvalue;
                cardvalue--;
                if (cardvalue == 0) { cardvalue = 13; }
            }
            StarterPlayer.SetHokmeIcon(5, true);

            HokmePanel.SetActive(false);
            SetPlayersCard(13);
            SetTurnOnTable();
        }
        else if (Game_Mode == GameMode.Online)
        {
            network.PostHokmeMode(-2);

        }

    }



    /// <summary>
    /// Detaches each given card from its owner and trump flag, reparents it under this manager at
    /// the origin with no rotation, and hides it. Only offline also records it in UselessCard. The
    /// passed list itself is not emptied, so callers clear table.Cards afterwards.
    /// </summary>
    public void removeuesedcards(List<PassoreCard> list)
    {

        if (Game_Mode == GameMode.Offline)
        {
            foreach (PassoreCard card in list)
            {
                card.ishokme = false;
                card.Myplayer = null;

                PlayersCard.Remove(card);
                UselessCard.Add(card);
                card.cardState = PassoreCard.CardState.InUselessCards;
                card.transform.SetParent(this.transform);

                card.trans.anchoredPosition = Vector2.zero;
                card.trans.localRotation = Quaternion.Euler(0, 0, 0);
                card.gameObject.SetActive(false);

            }
        }
        else if (Game_Mode == GameMode.Online)
        {
            SelvoroLog.Log("removeuesedcards()");

            foreach (PassoreCard card in list)
            {
                card.ishokme = false;
                card.Myplayer = null;

                PlayersCard.Remove(card);
                card.cardState = PassoreCard.CardState.InUselessCards;
                card.transform.SetParent(this.transform);

                card.trans.anchoredPosition = Vector2.zero;
                card.trans.localRotation = Quaternion.Euler(0, 0, 0);
                card.gameObject.SetActive(false);

            }
        }


        // A second sweep hides any retired card that is still active in the hierarchy, so earlier
        // retirees end up parked the same way.
        List<PassoreCard> activedCards = new List<PassoreCard>(UselessCard.Where(x => x.gameObject.activeInHierarchy).ToList());
        if (activedCards.Count > 0)
        {
            foreach (PassoreCard card in activedCards)
            {

                card.ishokme = false;
                card.Myplayer = null;


                card.transform.SetParent(this.transform);

                card.trans.anchoredPosition = Vector2.zero;
                card.trans.localRotation = Quaternion.Euler(0, 0, 0);
                card.gameObject.SetActive(false);

            }
        }
    }

    /// <summary>
    /// Hides the table's card place and tells the turn panel whether the king changes hands. That
    /// is false when the winning team already holds the king and true otherwise.
    /// </summary>
    public void RestartKing(king winteam)
    {
        table.cardplace.gameObject.SetActive(false);
        if (HokmeKing == winteam)
        {
            turn_panel.NextMatchKing(false);
        }
        else
        {
            turn_panel.NextMatchKing(true);
        }

    }

    public void RestartKingIcon()
    {
        foreach (HokmePlayer player in PlayerList)
        {
            player.Crown.enabled = false;
            player.HokmeIconObject.SetActive(false);
            player.HokmeImage.gameObject.SetActive(false);

        }
    }


    /// <summary>
    /// Full deck reset. Every card returns to the deal-ready state: face down, under
    /// StartCardsParent, with no owner or trump flag. Score is reset from Cardvalue, which undoes
    /// the ×100 trump scaling and the Naras rewrite. Hands, trick piles and the history menu are
    /// then emptied.
    /// </summary>
    public void RestartCards()
    {
        table.CancelCardMove();

        table.Cards.Clear();

        PlayersCard.Clear();
        PlayersCard.AddRange(PassoreCards);

        foreach (PassoreCard card in PassoreCards)
        {
            card.ishokme = false;
            card.isactive = false;
            card.SetCardOnHand = false;
            card.Myplayer = null;
            card.gameObject.SetActive(true);

            card.FrontCardActivity(false);

            card.trans.SetParent(StartCardsParent);
            card.trans.localRotation = Quaternion.Euler(0, 0, 0);
            card.trans.anchoredPosition = Vector2.zero;
            card.Score = card.Cardvalue;
        }


        foreach (HokmePlayer player in PlayerList)
        {
            player.Cards.Clear();
            player.sortingcardssystem.RemoveEmptyCards();
        }

        RestartDasts();
        SelvoroLog.Log("fullCards");
    }

    /// <summary>
    /// Relies on exactly four seats in PlayerList.
    /// </summary>
    public void RestartDasts()
    {
        PlayerList[0].cleardasts();
        PlayerList[1].cleardasts();
        PlayerList[2].cleardasts();
        PlayerList[3].cleardasts();


        menu.ClearHistory();

    }


    public void RestartScores()
    {
        table.team_1_score = 0;
        table.team_2_score = 0;
    }

    /// <summary>
    /// Plays the round-end sound and clears each seat's trump icon, crown, hand and trick pile. The
    /// card objects themselves are reset only by RestartCards.
    /// </summary>
    public void StartNewRound()
    {
        PlaySound(Hokm_End_Round, .1f);
        foreach (HokmePlayer player in PlayerList)
        {
            player.SetHokmeIcon(0, false);
            player.ResetCardsActivity();
            player.Crown.enabled = false;
            player.Cards.Clear();
            player.cleardasts();
        }
    }

    public void SetCardsScors()
    {

    }

    /// <summary>
    /// result is the seat index that won a trick, or -1 when no trick finished. DontCardsMove skips
    /// the flight animation online.
    /// </summary>
    public void UpdateData(int result, bool DontCardsMove = false)
    {
        if (Game_Mode == GameMode.Offline)
        {
            // At game end, the king's team (seats 0 and 2 against 1 and 3) gets one more trick
            // count on the waiting panel. The win panel shows Win only when team 1 has more
            // rounds, so a tie shows Lose.
            if (server.FinishGame)
            {
                if (server.KingPlayer == PlayerList[0].index || server.KingPlayer == PlayerList[2].index)
                {
                    hokmewaittingforpickhokme.Team_0_DastNumber += 1;
                }
                else if (server.KingPlayer == PlayerList[1].index || server.KingPlayer == PlayerList[3].index)
                {
                    hokmewaittingforpickhokme.Team_1_DastNumber += 1;
                }

                // Both counters are capped at 7. For example, 7 + 1 = 8 is stored as 7.
                if (hokmewaittingforpickhokme.Team_0_DastNumber >= 7)
                {
                    hokmewaittingforpickhokme.Team_0_DastNumber = 7;
                }

                if (hokmewaittingforpickhokme.Team_1_DastNumber >= 7)
                {
                    hokmewaittingforpickhokme.Team_1_DastNumber = 7;
                }
                hokmewaittingforpickhokme.OnHokme();

                GameResult res = new GameResult();
                if (server.table.team_1_round > server.table.team_2_round)
                {
                    res.GameState = GameResult.State.Win;

                }
                else
                {
                    res.GameState = GameResult.State.Lose;

                }

                win_panel.FillWinPanel(res);
            }
            else if (table.team_1_round == server.table.team_1_round && table.team_2_round == server.table.team_2_round)
            {
                hokmewaittingforpickhokme.Team_0_DastNumber = server.table.team_1_dast;
                hokmewaittingforpickhokme.Team_1_DastNumber = server.table.team_2_dast;
            }
            if (result != -1)
            {
                MoveCardsDastsStart(result);
            }
            else
            {
                SetTurnOnTable();
            }
        }//Offline
        else if (Game_Mode == GameMode.Online)
        {
            // Both members of each team show the same trick count from the network.
            table.team_1[0].Setdast(network.team_1_dast);
            table.team_1[1].Setdast(network.team_1_dast);

            table.team_2[0].Setdast(network.team_2_dast);
            table.team_2[1].Setdast(network.team_2_dast);

            table.addScoretxt(network.team_1_round, network.team_2_round);

            // Online with result -1, only the counters and the score text are refreshed.
            if (result != -1)
            {
                if (!DontCardsMove)
                {
                    MoveCardsDastsStart(result);
                }
                else
                {
                    GetDasts(result);
                }

            }

        }

    }

    /// <summary>
    /// Only acts when at least four cards are on the table. result must equal some seat's index,
    /// since Find picks the seat whose timer becomes the flight target and whose Dast_target
    /// becomes the new parent of the four cards.
    /// </summary>
    public void MoveCardsDastsStart(int result)
    {
        Result = result;
        if (table.Cards.Count >= 4)
        {
            // The flight target and the parent layer are the seat whose index won.
            _target_position = PlayerList.Find(p => p.index == result).Timer.GetComponent<RectTransform>();
            players_Layer = PlayerList.Find(p => p.index == result).Dast_target;


            table.Cards[0].trans.SetParent(players_Layer);
            table.Cards[1].trans.SetParent(players_Layer);
            table.Cards[2].trans.SetParent(players_Layer);
            table.Cards[3].trans.SetParent(players_Layer);

            MoveDastCards();

        }

    }

    /// <summary>
    /// Offline, the winning seat moves next and every other seat's cards are reset. The trick
    /// counts and round score shown on the table are refreshed from the logic, and the table cards
    /// are retired.
    /// </summary>
    public void GetDasts(int result)
    {
        if (Game_Mode == GameMode.Offline)
        {


            PlaySound(GetDast, .1f);
            SelvoroLog.Log("SetWinner = " + result.ToString());
            LogicLog();

            PlayerTurnIndex = result;

            foreach (HokmePlayer player in PlayerList)
            {
                if (player.index != PlayerTurnIndex)
                {
                    player.ResetCardsActivity();
                }
                else
                {
                    // Indexing by PlayerTurnIndex relies on seat indices matching list positions
                    // offline.
                    PlayerList[PlayerTurnIndex].move();
                }

            }
            table.team_1[0].Setdast(server.table.team_1_dast);
            table.team_1[1].Setdast(server.table.team_1_dast);

            table.team_2[0].Setdast(server.table.team_2_dast);
            table.team_2[1].Setdast(server.table.team_2_dast);
            removeuesedcards(table.Cards);
            table.Cards.Clear();


            table.addScoretxt(server.table.team_1_round, server.table.team_2_round);


        }
        else if (Game_Mode == GameMode.Online)
        {
            PlaySound(GetDast, .1f);
            LogicLog();

            // Online, the next mover is not the winner chosen here. SetTurnOnTable asks the
            // network's Turn player to move.
            PlayerTurnIndex = result;

            removeuesedcards(table.Cards);
            table.Cards.Clear();


            SetTurnOnTable();

        }
    }


    public void Wait()
    {
        StartCoroutine(WaitForUpdateAtLogic());
    }

    public IEnumerator WaitForUpdateAtLogic()
    {
        yield return new WaitForSeconds(1);
    }

    public void UpdatePlayersData()
    {

    }

    public void UpdatePlayersCard()
    {
    }

    /// <summary>
    /// Offline, j cycles 0 to 3 across the prefab list, so prefab i shows seat i mod 4. For
    /// example, prefab 5 shows Presents[1]. Position 0 shows the local user's own data instead of
    /// Presents[0].
    /// </summary>
    public void Setui()
    {
        if (Game_Mode == GameMode.Offline)
        {
            ClientPlayer = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[0];
            int j = 0;

            for (int i = 0; i < PlayerPrefabList.Count; i++)
            {
                if (j == 4)
                {
                    j = 0;
                }
                if (j == 0)
                {
                    PlayerPrefabList[i].SetImageByUser(SelvoroManager.Instance.userData.user);
                    PlayerTextList[i].text = SelvoroManager.Instance.userData.user.Name;
                }
                else
                {
                    PlayerPrefabList[i].SetImageByUser(SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[j].user);
                    PlayerTextList[i].text = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[j].user.Name;
                }

                j++;
            }


        }
        else if (Game_Mode == GameMode.Online)
        {
            // Online, the four profile lists and four text lists are filled in parallel, each from
            // the Present at the position equal to that seat's index. Any exception is logged and
            // stops the remaining entries from being filled.
            try
            {
                for (int i = 0; i < PlayerProfile_0.Count; i++)
                {
                    PlayerProfile_0[i].SetImageByUser(SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[PlayerList[0].index].user);
                    PlayerProfile_1[i].SetImageByUser(SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[PlayerList[1].index].user);
                    PlayerProfile_2[i].SetImageByUser(SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[PlayerList[2].index].user);
                    PlayerProfile_3[i].SetImageByUser(SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[PlayerList[3].index].user);

                    PlayerText_0[i].text = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[PlayerList[0].index].user.Name;
                    PlayerText_1[i].text = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[PlayerList[1].index].user.Name;
                    PlayerText_2[i].text = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[PlayerList[2].index].user.Name;
                    PlayerText_3[i].text = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[PlayerList[3].index].user.Name;

                }


            }
            catch
            {
                SelvoroLog.Log("Set Players Image Error !!!");
            }


        }
    }

    public void LogicLog()
    {


    }

    /// <summary>
    /// Identifies the local user's Present by user id. A null IsReady counts as not ready, which
    /// makes the client a viewer. Presents are then narrowed to ready users and sorted by
    /// ChairNumber.
    /// </summary>
    public void SitPlayers()
    {
        PlayerList[0].id = SelvoroManager.Instance.userData.user.Id;
        ClientPlayer = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.Find(x => x.UserId == PlayerList[0].id);

        if (ClientPlayer.IsReady != null)
        {
            IsClientPlayer = ClientPlayer.IsReady.Value;
        }
        else
        {
            IsClientPlayer = false;
        }

        SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.RemoveAll(Present => Present.IsReady == false || Present.IsReady == null);
        SelvoroManager.Instance.gamesManager.ActiveRoom.Presents = (from p in SelvoroManager.Instance.gamesManager.ActiveRoom.Presents
                                                                 orderby p.ChairNumber
                                                                 select p).ToList();

        // As a player, seat 0 takes the user's own chair and the other seats take the following
        // chairs, wrapping at 4. For example, chair 2 gives seats 1 to 3 the chairs 3, 0 and 1.
        // Each seat's id comes from the Present in that chair.
        if (IsClientPlayer == true)
        {
            foreach (Present preset in SelvoroManager.Instance.gamesManager.ActiveRoom.Presents)
            {
                if (preset.user.Id == PlayerList[0].id)
                {
                    PlayerList[0].index = preset.ChairNumber.Value;
                }
            }
            Client_ID = PlayerList[0].id;
            Client_Index = PlayerList[0].index;

            int index = PlayerList[0].index;

            for (int i = 1; i < PlayerList.Count; i++)
            {
                index = index + 1;
                if (index >= 4) { index = 0; }
                PlayerList[i].index = index;
                foreach (Present preset in SelvoroManager.Instance.gamesManager.ActiveRoom.Presents)
                {
                    if (preset.ChairNumber.Value == PlayerList[i].index)
                    {
                        PlayerList[i].id = preset.user.Id;
                    }

                }

            }






        }
        else
        {

            // As a viewer, the loop starts at seat 0, so seat 0 also moves one chair on from its
            // previous index. For example, index 0 gives chairs 1, 2, 3 and 0. Full game data is
            // then requested.
            int index = PlayerList[0].index;

            for (int i = 0; i < PlayerList.Count; i++)
            {
                index = index + 1;
                if (index >= 4) { index = 0; }
                PlayerList[i].index = index;

                foreach (Present preset in SelvoroManager.Instance.gamesManager.ActiveRoom.Presents)
                {
                    if (preset.ChairNumber.Value == PlayerList[i].index)
                    {
                        PlayerList[i].id = preset.user.Id;
                    }

                }

            }
            Client_ID = PlayerList[0].id;
            Client_Index = PlayerList[0].index;
            OnClientViewer();

        }

        // Every seat's message component learns its chair index before the network updates its own
        // seat mapping.
        foreach (HokmePlayer player in PlayerList)
        {
            player.MyMessage.MyPlayerIndex = player.index;
        }

        network.setPlayersindex();
    }

    /// <summary>
    /// Marks the network as restarting, blocks input with the panel, and requests the current game
    /// state for the viewing client.
    /// </summary>
    public void OnClientViewer()
    {
        network.IsRestart = true;
        PanelBlocker.SetActive(true);
        network.GetGameData(ClientPlayer);
    }

    /// <summary>
    /// Partners sit across from each other: network seats 0 and 2 form team 1, and seats 1 and 3
    /// form team 2.
    /// </summary>
    public void SetTeam()
    {
        table.team_1.Clear();
        table.team_2.Clear();
        table.team_1.Add(network.Players[0]);
        table.team_1.Add(network.Players[2]);

        table.team_2.Add(network.Players[1]);
        table.team_2.Add(network.Players[3]);
    }

    /// <summary>
    /// Uses the shared SoundManager when one exists. Otherwise the local source plays the clip as a
    /// one-shot with pitch 1 ± pitchVariation; for example, 0.1 gives a pitch between 0.9 and 1.1.
    /// </summary>
    public void PlaySound(AudioClip audioClip, float pitchVariation = .1f)
    {
        if (SoundManager.Instance != null)
        {
            // استفاده از AudioSource موجود در SoundManager
            SoundManager.Instance.Play(audioClip, 1, pitchVariation);
        }
        else
        {
            soundAudioSource.pitch = 1.0f + UnityEngine.Random.Range(-pitchVariation, pitchVariation);
            soundAudioSource.PlayOneShot(audioClip);

        }
    }

    /// <summary>
    /// Music loops, either through the SoundManager or on the local music source.
    /// </summary>
    public void PlayMusic(AudioClip audioClip)
    {
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.PlayBackgroundMusic(audioClip, 1f, true, true);
        }
        else
        {
            musicAudioSource.clip = audioClip;
            musicAudioSource.loop = true;
            musicAudioSource.Play();

        }
    }



    /// <summary>
    /// Takes the first pooled point. If the pool is empty, a fresh RectTransform is created under
    /// the pool parent, keeping local values, and passes through the pool. The parent's name is
    /// updated to show the remaining count, for example "EmptyHandPoints (3)".
    /// </summary>
    public RectTransform GetPoint()
    {
        RectTransform RectTransform;

        if (EmptyHandPoints.Count == 0)
        {
            GameObject gameObject = new GameObject("HandPoint", typeof(RectTransform));
            RectTransform = gameObject.GetComponent<RectTransform>();
            RectTransform.SetParent(EmptyHandPointParent, false);
            EmptyHandPoints.Add(RectTransform);


        }

        RectTransform = EmptyHandPoints[0];
        EmptyHandPoints.Remove(RectTransform);
        EmptyHandPointParent.name = "EmptyHandPoints (" + EmptyHandPoints.Count.ToString() + ")";
        return RectTransform;


    }

    /// <summary>
    /// Every seat's hand points go back to the pool, null entries are skipped, and each seat's list
    /// is then cleared so no point is referenced twice.
    /// </summary>
    public void ReturnAllHandPointsToPool()
    {
        foreach (var player in PlayerList)
        {
            if (player != null) // اگر ناخواسته امکان null object داره
            {
                foreach (var point in player.HandPoints)
                {
                    if (point != null)
                    {
                        StoringPoint(point); // بازگشت به Pool
                    }
                }
                player.HandPoints.Clear(); // پاکسازی  اگر Empty  بود زیاد مهم نیست
            }
        }
    }

    /// <summary>
    /// Reparents with world position kept, unlike GetPoint, which reparents new points with local
    /// values kept. The pool name's count is updated to match.
    /// </summary>
    public void StoringPoint(RectTransform rectTransform)
    {

        rectTransform.SetParent(EmptyHandPointParent);
        EmptyHandPoints.Add(rectTransform);
        EmptyHandPointParent.name = "EmptyHandPoints (" + EmptyHandPoints.Count.ToString() + ")";

    }
}
