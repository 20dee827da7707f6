/*
 * Lays out a player's hand as a row of point RectTransforms under CardsParent, with each point
 * holding one card as its child. AddCards parks new cards at StartParent, takes points from the
 * uno_manager.head pool until there are as many points as cards, resizes CardsParent and then
 * places the points left to right. Once the point count passes MaxCardsParentXSize, the parent is
 * pinned to the HandAoe width and a negative spacing makes the cards overlap. Empty points can be
 * inserted beside active cards and later returned to the pool, and both of those paths tween each
 * point to a target stored in HandPointsPositions. _ReScaleCardsParent sets IsCardsParentFullSize,
 * which _CalculateSpacing reads, so the resize must run before any positioning.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;

public class UnoSortingCardsSystem : MonoBehaviour
{
    public uno_player MyPlayer;
    public RectTransform HandAoe;
    public RectTransform CardsParent;
    public RectTransform StartParent;

    /// <summary>
    /// Offset added to CardsSize for each step along the row: zero when the row fits, negative when
    /// cards overlap. Only _CalculateSpacing writes it.
    /// </summary>
    private float SpaceBitweenCards;

    /// <summary>
    /// Written by _ReScaleCardsParent and read by _CalculateSpacing to decide whether cards must
    /// overlap.
    /// </summary>
    private bool IsCardsParentFullSize;

    /// <summary>
    /// Duration in seconds of every size and position tween in this class.
    /// </summary>
    private float TimeToMove = 0.3f;

    /// <summary>
    /// Width of one point in layout units: 176 for the owning player, 50 after SetAsOtherPlayers.
    /// </summary>
    private float CardsSize = 176;

    /// <summary>
    /// Largest point count for which the parent grows by CardsSize per point; beyond it the parent
    /// fills HandAoe.
    /// </summary>
    private int MaxCardsParentXSize = 6;

    /// <summary>
    /// Target anchored position for each point, filled by _SetHandPointsPositionToDictionary and
    /// consumed by _MoveHandPointsWithDictionary.
    /// </summary>
    private Dictionary<RectTransform, Vector2> HandPointsPositions = new Dictionary<RectTransform, Vector2>();

    #region Base
    private void Start()
    {
        // Hands of other players use narrower cards and hold up to 13 before overlapping.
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
    #endregion

    #region Add_&_Remove
    /// <summary>
    /// Only reparents the cards to StartParent's origin; SortCards is what later drops each card
    /// into an empty point.
    /// </summary>
    public void AddCards(List<uno_card> cards)
    {
        // Set Parent
        foreach (var card in cards)
        {
            card.myPlayer = MyPlayer;
            card.rectTransform.SetParent(StartParent);
            card.rectTransform.localPosition = Vector3.zero;

            // Only the owning player's cards get BackGround disabled; other hands keep it.
            if (MyPlayer.IsOwner)
            {
                card.BackGround.enabled = false;
            }
        }

        // Add Point
        if (MyPlayer.HandPoints.Count < MyPlayer.cards.Count)
        {
            int CardsCount = MyPlayer.cards.Count - MyPlayer.HandPoints.Count;
            _MakeHandPoint(CardsCount);
        }

        // Resize comes first because _SetHandPointsPosition reads the full-size flag that this
        // call sets.
        _ReScaleCardsParent();
        // Positions are snapped instantly rather than tweened; HandPoints[0] is indexed, so at
        // least one point must exist.
        _SetHandPointsPosition();
    }
    public void AddEmptyCards()
    {
        _MakeEmptyPointInCurrectSibiling();
        _ReScaleCardsParent();
        _SetHandPointsPositionToDictionary();
        _MoveHandPointsWithDictionary();
    }
    public void RemoveEmptyCards()
    {
        // Queues every point with no card child. The loop count is fixed at the start and always
        // takes the front entry, removing it from both lists and returning non-null points to the
        // manager's pool.
        MyPlayer.EmptyPoints.AddRange(MyPlayer.HandPoints.Where(point => point.childCount == 0).ToList());

        for (int i = MyPlayer.EmptyPoints.Count, j = 0; j < i; j++)
        {
            RectTransform point =  MyPlayer.EmptyPoints[0];

            MyPlayer.EmptyPoints.Remove(point);
            MyPlayer.HandPoints.Remove(point);
            if (point != null)
            {
                uno_manager.head.StoringPoint(point);
            }
        }
        // HandPoints order must match sibling order, because positions are assigned by list index.
        MyPlayer.HandPoints.Sort((a, b) => a.GetSiblingIndex().CompareTo(b.GetSiblingIndex()));

        // Re Sizeing
        _ReScaleCardsParent();
        _SetHandPointsPositionToDictionary();
        _MoveHandPointsWithDictionary();

    }
    #endregion

    #region Sorting
    public void SortCards()
    {
        // Acts only when there are fewer points than cards. A card counts as outside the hand when
        // its parent's parent is not CardsParent, for example while it still sits under
        // StartParent.
        if (MyPlayer.HandPoints.Count < MyPlayer.cards.Count)
        {
            List<uno_card> AddCardList = new List<uno_card>();
            foreach (var card in MyPlayer.cards)
            {
                if (card.rectTransform.parent.parent == null || card.rectTransform.parent.parent != CardsParent)
                {
                    AddCardList.Add(card);
                }
            }
            AddCards(AddCardList);
            foreach (var card in AddCardList)
            {
                // Each added card goes into the first childless point in list order; AddCards has
                // just created enough points for them.
                card.rectTransform.SetParent(MyPlayer.HandPoints.Find(x => x.childCount == 0));
            }
        }
    }
    #endregion

    #region Base_CardsParentHandlePrivate_Func
    private void _MakeHandPoint(int number)
    {
        for (int i = 0; i < number; i++)
        {
            RectTransform point = uno_manager.head.GetPoint();
            // Anchor and pivot at left-middle make anchoredPosition.x the distance from the
            // parent's left edge to the point's left edge.
            point.SetParent(CardsParent);
            point.anchorMin = (new Vector2(0, 0.5f));
            point.anchorMax = (new Vector2(0, 0.5f));
            point.pivot = (new Vector2(0, 0.5f));
            point.localPosition = Vector3.zero;
            point.localRotation = Quaternion.identity;
            MyPlayer.HandPoints.Add(point);
        }
    }
    private void _ReScaleCardsParent()
    {
        int scale = MyPlayer.HandPoints.Count;

        if (scale <= MaxCardsParentXSize)
        {
            // Example: the owner with 4 points tweens the width to 4 × 176 = 704 and recentres the
            // parent.
            float SizeX = CardsSize * scale;
            CardsParent.DOSizeDelta(new Vector2(SizeX, 0), TimeToMove);
            CardsParent.DOAnchorPos(Vector2.zero, TimeToMove);

            IsCardsParentFullSize = false;
        }
        else if (scale > MaxCardsParentXSize)
        {
            // Over the limit the width snaps to HandAoe with no tween.
            CardsParent.sizeDelta = new Vector2(HandAoe.sizeDelta.x, 0);
            IsCardsParentFullSize = true;
        }
    }
    #endregion

    #region Base_Positoning_Private_Func
    private void _SetHandPointsPosition()
    {
        float Scale = 0;
        float Gap = 0;

        _CalculateSpacing();

        // Point i sits at i × (CardsSize + spacing). Example: 3 fitting owner points land at 0,
        // 176 and 352.
        Scale = CardsSize + SpaceBitweenCards;
        MyPlayer.HandPoints[0].anchoredPosition = Vector2.zero;

        for (int i = 1; i < MyPlayer.HandPoints.Count; i++)
        {
            Gap += Scale;
            if (MyPlayer.HandPoints[i] != null)
            {
                MyPlayer.HandPoints[i].anchoredPosition = new Vector2(Gap, 0);
            }
        }
    }
    private void _SetHandPointsPositionToDictionary()
    {
        float Scale = 0;
        float Gap = 0;

        HandPointsPositions.Clear();

        _CalculateSpacing();

        Scale = CardsSize + SpaceBitweenCards;

        // With no points the dictionary stays empty and nothing moves.
        if (MyPlayer.HandPoints.Count > 0)
        {
            HandPointsPositions[MyPlayer.HandPoints[0]] = Vector2.zero;
            for (int i = 1; i < MyPlayer.HandPoints.Count; i++)
            {
                RectTransform handPoint = MyPlayer.HandPoints[i];
                Gap += Scale;
                Vector2 position = new Vector2(Gap, 0);
                HandPointsPositions[handPoint] = position;
            }
        }
    }
    private void _MoveHandPointsWithDictionary()
    {
        foreach (var kv in HandPointsPositions)
        {
            RectTransform handPoint = kv.Key;
            Vector2 position = kv.Value;
            // All tweens start together, so the row slides into place as one motion.
            handPoint.DOAnchorPos(position, TimeToMove);
        }
    }
    /// <summary>
    /// Without overlap the gap is zero. With overlap, every point past MaxCardsParentXSize adds a
    /// negative gap of -(CardsSize + gap so far)/(n-1).
    /// </summary>
    private void _CalculateSpacing()
    {
        int MaxAccessToChangeGap = MaxCardsParentXSize;
        float NewGap = 0;

        if (!IsCardsParentFullSize)
        {
            SpaceBitweenCards = 0;
            return;
        }
        else if (IsCardsParentFullSize)
        {
            // Example: the owner with 8 points gives (176 + 0)/6 ≈ 29.33, then (176 − 29.33)/7 ≈
            // 20.95, so the gap is about −50.29. Each step is then about 125.71 and the last point
            // sits near x = 880.
            for (int MaxCards = MaxAccessToChangeGap + 1; MaxCards <= MyPlayer.HandPoints.Count; MaxCards++)
            {
                float Distance = (CardsSize + NewGap) / (MaxCards - 1);
                Distance = -Distance;
                NewGap += Distance;
            }
        }
        SpaceBitweenCards = NewGap;
    }
    private void _MakeEmptyPointInCurrectSibiling()
    {
        SelvoroLog.Log("SetSpaceBetweenAccessCards()");
        List<uno_card> AccessCards = MyPlayer.cards.Where(card => card.active)!.ToList();
        List<RectTransform> AccessCardsPoints = new List<RectTransform>();

        // Creates a new empty point for each active card and places it just after that card's
        // point, opening a gap beside each playable card.
        if (_AccessToSetSpaceBetweenCards(AccessCards.Count))
        {
            AccessCards = AccessCards.OrderBy(c => c.rectTransform.parent.GetSiblingIndex()).ToList();

            // An active card whose point is at or past sibling index cards.Count − 1 is treated as
            // last, and no gap is opened after it.
            if (AccessCards.Count > 0 && AccessCards.Last().rectTransform.parent.GetSiblingIndex() >= MyPlayer.cards.Count - 1)
            {
                AccessCards.Remove(AccessCards.Last());
            }

            _MakeHandPoint(AccessCards.Count);
            // Gathers every childless point, which includes the ones just created.
            AccessCardsPoints.AddRange(MyPlayer.HandPoints.Where(point => point.childCount == 0));


            for (int i = 0; i < AccessCards.Count; i++)
            {
                // The sibling index is read fresh each time and cards are processed in ascending
                // order, so points inserted for earlier cards are already counted.
                int index = AccessCards[i].rectTransform.parent.GetSiblingIndex();
                index = AccessCards[i].rectTransform.parent.GetSiblingIndex();
                index++;
                AccessCardsPoints[i].SetSiblingIndex(index);
            }

            MyPlayer.HandPoints.Sort((a, b) => a.GetSiblingIndex().CompareTo(b.GetSiblingIndex()));
        }
    }
    private bool _AccessToSetSpaceBetweenCards(int AccessCardsCount)
    {
        // Example: 10 cards with 4 active gives true, and 7 cards with 2 active gives false. Five
        // or fewer cards, or every card active, gives false.
        if (MyPlayer.cards.Count > 8 && AccessCardsCount < MyPlayer.cards.Count ||
            MyPlayer.cards.Count <= 8 && MyPlayer.cards.Count > 5 && AccessCardsCount > 2 && AccessCardsCount < MyPlayer.cards.Count)
        {
            return true;
        }
        return false;
    }
    #endregion

}
