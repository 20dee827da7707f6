/*
 * Drives one seat at the card table: its turn glow, its online countdown slider, its dast markers
 * and the cards it holds. When a turn begins, move resets the timer and glow and marks which cards
 * may be played, either from the offline server state or online by following the table's led mode.
 * It then overlays a block on the local player's other cards and either starts the bot coroutine
 * offline or asks the sorting system to rebuild slots online. ResetCardsActivity closes the turn
 * again. The hand layout depends on the HandPoints slots, which sortingcardssystem keeps and
 * SortingCardOnHandsPoints or OtherClientsAddCard fill.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;
using System;
using System.Linq;

public class HokmePlayer : MonoBehaviour
{
    public Image         Glow;
    public Image         Crown;
    public Image         HokmeImage;
    public Animator      GlowAnimator;
    public Slider        Timer;
    public GameObject    lockHand;
    /// <summary>
    /// Indexed directly by SetHokmeIcon's number, so that number must be below the array length
    /// (six by default).
    /// </summary>
    public Sprite[] HokmeIcon = new Sprite[6];
    public RectTransform TablePlace;
    /// <summary>
    /// Marker transforms revealed in list order by Setdast: the first dastvalue of them are shown
    /// and the rest are scaled to zero.
    /// </summary>
    public List<RectTransform> dast = new List<RectTransform>();
    public List<PassoreCard> Cards = new List<PassoreCard>();
    public RectTransform Dast_target;
    public HokmeTable    table;
    public Hokme_Bot     AIController;
    public StickerMessage MyMessage;
    public GameObject     HokmeIconObject;

    /// <summary>
    /// Set true by ResetCardsActivity when the turn closes, and false again when move opens a new
    /// turn.
    /// </summary>
    public bool isused;
    public bool IsOwner;
    public bool PlayerDragCard;
    public int  Score;
    /// <summary>
    /// Seat index; offline, index 0 is treated as the local player, whose unplayable cards get a
    /// block overlay.
    /// </summary>
    public int  index;
    public int  Dasts;
    /// <summary>
    /// Compared online with HokmeManager._head.Client_ID to decide whether this seat belongs to the
    /// local client.
    /// </summary>
    public long id;
    /// <summary>
    /// Online turn deadline: the network start time plus TimeToPlay milliseconds, set in ResetTime.
    /// </summary>
    public DateTime  StartMove;
    public TimeSpan  Time;
    public float  MovementTime = 5222;

    [Header ("ForNewCardSorting")] public RectTransform                               HandParent;
    public GameObject        HandPoint;
    /// <summary>
    /// Slot transforms that each hold one card. The list is kept in sibling order, so a card's
    /// index in the list matches its position from left to right.
    /// </summary>
    public List<RectTransform> HandPoints = new List<RectTransform> ();
    public RectTransform CardsParents;
    public float Space_CardPoints  = 70;
    /// <summary>
    /// Slots found empty and queued by the sorting system to be returned to the pool.
    /// </summary>
    public List<RectTransform> EmptyPoints = new List<RectTransform> ();
    public HokmeSortingCardsSystem sortingcardssystem;



    /// <summary>
    /// Starts hidden: the glow is fully transparent with its animator off, the crown and timer are
    /// off, every dast marker is collapsed and no hand slots are recorded.
    /// </summary>
    private void Start ()
    {
        GlowAnimator.enabled  = false;
        Glow.color             = new Color (Glow.color.r , Glow.color.g , Glow.color.b , 0);
        Crown.enabled          = false;
        Timer.gameObject.SetActive (false);
        cleardasts ();
        HandPoints.Clear();
    }

    /// <summary>
    /// Runs the countdown on the physics tick; TimeToMove does nothing offline.
    /// </summary>
    private void FixedUpdate ()
    {
        TimeToMove ();
    }

    public void SetHokmeIcon (int number , bool activity)
    {
        if (HokmeIcon != null && number >= 0)
        {
            HokmeManager._head.PlaySound (HokmeManager._head.Hokm_Show_Hokm , 0.1f);
            HokmeIconObject.SetActive (true);
            HokmeImage.gameObject.SetActive (activity);
            HokmeImage.sprite = HokmeIcon[number];
            HokmeImage.SetNativeSize ();
            HokmeImage.gameObject.GetComponent<Animator> ().Play ("Hokme_Icon_Intro");
        }
    }
    /// <summary>
    /// Online only, the slider shows the milliseconds left until StartMove. It updates only while
    /// its value is above zero, so once the slider bottoms out the countdown stops until ResetTime
    /// sets it back to 1. Example: with TimeToPlay 10000 and 3 seconds elapsed, the slider shows
    /// 7000.
    /// </summary>
    public void TimeToMove ()
    {
        if (HokmeManager._head.Game_Mode != HokmeManager.GameMode.Offline)
        {
            if (HokmeManager._head.Game_Mode == HokmeManager.GameMode.Online)
            {
                if (Timer.value > 0)
                {
                    Time = StartMove - Utility.GetUtcNow ();
                    Timer.value = (float) Time.TotalMilliseconds;
                }
            }
        }
    }
    /// <summary>
    /// Online, the value is primed to 1 so that TimeToMove starts updating, the maximum becomes the
    /// network's TimeToPlay, and the deadline is the network StartTime plus that many milliseconds.
    /// Offline, the slider is hidden and zeroed, which also keeps TimeToMove idle.
    /// </summary>
    public void ResetTime ()
    {
        if (HokmeManager._head.Game_Mode == HokmeManager.GameMode.Online)
        {
            Timer.gameObject.SetActive (true);
            Timer.value    = 1;
            Timer.maxValue = (float) HokmeManager._head.network.TimeToPlay;
            MovementTime   = Timer.maxValue;
            StartMove      = HokmeManager._head.network.StartTime;
            StartMove      = StartMove.AddMilliseconds (MovementTime);
        }
        else if (HokmeManager._head.Game_Mode == HokmeManager.GameMode.Offline)
        {
            Timer.gameObject.SetActive (false);
            Timer.value = 0;
        }
    }
    /// <summary>
    /// Opens this seat's turn once a Hokme mode is set or SarasNaras is on. The order matters:
    /// checkMove computes the activity flags before blockUselesCards reads them, and
    /// SetSpaceBetweenAccessCards then uses them to open gaps after playable cards. Offline, the
    /// bot coroutine plays next; online, the sorting system's SortCards runs last.
    /// </summary>
    public void move ()
    {
        if (HokmeManager._head.Game_Mode == HokmeManager.GameMode.Offline)
        {
            if (HokmeManager._head.server.Hokme != HokmeLogic.CardMode.none || HokmeManager._head.network.SarasNaras)
            {
                ResetTime ();
                GlowActivity (true);
                isused             = false;
                PlayerDragCard     = false;
                checkMove ();
                blockUselesCards ();
                SetSpaceBetweenAccessCards();
                StartCoroutine (AIController.Playe ());

            }
        }
        else if (HokmeManager._head.Game_Mode == HokmeManager.GameMode.Online)
        {
            if (HokmeManager._head.network.Hokm != -1 || (HokmeManager._head.network.SarasNaras && HokmeManager._head.network.Hokm == -1))
            {
                MovementTime = HokmeManager._head.network.TimeToPlay;
                ResetTime ();
                GlowActivity (true);
                isused             = false;
                PlayerDragCard     = false;
                checkMove ();
                blockUselesCards ();
                SetSpaceBetweenAccessCards();
                sortingcardssystem.SortCards();
            }
        }
    }
    /// <summary>
    /// Decides which held cards may be played. Offline, it copies IsActive from the server card at
    /// each card's listindex. Online, a card is playable only if its mode matches the table's led
    /// mode. If nothing matches, no mode is led, or the table holds no cards, every card becomes
    /// playable. Example: the table mode is Del and the hand has no Del, so all cards unlock.
    /// </summary>
    public void checkMove ()
    {
        if (HokmeManager._head.Game_Mode == HokmeManager.GameMode.Offline)
        {
            var server_cards = HokmeManager._head.server.Cards;
            foreach (var item in Cards)
            {
                item.isactive = server_cards[item.listindex].IsActive;
            }
        }
        else if (HokmeManager._head.Game_Mode == HokmeManager.GameMode.Online)
        {
            // Names of the cards ruled out, kept for the log; cleared when the fallback unlocks
            // everything.
            List<string> ___list = new List<string>();
            var table_mode       = table.TableMode;
            var hasActiveCards   = false;

            if (table_mode != PassoreCard.CardMode.none)
            {
                foreach (var item in Cards)
                {
                    if (item.mode == table_mode)
                    {
                        item.isactive = true;
                    }
                    else
                    {
                        item.isactive = false;
                        ___list.Add (item.name);
                    }
                }
            }


            foreach (var item in Cards)
            {
                if (item.isactive)
                {
                    hasActiveCards = true;
                    break;
                }
            }

            // Fallback: any card may be played when following is impossible or there is nothing to
            // follow.
            if (!hasActiveCards || table_mode == PassoreCard.CardMode.none || HokmeManager._head.table.Cards.Count == 0)
            {
                foreach (var item in Cards)
                {
                    item.isactive = true;
                }
                ___list.Clear ();
            }


            if (___list.Count > 0)
            {
                // Builds text such as "{ a , b ,  }", with a separator after every name including
                // the last.
                string text = "{ ";
                for (int i = 0; i < ___list.Count; i++)
                {
                    text += ___list[i] + " , ";
                }
                text += " }";
                SelvoroLog.Log (text);
            }
        }
    }
    /// <summary>
    /// Closes the turn: hides the timer and glow, lowers any raised card, marks the seat as used
    /// and deactivates every card. Cards not yet under TablePlace show the block overlay, but only
    /// on the local seat (offline index 0, online Client_Index). The sorting system then releases
    /// the empty hand slots.
    /// </summary>
    public void ResetCardsActivity ()
    {
        Timer.gameObject.SetActive (false);
        if (Glow != null)
        {
            GlowActivity (false);
        }
        HokmeManager._head.table.SelectedCardUp (false);
        isused = true;
        foreach (var item in Cards)
        {
            item.isactive = false;
            if (item.trans.parent != TablePlace)
            {
                if ((HokmeManager._head.Game_Mode == HokmeManager.GameMode.Offline && index == 0) || (HokmeManager._head.Game_Mode == HokmeManager.GameMode.Online && index == HokmeManager._head.Client_Index))
                {
                    item.blockedcard.gameObject.SetActive (true);
                }
            }
        }
        sortingcardssystem.RemoveEmptyCards();

    }
    /// <summary>
    /// Stores the count, shows the first dastvalue markers and hides the rest. For example, 2 with
    /// 7 markers shows markers 0 and 1; a value above the marker count shows them all.
    /// </summary>
    public void Setdast (int dastvalue)
    {
        Dasts = dastvalue;
        for (int i = 0; i < dast.Count; i++)
        {

            if (i < dastvalue)
            {
                DastActivity (dast[i] , true);
            }
            else
            {
                DastActivity (dast[i] , false);
            }
        }
    }
    public void cleardasts ()
    {
        Dasts = 0;
        for (int i = 0; i < dast.Count; i++)
        {
            DastActivity (dast[i] , false);
        }
    }
    /// <summary>
    /// Turns isactive into visible block overlays, but only for the seat the local user sees: seat
    /// 0 offline, and online the seat whose id is the client's, only when the client is a player.
    /// Online, every other seat has all its cards deactivated instead.
    /// </summary>
    public void blockUselesCards ()
    {
        if (HokmeManager._head.Game_Mode == HokmeManager.GameMode.Offline && index == 0)
        {
            foreach (var item in Cards)
            {
                if (item.isactive)
                {
                    item.blockedcard.gameObject.SetActive (false);
                }
                else
                {
                    item.blockedcard.gameObject.SetActive (true);
                }
            }
        }
        else if (HokmeManager._head.Game_Mode == HokmeManager.GameMode.Online)
        {
            if (id == HokmeManager._head.Client_ID && HokmeManager._head.IsClientPlayer)
            {
                foreach (var item in Cards)
                {
                    if (item.isactive)
                    {
                        item.blockedcard.gameObject.SetActive (false);

                    }
                    else
                    {
                        item.blockedcard.gameObject.SetActive (true);
                    }
                }
            }
            else
            {
                foreach (var item in Cards)
                {
                    item.isactive = false;
                }
            }
        }
    }
    public void UnBlocked ()
    {
        foreach (var item in Cards)
        {
            item.blockedcard.gameObject.SetActive (false);
        }
    }
    /// <summary>
    /// Rebuilds Cards from global card indices only when the count differs; an equal count leaves
    /// the list as it is. Each card is assigned to this seat and shows its face only if this seat
    /// is the owner.
    /// </summary>
    public void CheckCardsOnHand (List<int> cards_listindex)
    {
        if (Cards.Count != cards_listindex.Count)
        {
            Cards.Clear ();
            for (int i = 0; i < cards_listindex.Count; i++)
            {
                var temp_card = HokmeManager._head.PassoreCards[cards_listindex[i]];
                Cards.Add (temp_card);
                temp_card.Myplayer = this;
                if (temp_card.Myplayer.IsOwner)
                {
                    temp_card.FrontCardActivity (true);
                }
                else
                {
                    temp_card.FrontCardActivity (false);
                }
            }
        }
    }
    /// <summary>
    /// Hiding is instant. Showing tweens the marker up from zero with an overshoot, and is skipped
    /// when the marker is already visible, so repeated calls don't restart the pop.
    /// </summary>
    public void DastActivity (RectTransform Dast , bool enabled)
    {
        if (!enabled)
        {
            Dast.localScale = Vector3.zero;
        }
        else if (enabled && Dast.localScale.x == 0)
        {
            Dast.DOScale (Vector3.one , 0.5f).SetEase (Ease.OutBack);
        }
    }

    /// <summary>
    /// Places cards into slots by position: card i goes to HandPoints[i], so after AddCards there
    /// must be at least as many slots as cards. Each card snaps to its slot's origin with no
    /// rotation, and its block overlay is removed.
    /// </summary>
    public void OtherClientsAddCard()
    {
        sortingcardssystem.AddCards(Cards);
        for(int i = 0; i < Cards.Count; i++)
        {
            Cards[i].Myplayer = this;
            Cards[i].trans.SetParent(HandPoints[i]);
            Cards[i].trans.anchoredPosition = Vector3.zero;
            Cards[i].trans.localRotation = Quaternion.identity;
            Cards[i].blockedcard.gameObject.SetActive(false);
        }

    }


    /// <summary>
    /// Only the owner's hand gets gaps after its playable cards.
    /// </summary>
    public void SetSpaceBetweenAccessCards()
    {
        if (IsOwner)
        {
            sortingcardssystem.AddEmptyCards();
        }
    }


    /// <summary>
    /// Owner only. Splits the hand into the four modes, each ordered by Cardvalue, and reorders the
    /// groups so the HokmeMode group comes last. It then tweens the cards into consecutive slots,
    /// using up tempHandPoints from the front. Cards of any other mode are not placed, and there
    /// must be a slot for every card that is placed.
    /// </summary>
    public void SortingCardOnHandsPoints(bool PlayCardsSounds = true)
    {

        if (IsOwner) // for App User Only
        {
            List<RectTransform> tempHandPoints = new List<RectTransform>();
            List<PassoreCard> possitive_cards  = new List<PassoreCard>();
            List<PassoreCard> negative_cards   = new List<PassoreCard>();
            List<PassoreCard> top_cards        = new List<PassoreCard>();
            List<PassoreCard> button_cards     = new List<PassoreCard>();
            List<PassoreCard> Ordered_List     = new List<PassoreCard>();
            List<List<PassoreCard>> Hokme_sorted_list = new List<List<PassoreCard>>();

            possitive_cards.AddRange (Cards.Where (x => x.mode == PassoreCard.CardMode.Pik).ToList ().OrderBy (x => x.Cardvalue));
            negative_cards.AddRange (Cards.Where (x => x.mode == PassoreCard.CardMode.Del).ToList ().OrderBy (x => x.Cardvalue));
            top_cards.AddRange (Cards.Where (x => x.mode == PassoreCard.CardMode.Ghishniz).ToList ().OrderBy (x => x.Cardvalue));
            button_cards.AddRange (Cards.Where (x => x.mode == PassoreCard.CardMode.Khesht).ToList ().OrderBy (x => x.Cardvalue));

            Ordered_List.AddRange (possitive_cards);
            Ordered_List.AddRange (negative_cards);
            Ordered_List.AddRange (top_cards);
            Ordered_List.AddRange (button_cards);
            tempHandPoints.AddRange (HandPoints);
            Hokme_sorted_list.AddRange (SortCardsByHokme (possitive_cards , negative_cards , top_cards , button_cards));
            for (int i = 0; i < Hokme_sorted_list.Count; i++)
            {
                for (int j = 0; j < Hokme_sorted_list[i].Count; j++)
                {
                    // Reordering by Score inside the inner loop gives the same order on every
                    // pass. Because OrderBy is stable, cards with equal Score keep their Cardvalue
                    // order.
                    Hokme_sorted_list[i] = Hokme_sorted_list[i].OrderBy (vg => vg.Score).ToList ();
                    Hokme_sorted_list[i][j].MoveCardToTarget (tempHandPoints[0] , Ease.Flash , 0.3f, PlayCardsSounds);
                    tempHandPoints.Remove (tempHandPoints[0]);
                }
            }
            possitive_cards.Clear ();
            negative_cards.Clear ();
            top_cards.Clear ();
            button_cards.Clear ();
            tempHandPoints.Clear ();
            Hokme_sorted_list.Clear ();
        }
    }
    /// <summary>
    /// Returns the four lists passed in, as the same list objects, in an order that rotates with
    /// HokmeManager._head.HokmeMode and always ends with that mode. For example, Del gives Pik,
    /// Khesht, Ghishniz, Del. Any other mode falls back to the Pik order. With PlayerCardsOrder
    /// set, Cards is replaced by the four lists joined in that order.
    /// </summary>
    public List<List<PassoreCard>> SortCardsByHokme (List<PassoreCard> Pik , List<PassoreCard> del , List<PassoreCard> gishniz , List<PassoreCard> khesht , bool PlayerCardsOrder = false)
    {
        List<List<PassoreCard>> List = new List<List<PassoreCard>> ();

        switch (HokmeManager._head.HokmeMode)
        {
            case PassoreCard.CardMode.Pik:
            List = new List<List<PassoreCard>> () { khesht , gishniz , del , Pik };
            break;
            case PassoreCard.CardMode.Del:
            List = new List<List<PassoreCard>> () { Pik , khesht , gishniz , del };
            break;
            case PassoreCard.CardMode.Ghishniz:
            List = new List<List<PassoreCard>> () { del , Pik , khesht , gishniz };
            break;
            case PassoreCard.CardMode.Khesht:
            List = new List<List<PassoreCard>> () { gishniz , del , Pik , khesht };
            break;
            default:
            List = new List<List<PassoreCard>> () { khesht , gishniz , del , Pik };
            break;
        }

        if (PlayerCardsOrder)
        {
            Cards.Clear ();
            Cards.AddRange (List[0]);
            Cards.AddRange (List[1]);
            Cards.AddRange (List[2]);
            Cards.AddRange (List[3]);
        }

        return List;
    }
    /// <summary>
    /// The animator is switched off during the 0.83 s alpha fade so it cannot override the colour.
    /// It is switched back on when the fade completes, but only when the glow is being turned on.
    /// </summary>
    private void GlowActivity (bool enabled)
    {
        GlowAnimator.enabled = false;
        Glow.DOColor (new Color (Glow.color.r , Glow.color.g , Glow.color.b , enabled ? 1 : 0) , 0.83f).OnComplete (() =>
        {
            GlowAnimator.enabled = enabled;
        });
    }
}
