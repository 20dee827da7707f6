/*
 * Lays out a player's hand as a row of pooled hand points under CardsParent, with cards sitting
 * inside the points. Cards are added by creating enough points to match the player's card count,
 * resizing the parent, then placing the points. AddEmptyCards and RemoveEmptyCards insert or
 * remove gap points, then tween every point to its new spot. Each public path must call
 * _ReScaleCardsParent before any positioning, because the full-size flag it sets decides whether
 * _CalculateSpacing overlaps the points. Points come from and go back to uno_manager.head's pool.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;


public class Uno_SortingCardsSystem:MonoBehaviour
    {

        public uno_player MyPlayer;
        public RectTransform HandAoe;
        public RectTransform CardsParent;
        public RectTransform StartParent;
        /// <summary>
        /// Tween duration in seconds, shared by the parent resize and every point move.
        /// </summary>
        private float TimeToMove=0.3f; 
        /// <summary>
        /// Horizontal step per card before overlap: 176 for the owner, 50 for other seats.
        /// </summary>
        private float CardsSize=176;
        /// <summary>
        /// Written by _CalculateSpacing: zero while the parent fits, negative (overlap) once it is
        /// full size.
        /// </summary>
        private float SpaceBitweenCards;
        /// <summary>
        /// Set by _ReScaleCardsParent and read by _CalculateSpacing, so the rescale must run first.
        /// </summary>
        private bool IsCardsParentFullSize=false;
        /// <summary>
        /// Point count above which the parent stops growing and cards overlap instead: 6 for the
        /// owner, 13 for others.
        /// </summary>
        private int MaxCardsParentXSize=6;

        /// <summary>
        /// Target anchored position per point, filled by _SetHandPointsPositionToDictionary and
        /// consumed by _MoveHandPointsWithDictionary.
        /// </summary>
        private Dictionary<RectTransform,Vector2> HandPointsPositions=new Dictionary<RectTransform, Vector2>();

        public Uno_SortingCardsSystem(uno_player myPlayer, RectTransform handAoe, RectTransform cardsParent, RectTransform startParent)
        {
            MyPlayer = myPlayer;
            HandAoe = handAoe;
            CardsParent = cardsParent;
            StartParent = startParent;
            // Seats that are not the local owner get smaller cards and a longer row before
            // overlapping.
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
        /// Only cards with no owner yet are claimed and parked at StartParent's origin;
        /// already-owned cards in the list are left where they are.
        /// </summary>
        public void AddCards(List<uno_card> cards)
        {
        
            //Add cards to StartParent Parent
            foreach (var card in cards)
            {

                if (MyPlayer.IsOwner)
                {
                    card.BackGround.enabled = false;
                }

                if (card.myPlayer==null)
                {
                    card.myPlayer = MyPlayer;
                    card.rectTransform.SetParent(StartParent);
                    card.rectTransform.localPosition = Vector3.zero;
                }
            }
            //Make new HandPoints if needed
            if (MyPlayer.HandPoints.Count < MyPlayer.cards.Count)
            {
                int numberOfNewPoints = (MyPlayer.cards.Count - MyPlayer.HandPoints.Count);
                _MakeHandPoint(numberOfNewPoints);
            }

            //Rescale cards parent
            _ReScaleCardsParent();
            
            //Set HandPoints position
            _SetHandPointsPosition();
        }

        public void AddEmptyCards()
        {
            // Gap points are inserted first so the rescale counts them and the parent widens to
            // make room.
            _MakeEmptyPointInCurrectSibiling();
            
            _ReScaleCardsParent();
            
            //Move hand point
            _SetHandPointsPositionToDictionary();
            _MoveHandPointsWithDictionary();
        }

        public void RemoveEmptyCards()
        {
            // Every childless hand point is treated as a gap, including ones already queued in
            // EmptyPoints.
            MyPlayer.EmptyPoints.AddRange(
                (MyPlayer.HandPoints.Where(point => point.childCount == 0)).ToList()
            );
            
            // The count is fixed before the loop, and each pass takes index 0, so EmptyPoints is
            // drained by the end.
            int range = MyPlayer.EmptyPoints.Count;
            for (int i = 0; i < range; i++)
            {
                RectTransform point = MyPlayer.EmptyPoints[0];
                MyPlayer.EmptyPoints.Remove(point);
                MyPlayer.HandPoints.Remove(point);
                
                if (point != null)
                {
                    uno_manager.head.StoringPoint(point);
                }
            }
            
            // Insertion and removal can leave the list out of step with the hierarchy. Positions
            // are assigned by list order, so the list is re-sorted to match sibling order.
            MyPlayer.HandPoints.Sort((a, b) => a.GetSiblingIndex().CompareTo(b.GetSiblingIndex()));
            
            _ReScaleCardsParent();
            
            //Move hand point
            _SetHandPointsPositionToDictionary();
            _MoveHandPointsWithDictionary();
        }

        /// <summary>
        /// Acts only when there are fewer hand points than cards. It gathers cards whose hand point
        /// has no parent and hands them to AddCards.
        /// </summary>
        public void SortCards()
        {
            if (MyPlayer.HandPoints.Count < MyPlayer.cards.Count)
            {
                List<uno_card> MissingCards = new List<uno_card>();
                foreach (var card in MyPlayer.cards)
                {
                    if (card.rectTransform.parent.parent == null&&
                        card.rectTransform.parent.parent != CardsParent)
                    {
                        MissingCards.Add(card);
                    }
                }

                AddCards(MissingCards);
            }
        }
        /// <summary>
        /// Left-middle anchors and pivot make anchoredPosition.x the point's left edge, measured
        /// from CardsParent's left side.
        /// </summary>
        private void _MakeHandPoint(int number)
        {
            for (int i = 0; i < number; i++)
            {
                RectTransform HPoint = uno_manager.head.GetPoint();
                HPoint.SetParent(CardsParent);
                HPoint.anchorMin = new Vector2(0, 0.5f); 
                HPoint.anchorMax = new Vector2(0, 0.5f);
                HPoint.pivot = new Vector2(0, 0.5f);
                HPoint.localPosition = Vector3.zero;
                HPoint.localRotation = Quaternion.identity;
                MyPlayer.HandPoints.Add(HPoint);
            }
        
        }

        /// <summary>
        /// Up to the max count, the width tweens to CardsSize × count, for example 4 × 176 = 704.
        /// Above it, the width snaps to the hand area's width, and the points overlap from then on.
        /// </summary>
        private void _ReScaleCardsParent()
        {
            int CardsNumber = MyPlayer.HandPoints.Count;
            if (CardsNumber <= MaxCardsParentXSize)
            {
                float newXSizeDelta1 =CardsSize*CardsNumber;
                CardsParent.DOSizeDelta(new Vector2(newXSizeDelta1, 0), TimeToMove);
                CardsParent.DOAnchorPos(new Vector2(0, 0), TimeToMove);
                IsCardsParentFullSize = false;
            }
            else if (CardsNumber > MaxCardsParentXSize)
            {
                CardsParent.sizeDelta = new Vector2(HandAoe.sizeDelta.x, 0);
                IsCardsParentFullSize = true;
            }
        
        }

        /// <summary>
        /// Places points instantly rather than tweened. It needs at least one hand point because it
        /// writes index 0 unguarded. With no overlap the x values run 0, 176, 352, and so on.
        /// </summary>
        private void _SetHandPointsPosition()
        {
            float SpaceAmount = 0;
            float TotalSpace = 0;

            _CalculateSpacing();
            SpaceAmount = CardsSize + SpaceBitweenCards;


            MyPlayer.HandPoints[0].anchoredPosition = Vector2.zero;
            for (int i = 1; i < MyPlayer.HandPoints.Count; i++)
            {
                TotalSpace += SpaceAmount;
                MyPlayer.HandPoints[i].anchoredPosition = new Vector2(TotalSpace, 0);
            }
        
        }

        /// <summary>
        /// Clearing first keeps returned or removed points from being moved by a stale entry.
        /// </summary>
        private void _SetHandPointsPositionToDictionary()
        {
            float SpaceAmount = 0;
            float TotalSpace = 0;

            HandPointsPositions.Clear();
        
            _CalculateSpacing();
            SpaceAmount = CardsSize + SpaceBitweenCards;

            if (MyPlayer.HandPoints.Count > 0)
            {
                HandPointsPositions[MyPlayer.HandPoints[0]] =  Vector2.zero;
                for (int i = 1; i < MyPlayer.HandPoints.Count; i++)
                {
                    RectTransform currentPoint = MyPlayer.HandPoints[i];
                    TotalSpace += SpaceAmount;
                    Vector2 newAnchory = new Vector2(TotalSpace, 0);
                    HandPointsPositions[currentPoint] = newAnchory;
                }
            }
        }
    
        private void _MoveHandPointsWithDictionary()
        {
            foreach (KeyValuePair<RectTransform, Vector2> pair in HandPointsPositions)
            {
                RectTransform point = pair.Key;
                Vector2 newAnchory = pair.Value;

                point.DOAnchorPos(newAnchory, TimeToMove);
            }
            
        }

        /// <summary>
        /// The step works out to CardsSize × (max − 1) / (count − 1). With 176, max 6 and 8 points,
        /// the spacing is about −50.3 and the step about 125.7. The last point still starts at 880,
        /// so the row's span stays fixed however many cards there are.
        /// </summary>
        private void _CalculateSpacing()
        {
            int MaxCardNumberToStartSpacing = MaxCardsParentXSize;
            float HandParentYSize = 0;
            if (IsCardsParentFullSize==false)
            {
                SpaceBitweenCards = 0;
            }else if (IsCardsParentFullSize)
            {
                // The negative spacing is accumulated step by step, so the overlap grows with each
                // point beyond the max count. Example with size 176, max 6 and 7 points: the spacing is -176/6,
                // about -29.3, and the step is about 146.7.
                for (int i =(MaxCardNumberToStartSpacing + 1); i <=MyPlayer.HandPoints.Count ; i++)
                {
                    float SpaceSize = (CardsSize + HandParentYSize) / (i-1);
                    SpaceSize = -SpaceSize;
                    HandParentYSize += SpaceSize;
                }
            }
            SpaceBitweenCards = HandParentYSize;
        }

        /// <summary>
        /// Each active (playable) card gets one new pooled point. Childless points, both new and
        /// earlier ones, are then moved to just after an active card's point in sibling order,
        /// opening a visible gap beside each playable card.
        /// </summary>
        private void _MakeEmptyPointInCurrectSibiling()
        {
            SelvoroLog.Log("SetSpaceBetweenAccessCards()");
            List<uno_card> AccessCards=MyPlayer.cards.Where(card => card.active).ToList();
            List<RectTransform> EmptyPoints=new List<RectTransform> ();
            if (_AccessToSetSpaceBetweenCards(AccessCards.Count))
            {
                _MakeHandPoint(AccessCards.Count);
                EmptyPoints.AddRange(MyPlayer.HandPoints.Where(point => point.childCount == 0));
                for (int i = 0; i < AccessCards.Count; i++)
                {
                    int ParentCard_IndextSibling = AccessCards[i].rectTransform.parent.GetSiblingIndex();
                    // A card whose point sits near the end of the row gets no gap moved after it,
                    // and its empty point stays where it was created.
                    if (ParentCard_IndextSibling < MyPlayer.HandPoints.Count + MyPlayer.EmptyPoints.Count-1)
                    {
                        ParentCard_IndextSibling = AccessCards[i].rectTransform.parent.GetSiblingIndex();
                        ParentCard_IndextSibling++;
                        EmptyPoints[i].SetSiblingIndex(ParentCard_IndextSibling);
                    }
                }
                MyPlayer.HandPoints.Sort((a, b) => a.GetSiblingIndex().CompareTo(b.GetSiblingIndex()));
            }
        }
    
        /// <summary>
        /// Gaps are allowed with more than 8 cards when not every card is playable, or with 6 to 8
        /// cards when 3 or more, but not all, are playable. For example, 7 cards with 3 active
        /// gives true, 7 with 2 gives false, and 10 with 1 gives true.
        /// </summary>
        private bool _AccessToSetSpaceBetweenCards(int AccessCardsCount)
        {
            if ((MyPlayer.cards.Count > 8 && AccessCardsCount < MyPlayer.cards.Count)||(
                    (MyPlayer.cards.Count <= 8 && MyPlayer.cards.Count >5)&&
                    AccessCardsCount > 2 && AccessCardsCount < MyPlayer.cards.Count))
            {
                return true;
            }
            return false;
        }
    }
