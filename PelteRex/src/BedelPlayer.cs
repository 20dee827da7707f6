/*
 * Unity view of one seat. It shows score texts, a suit icon, a crown, trick markers (dast) and a
 * glow that drains as a turn timer. When the player has passed cards (Isgived), move marks
 * playable cards through checkMove, shades the rest through blockUselesCards and starts the bot
 * coroutine. ResetCardsActivity ends the turn by clearing the glow and every card's flag.
 * SortingCards lays the hand out onto the HandPoints slots.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class BedelPlayer : MonoBehaviour
{
    [Header("Icon")]
    public Sprite[] HokmeIcon = new Sprite[4];

    [Header("Not to Hidden")]
    public Image Glow;

    public Image Crown;

    public Image HokmeImage;

    [Header("Text")]
    public Text score_txt;

    public Text scorehestory;

    public GameObject lockHand;

    [Header("Parent")]
    public List<GameObject> dast = new List<GameObject>();

    [Header("Cards")]
    public List<BedelCard> Cards = new List<BedelCard>();

    public List<BedelCard> GiveCard = new List<BedelCard>();

    [Header("Points")]
    public List<RectTransform> HandPoints = new List<RectTransform>();

    public RectTransform TablePlace;

    public BedelTable table;

    public BedelBot AIController;

    public bool isused;

    public int Score;

    public int index;

    public int FinalScore;

    public int Dastvalue;

    public bool Isgetdel;

    public bool Isgived;

    /// <summary>
    /// Pass targets counting down from index with wraparound, the same rule as LogicBedelPlayer;
    /// index must be set before Start fills it.
    /// </summary>
    public List<int> GivePlayerCardTurn = new List<int>();

    private new void Start()
    {
        Glow.enabled = false;
        Crown.enabled = false;
        cleardasts();
        fillGivePlayerCardTurn();
    }

    public void SetScore(int value)
    {
        // Overwrites Score and sets Isgetdel, which KoutCheck counts; SetScoreOnFinishRound
        // instead adds to FinalScore and copies the total into Score.
        Isgetdel = true;
        Score = value;
        score_txt.text = Score.ToString();
        scorehestory.text = Score.ToString();
    }


    public void SetScoreOnFinishRound(int value)
    {
        FinalScore += value;

        score_txt.text = FinalScore.ToString();
        scorehestory.text = FinalScore.ToString();
        Score = FinalScore;

    }

    public void SetHokmeIcon(int number,bool activity)
    {
        HokmeImage.gameObject.SetActive(activity);
        // number indexes HokmeIcon, so it must be 0-3.
        HokmeImage.sprite = HokmeIcon[number];
        HokmeImage.SetNativeSize();
    }


    private new void FixedUpdate()
    {
        TimeToMove();
    }

    public void TimeToMove()
    {
        // Drains 0.003 per fixed step, so a full glow empties in about 333 steps.
        if (Glow.enabled)
        {
            Glow.fillAmount -= 0.003f;
        }

        // fillAmount is clamped to 0-1 by Image, so it does reach exactly 0 and refills to 1.
        if (Glow.fillAmount == 0f)
        {
            ResetTime();
        }
    }

    public void ResetTime()
    {
        Glow.fillAmount = 1f;
    }

    public void move()
    {
        // Nothing happens until this seat has passed its cards.
        if (Isgived)
        {
            ResetTime();
            Glow.enabled = true;
            isused = false;
            checkMove();
            blockUselesCards();
            StartCoroutine(AIController.Playe());
        }
    }

    /// <summary>
    /// Follow-suit rule: if any card matches the table suit, only those are enabled; otherwise
    /// every card is. It only sets flags to true, so ResetCardsActivity is what clears them between
    /// turns.
    /// </summary>
    public void checkMove()
    {
        BedelCard.CardMode tableMode = table.TableMode;
        List<BedelCard> list = new List<BedelCard>();
        foreach (BedelCard Card in Cards)
        {
            if (Card.mode == tableMode)
            {
                list.Add(Card);
            }
        }

        if (list.Count > 0)
        {
            {
                foreach (BedelCard item in list)
                {
                    item.isactive = true;
                }

                return;
            }
        }
        foreach (BedelCard Card2 in Cards)
        {
            Card2.isactive = true;
        }
    }

    public void ResetCardsActivity()
    {
        Glow.enabled = false;
        isused = true;
        foreach (BedelCard Card in Cards)
        {
            Card.isactive = false;
        }

    }

    /// <summary>
    /// Groups cards in the order Pik, Del, Ghishniz, Khesht, each by descending Score, and gives
    /// each card the next free HandPoint. HandPoints must have at least as many slots as there are
    /// cards.
    /// </summary>
    public void SortingCards()
    {
        List<RectTransform> handPoints = new List<RectTransform>();
        List<BedelCard> c1 = new List<BedelCard>();
        List<BedelCard> c2 = new List<BedelCard>();
        List<BedelCard> c3 = new List<BedelCard>();
        List<BedelCard> c4 = new List<BedelCard>();
        List<List<BedelCard>> list = new List<List<BedelCard>>();
        handPoints.AddRange(HandPoints);
        foreach (BedelCard Card in Cards)
        {
            if (Card.mode == BedelCard.CardMode.Pik)
            {
                c1.Add(Card);
            }
            else if (Card.mode == BedelCard.CardMode.Del)
            {
                c2.Add(Card);
            }
            else if (Card.mode == BedelCard.CardMode.Ghishniz)
            {
                c3.Add(Card);
            }
            else if (Card.mode == BedelCard.CardMode.Khesht)
            {
                c4.Add(Card);
            }
        }

        list.Add(c1);
        list.Add(c2);
        list.Add(c3);
        list.Add(c4);
        for (int i = 0; i < list.Count; i++)
        {
            for (int j = 0; j < list[i].Count; j++)
            {
                list[i] = list[i].OrderByDescending((BedelCard vg) => vg.Score).ToList();
                list[i][j].transform.SetParent(handPoints[0].transform);
                list[i][j].trans.anchoredPosition = Vector2.zero;
                handPoints.Remove(handPoints[0]);
            }
        }
    }


    public void Setdast(int dastvalue)
    {
        // Shows the first dastvalue markers; a value above dast.Count would index past the list.
        for (int i = 0; i < dastvalue; i++)
        {
            dast[i].SetActive(true);
        }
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
        foreach (RectTransform handPoint in HandPoints)
        {
            // A slot is cleared only when it holds exactly one child.
            if (handPoint.childCount == 1)
            {
                Object.Destroy(handPoint.GetChild(0).gameObject);
            }
        }
    }

    public void blockUselesCards()
    {
        foreach (BedelCard Card in Cards)
        {
            if (Card.isactive)
            {
                Card.blockedcard.gameObject.SetActive(value: false);
            }
            else
            {
                Card.blockedcard.gameObject.SetActive(value: true);
            }
        }
    }

    public void UnBlocked()
    {
        foreach (BedelCard Card in Cards)
        {
            Card.blockedcard.gameObject.SetActive(value: false);
        }
    }

    public void fillGivePlayerCardTurn()
    {
        int num = index;
        // The Count guard means a repeat call adds nothing. Index 0 gives [3, 2, 1, 0]; index 2
        // gives [1, 0, 3, 2].
        while (GivePlayerCardTurn.Count < 4)
        {
            num--;
            if (num < 0)
            {
                num = 3;
            }

            GivePlayerCardTurn.Add(num);
        }
    }
}
