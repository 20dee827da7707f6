/*
 * Holds one seat's hand and turn state. move starts a turn: it refills the Glow timer, marks which
 * cards may be played, covers the rest with their blocker overlay and starts the bot's Play
 * coroutine. FixedUpdate drains the glow and starts Play again when it empties. The other methods
 * lay out the hand, show trick counters and clear cards between rounds.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Image = UnityEngine.UI.Image;
using System.Linq;
public class SpadesPlayers : MonoBehaviour
{
    public SpadesManager.king myteam;
    public Sprite[] HokmeIcon = new Sprite[4];
    public Text Bid;
    public Image Glow;
    public Image Crown;
    public Image HokmeImage;
    public bool isused;
    public bool isexcess;
    public int TargetDast;
    public List<GameObject> dast = new List<GameObject>();
    public GameObject sumdasts;
    public List<SpadesCard> Cards = new List<SpadesCard>();
    public List<RectTransform> HandPoints = new List<RectTransform>();
    public RectTransform TablePlace;
    public SpadesTable table;
    public SpadesBot AIController;
    public int index;
    public int Dastvalue;
    public int teamNumber;
    public int IllegalValue;
    public SpadesCommitment Commitment;
    void Start()
    {

        Glow.enabled = false;
        Crown.enabled = false;
        cleardasts();
    }
    public void SetHokmeIcon(int number, bool activity)
    {
        HokmeImage.gameObject.SetActive(activity);
        HokmeImage.sprite = HokmeIcon[number];
        HokmeImage.SetNativeSize();
    }
    private void FixedUpdate()
    {
        TimeToMove();
    }
    public void TimeToMove()
    {
        if (Glow.enabled)
        {
            // Image.fillAmount is clamped to 0..1, so repeated subtraction reaches exactly 0 and
            // the equality test below can fire; at Unity's default 0.02 s fixed step that takes
            // about 334 steps, roughly 6.7 seconds.
            Glow.fillAmount -= 0.003f;
        }
        if (Glow.fillAmount == 0)
        {
            ResetTime();
            // Power is true only while Play runs up to its first yield, because StartCoroutine
            // runs the coroutine synchronously until then.
            AIController.Power = true;
            StartCoroutine(AIController.Play());
            AIController.Power = false;
        }
    }
    public void ResetTime()
    {
        Glow.fillAmount = 1;
    }
    public void move()
    {
        ResetTime();
        Glow.enabled = true;
        isused = false;
        // checkMove has to run before blockUselesCards, which reads the isactive flags that
        // checkMove sets.
        checkMove();
        blockUselesCards();

        StartCoroutine(AIController.Play());
    }
    public void checkMove()
    {
        // Follow-suit rule: if a led suit (TableMode) is set and the hand holds that suit, only
        // those cards are switched on. This branch only ever sets flags to true, so it relies on
        // ResetCardsActivity having cleared them first.
        SpadesCard.CardMode chackmode = table.TableMode;
        List<SpadesCard> haschack = new List<SpadesCard>();
        foreach (SpadesCard card in Cards)
        {
            if (card.mode == chackmode && chackmode != SpadesCard.CardMode.none)
            {
                haschack.Add(card);
            }
        }
        if (haschack.Count > 0)
        {
            foreach (SpadesCard card in haschack)
            {
                if (card.mode == SpadesCard.CardMode.none)
                {
                    if (SpadesManager._head.BreakePik)
                        card.isactive = true;
                }
                else
                {
                    card.isactive = true;
                }
            }
        }
        else
        {
            foreach (SpadesCard card in Cards)
            {
                // When leading (TableMode none) while BreakePik is unset, cards of mode none stay
                // unplayable; in every other case the whole hand is playable.
                if (table.TableMode == SpadesCard.CardMode.none && !SpadesManager._head.BreakePik)
                {
                    if (card.mode == SpadesCard.CardMode.none)
                    {
                        card.isactive = false;
                    }
                    else
                    {
                        card.isactive = true;
                    }
                }
                else
                {
                    card.isactive = true;
                }
            }
        }
    }
    public void activecards()
    {
        foreach (SpadesCard card in Cards)
        {
            card.isactive = true;
        }
    }
    public void ResetCardsActivity()
    {
        Glow.enabled = false;
        // Turning the glow off and setting isused marks the seat as not on turn; move reverses
        // both.
        isused = true;
        foreach (SpadesCard card in Cards)
        {
            card.isactive = false;
        }
    }
    public void SortingCards()
    {
        List<RectTransform> Emptypos = new List<RectTransform>();
        List<SpadesCard> pik = new List<SpadesCard>();
        List<SpadesCard> del = new List<SpadesCard>();
        List<SpadesCard> khesht = new List<SpadesCard>();
        List<SpadesCard> ghishniz = new List<SpadesCard>();
        List<SpadesCard> joker = new List<SpadesCard>();
        // Groups are laid out in the order none, Del, Ghishniz, Khesht, joker, each sorted by
        // descending Score, filling HandPoints from the first slot onward.
        List<List<SpadesCard>> smallGrouopCards = new List<List<SpadesCard>>();

        Emptypos.AddRange(HandPoints);

        foreach (SpadesCard card in Cards)
        {
            if (card.mode == SpadesCard.CardMode.none)
            {
                pik.Add(card);
            }
            else if (card.mode == SpadesCard.CardMode.Del)
            {
                del.Add(card);
            }
            else if (card.mode == SpadesCard.CardMode.Ghishniz)
            {
                ghishniz.Add(card);
            }
            else if (card.mode == SpadesCard.CardMode.Khesht)
            {
                khesht.Add(card);
            }
            else if (card.mode == SpadesCard.CardMode.joker)
            {
                joker.Add(card);
            }
        }

        smallGrouopCards.Add(pik);
        smallGrouopCards.Add(del);
        smallGrouopCards.Add(ghishniz);
        smallGrouopCards.Add(khesht);
        smallGrouopCards.Add(joker);

        for (int j = 0; j < smallGrouopCards.Count; j++)
        {
            for (int k = 0; k < smallGrouopCards[j].Count; k++)
            {
                smallGrouopCards[j] = smallGrouopCards[j].OrderByDescending(vg => vg.Score).ToList();
                smallGrouopCards[j][k].gameObject.transform.SetParent(Emptypos[0].transform);
                smallGrouopCards[j][k].trans.anchoredPosition = Vector2.zero;
                Emptypos.Remove(Emptypos[0]);
            }
        }
    }
    /// <summary>
    /// Shows the value in the first hidden counter slot and does nothing once every slot is active.
    /// </summary>
    public void Setdast(int dastvalue)
    {
        for (int i = 0; i < dast.Count; i++)
        {
            if (!dast[i].activeInHierarchy)
            {
                dast[i].SetActive(true);
                dast[i].GetComponentInChildren<Text>().text = dastvalue.ToString();
                return;
            }
        }
    }
    public void sumdast(int value)
    {
        sumdasts.GetComponentInChildren<Text>().text = value.ToString();
    }
    public void cleardasts()
    {
        for (int i = 0; i < dast.Count; i++)
        {
            dast[i].SetActive(false);
        }
    }
    public void clearHandeCard()
    {
        foreach (RectTransform trans in HandPoints)
        {
            // Destroys the single child of each occupied hand slot; slots with no children or with
            // several children are skipped.
            if (trans.transform.childCount == 1)
            {
                Destroy(trans.transform.GetChild(0).gameObject);
            }
        }
    }
    public void blockUselesCards()
    {
        // The blocker overlay is shown exactly on the cards whose isactive flag is false.
        foreach (SpadesCard card in Cards)
        {
            if (card.isactive)
            {
                card.blockedcard.gameObject.SetActive(false);
            }
            else
            {
                card.blockedcard.gameObject.SetActive(true);
            }
        }
    }
    public void UnBlocked()
    {
        foreach (SpadesCard card in Cards)
        {
            card.blockedcard.gameObject.SetActive(false);
        }
    }
}
