/*
 * Holds table state shared through ShelemUIManager: played cards, hokm, current match and scores.
 * SendCardToLogic decides what to post when a card is played. SitCardOnTable moves a card from a
 * hand onto the table. SetMatchWinner copies the scores from the network and has the winner gather
 * the trick; it then clears the table, advances the turn and updates the owner's score panel.
 * ResetRound clears per-round state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JetBrains.Annotations;

public class ShelemUITable : MonoBehaviour
{
    [Header("---   Cards   ---")]
    public List<ShelemUICard> extraCards = new List<ShelemUICard>();
    /// <summary>
    /// Index 0 is the lead card that ShelemUIPlayer.SetCardsActivity reads; the list stays filled
    /// until the trick has been gathered.
    /// </summary>
    public List<ShelemUICard> tableCards = new List<ShelemUICard>();
    public RectTransform usedCardsParent;
    public RectTransform startCardsParent;
    [Space(20)]
    [Header("---   Table Values   ---")]
    public ShelemCard.CardType hokme = ShelemCard.CardType.None;
    /// <summary>
    /// Remembers the suit sent with the declaring card; once it is set, a later Joker from the king
    /// no longer opens the suit picker.
    /// </summary>
    ShelemCard.CardType SelectedHokmeToSend = ShelemCard.CardType.None;

    #region score
    public int team0TotalScore;
    public int team1TotalScore;


    public int team0RoundScore;
    public int team1RoundScore;
    #endregion

    public ShelemMatch currentMatch;

    public void AddCardsToUsedStorage(List<ShelemUICard> cardsPlayed)
    {
        foreach (ShelemUICard card in cardsPlayed)
        {
            card.rectTransform.SetParent(usedCardsParent);
        }
    }

    /// <summary>
    /// Three cases. If hokm is known, the card is posted without a suit. If the king plays a Joker
    /// before any suit was sent, the suit picker opens and nothing is posted until a button is
    /// pressed. Otherwise the card's own type is sent as hokm and remembered. Example: the king
    /// plays a Spades card with no hokm, so Spades is posted.
    /// </summary>
    public void SendCardToLogic(byte actorId, byte cardId)
    {
        if (hokme != ShelemCard.CardType.None)
        {
            ShelemUIManager.Instance.network.PostToServer_PlayHokmeDeclaringCard(actorId, cardId);
        }
        else if (ShelemUIManager.Instance.players.Find(p => p.id == actorId).isKing && ShelemUIManager.Instance.cards[cardId].type == ShelemCard.CardType.Joker && SelectedHokmeToSend == ShelemCard.CardType.None)
        {
            ShelemUIManager.Instance.setHokme.ShowHokmePanel(actorId, cardId);
        }
        else
        {
            SelectedHokmeToSend = ShelemUIManager.Instance.cards[cardId].type;
            ShelemUIManager.Instance.network.PostToServer_PlayHokmeDeclaringCard(actorId, cardId, (byte)SelectedHokmeToSend);
        }
    }

    public IEnumerator SitCardOnTable(ShelemUICard card, float waitTime, [CanBeNull] System.Action action)
    {
        // The move tween and sound are skipped when the card already sits under its seat's table
        // place.
        if (card.rectTransform.parent != card.player.tablePlace)
        {
            card.MoveToTable(0.3f, card.player.tablePlace);
            card.PlaySound();
        }
        card.position = ShelemCard.Position.OnTable;
        tableCards.Add(card);
        card.player.RemoveCard(card);
        yield return new WaitForSeconds(waitTime);
        // After the wait, a different card the player had selected goes back to the hand.
        if (card.player.selectectCardToRequest != null && card.player.selectectCardToRequest != card)
        {
            card.player.selectectCardToRequest.BackCardToHand();
        }
        action?.Invoke();
    }

    public void RefreshTable(ShelemMatch logicMatch)
    {
        this.currentMatch = logicMatch;
    }

    public void SetMatchWinner(ShelemMatch match)
    {

        // Scores are read now and captured by the callback below, which runs only after the
        // gathering animation.
        team0TotalScore = ShelemUIManager.Instance.network.team0TotalScore;
        team1TotalScore = ShelemUIManager.Instance.network.team1TotalScore;


        team0RoundScore = ShelemUIManager.Instance.network.team0RoundScore;
        team1RoundScore = ShelemUIManager.Instance.network.team1RoundScore;


        ShelemUIManager.Instance.soundManager.PlaySound(ShelemUIManager.Instance.soundManager.collectingTableCardsSound);


        ShelemUIPlayer owner = ShelemUIManager.Instance.players.Find(p => p.isOwner);
        var afterMoveAction = new System.Action(() =>
        {
            // Clearing inside the callback keeps tableCards filled while the winner's coroutine
            // animates.
            this.tableCards.Clear();
            ShelemUIManager.Instance.SetTurn();
            ShelemUIManager.Instance.removeExtraCards.gameObject.SetActive(false);
            ShelemUIManager.Instance.ownerPanel.UpdateScores(
               team0TotalScore, team1TotalScore,
                team0RoundScore,
                team1RoundScore,
                owner.team, owner.isKing,
                ShelemUIManager.Instance.bidPanel.bid);
        });

        // winnerPlayerId must have a value: the winner's chair.
        StartCoroutine(ShelemUIManager.Instance.players.Find(p => p.id == match.winnerPlayerId.Value).CollectingCardsFromTable(match.cardsPlayed, afterMoveAction));
    }

    public void ResetRound()
    {
        this.tableCards.Clear();
        this.extraCards.Clear();
        this.hokme = ShelemCard.CardType.None;
        this.SelectedHokmeToSend = ShelemCard.CardType.None;
    }
}
