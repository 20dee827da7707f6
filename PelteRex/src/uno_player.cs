/*
 * Runs one seat's hand and turn. It keeps the seat's cards, its hand points, its gap points and
 * its UI elements together. StartTurn(true) marks the playable cards from the table state and, for
 * the owner, opens gaps through the sorting system. Offline it starts the bot coroutine for other
 * seats, and online it starts the timer. StartTurn(false) undoes this, updates the card count and
 * plays the Uno effect when one card is left. ResetPlayerCards brings the hand in line with a list
 * of global card indices by removing and adding only the difference.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using RTLTMPro;
using TMPro;
public class uno_player : MonoBehaviour
{
    public ProfileImage profile;
    public GameObject StartTurn_Profile_Parent;
    public ProfileImage StartTurn_Profile;
    public Present present;   
    public StickerMessage StickerMessage;
    
    [Space(20)]
    public List<uno_card> cards=new List<uno_card>();
    /// <summary>
    /// Cards playable this turn, rebuilt on each SetCardsActivity(true).
    /// </summary>
    public List<uno_card> accessCards = new List<uno_card>();
    /// <summary>
    /// Slot transforms, each holding at most one card, in left-to-right order.
    /// </summary>
    public List<RectTransform> HandPoints=new List<RectTransform>();
    /// <summary>
    /// Gap points placed beside playable cards, separate from the card-holding slots.
    /// </summary>
    public List<RectTransform> EmptyPoints= new List<RectTransform>();
    [Space(20)]
    public Image Effect;
    public RectTransform EffectRect;
    public Sprite Rotate;
    public Sprite Ban;
    public Sprite Uno;
    public Slider Timer;
    public RTLTextMeshPro nameFeild;
    public TMP_Text cardsCounttext;
    public GameObject cardsBlocker;
    public GameObject Board;
    public GameObject Glow;
    public Image cardIcon;
    public Color redColor;
    [Space(20)]
    public float StartTurnZRotation;
    /// <summary>
    /// This seat's number, compared with uno_manager.head.turn and used to look up the server
    /// player.
    /// </summary>
    public int index;
    public int cardAccessCount;
    public bool IsOwner;
    [Header("ForCardSorting")]
    public RectTransform HandParent;
    public GameObject HandPoint;

    public RectTransform CardsParents;
    public UnoSortingCardsSystem sortingcardssystem;
    public void Start()
    {
        // Starts the effect hidden, so SetEffect can pop it in from zero scale.
        EffectRect.localScale=Vector3.zero;
    }
    public void StartTurn(bool mode)
    {
        if (mode)
        {
            SetCardsActivity(true);
            Board.SetActive(true);
            if (IsOwner&&sortingcardssystem!=null)
            {
                // Gaps are opened only for an owner holding more than 7 cards when some of them
                // are not playable.
                if (cards.Count > 7)
                {
                    if (cards.Count != cards.Where(c => c.active).Count())
                    {
                        sortingcardssystem.AddEmptyCards();
                    }
                }
            }
            if (uno_manager.head.GameMode == Uno_Modes.GameMode.Offline)
            {
                Glow.SetActive(true);
                if (!IsOwner)
                {
                    StartCoroutine(PickRandomCard());
                }
            }
            else
            {
                Glow.SetActive(true);
                uno_manager.head.StartTimer(Timer);
            }
            // Returns here so the end-of-turn branch below never runs for a start call.
            return;
        }
        else
        {
            if (IsOwner&&sortingcardssystem!=null)
            {
                // Gap points are returned to the pool before the cards are deactivated and the
                // count is redrawn.
                sortingcardssystem.RemoveEmptyCards();
            }
            Glow.SetActive(false);
            SetCardsActivity(false);
            Board.SetActive(false);
            
            cardsCounttext.text = cards.Count().ToString();
            // With a sorting system, RemoveEmptyCards has already emptied EmptyPoints, so this
            // destroys only points added by other paths.
            DestroySpaceBetweenAccessCards();
            if (cards.Count == 1)
            {
                uno_manager.head.PlaySound(uno_manager.head.SoundUno,0.1f);
                cardIcon.color = redColor;
                StartCoroutine(SetEffect(Uno,Ease.OutBack));
            }
            else
            {
                cardIcon.color=Color.white;
            }
        }
    }
    public void AddCard(uno_card card, bool Sorting)
    {
        if (IsOwner)
        {
            card.BackGround.enabled = false;
        }
        else
        {
            card.Block.SetActive(false);
        }

        // The card first moves to the shared card parent at its origin, then animates to the first
        // hand point. This needs HandPoints to hold at least one point.
        RectTransform CardParents = uno_manager.head.factory.ParentCards;
        card.myPlayer = this;
        cards.Add(card);
        card.rectTransform.SetParent(CardParents);
        card.rectTransform.localPosition = Vector3.zero;
			
        RectTransform point = HandPoints[0];
        card.MoveCardToTarget(point, uno_manager.head.MoveType);
        cardsCounttext.text = cards.Count().ToString();
    }

    /// <summary>
    /// Each card gets its own new point and is placed directly inside it, with no animation. The
    /// back is hidden for every seat. The count text reads cards, so callers add to cards
    /// beforehand.
    /// </summary>
    public void AddRangeCards(List<uno_card> Ncards)
    {
        for (int i = 0; i < Ncards.Count; i++)
        {
            MakeHandPoint(1);
            
            
            Ncards[i].myPlayer = this;
            Ncards[i].rectTransform.SetParent(HandPoints.Last());
            Ncards[i].rectTransform.localPosition = Vector3.zero;
            Ncards[i].rectTransform.localRotation = Quaternion.identity;
            Ncards[i].BackGround.enabled = false;

        }
        cardsCounttext.text = cards.Count().ToString();
    }

    public void MakeHandPoint(int number)
    {
        for (int i = 0; i < number; i++)
        {
            
            RectTransform HPoint = uno_manager.head.GetPoint();
            
            
            // Uses the same layout as the sorting system's points, but parents the point to
            // CardsParents.
            HPoint.SetParent(CardsParents);
            HPoint.anchorMin = new Vector2(0, 0.5f); 
            HPoint.anchorMax = new Vector2(0, 0.5f);
            HPoint.pivot = new Vector2(0, 0.5f);
            HPoint.localPosition = Vector3.zero;
            HPoint.localRotation = Quaternion.identity;
            HandPoints.Add(HPoint);
        }
        SortingCardOnHand(false);
    }
    
    /// <summary>
    /// For an owner with a sorting system, childless points are then returned to the pool and the
    /// rest are re-spaced.
    /// </summary>
    public void RemoveCard(uno_card card)
    {
        cards.Remove(card);
        if (IsOwner&&sortingcardssystem!=null)
        {
            sortingcardssystem.RemoveEmptyCards();
        }
    }
    public void SortingCardOnHand(bool Sort=true)
    {
        
    }

    public void SortingCardOnHandsPoints()
    {

        List<uno_card> SortingList1=new List<uno_card>();
        List<uno_card> SortingList2=new List<uno_card>();
        List<uno_card> SortingList3=new List<uno_card>();
        List<uno_card> SortingList4=new List<uno_card>();
        List<uno_card> SortingList=new List<uno_card>();
        // Order is yellow, blue, red, green, then wilds (All), each ascending by value.
        SortingList1.AddRange(cards.Where(x=>x.color==Uno_Modes.CardColor.Yellow).ToList().OrderBy(x=>x.value));	
        SortingList2.AddRange(cards.Where(x=>x.color==Uno_Modes.CardColor.Blue).ToList().OrderBy(x=>x.value));
        SortingList3.AddRange(cards.Where(x=>x.color==Uno_Modes.CardColor.Red).ToList().OrderBy(x=>x.value));
        SortingList4.AddRange(cards.Where(x=>x.color==Uno_Modes.CardColor.Green).ToList().OrderBy(x=>x.value));

        SortingList.AddRange(SortingList1);
        SortingList.AddRange(SortingList2);
        SortingList.AddRange(SortingList3);
        SortingList.AddRange(SortingList4);
        SortingList.AddRange(cards.Where(x => x.color == Uno_Modes.CardColor.All).ToList().OrderBy(x => x.value)); 
			
        // A copy of HandPoints is used as a queue of free slots. This needs at least as many hand
        // points as cards, or FreePoints[0] throws.
        List<RectTransform> FreePoints = new List<RectTransform>(HandPoints);
        for (int i = 0; i < SortingList.Count; i++)
        {
            
            SortingList[i].MoveCardToTarget(FreePoints[0],Ease.Flash,0.3f);
            FreePoints.Remove(FreePoints[0]);
        }
        SortingList1.Clear();
        SortingList2.Clear();
        SortingList3.Clear();
        SortingList4.Clear();
        SortingList. Clear();
    }
    /// <summary>
    /// Resets the playable count before either branch, so an inactive call leaves it at 0.
    /// </summary>
    public void SetCardsActivity(bool active = true)
    {
        cardAccessCount = 0;
        if (!active)
        {
            foreach (var item in cards)
            {
                // Other seats only get the flag cleared, while the owner's cards go through
                // CardActive.
                if (!IsOwner)
                {
                    item.active = false;
                }
                else
                {
                    item.CardActive(false);
                }
            }
            return;
        }
        if (active)
        {
            foreach (var c in cards)
            {
                c.CardActive(false);
                if (IsOwner && c.BackGround.enabled)
                {
                    c.BackGround.enabled = false;
                }
            }

            accessCards.Clear();
            // With no pending draw (take value 0), a card is playable on matching value, on
            // matching colour, or if it is either wild. With a pending draw on another top card,
            // nothing is playable.
            if (uno_manager.head.table.tableTakeCardValue == 0)
            {
                accessCards.AddRange(cards.Where(card => card.value == uno_manager.head.table.tableValue
                    || card.color == uno_manager.head.table.tableColor
                    || card.ability == Uno_Modes.CardAbility.ChangeColor
                    || card.ability == Uno_Modes.CardAbility.Take4CardAndChangeColor).ToList());
            }
            else if (uno_manager.head.table.tableCards.Last().ability == Uno_Modes.CardAbility.Take2Card)
            {
                // A pending +2 can be stacked with a +2 or a +4.
                accessCards.AddRange(cards.Where(card => card.ability == Uno_Modes.CardAbility.Take2Card ||
                                                         card.ability == Uno_Modes.CardAbility.Take4CardAndChangeColor).ToList());
            }
            else if (uno_manager.head.table.tableCards.Last().ability == Uno_Modes.CardAbility.Take4CardAndChangeColor)
            {
                // A pending +4 can only be stacked with another +4.
                accessCards.AddRange(cards.Where(card => card.ability == Uno_Modes.CardAbility.Take4CardAndChangeColor));
            }
			// Only the owner is prompted to draw when nothing is playable.
			if (accessCards.Count == 0 && IsOwner) {
				uno_manager.head.table.TakeCardAmimationActivity(true);
			}
            foreach (var c in accessCards)
            {
                c.CardActive(true);
            }
            cardAccessCount = accessCards.Count;
            return;
        }

    }

    public IEnumerator PickRandomCard()
    {
        // The turn and game-running check happens before the 0.7 s delay, not after it.
        if (uno_manager.head.turn == index && uno_manager.head.server.FinishGame == -1)
        {
            yield return new WaitForSeconds(0.7f);
            // The seat's logic bot (LogicPlyerBot) chooses: the card to play and a wild's colour, or a draw.
            LogicPlyerBot bot = uno_manager.head.server.players[index].bot;
            if (bot.MoveByState() == (int)EnumStatusRequest.ActionRequest)
            {
                // The bot's CardIndex indexes the global card list, not this hand.
                uno_card card = uno_manager.head.cards[bot.CardIndex.Value];
                card.MoveCard(true);
                if (card.ability == Uno_Modes.CardAbility.Take4CardAndChangeColor||
                    card.ability == Uno_Modes.CardAbility.ChangeColor)
                {
                    yield return new WaitForSeconds(0.7f);
                    uno_manager.head.server.table.ChangeColorPanel=true;
                    Uno_Modes.CardColor color = (Uno_Modes.CardColor)bot.Color.Value;
                    // The bot's colour goes through the server table, and its result becomes the
                    // client table colour and the icon shown.
                    uno_manager.head.table.tableColor = (Uno_Modes.CardColor)uno_manager.head.server.table.ChangeTableColor((LogicUnoModes.CardColor)color);
                    card.ShowColorIcon((int)uno_manager.head.table.tableColor);
                    uno_manager.head.SetTurn(-1);
                }
            }
            else
            {
                // Any bot result other than an action request means drawing a card.
                uno_manager.head.table.PlayerTakeCard(index);
            }
        }
    }
    /// <summary>
    /// Scales up over 0.5 s with the given ease, holds until 1 s has passed since the start, then
    /// shrinks over 0.5 s.
    /// </summary>
    public IEnumerator SetEffect(Sprite image,Ease defultEase=Ease.OutExpo)
    {
        Effect.sprite = image;
        Effect.SetNativeSize();
        EffectRect.DOScale(new Vector3(1,1,1), .5f).SetEase(defultEase);
        yield return new WaitForSeconds(1f);
        EffectRect.DOScale(Vector3.zero,0.5f);
    }
    public void SetSpaceBetweenAccessCards()
    {
        if(IsOwner)
        {

            for (int i = 0; i < accessCards.Count; i++) {
                RectTransform Point = uno_manager.head.GetPoint();
                // Passing false keeps the pooled point's local layout instead of its world
                // position.
                Point.transform.SetParent(CardsParents, false);
                EmptyPoints.Add(Point);
                int ParentCard_IndextSibling = accessCards[i].rectTransform.parent.GetSiblingIndex();
                // Placing the point right after the card's slot in sibling order opens a gap
                // beside each playable card.
                Point.SetSiblingIndex(ParentCard_IndextSibling + 1);
            }

            SortingCardOnHand(false);
        }
    }
    public void DestroySpaceBetweenAccessCards()
    {
        if (IsOwner)
        {
            for (int i = 0; i < EmptyPoints.Count; i++)
            {
                // These points are destroyed, not returned to the pool.
                Destroy(EmptyPoints[i].gameObject);
            }
            EmptyPoints.Clear();
            SelvoroLog.Log("Destroyed");
        }
         
        SortingCardOnHand(false);
    }

    public List<int> GetCardsIndex()
    {
        List<int> list=new List<int>();
        for (int i = 0; i <cards.Count ; i++)
        {
            list.Add(cards[i].index);
        }
        return list;
    }
    /// <summary>
    /// Except works as a set difference. For example, old [3,5,9] and new [5,9,12] removes 3 and
    /// adds 12; duplicates collapse.
    /// </summary>
    public void ResetPlayerCards(List<int> newlist)
    {
        List<int> oldlist = GetCardsIndex();
        List<int> RemoveCards = oldlist.Except(newlist).ToList();
        List<int> AddedCards = newlist.Except(oldlist).ToList();
        RemoveCardsInHand(RemoveCards);
        AddedCardsInHand(AddedCards);
        SortingCardOnHand();
    }
    public void RemoveCardsInHand(List<int> RemovedItems)
    {
        SelvoroLog.Log("RamoveCards");
        for (int i = 0; i < RemovedItems.Count; i++)
        {
            uno_card card = uno_manager.head.cards[RemovedItems[i]];

            cards.Remove(card);

            RectTransform point = null;
            // The card is still inside its own point at this moment, so the point returned is some
            // other childless one, if any exists.
            point = HandPoints.Find(x=>x.childCount==0);
            
            if (point!=null)
            {
                HandPoints.Remove(point);
                uno_manager.head.StoringPoint(point);
                point.localPosition = Vector3.zero;
            }
				
            card.rectTransform.SetParent(uno_manager.head.factory.ParentCards);
            card.rectTransform.localPosition = Vector3.zero;
            card.rectTransform.eulerAngles = Vector3.zero;
            // The back is shown again and the owner cleared, so AddCards can claim the card later.
            card.BackGround.enabled = true;
            card.myPlayer = null;
        }
    }
	
    void AddedCardsInHand(List<int> AddedItems)
    {
        List<uno_card> needToAddList = new List<uno_card>();
        for (int i = 0; i < AddedItems.Count; i++)
        {
            uno_card card = uno_manager.head.cards[AddedItems[i]];
            needToAddList.Add(card);
        }
        // The cards are added to the list before AddRangeCards runs, so its count text includes
        // them.
        cards.AddRange(needToAddList);
        AddRangeCards(needToAddList);
        needToAddList.Clear();

    }
    Uno_Modes.CardColor BotPickColor()
    {
        // Uses the colour of the first non-wild card in hand.
        uno_card card = cards.Find(x => x.color != Uno_Modes.CardColor.All);
        if (card != null)
        {
            return card.color;
        }
        else
        {
            // When only wilds are held, the colour is a random value from 0 to 3, since the
            // integer maximum of Random.Range is exclusive.
            return (Uno_Modes.CardColor)Random.Range(0, 4);
        }
    }
}
