/*
 * Central singleton for the Shelem table UI. It holds every panel and seat view, maps room chairs
 * onto the seat views starting from the local player, and turns network actions into UI steps.
 * Most Action_ methods refresh player data from network.playersDataBeforeAction, move cards onto
 * the table or into hands, and end with SetTurn. SetTurn starts the turn of the seat whose id
 * equals turn and ends every other seat's turn. Hand anchor points are pooled under
 * emptyHandPointParent through GetPoint and StoringPoint.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class ShelemUIManager : MonoBehaviour
{
    /// <summary>
    /// Awake casts ActiveGame.GameMode straight to this enum, so these numbers must match that
    /// field's values.
    /// </summary>
    public enum GameMode { Offline = 2, Online = 32 }
    public static ShelemUIManager Instance;

    [Header("Panels")]
    public ShelemNetwork network = null;
    public ShelemUILoading loadingPanel = null;
    public ShelemUISetTurn setTurnPanel = null;
    public ShelemUIBidManager bidPanel = null;
    public ShelemUIRemoveExtraCards removeExtraCards = null;
    public ShelemUITable table = null;
    public ShelemUIOwnerPanel ownerPanel = null;
    public ShelemUISetHokme setHokme = null;
    public ShelemScorePanel scorePanel = null;
    public ShelemUIFinishGame finishGamePanel = null;
    public ShelemSelvoroManagerSimulation selvoroSimulation = null;
    public GamesTimer timerManager = null;
    public ShelemSoundManager soundManager = null;

    public RectTransform emptyHandPointParent = null;

    [Space(20), Header("Values")]
    public GameMode Game_Mode = GameMode.Offline;
    /// <summary>
    /// Seat id whose turn it is; SetTurn compares it with each player's id.
    /// </summary>
    public int turn = 0;
    /// <summary>
    /// Seat id of the king; ShowExtraCardToKing looks up the player with this id.
    /// </summary>
    public int king = 0;
    public ShelemLogic.State gameState = ShelemLogic.State.WaitingForPlayers;
    public bool isCardMoving = false;

    [Space(20), Header("Players & Cards")]
    public List<ShelemUIPlayer> players = new();
    public List<ShelemUICard> cards = new();
    [Space(20)] public List<RectTransform> emptyHandPoints = new();
    public RectTransform crown = null;

    private void Awake()
    {
        // Keeps the first instance; a later copy destroys its game object.
        if (Instance != null && Instance != this)
            Destroy(gameObject);
        else
            Instance = this;
        if (SelvoroManager.Instance.gamesManager.ActiveGame.GameMode != null)
            Game_Mode = (GameMode)SelvoroManager.Instance.gamesManager.ActiveGame.GameMode;
        FillPlayersPresent();
        scorePanel.fillProfilesData();
    }


    void FillPlayersPresent()
    {
        // Presents not marked ready are removed from the room's list itself, so the chair lookups
        // below only find ready players.
        SelvoroManager.Instance.gamesManager.ActiveRoom.Presents?.RemoveAll(present => present.IsReady != true);
        players[0].present = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents?.Find(x => x.UserId == SelvoroManager.Instance.userData.user.Id);
        players[0].id = (byte)players[0].present.ChairNumber;
        players[0].isOwner = true;
        // The remaining views take the following chairs in order, wrapping after 3. For example,
        // with local chair 2 and four views, views 1 to 3 get chairs 3, 0 and 1.
        int chairNumber = players[0].id;
        for (int i = 1; i < players.Count; i++)
        {
            chairNumber++;
            if (chairNumber >= 4)
                chairNumber = 0;

            players[i].present = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents?.Find(x => x.ChairNumber == chairNumber);
            players[i].id = (byte)chairNumber;
            players[i].inGameProfile.SetImageByUser(players[i].present?.user);
        }
    }

    public void BraodCastStartCards(List<List<byte>> data)
    {
        foreach (var player in players)
        {
            // data is indexed by seat id, so it needs an entry for every seat present in players.
            var cardIds = data[player.id];
            var cs = new List<ShelemUICard>();
            foreach (var cardId in cardIds)
            {
                cs.Add(cards[cardId]);
                cards[cardId].position = ShelemCard.Position.InPlayersHand;
            }

            player.AddCards(cs);
            cs.Clear();
        }
        StartCoroutine(ActionAfterBroadCastCards());
    }

    private IEnumerator ActionAfterBroadCastCards()
    {
        var p = players.Find(p => p.id == turn);
        // The wait covers the hand-sorting animation: one card move time plus 11 gaps between card
        // moves. For example, a move time of 0.3 s and a gap of 0.1 s gives 1.4 s, plus 0.5 s
        // before SetTurn.
        var sortTime = p.sortingCardsSystem.CardMoveTime + (11 * p.sortingCardsSystem.WaitTimeBitweenCardsMove);
        yield return new WaitForSeconds(sortTime + .5f);
        SetTurn();
    }

    public void ShowExtraCardToKing(int team0TotalScore, int team1TotalScore, byte team0RoundScore, byte team1RoundScore)
    {
        RefreshPlayers(network.playersDataBeforeAction);
        // Find returns null if no player is marked owner or king, so the refresh above must have
        // set both flags.
        var isOwnerTeamKing = players.Find(owner => owner.isOwner).team == players.Find(k => k.isKing).team;
        ownerPanel.UpdateScores(team0TotalScore, team1TotalScore, team0RoundScore, team1RoundScore, players.Find(owner => owner.isOwner).team, isOwnerTeamKing, bidPanel.bid);
        bidPanel.Parent.gameObject.SetActive(false);
        // network.extraCards holds indexes into cards; each indexed card is activated and added to
        // the table's extra pile.
        for (var i = 0; i < network.extraCards.Count; i++)
        {
            table.extraCards.Add(cards[network.extraCards[i]]);
            cards[network.extraCards[i]].ChangeCardActivity(true);
        }

        foreach (var player in players)
            player.HideBid();
        SetTurn();
        var kingPlayer = players.Find(p => p.id == king);
        // A local king discards through the remove-extra-cards panel, while another seat's king
        // only receives the cards into its hand view.
        if (kingPlayer.isOwner)
            removeExtraCards.StartRemoveExtraCards(table.extraCards);
        else
            kingPlayer.AddCards(table.extraCards);
    }

    public void MoveCrown(RectTransform crownPlace)
    {
        // Passing true keeps the crown where it is on screen. It then slides to the new parent's
        // origin and squashes to height 70 and back to 92 over 0.4 s.
        crown.SetParent(crownPlace, true);
        crown.DOLocalMove(Vector3.zero, 1).OnComplete(() =>
        {
            crown.DOSizeDelta(new Vector2(crown.sizeDelta.x, 70), .2f).OnComplete(
                () => { crown.DOSizeDelta(new Vector2(crown.sizeDelta.x, 92), .2f); });
        });
    }

    public void SetTurn()
    {
        SelvoroLog.Log("SetTurn : " + turn);
        foreach (var player in players)
        {
            if (player.id == turn)
            {
                player.StartTurn(gameState);
            }
            else
            {
                player.EndTurn();
            }
        }
    }

    /// <summary>
    /// گرفتن پوینت
    /// </summary
    public RectTransform GetPoint()
    {
        // An empty pool gets a fresh point first, so GetPoint always returns one. The parent's
        // name shows how many points remain, as seen in the editor hierarchy.
        if (emptyHandPoints.Count == 0)
        {
            var p = new GameObject("HandPoint", typeof(RectTransform));
            var point = p.GetComponent<RectTransform>();
            point.SetParent(emptyHandPointParent, false);
            emptyHandPoints.Add(point);
        }

        var po = emptyHandPoints[0];
        emptyHandPoints.Remove(po);
        emptyHandPointParent.name = "EmptyHandPoints (" + emptyHandPoints.Count + ")";
        return po;
    }

    public void StoringPoint(RectTransform point)
    {
        // SetParent's default keeps the point's world position, unlike the false passed for new
        // points in GetPoint.
        point.SetParent(emptyHandPointParent);
        emptyHandPoints.Add(point);
        emptyHandPointParent.name = "EmptyHandPoints (" + emptyHandPoints.Count + ")";
    }

    public void RefreshPlayers(List<ShelemPlayerData> playersData)
    {
        foreach (var data in playersData)
        {
            // Every data id must match a seat id in players; otherwise Find returns null.
            players.Find(p => p.id == data.id).Refresh(data);
        }
    }

    public void EndRemovingCardsAndStartPlayingCard()
    {
    }

    public void PlayFirstHokmeCard()
    {
    }

    #region Actions

    /// <summary>
    /// دریافت کارت خود و مخالفین و ارسال کارت‌های بیداری شده
    /// </summary>
    public void Action_SendFistBidderAndCards(byte firstBidder)
    {
        loadingPanel.EndLoading(firstBidder);
        bidPanel.StartBidding();
    }

    /// <summary>
    /// بروزرسانی مرحله تعارف برای بازیکنان و تغییر نوبت
    /// </summary>
    public void Action_UpdateBidAndTurn(ShelemAction action)
    {
        players.Find(p => p.id == action.actorId).PlayAction_Bid(action.actorBid, action.IsActorPass);
        SetTurn();
    }

    /// <summary>
    /// ست کردن شاه بازی بعد از اتمام زمان تعارف/پاس و دریافت حکمه بازی باید کدوم هم تیمی پلی بشه
    /// </summary>
    public void Action_SetKingAndShowExtraCards(ShelemAction action)
    {
        RefreshPlayers(network.playersDataBeforeAction);
        ShowExtraCardToKing(action.team0TotalScore, action.team1TotalScore, action.team0RoundScore, action.team1RoundScore);
    }
    /// <summary>
    /// دریافت لیست کارت‌های بازی شده
    /// </summary
    public IEnumerator Action_StartPlayingCardFromKing(ShelemMatch extraMatches)
    {
        var cardsPlayed = new List<ShelemUICard>();
        foreach (var card in extraMatches.cardsPlayed)
        {
            cardsPlayed.Add(cards[card]);
        }
        // When RefreshCards returns true, a 1 s pause lets the extra cards be seen before the
        // trick winner's hand is re-sorted with sortCardsByHokme.
        var showWaitExtraCards = removeExtraCards.RefreshCards(cardsPlayed);
        RefreshPlayers(network.playersDataBeforeAction);
        if (showWaitExtraCards)
        {
            yield return new WaitForSeconds(1);
        }
        players.Find(p => p.id == extraMatches.winnerPlayerId).sortCardsByHokme();
        table.SetMatchWinner(extraMatches);
        SetTurn();
    }

    /// <summary>
    /// بازی کردن کارت
    /// </summary
    public void Action_PlayCard(ShelemAction action)
    {
        RefreshPlayers(network.playersDataBeforeAction);
        table.RefreshTable(action.tableMatch);
        // A null winner means the trick is still open, so SetTurn runs after a 0.5 s placement.
        // Otherwise the placement takes 1 s and only SetMatchWinner runs afterward.
        if (action.tableMatch.winnerPlayerId == null)
            StartCoroutine(table.SitCardOnTable(cards[action.cardId], .5f, () =>
            {
                SetTurn();
            }));
        else
            StartCoroutine(table.SitCardOnTable(cards[action.cardId], 1, () =>
            {
                table.SetMatchWinner(action.tableMatch);
            }));

        // A non-null hokme updates the set-hokme panel right away, without waiting for the card
        // placement.
        if (action.hokme != null)
            setHokme.RefreshHokme((byte)action.hokme);
    }

    /// <summary>
    /// بازی کردن کارت و ریست کردن دست فعلی با WinnerId برای مرحله بیداری
    /// </summary
    public void Action_PlayCardAndResetAndStartBidding(ShelemAction action)
    {
        // The trick winner is shown first; the score coroutine then resets the round and deals
        // again.
        var afterPlayingCard = new System.Action(() =>
        {
            table.SetMatchWinner(action.tableMatch);
            StartCoroutine(ShowScorePanelBeforeBidding(action));
        });
        StartCoroutine(table.SitCardOnTable(cards[action.cardId], 1, afterPlayingCard));
    }
    /// <summary>
    /// بازی کردن کارت و پایان بخشیدن به بازی
    /// </summary
    public void Action_PlayCardAndFinishGame(ShelemAction action)
    {
        var afterPlayingCard = new System.Action(() =>
        {
            table.SetMatchWinner(action.tableMatch);
            // gameState is passed as the win state, so it must already hold Team0Win or Team1Win,
            // or ShowFhinishGame leaves the name labels as they were.
            finishGamePanel.ShowFhinishGame(gameState);
        });

        SelvoroLog.Log("Action_PlayCardAndFinishGame");
        StartCoroutine(table.SitCardOnTable(cards[action.cardId], 1, afterPlayingCard));
    }

    public IEnumerator ShowScorePanelBeforeBidding(ShelemAction action)
    {
        // Timeline: a 1 s pause, then the round reset, then the score panel for 4 s. After that,
        // the next hand from network.playersCards is dealt and bidding restarts.
        yield return new WaitForSeconds(1);
        soundManager.PlaySound(soundManager.finishRoundSound);


        foreach (var p in players)
            p.EndTurn();

        ResetRound();
        scorePanel.CreateRoundScore(action.reoundScores);
        scorePanel.Show(false);
        yield return new WaitForSeconds(4);
        scorePanel.Hide();
        BraodCastStartCards(network.playersCards);
        bidPanel.StartBidding();
    }

    /// <summary>
    /// Clears the round state of every card, seat view and panel before BraodCastStartCards deals
    /// the next hand.
    /// </summary>
    private void ResetRound()
    {
        foreach (var card in cards)
            card.ResetRound();

        foreach (var player in players)
            player.ResetRound();

        bidPanel.ResetRound();
        table.ResetRound();
        setHokme.ResetRound();
        removeExtraCards.ResetRound();
    }

    #endregion
}
