/*
 * Sets up and drives the card-game scene as a single scene-wide instance. Awake reads the ready
 * player count and mode from SelvoroManager. In Offline mode it builds a local UnoLogic and
 * destroys the network object. It then trims seats to the player count and binds seats to room
 * presents. GiveCards deals either from the local logic or from network.PlayersCard, and
 * MoveStartCards animates the owner's hand before calling SetTurn, which takes the next turn from
 * whichever source the mode uses. FixedUpdate drags the held card and, online, drains the turn
 * timer slider, while GetPoint and StoringPoint pool spare hand-point RectTransforms.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using UnityEngine.UI;
using DG.Tweening;

public class uno_manager : MonoBehaviour
{
    /// <summary>
    /// Points at the newest instance; Awake replaces an older one, and Destroy(head) removes that
    /// component rather than its GameObject.
    /// </summary>
    public static uno_manager head;
#region GameUiPanels
    public uno_loading loadingPanel;
    public GameObject gamePanel;
    public GameObject blockPanel;
    public GameObject YourTurnPanel;
#endregion
#region RequrmentsClassesOrValue
    [Header("ENUMS")]
    public Uno_Modes.GameMode GameMode = Uno_Modes.GameMode.Offline;
    public Ease MoveType;
    [Space(20)]
    [Header(" CLASSES")]
    public uno_player OwnerPlayer;
    public uno_player TurnedPlayer;
    public uno_network network;
    public uno_startturn startturn;
    public UnoLogic server;
    public uno_factory factory;
    public uno_table table;
    public uno_victory victory;
    [Space(20)]
    [Header("Sounds")]
    public AudioSource musicAudioSource;
    public AudioClip musicAudioClip;
    public AudioSource soundAudioSource;
    public AudioClip SoundCard_0;
    public AudioClip SoundStartTurn;
    public AudioClip SoundLoosGame;
    public AudioClip SoundWinGame;
    public AudioClip SoundRotateCard;
    public AudioClip SoundBanCard;
    public AudioClip SoundUno;
    public AudioClip SoundTake2Card;
    [Space(20)]
    [Header("LISTS")]
    public List<uno_card> cards = new List<uno_card>();
    public List<uno_card> Ussedcards = new List<uno_card>();
    public List<uno_player> players = new List<uno_player>();
    /// <summary>
    /// Seat indices in removal order: RemoveLastPlayer drops the last entry each time, so with 4
    /// players seats 7, 5, 3 and 1 go and seats 0, 4, 2 and 6 stay.
    /// </summary>
    private List<int> indexes = new List<int> { 0, 4, 2, 6, 1, 3, 5, 7 };
    [Space(20)]
    [Header("VALUES")]
    public GameObject StorageCardAnim;
    public Slider TempTimer;
    /// <summary>
    /// Online turn deadline in UTC, set by StartTimer; Time is the span left until it, read by the
    /// timer slider.
    /// </summary>
    public DateTime StartTime;
    public TimeSpan Time;
    public int turn = 0;
    public int PlayersCount = 0;
    /// <summary>
    /// Counts online SetTurn calls so network.checkTurnPlayerCards runs only on the first two.
    /// </summary>
    public int turnnumberforonline;
    [Space(20)]
    [Header("MoveCard With Drag And Drop")]
    public Camera uiCamera;
    public RectTransform DragAndDropPanel;
    public GameObject CardCancelAoe;
    public RectTransform card_rectTransform;
    public Canvas canvas;
    /// <summary>
    /// MoveCardWithDragging follows the mouse only while this is true and card_rectTransform is
    /// set.
    /// </summary>
    public bool isDragging;
    public Vector2 mousePosition;
    [Header("Client = Player OR Veiwer")]
    public bool IsClientPlayer = false;
    public bool UpdateClientData = false;

    [Header("For OwnerSortingCards")]
    public RectTransform EmptyHandPointParent;

    /// <summary>
    /// Pool of unused hand points, filled by StoringPoint and drained by GetPoint.
    /// </summary>
    public List<RectTransform> EmptyHandPoints = new List<RectTransform>();

#endregion
    void Awake()
    {
        uiCamera = Camera.main;
        StorageCardAnim.SetActive(false);
        // Presents whose nullable IsReady is null or false are not counted.
        PlayersCount = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.Where(x => x.IsReady == true).ToList().Count;
        // The cast only yields a named mode if the room's integer is 2 or 32.
        GameMode = (Uno_Modes.GameMode)SelvoroManager.Instance.gamesManager.ActiveGame.GameMode.Value;
        if (head != null && head != this)
        {
            Destroy(head);
        }
        head = this;

        // Offline play runs the rules in a local UnoLogic sized to the ready count and has no
        // network, so the network object and seat 0's timer are removed.
        if (GameMode == Uno_Modes.GameMode.Offline)
        {
            IsClientPlayer = true;
            server = new UnoLogic(PlayersCount);
            Destroy(network.gameObject);
            players[0].Timer.gameObject.SetActive(false);
        }

        // Seats must be trimmed before SortingGameUi, which walks the remaining players list and
        // indexes Presents by seat position or chair.
        SetPlayerNumbers();
        SortingGameUi();
        if (GameMode == Uno_Modes.GameMode.Online)
        {
            // Online, the first timer shown is the one on the seat whose chair index matches the
            // room's starter chair.
            TempTimer = players.Find(p => p.index == SelvoroManager.Instance.gamesManager.ActiveRoom.StarterChairNum.Value).Timer;
        }
        PlayMusic(musicAudioClip);
    }
    public void FixedUpdate()
    {
        MoveCardWithDragging();
        if (GameMode == Uno_Modes.GameMode.Online)
        {
            TimerLineBar();
        }
    }

    public void MoveCardWithDragging()
    {
        if (isDragging && card_rectTransform != null)
        {
            // Converts the screen mouse point into the canvas rect's local space and writes it
            // straight to anchoredPosition, so the card is placed as if anchored to the canvas.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                canvas.transform as RectTransform,
                Input.mousePosition, canvas.worldCamera,
                out mousePosition
            );
            card_rectTransform.anchoredPosition = mousePosition;
        }
    }
    public void TimerLineBar()
    {
        if (GameMode == Uno_Modes.GameMode.Online)
        {
            // Updates stop once the slider reads 0. With a slider minimum of 0, a negative
            // remaining time clamps to 0 and freezes it until StartTimer sets a new value.
            if (TempTimer.value != 0)
            {

                // Remaining milliseconds are the deadline minus the current UTC time, so the bar
                // shrinks as the deadline nears.
                Time = StartTime.Subtract(Utility.GetUtcNow());
                TempTimer.value = (float)Time.TotalMilliseconds;
            }
        }
    }
    /// <summary>
    /// Offline this only swaps the slider that TimerLineBar would use; the countdown is set up
    /// online only.
    /// </summary>
    public void StartTimer(Slider timer)
    {
        TempTimer = timer;
        if (GameMode == Uno_Modes.GameMode.Online)
        {
            TempTimer.maxValue = network.TimerLengthTime;
            StartTime = network.StartTime;
            // Deadline = network start + TimerLengthTime + ExtraTime. With 15000 and 2000 ms, the
            // deadline is 17 s after the start while maxValue is 15000, so the bar stays full for
            // about 2 s before it drops.
            StartTime = StartTime.AddMilliseconds(network.TimerLengthTime + network.ExtraTime);
            Time = StartTime.Subtract(Utility.GetUtcNow());
            TempTimer.value = (float)Time.TotalMilliseconds;
        }
    }

    public void SortingGameUi()
    {
        // Offline, each seat position i is bound straight to Presents[i], and seat 0 is the local
        // owner.
        if (GameMode == Uno_Modes.GameMode.Offline)
        {
            UpdateClientData = true;
            OwnerPlayer = players[0];
            OwnerPlayer.present = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[0];
            for (int i = 0; i < players.Count; i++)
            {
                players[i].index = i;
                players[i].present = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[i];
                players[i].profile.SetImageByUser(SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[i].user);
                players[i].StartTurn_Profile.SetImageByUser(SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[i].user);
                players[i].nameFeild.text = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[i].user.Name;
            }
        }
        else if (GameMode == Uno_Modes.GameMode.Online)
        {
            // Finds the local user's present by user id; before filtering, it may be a non-ready
            // viewer.
            var client_presen = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.Find(x => x.user.Id == SelvoroManager.Instance.userData.user.Id);
            OwnerPlayer = players[0];
            // A null IsReady is treated like not ready, making this client a viewer.
            if (client_presen.IsReady != null)
            {
                IsClientPlayer = client_presen.IsReady.Value;
                UpdateClientData = client_presen.IsReady.Value;
            }
            else
            {
                IsClientPlayer = false;
                UpdateClientData = false;
            }
            if (IsClientPlayer)
            {
                OwnerPlayer.present = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.Find(x => x.user.Id == SelvoroManager.Instance.userData.user.Id);

            }
            else if (!IsClientPlayer)
            {
                // Viewers get the block panel and watch from the chair of the first present.
                blockPanel.SetActive(true);
                OwnerPlayer.present = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[0];
            }
            // The owner seat's index becomes a chair number, so seat positions and indices differ
            // from here on.
            OwnerPlayer.index = OwnerPlayer.present.ChairNumber.Value;
            OwnerPlayer.StickerMessage.MyPlayerIndex = OwnerPlayer.index;

            // After filtering to ready presents and ordering by chair, Presents is indexed by
            // chair number, which assumes ready chairs run from 0 to count minus 1.
            SelvoroManager.Instance.gamesManager.ActiveRoom.Presents = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.Where(p => p.IsReady == true).ToList();
            SelvoroManager.Instance.gamesManager.ActiveRoom.Presents = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.OrderBy(p => p.ChairNumber).ToList();
            OwnerPlayer.profile.SetImageByUser(SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[OwnerPlayer.index].user);
            OwnerPlayer.nameFeild.text = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[OwnerPlayer.index].user.Name;
            startturn.Profiles[0].SetImageByUser(players[0].present.user);
            // Remaining seats take the chairs after the owner's, wrapping around. With 4 seats and
            // owner chair 2, seats 1, 2 and 3 get chairs 3, 0 and 1.
            int plus = OwnerPlayer.index;
            for (int i = 1; i < players.Count; i++)
            {
                plus++;
                if (plus >= players.Count)
                    plus = 0;

                players[i].index = plus;
                players[i].StickerMessage.MyPlayerIndex = players[i].index;
                players[i].present = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[plus];
                players[i].profile.SetImageByUser(SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[plus].user);
                players[i].StartTurn_Profile.SetImageByUser(SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[plus].user);
                players[i].nameFeild.text = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents[plus].user.Name;

            }
        }

    }
    /// <summary>
    /// Offline, nubmer is cards per player; online it is overwritten with each chair's card count
    /// from the network.
    /// </summary>
    public void GiveCards(int nubmer)
    {
        // Hand points from any earlier deal go back to the pool before new cards need them.
        ReturnAllHandPointsToPool();
        if (GameMode == Uno_Modes.GameMode.Offline)
        {
            // The local list shadows the seat-order field. It is consumed from the front, so it
            // must hold players.Count * nubmer indices plus one more for the table card.
            List<int> indexes = server.GiveStartCards(7);

            for (int i = 0; i < players.Count; i++)
            {
                for (int j = 0; j < nubmer; j++)
                {
                    // Card indices address the cards list directly.
                    uno_card card = cards[indexes[0]];

                    players[i].cards.Add(card);
                    // Dealt cards are also recorded in Ussedcards, alongside played ones, once
                    // they leave table storage.
                    Ussedcards.Add(card);
                    table.tableStorageCards.Remove(card);
                    indexes.RemoveAt(0);
                }
            }
            StartCoroutine(MoveStartCards());
            AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":Game:Offline:Start", null);
            SelvoroLog.Log("GoNextPlayer");
            // The first index left after dealing becomes the opening table card.
            uno_card card_ = cards[indexes[0]];

            card_.MoveCard();
            Ussedcards.Add(card_);
            table.tableStorageCards.Remove(card_);
        }
        else if (GameMode == Uno_Modes.GameMode.Online)
        {
            for (int i = 0; i < players.Count; i++)
            {
                // Online, PlayersCard is keyed by chair, so the seat is looked up by its chair
                // index rather than its list position.
                uno_player player = players.Find(x => x.index == i);
                nubmer = network.PlayersCard[i].Count;
                for (int j = 0; j < nubmer; j++)
                {
                    uno_card card = cards[network.PlayersCard[i][j]];

                    player.cards.Add(card);
                    Ussedcards.Add(card);
                    table.tableStorageCards.Remove(card);
                }
            }
            StartCoroutine(MoveStartCards());
            AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":Game:Online:Start", null);
            SelvoroLog.Log("GoNextPlayer");
            // The network supplies the opening table card's index directly.
            uno_card card_ = cards[network.TableCard];

            StartCoroutine(card_.MoveCardToTable());
            Ussedcards.Add(card_);
            table.tableStorageCards.Remove(card_);
        }
    }

    /// <summary>
    /// Moves every card in each player's accessCards under the factory's card parent, at its local
    /// origin.
    /// </summary>
    public void ChangePlayersCardsToTablePosition()
    {
        RectTransform factoryposition = factory.ParentCards;
        for (int i = 0; i < players.Count; i++)
        {
            for (int j = 0; j < players[i].accessCards.Count; j++)
            {
                players[i].accessCards[j].rectTransform.SetParent(factoryposition);
                players[i].accessCards[j].rectTransform.localPosition = Vector3.zero;
            }
        }
    }

    public void SetTurn(int newturn = -1, int nubmerPlus = 1, int Zarib = 1)
    {
        // Any take-card animation is hidden before the turn changes.
        table.TakeCardAmimationActivity(false);
        if (GameMode == Uno_Modes.GameMode.Offline)
        {
            // Offline seat indices equal list positions, set in SortingGameUi, so players[turn]
            // and the Find by index pick the same seat.
            players[turn].StartTurn(false);
            turn = server.GetTurn();
            players[turn].StartTurn(true);
            TurnedPlayer = players.Find(p => p.index == turn);
        }
        else if (GameMode == Uno_Modes.GameMode.Online)
        {
            players.Find(p => p.index == turn).StartTurn(false);
            // Online, turn is a chair number from the network, so seats are found by index.
            turn = network.Turn;
            TurnedPlayer = players.Find(p => p.index == turn);
            if (turnnumberforonline <= 1)
            {
                network.checkTurnPlayerCards();
                turnnumberforonline++;
            }
            // Each online turn change runs a reconnect check against the network's card lists.
            network.reconnect.CheckAndReconnect(network.PlayersCard);
            TurnedPlayer.StartTurn(true);
        }


        // Only the local owner's turn shows the your-turn panel and the storage card animation.
        if (TurnedPlayer.IsOwner)
        {
            CardCancelAoe.SetActive(false);
            YourTurnPanel.SetActive(true);
            StorageCardAnim.SetActive(true);
        }
        else
        {
            YourTurnPanel.SetActive(false);
            StorageCardAnim.SetActive(false);
        }
    }
    /// <summary>
    /// A global SoundManager takes over when present. Otherwise pitch is 1 plus a random offset,
    /// e.g. 0.9 to 1.1 for the default 0.1.
    /// </summary>
    public void PlaySound(AudioClip audioClip, float pitchVariation = 0.1f)
    {
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.Play(audioClip, 1f, pitchVariation);
            return;
        }

        soundAudioSource.pitch = 1 + UnityEngine.Random.Range(-pitchVariation, pitchVariation);
        soundAudioSource.PlayOneShot(audioClip);
    }
    /// <summary>
    /// Without a SoundManager, the clip loops on the local music source.
    /// </summary>
    public void PlayMusic(AudioClip audioClip)
    {
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.PlayBackgroundMusic(audioClip, 1f, true, true);
            return;
        }

        musicAudioSource.clip = audioClip;
        musicAudioSource.loop = true;
        musicAudioSource.Play();
    }
    void SetPlayerNumbers()
    {
        // This assumes 8 seat objects at start. With 2 players it removes 6 seats (7, 5, 3, 1, 6,
        // 2), leaving seats 0 and 4.
        int a = 8 - PlayersCount;
        for (int i = 0; i < a; i++)
        {
            RemoveLastPlayer();
        }
    }
    void RemoveLastPlayer()
    {
        // Seat indices here are the ones set on the objects beforehand, since SortingGameUi has
        // not yet run when Awake calls this.
        uno_player p = players.Find(x => x.index == indexes.Last());

        Destroy(p.gameObject);
        players.Remove(p);
        // The last start-turn profile is removed with each seat, so profile and seat counts stay
        // equal.
        Destroy(startturn.Profiles.Last().gameObject);
        startturn.Profiles.Remove(startturn.Profiles.Last());
        indexes.Remove(indexes.Last());
    }
    public IEnumerator MoveStartCards()
    {
        float TimeToMoveCards = 0.5f;
        float smallWaitting = 0.3f;
        float OutTime = 0f;
        float waitting_Time = 0.05f;
        int CardCount = 0;

        for (int i = 0; i < players.Count; i++)
        {
            // Opponents get their whole hand at once; the owner's cards go through the sorting
            // system instead.
            if (!players[i].IsOwner)
            {
                players[i].AddRangeCards(players[i].cards);
            }
        }
        OwnerPlayer.sortingcardssystem.AddCards(OwnerPlayer.cards);

        if (GameMode == Uno_Modes.GameMode.Offline)
        {
            // Both modes animate only seat 0's cards. Each card flies to HandPoints[i], so there
            // must be at least as many hand points as cards, and each flight starts 0.05 s after
            // the previous one.
            for (int i = 0; i < players[0].cards.Count; i++)
            {
                if (players[0].IsOwner && !players[0].cards[i].SetCardOnHand)
                {
                    CardCount++;
                    players[0].cards[i].MoveCardToTarget(players[0].HandPoints[i], Ease.InOutBack, TimeToMoveCards);
                    players[0].cards[i].SetCardOnHand = true;
                    players[0].cards[i].myPlayer = players[0];
                    yield return new WaitForSeconds(waitting_Time);
                }
            }
            // With 7 cards, the loop has already waited 0.35 s. This adds 7 * 0.05 + 0.5 = 0.85 s
            // and then 0.3 s, so SetTurn runs about 1.5 s after dealing starts.
            OutTime = (CardCount * waitting_Time) + TimeToMoveCards;
            yield return new WaitForSeconds(OutTime);
            // Sorting waits until every flight has finished so it sees the final positions.
            players[0].SortingCardOnHandsPoints();
            yield return new WaitForSeconds(smallWaitting);
        }
        else if (GameMode == Uno_Modes.GameMode.Online)
        {
            for (int i = 0; i < players[0].cards.Count; i++)
            {
                if (players[0].IsOwner && !players[0].cards[i].SetCardOnHand)
                {
                    CardCount++;
                    players[0].cards[i].MoveCardToTarget(players[0].HandPoints[i], Ease.InOutBack, TimeToMoveCards);
                    players[0].cards[i].SetCardOnHand = true;
                    players[0].cards[i].myPlayer = players[0];
                    yield return new WaitForSeconds(waitting_Time);
                }
            }
            OutTime = (CardCount * waitting_Time) + TimeToMoveCards;
            yield return new WaitForSeconds(OutTime);
            players[0].SortingCardOnHandsPoints();
            yield return new WaitForSeconds(smallWaitting);
        }
        SetTurn();
    }

    public RectTransform GetPoint()
    {
        RectTransform point;
        // An empty pool makes a new RectTransform under the pool parent, so a point is always
        // returned.
        if (EmptyHandPoints.Count == 0)
        {
            GameObject handPoint = new GameObject("HandPoint", typeof(RectTransform));
            RectTransform rectTransform = handPoint.GetComponent<RectTransform>();
            rectTransform.SetParent(EmptyHandPointParent, false);
            EmptyHandPoints.Add(rectTransform);
        }
        point = EmptyHandPoints[0];
        // The point stays parented under the pool until the caller reparents it. The parent's name
        // shows the remaining count, e.g. EmptyHandPoints (3).
        EmptyHandPoints.Remove(point);
        EmptyHandPointParent.name = "EmptyHandPoints (" + EmptyHandPoints.Count + ")";
        return point;
    }
    /// <summary>
    /// Return all hand points owned by players back to the pool. Call before GiveCards.
    /// </summary>
    public void ReturnAllHandPointsToPool()
    {
        foreach (var player in players)
        {
            if (player == null) continue;
            foreach (var point in player.HandPoints)
            {
                if (point != null)
                {
                    StoringPoint(point);
                }
            }
            // Clearing each player's list after pooling stops its points being returned twice by a
            // later call.
            player.HandPoints.Clear();
        }
    }

    public void StoringPoint(RectTransform rectTransform)
    {
        // SetParent without false keeps the point's world position, and the parent's name count is
        // refreshed as in GetPoint.
        rectTransform.SetParent(EmptyHandPointParent);
        EmptyHandPoints.Add(rectTransform);
        EmptyHandPointParent.name = "EmptyHandPoints (" + EmptyHandPoints.Count + ")";
    }
}
