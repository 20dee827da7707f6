/*
 * Lays out a player's hand as a row of slot RectTransforms under cardsParent and moves
 * ShelemUICard objects into them. Each card becomes a child of one slot, and card i of
 * myPlayer.cards is paired with handPoints[i], so the card list is sorted before slots are filled.
 * Layout work runs in a fixed order: add or remove slots, resize cardsParent (which sets the
 * full-size flag), compute spacing and slot positions, then snap or tween the slots and cards.
 * Only the owner's hand is sorted, resized and overlapped; for other players the slots are 50 wide
 * and AddCards and SortCards reparent cards at once.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;

public class ShelemSortingCardsSystem : MonoBehaviour
{
    /// <summary>
    /// Duration of each card's flight into its slot; AddCardInSpecificPosition uses half of it.
    /// </summary>
    public float CardMoveTime { private set; get; } = 1f;
    /// <summary>
    /// Delay between the starts of successive card flights when dealing, so 12 cards start over
    /// 0.55 seconds.
    /// </summary>
    public float WaitTimeBitweenCardsMove { private set; get; } = 0.05f;

    /// <summary>
    /// Duration of the slot and cardsParent tweens used during relayout.
    /// </summary>
    private float TimeToMove = 0.3f;
    /// <summary>
    /// Width of one slot, and the pitch between slots while the hand is not overlapped.
    /// </summary>
    private float CardsSize =200f;
    /// <summary>
    /// Slot count above which cardsParent stops growing and the slots overlap instead.
    /// </summary>
    private int MaxCardsParentXSize = 5;
    /// <summary>
    /// Extra x offset added to CardsSize for each slot; zero or negative, and set only by
    /// _CalculateSpacing.
    /// </summary>
    private float SpaceBitweenCards;
    /// <summary>
    /// True once the owner's hand exceeds MaxCardsParentXSize. _CalculateSpacing reads it, so
    /// _ReScaleCardsParent must run before slot positions are computed.
    /// </summary>
    private bool IsCardsParentFullSize;

    /// <summary>
    /// Target anchored position for each slot, filled by _SetHandPointsPositionToDictionary and
    /// read by the move helpers, so slots can be tweened rather than placed.
    /// </summary>
    private Dictionary<RectTransform, Vector2> HandPointsPositions = new Dictionary<RectTransform, Vector2>();

    /// <summary>
    /// Slots in left-to-right order; index i holds card i of myPlayer.cards.
    /// </summary>
    [SerializeField] private List<RectTransform> handPoints = new List<RectTransform>();
    private List<RectTransform> emptyPoints = new List<RectTransform>();

    public ShelemUIPlayer myPlayer;
    public RectTransform handAoe;
    public RectTransform cardsParent;
    public RectTransform startParent;


    void Start()
    {
        // Non-owner hands switch to smaller slots and a higher threshold, so later layouts use
        // these sizes.
        if (!myPlayer.isOwner)
        {
            _SortAsOthersPlayer();
        }
    }

    #region Main Methods

    /// <summary>
    /// Deals a batch of cards. Each card shows its face only to the owner and is parked under
    /// startParent. Slots are then added until there is one for every card in myPlayer.cards,
    /// placed instantly, and the cards fly in one after another. Only myPlayer.cards is moved, so
    /// items of newCards reach slots only if they are already in that list.
    /// </summary>
    public void AddCards(List<ShelemUICard> newCards)
    {
        foreach (var item in newCards)
        {
            if (myPlayer.isOwner)
            {
                item.ChangeFrontCardActivity(true);
            }
            else
            {
                item.ChangeFrontCardActivity(false);
            }
            item.rectTransform.SetParent(startParent);
        }

        // Example: 8 slots and 13 cards creates 5 new slots. Surplus slots are not removed here.
        if (handPoints.Count < myPlayer.cards.Count)
        {
            int needNumber = myPlayer.cards.Count - handPoints.Count;
            _MakeHandPoint(needNumber);
        }

        _ReScaleCardsParent();
        _SetHandPointsPosition();
        // None selects the default suit order.
        _SortCards(ShelemCard.CardType.None);
        StartCoroutine(MoveCardsToPoints(myPlayer.cards, Ease.InOutBack));
    }
    
    /// <summary>
    /// Inserts one card into the sorted hand. It sorts, takes the card's index, inserts a new slot
    /// there and recomputes the targets. The new slot snaps to its target while the others tween
    /// apart, then the card flies in. The card must already be in myPlayer.cards.
    /// </summary>
    public void AddCardInSpecificPosition(ShelemUICard card, [CanBeNull] System.Action action)
    {
        // This local value shadows the field, so the card's flight takes half of CardMoveTime (0.5
        // s by default) while the slots still use 0.3 s.
        float TimeToMove = CardMoveTime/2;

        _SortCards(ShelemCard.CardType.None);

        int newIndex = myPlayer.cards.IndexOf(card);

        _MakeHandPointInCorrectIndex(newIndex);

        _ReScaleCardsParent();
        _SetHandPointsPositionToDictionary();

        // Snapping this slot first and leaving it out of the tween below keeps the card's target
        // still during its flight.
        _MoveSpecificHandPointsWithDictionary(handPoints[newIndex]);
        _MoveHandPointsWithDictionary(handPoints[newIndex]);

        card.MoveToTarget(TimeToMove, handPoints[newIndex], action, Ease.OutBack);
    }

    /// <summary>
    /// Removes the slot at handPointIndex and tweens the remaining slots to close the gap.
    /// </summary>
    public void RemoveCardInSpecificPosition(int handPointIndex)
    {
        _RemoveHandPoint(handPoints[handPointIndex]);

        _ReScaleCardsParent();
        _SetHandPointsPositionToDictionary();
        _MoveHandPointsWithDictionary();
    }

    /// <summary>
    /// Drops every slot that no longer holds a card, then lays out the row again.
    /// </summary>
    public void RemoveUsedCards()
    {
        // The slots are collected first because _RemoveHandPoint changes handPoints, which cannot
        // be altered while it is being enumerated.
        List<RectTransform> removeItemsFromHand = new List<RectTransform>();

        foreach (var item in handPoints)
        {
            if (item.childCount == 0)
            {
                removeItemsFromHand.Add(item);
            }
        }

        foreach (var item in removeItemsFromHand)
            _RemoveHandPoint(item);

        _ReScaleCardsParent();
        _SetHandPointsPositionToDictionary();
        _MoveHandPointsWithDictionary();
    }

    /// <summary>
    /// Re-sorts by the table's hokme and moves all cards to their new slots at once, with no
    /// stagger.
    /// </summary>
    public void SortCards()
    {
        _SortCards(ShelemUIManager.Instance.table.hokme);
        MoveCardsToPointsWithoutWaitting(myPlayer.cards, Ease.OutQuart);
    }

    #endregion

    #region  MakeSpaceForAccesCards

    /// <summary>
    /// Inserts an empty slot after each playable card so playable cards stand apart. It runs only
    /// for the owner, with more than 5 cards and at least one inactive card. The last card in the
    /// list never gets a gap after it.
    /// </summary>
    public void MakeSpaceForAccessCards()
    {
        if (myPlayer.cards.Count <= 5||!myPlayer.isOwner)
            return;
        if (myPlayer.cards.Any(c => !c.IsActive))
        {
            foreach (var item in myPlayer.cards)
            {
                if (item.IsActive && item != myPlayer.cards.Last())
                {
                    RectTransform cardParent = item.transform.parent.GetComponent<RectTransform>();
                    // Looked up on each pass because earlier inserts shift the indices.
                    int newIndex = handPoints.IndexOf(cardParent) + 1;
                    _MakeHandPointInCorrectIndex(newIndex);
                }
            }

            _ReScaleCardsParent();
            _SetHandPointsPositionToDictionary();
            _MoveHandPointsWithDictionary();
        }
    }

    /// <summary>
    /// Removes every empty slot, which undoes the gaps. It loops over a copy because handPoints
    /// shrinks inside the loop.
    /// </summary>
    public void RemoveSpaceForAccessCards()
    {
        foreach (var item in handPoints.ToList())
        {
            if (item.childCount == 0)
                _RemoveHandPoint(item);
        }
        _ReScaleCardsParent();
        _SetHandPointsPositionToDictionary();
        _MoveHandPointsWithDictionary();
    }

    #endregion

    #region Sort And Set Size

    /// <summary>
    /// Other players get 50-wide slots and a limit of 13. Since _ReScaleCardsParent skips
    /// non-owners, their slots never overlap.
    /// </summary>
    private void _SortAsOthersPlayer()
    {
        CardsSize = 50;
        MaxCardsParentXSize = 13;
    }

    /// <summary>
    /// Sorts myPlayer.cards in place by suit order, then by ascending basicRank within a suit;
    /// owner only. Joker always comes last. With Hearts as hokme the order is Spades, Clubs,
    /// Diamonds, Hearts, Joker. Any type without its own case, including None and Spades, uses the
    /// default order.
    /// </summary>
    private void _SortCards(ShelemCard.CardType hokme)
    {
        if (!myPlayer.isOwner)
            return;

        List<ShelemCard.CardType> typesInOrder;
        switch (hokme)
        {
            case ShelemCard.CardType.Hearts:
                typesInOrder = new List<ShelemCard.CardType>{ShelemCard.CardType.Spades,ShelemCard.CardType.Clubs,ShelemCard.CardType.Diamonds,
                ShelemCard.CardType.Hearts,ShelemCard.CardType.Joker};
                break;
                
            case ShelemCard.CardType.Clubs:
                typesInOrder = new List<ShelemCard.CardType>{ShelemCard.CardType.Clubs,ShelemCard.CardType.Diamonds, ShelemCard.CardType.Hearts,
                ShelemCard.CardType.Spades,ShelemCard.CardType.Joker};
                break;
            case ShelemCard.CardType.Diamonds:
                typesInOrder = new List<ShelemCard.CardType>{ShelemCard.CardType.Diamonds,ShelemCard.CardType.Hearts, ShelemCard.CardType.Spades,
                ShelemCard.CardType.Clubs,ShelemCard.CardType.Joker};
                break;
            default:
                typesInOrder = new List<ShelemCard.CardType>{ShelemCard.CardType.Hearts, ShelemCard.CardType.Spades, ShelemCard.CardType.Clubs,
                 ShelemCard.CardType.Diamonds, ShelemCard.CardType.Joker};
                break;
        }

        myPlayer.cards.Sort((a, b) =>
        {
            // IndexOf returns -1 for a type missing from the list, which sorts it before all
            // listed suits.
            int typeOrder = typesInOrder.IndexOf(a.type).CompareTo(typesInOrder.IndexOf(b.type));
            if (typeOrder != 0)
            {
                return typeOrder;
            }

            return a.basicRank.CompareTo(b.basicRank);
        });
    }

    /// <summary>
    /// Owner only. With up to MaxCardsParentXSize slots, cardsParent is tweened to fit them exactly
    /// (4 slots of 200 give 800) and recentred. Beyond that it is set at once to the width of
    /// handAoe and marked full size, so the slots overlap.
    /// </summary>
    private void _ReScaleCardsParent()
    {
        if (!myPlayer.isOwner)
            return;

        int valuesCount = handPoints.Count;
        if (valuesCount <= MaxCardsParentXSize)
        {
            float xSize = CardsSize * valuesCount;
            cardsParent.DOSizeDelta(new Vector2(xSize, cardsParent.sizeDelta.y), TimeToMove);
            cardsParent.DOAnchorPos(Vector2.zero, TimeToMove);

            IsCardsParentFullSize = false;
        }
        else if (valuesCount > MaxCardsParentXSize)
        {
            cardsParent.sizeDelta = new Vector2(handAoe.sizeDelta.x, cardsParent.sizeDelta.y);

            IsCardsParentFullSize = true;
        }
    }

    /// <summary>
    /// Places the slots instantly at x = i * (CardsSize + SpaceBitweenCards) from the left edge of
    /// cardsParent. It is used when dealing, where the cards themselves animate.
    /// </summary>
    private void _SetHandPointsPosition()
    {
        float valueOfStartPosition = 0;
        float XPosition = 0;

        _CalculateSpacing();

        valueOfStartPosition = CardsSize + SpaceBitweenCards;

        if (handPoints.Count > 0)
        {
            handPoints[0].anchoredPosition = Vector2.zero;
            for (int i = 1; i < handPoints.Count; i++)
            {
                XPosition += valueOfStartPosition;
                handPoints[i].anchoredPosition = new Vector2(XPosition, 0);
            }
        }
    }

    /// <summary>
    /// Computes the same positions as _SetHandPointsPosition but stores them in HandPointsPositions
    /// for tweening. Clearing first drops the entries of removed slots.
    /// </summary>
    private void _SetHandPointsPositionToDictionary()
    {
        float valueOfStartPosition = 0;
        float XPosition = 0;

        HandPointsPositions.Clear();

        _CalculateSpacing();

        valueOfStartPosition = CardsSize + SpaceBitweenCards;

        if (handPoints.Count > 0)
        {
            HandPointsPositions[handPoints[0]] = Vector2.zero;
            for (int i = 1; i < handPoints.Count; i++)
            {
                RectTransform currentHand = handPoints[i];
                XPosition += valueOfStartPosition;
                var newAnchoredPos = new Vector2(XPosition, 0);
                HandPointsPositions[currentHand] = newAnchoredPos;
            }
        }
    }

    /// <summary>
    /// Tweens every slot that has a stored target except ExceptionPoint; the default null leaves
    /// out none.
    /// </summary>
    private void _MoveHandPointsWithDictionary(RectTransform ExceptionPoint = default)
    {
        foreach (var handPoint in HandPointsPositions)
        {
            RectTransform Hand = handPoint.Key;
            if(ExceptionPoint != null && ExceptionPoint == Hand){continue;}
            Vector2 newPos = handPoint.Value;
            Hand.DOAnchorPos(newPos, TimeToMove);
        }
    }
    private void _MoveSpecificHandPointsWithDictionary(RectTransform point)
    {
        if(HandPointsPositions.TryGetValue(point, out Vector2 newPos))
            point.anchoredPosition = newPos;
    }

    /// <summary>
    /// Computes the negative spacing that keeps an overlapped row within the span of five slots.
    /// Each pass scales the pitch by (i-2)/(i-1), so for n slots the pitch is CardsSize*4/(n-1).
    /// With CardsSize 200, 6 slots give spacing -40 and pitch 160, and 7 give about -66.7 and
    /// 133.3. The last slot sits at x = 800 either way. The starting count 5 is fixed here,
    /// independent of MaxCardsParentXSize.
    /// </summary>
    private void _CalculateSpacing()
    {
        int number = 5;
        float spacing = 0f;
        if (!IsCardsParentFullSize)
        {
            SpaceBitweenCards = 0;
            return;
        }
        else if (IsCardsParentFullSize)
        {
            for (int i = number + 1; i <= handPoints.Count; i++)
            {
                float size = CardsSize + spacing;
                float step = size / (i - 1);
                step = -step;
                spacing += step;
            }
        }

        SpaceBitweenCards = spacing;
    }

    #endregion

    #region Handing Points

    /// <summary>
    /// Takes number slots from ShelemUIManager.GetPoint and appends them at the right end. Anchor
    /// and pivot at the left middle make anchoredPosition.x count from the left edge of
    /// cardsParent, which the position formulas depend on.
    /// </summary>
    private void _MakeHandPoint(int number)
    {
        for (int i = 0; i < number; i++)
        {
            RectTransform point = ShelemUIManager.Instance.GetPoint();
            point.SetParent(cardsParent);
            point.anchorMin = new Vector2(0, 0.5f);
            point.anchorMax = new Vector2(0, 0.5f);
            point.pivot = new Vector2(0, 0.5f);
            point.localPosition = Vector3.zero;
            point.localRotation = Quaternion.identity;
            handPoints.Add(point);
        }
    }

    /// <summary>
    /// Makes a slot at index; index equal to Count appends, and larger indexes do nothing. The slot
    /// is created at the end, then moved to index in both the list and cardsParent's child order,
    /// so later slots draw over earlier ones where they overlap.
    /// </summary>
    private void _MakeHandPointInCorrectIndex(int index)
    {
        if (handPoints.Count >= index)
        {
            _MakeHandPoint(1);

            RectTransform possiblePoint = handPoints.Last();
            handPoints.Remove(possiblePoint);

            handPoints.Insert(index, possiblePoint);
            handPoints[index].SetSiblingIndex(index);
        }
    }

    /// <summary>
    /// Takes the slot out of the row and hands it back through ShelemUIManager.StoringPoint.
    /// </summary>
    private void _RemoveHandPoint(RectTransform point)
    {
        handPoints.Remove(point);
        ShelemUIManager.Instance.StoringPoint(point);
    }

    #endregion

    #region Move Card

    /// <summary>
    /// Pairs card i with slot i and stops with a log if there are fewer slots than cards. The
    /// owner's cards fly in one by one, each with a sound and WaitTimeBitweenCardsMove between
    /// starts. Other players' cards are reparented at once.
    /// </summary>
    private IEnumerator MoveCardsToPoints(List<ShelemUICard> cards, Ease moveEase = Ease.Linear)
    {
        if (handPoints.Count() < cards.Count)
        {
            SelvoroLog.LogColor($"[ShelemSortingCardSystem] Not enough EmptyPoints For Cards");
            yield break;
        }
        else
        {
            if (myPlayer.isOwner)
            {
                for (int i = 0; i < cards.Count; i++)
                {
                    cards[i].MoveToTarget(CardMoveTime, handPoints[i], null, moveEase);
                    ShelemUIManager.Instance.soundManager.PlaySound(ShelemUIManager.Instance.soundManager.playCardSound);
                    yield return new WaitForSeconds(WaitTimeBitweenCardsMove);
                }
            }
            else
            {
                for (int i = 0; i < cards.Count; i++)
                {
                    cards[i].ChangeParent(handPoints[i]);
                }
            }
        }
    }

    /// <summary>
    /// Same pairing and check as MoveCardsToPoints, but every flight and sound starts in the same
    /// frame.
    /// </summary>
    private void MoveCardsToPointsWithoutWaitting(List<ShelemUICard> cards, Ease moveEase = Ease.Linear)
    {
        if (handPoints.Count() < cards.Count)
        {
            SelvoroLog.LogColor($"[ShelemSortingCardSystem] Not enough EmptyPoints For Cards");
            return;
        }
        if (myPlayer.isOwner)
        {
            for (int i = 0; i < cards.Count; i++)
            {
                cards[i].MoveToTarget(CardMoveTime, handPoints[i], null, moveEase);
                ShelemUIManager.Instance.soundManager.PlaySound(ShelemUIManager.Instance.soundManager.playCardSound);
            }
        }
        else
        {
            for (int i = 0; i < cards.Count; i++)
            {
                cards[i].ChangeParent(handPoints[i]);
            }
        }
    }

    #endregion

}
