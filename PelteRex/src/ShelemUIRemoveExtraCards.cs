/*
 * Shows the king's extra cards and lets the king swap them with hand cards until exactly six are
 * set aside. StartRemoveExtraCards gives the cards to the king, parents them to firstParent and
 * runs an intro: the parent bounces, then each card drops into its slot. AddCard and RemoveCard
 * are called from ShelemUIPlayer moves and keep IsExtraCardsFull and the done button in step with
 * the count. RefreshCards matches the panel to a given list, and SendExtraToServer posts the six
 * ids.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using JetBrains.Annotations;

public class ShelemUIRemoveExtraCards : MonoBehaviour
{
    #region Values
    [Header("Intro Animation")]
    public RectTransform firstParent;
    public Vector3 firstCardsMovePosition;
    [SerializeField] private Vector3 firstParentStartPosition;
    public List<ShelemUICard> cards = new List<ShelemUICard>();

    public List<RectTransform> cardsPlaces = new List<RectTransform>();
    /// <summary>
    /// Starts true, so hand-to-extra moves are refused until a card leaves the panel; afterwards it
    /// is true only at exactly six cards.
    /// </summary>
    public bool IsExtraCardsFull { get; private set; } = true;
    public GameObject Parent;
    public Button doneButton;
    #endregion

    #region Unity
    public void StartRemoveExtraCards(List<ShelemUICard> Cards)
    {
        Parent.SetActive(true);

        this.cards.Clear();
        this.cards.AddRange(Cards);

        var king = ShelemUIManager.Instance.players.Find(p => p.isKing);
        foreach (ShelemUICard card in this.cards)
        {
            card.player = king;
            card.position = ShelemCard.Position.InKingsSixExtraCards;
            card.rectTransform.SetParent(firstParent);
        }

        this.gameObject.SetActive(true);

        StartCoroutine(PlayIntro());
    }
    #endregion

    #region intro
    private IEnumerator PlayIntro()
    {
        var seq = _createFirstAnimationMoveCardsParent();
        seq.Play();
        // The cards fly to their slots only after the whole bounce sequence has finished.
        yield return seq.WaitForCompletion();

        yield return new WaitForSeconds(0.01f);

        for (int i = 0; i < cards.Count; i++)
        {
            // The third argument is the tween duration, so later cards arrive faster: with six
            // cards, card 0 takes 0.75 s and card 5 gets 0 s. cardsPlaces needs at least as many
            // entries as cards.
            SetCardToParent(cardsPlaces[i], cards[i], (cards.Count - 1 - i) * 0.15f);
        }
    }

    private Sequence _createFirstAnimationMoveCardsParent()
    {
        Sequence seq = DOTween.Sequence();

        seq.AppendInterval(0.5f);
        seq.Append(firstParent.DOLocalMove(firstCardsMovePosition, 0.3f));
        seq.Join(firstParent.DOScale(new Vector3(1.1f, 1.1f, 1.1f), 0.3f));

        seq.Append(firstParent.DOLocalMove(Vector3.zero, 0.3f));
        seq.Join(firstParent.DOScale(Vector3.one, 0.3f));

        return seq;
    }
    private void SetCardToParent(RectTransform parent, ShelemUICard card, float duration)
    {
        card.ChangeFrontCardActivity(true);
        card.rectTransform.SetParent(parent);

        card.rectTransform.DOLocalMove(Vector3.zero, duration);
    }
    #endregion

    #region action
    public void RemoveCard(ShelemUICard card)
    {
        cards.Remove(card);
        // Recomputed after removal; SortCards then slides the remaining cards into the lower slots
        // they now index.
        IsExtraCardsFull = cards.Count == 6;
        doneButton.interactable = IsExtraCardsFull;
        this.SortCards();
    }
    public void AddCard(ShelemUICard card, [CanBeNull] System.Action action)
    {
        cards.Add(card);
        // The slot is the card's new index, which is the last one filled; the callback is handed
        // to MoveToTarget with the 0.3 s move.
        card.MoveToTarget(0.3f, cardsPlaces[cards.IndexOf(card)], action);
        ShelemUIManager.Instance.soundManager.PlaySound(ShelemUIManager.Instance.soundManager.playCardSound);
        IsExtraCardsFull = cards.Count == 6;

        doneButton.interactable = IsExtraCardsFull;
    }

    public bool RefreshCards(List<ShelemUICard> newCards)
    {
        // The two lists are compared as sets, so a difference only in order returns false and
        // changes nothing. Cards that dropped out go back to the king's hand, and new ones are
        // moved out of it; true means a change was applied.
        if (cards.Any(c => !newCards.Contains(c)) || newCards.Any(c => !cards.Contains(c)))
        {
            var king = ShelemUIManager.Instance.players.Find(p => p.isKing);

            var RemovingCards = cards.Where(c => !newCards.Contains(c)).ToList();
            var AddingCards = newCards.Where(c => !cards.Contains(c)).ToList();

            foreach (ShelemUICard card in RemovingCards)
            {
                king.MoveCardExtraToHand(card);
            }

            this.cards.Clear();
            this.cards.AddRange(newCards);

            foreach (ShelemUICard card in AddingCards)
            {
                king.MoveCardHandToExtra(card);
            }

            return true;
        }
        return false;
    }

    private void SortCards()
    {
        // Only cards whose parent is not already their indexed slot are moved.
        if (cards.Count == 0) return;
        for (int i = 0; i < cards.Count; i++)
        {
            if (cards[i].rectTransform.parent != cardsPlaces[i])
            {
                cards[i].MoveToTarget(0.3f, cardsPlaces[i]);
            }
        }
    }

    public void SendExtraToServer()
    {
        List<byte> cardsToSend = new List<byte>();
        // Nothing is posted unless exactly six cards are set aside; the manager's turn value is
        // sent as the actor byte.
        if (IsExtraCardsFull)
        {
            cardsToSend = new List<byte>() { this.cards[0].id, this.cards[1].id, this.cards[2].id, this.cards[3].id, this.cards[4].id, this.cards[5].id };
            ShelemUIManager.Instance.network.PostToServer_RemoveExtraCards((byte)ShelemUIManager.Instance.turn, cardsToSend);
        }
    }
    #endregion

    public void ResetRound()
    {
        // The intro leaves firstParent at zero, so its start position is restored before the next
        // intro.
        this.firstParent.localPosition = firstParentStartPosition;
    }
}
