/*
 * Lays out a player's hand as a row of pooled slot transforms under CardsParent, with each card
 * parented to one slot. AddCards and SortCards create slots for new cards, AddEmptyCards inserts
 * extra empty slots after playable cards, and RemoveEmptyCards returns empty slots to the pool.
 * After each of these changes, the parent is resized to fit up to a set number of cards, or
 * stretched to the hand area with negative spacing so that extra cards overlap. Slots are then
 * positioned left to right in list order. Because of that, HandPoints order must match sibling
 * order, which the insertion and removal paths restore by sorting.
 */
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SortingCardsSystem : MonoBehaviour
{
    public HokmePlayer MyPlayer;
    public RectTransform      HandAoe;
    public RectTransform      CardsParent;
    public RectTransform      StartParent;

    /// <summary>
    /// Duration of the tweens that resize the parent and move slots.
    /// </summary>
    private float      TimeToMove = 0.3f;
    /// <summary>
    /// Slot width: 176 for the owner, 50 after SetAsOtherPlayers.
    /// </summary>
    private float      CardsSize = 176;
    /// <summary>
    /// Slot count up to which the parent is sized to the cards; above it, the parent takes the hand
    /// area's width.
    /// </summary>
    private int        MaxCardsParentXSize = 6;
    private float      SpaceBitweenCards;

    private bool       IsCardsParentFullSize;
    /// <summary>
    /// Target positions computed by _SetHandPointsPositionToDictionary and tweened by
    /// _MoveHandPointsWithDictionary; rebuilt from scratch each time.
    /// </summary>
    private Dictionary<RectTransform , Vector2> HandPointsPositions = new Dictionary<RectTransform , Vector2> ();

    /// <summary>
    /// Non-owners get smaller slots and more of them before the parent goes full width.
    /// </summary>
    public SortingCardsSystem (HokmePlayer myPlayer , RectTransform handAoe , RectTransform cardsParent , RectTransform startParent)
    {
        MyPlayer = myPlayer;
        HandAoe       = handAoe;
        CardsParent   = cardsParent;
        StartParent   = startParent;
        if (!MyPlayer.IsOwner)
        {
            SetAsOtherPlayers();
        }
    }

    public void SetAsOtherPlayers()
    {
        CardsSize = 50;
        MaxCardsParentXSize = 13;
    }
    /// <summary>
    /// Owner cards show their faces. A card with no Myplayer is being dealt for the first time, so
    /// it is claimed and parked at StartParent's origin. Slots are then topped up to one per card
    /// in MyPlayer.Cards and placed at once, without tweening the slots.
    /// </summary>
    public void AddCards (List<PassoreCard> cards)
    {
        foreach (var card in cards) // AddCardInStart
        {
            if (MyPlayer.IsOwner)
            {
                if (!card.FrontCard.enabled)
                {
                    card.FrontCardActivity(true);
                }
            }
            if (card.Myplayer == null)  // Check For First Time HandOut
            {
                card.Myplayer = MyPlayer;
                card.trans.SetParent(StartParent);
                card.trans.localPosition = Vector3.zero;
            }
        }

        if (MyPlayer.HandPoints.Count < MyPlayer.Cards.Count)
        {
            int needToMake = MyPlayer.Cards.Count - MyPlayer.HandPoints.Count;
            _MakeHandPoint(needToMake);
        }
        _ReScaleCardsParent ();
        _SetHandPointsPosition ();
    }
    /// <summary>
    /// Order matters: gaps are inserted and the list re-sorted before the width and spacing are
    /// recalculated, and only then do the slots glide to their new positions.
    /// </summary>
    public void AddEmptyCards ()
    {
        _MakeEmptyPointInCurrectSibiling ();
        _ReScaleCardsParent ();
        _SetHandPointsPositionToDictionary ();
        _MoveHandPointsWithDictionary ();
    }
    public void RemoveEmptyCards ()
    {
        // Every slot without a child card is queued, adding to whatever EmptyPoints already holds.
        // The count is captured first because the loop shrinks the list.
        MyPlayer.EmptyPoints.AddRange (MyPlayer.HandPoints.Where (point => point.childCount == 0).ToList ());
        int emptyCount = MyPlayer.EmptyPoints.Count;
        for (int i = 0; i < emptyCount; i++)
        {
            RectTransform point = MyPlayer.EmptyPoints [0];
            MyPlayer.EmptyPoints.Remove (point);
            MyPlayer.HandPoints.Remove (point);
            if (point != null)
            {
                HokmeManager._head.StoringPoint (point);
            }
        }
        // Re-sorting by sibling index keeps list order equal to on-screen order for the position
        // pass.
        MyPlayer.HandPoints.Sort ((a , b) => a.GetSiblingIndex ().CompareTo (b.GetSiblingIndex ()));
        _ReScaleCardsParent ();
        _SetHandPointsPositionToDictionary ();
        _MoveHandPointsWithDictionary ();
    }
    /// <summary>
    /// Runs only when cards outnumber slots; cards not yet in a slot are passed to AddCards, which
    /// adds the missing slots.
    /// </summary>
    public void SortCards ()
    {
        if (MyPlayer.HandPoints.Count < MyPlayer.Cards.Count)
        {
            List<PassoreCard> newCardsProvider = new List<PassoreCard>();
            foreach (var card in MyPlayer.Cards)
            {
                // This check is true when the card has no parent or its parent is not a slot
                // under CardsParent.
                if (card.trans.parent == null || card.trans.parent.parent != CardsParent)
                {
                    newCardsProvider.Add(card);
                }
            }
            AddCards(newCardsProvider);
            
        }
    }
    /// <summary>
    /// Takes slots from the manager's pool and anchors and pivots them at the parent's left middle,
    /// so an anchoredPosition x of 0 means the left edge.
    /// </summary>
    private void _MakeHandPoint (int number)
    {
        for (int i = 0; i < number; i++)
        {
            RectTransform obj = HokmeManager._head.GetPoint();
            obj.SetParent(CardsParent);

            obj.anchorMin = new Vector2(0, 0.5f);
            obj.anchorMax = new Vector2(0, 0.5f);
            obj.pivot = new Vector2(0, 0.5f);

            obj.localPosition = Vector3.zero;
            obj.localRotation = Quaternion.identity;
            MyPlayer.HandPoints.Add(obj);
        }
    }
    /// <summary>
    /// With up to MaxCardsParentXSize slots, the parent tweens to CardsSize per slot and recentres;
    /// for example, 5 owner slots give a width of 880. Beyond that, it snaps to the hand area's
    /// width and sets the full-size flag, which switches _CalculateSpacing to overlap.
    /// </summary>
    private void _ReScaleCardsParent ()
    {
        int maxCardsCount = MyPlayer.HandPoints.Count;
        if(maxCardsCount <= MaxCardsParentXSize)
        {
            float xsize = CardsSize * maxCardsCount;
            CardsParent.DOSizeDelta(new Vector2(xsize, 0), TimeToMove);
            CardsParent.DOAnchorPos(Vector2.zero, TimeToMove);
            IsCardsParentFullSize = false;
        }
        else if(maxCardsCount > MaxCardsParentXSize)
        {
            CardsParent.sizeDelta = new Vector2(HandAoe.sizeDelta.x, 0);
            IsCardsParentFullSize = true;
        }
        
    }
    /// <summary>
    /// Needs at least one slot, since index 0 is read unconditionally. Slot i lands at i times
    /// (CardsSize plus spacing).
    /// </summary>
    private void _SetHandPointsPosition ()
    {
        float handPointsOffsets = 0, calculatePosition = 0;


        _CalculateSpacing();

        handPointsOffsets = CardsSize + SpaceBitweenCards;
        MyPlayer.HandPoints[0].anchoredPosition = Vector2.zero;
        for (int i = 1; i < MyPlayer.HandPoints.Count; i++)
        {
            calculatePosition += handPointsOffsets;
            MyPlayer.HandPoints[i].anchoredPosition = new Vector2(calculatePosition, 0);
        }

    }
    private void _SetHandPointsPositionToDictionary ()
    {
        float handPointsOffsets = 0, calculatePosition = 0;
        HandPointsPositions.Clear();


        _CalculateSpacing();

        handPointsOffsets = CardsSize + SpaceBitweenCards;

        if (MyPlayer.HandPoints.Count > 0)
        {
            HandPointsPositions[MyPlayer.HandPoints[0]] = Vector2.zero;

            for (int i = 1; i < MyPlayer.HandPoints.Count; i++)
            {
                RectTransform handPoint = MyPlayer.HandPoints[i];
                calculatePosition += handPointsOffsets;
                Vector2 newPosition = new Vector2(calculatePosition, 0);
                HandPointsPositions[handPoint] = newPosition;
            }
        }
    }
    private void _MoveHandPointsWithDictionary ()
    {
        foreach (var entry in HandPointsPositions)
        {
            RectTransform handPoint = entry.Key;
            Vector2 newPosition = entry.Value;
            handPoint.DOAnchorPos(newPosition, TimeToMove);
        }
    }
    /// <summary>
    /// The spacing is zero unless the parent is full size. Otherwise, each step from 7 slots up
    /// scales the step by (i−2)/(i−1), so the last slot always starts at 5 × CardsSize. For the
    /// owner, 7 slots give a step of 176 − 29.33 = 146.67, and 6 × 146.67 = 880. The loop uses its
    /// own limit of 6, not MaxCardsParentXSize.
    /// </summary>
    private void _CalculateSpacing ()
    {
        int MaxCardsCount = 6;
        float SpaceNeed = 0;
        if (!IsCardsParentFullSize)
        {
            SpaceBitweenCards = 0;
        }
        else if (IsCardsParentFullSize)
        {
            for (int i = (MaxCardsCount + 1); i <= MyPlayer.HandPoints.Count; i++)
            {
                float spacing = ((CardsSize + SpaceNeed) / (i - 1));
                spacing = -spacing;
                SpaceNeed += spacing;
            }
        }
        SpaceBitweenCards = SpaceNeed;
    }
    /// <summary>
    /// When allowed, makes one new slot per playable card and moves an empty slot to just after
    /// each playable card's slot in sibling order, then re-sorts HandPoints to match. Example:
    /// playable cards in slots 1, 2 and 5 each get a gap behind them. It expects each playable
    /// card's parent to be its slot.
    /// </summary>
    private void _MakeEmptyPointInCurrectSibiling ()
    {
        SelvoroLog.Log("SetSpaceBetweenAccessCards()");
        var access_cards = MyPlayer.Cards.Where (card => card.isactive).ToList ();
        var access_points = new List<RectTransform> ();
        if (_AccessToSetSpaceBetweenCards (access_cards.Count))
        {
            _MakeHandPoint (access_cards.Count);
            access_points.AddRange (MyPlayer.HandPoints.Where(point => point.childCount == 0).ToList());
            for (int i = 0; i < access_cards.Count; i++)
            {
                int index = access_cards[i].trans.parent.GetSiblingIndex ();
                if (index < (MyPlayer.HandPoints.Count + MyPlayer.EmptyPoints.Count - 1))
                {
                    index = access_cards[i].trans.parent.GetSiblingIndex ();
                    index++;
                    access_points[i].SetSiblingIndex (index);
                }
            }
            MyPlayer.HandPoints.Sort ((a , b) => a.GetSiblingIndex ().CompareTo (b.GetSiblingIndex ()));
        }
    }
    /// <summary>
    /// True for more than 8 cards with at least one of them unplayable, or for 6 to 8 cards with
    /// between 3 and count − 1 playable. Example: 7 cards with 2 playable gives false, and with 3
    /// playable gives true.
    /// </summary>
    private bool _AccessToSetSpaceBetweenCards (int AccessCardsCount)
    {
        if ((MyPlayer.Cards.Count > 8 && AccessCardsCount < MyPlayer.Cards.Count) ||
            ((MyPlayer.Cards.Count <= 8 && MyPlayer.Cards.Count > 5) && (AccessCardsCount > 2 && AccessCardsCount < MyPlayer.Cards.Count)))
        {
            return true;
        }
        return false;
    }
}
