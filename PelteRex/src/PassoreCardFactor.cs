/*
 * Builds playing cards as BedelCard objects from a template. CreateCards makes four suits of 13,
 * and CreateJokers adds two jokers. Each card is instantiated, given a front sprite, a mode and
 * equal Score and Cardvalue, parented under this object at its local origin, has its front image
 * disabled, and is appended to the caller's list. Cardsprite must hold at least 52 sprites, laid
 * out in blocks of 13 per suit in the order Del, Ghishniz, Khesht, Pik.
 */
using System.Collections.Generic;
using UnityEngine;

public class PassoreCardFactor : MonoBehaviour
{
    public List<Sprite> Cardsprite = new List<Sprite>();

    public List<GameObject> Cardslist = new List<GameObject>();

    public Sprite BlackJoker;
    public Sprite RedJoker;

    public RectTransform Rtransform;

    /// <summary>
    /// Appends 52 cards to list in suit order, with sprite index equal to the card's position in
    /// the deck.
    /// </summary>
    public void CreateCards(List<GameObject> list, GameObject Card)
    {
        // Rank is i + 1, giving 1 to 13, while the name uses i + 2. For example, i = 0 gives Score
        // 1 and the name "Del 2".
        for (int i = 0; i < 13; i++)
        {
            BedelCard temp = Instantiate(Card).GetComponent<BedelCard>();
            temp.FrontCard.sprite = Cardsprite[i];
            temp.mode = BedelCard.CardMode.Del;
            temp.Score = temp.Cardvalue = i + 1;
            temp.name = "Del " + (i + 2);
            temp.gameObject.transform.SetParent(gameObject.transform);
            // Reset after parenting so every card starts stacked at the parent's origin.
            temp.trans.localPosition = Vector3.zero;
            temp.FrontCard.enabled = false;
            list.Add(temp.gameObject);
        }
        // For sprites 13 to 25, i - 12 gives ranks 1 to 13 and i - 11 gives name numbers 2 to 14.
        for (int i = 13; i < 26; i++)
        {
            BedelCard temp = Instantiate(Card).GetComponent<BedelCard>();
            temp.FrontCard.sprite = Cardsprite[i];
            temp.mode = BedelCard.CardMode.Ghishniz;
            temp.Score = temp.Cardvalue = i - 12;
            temp.name = "Gish " + (i - 11);
            temp.gameObject.transform.SetParent(gameObject.transform);
            temp.trans.localPosition = Vector3.zero;
            temp.FrontCard.enabled = false;
            list.Add(temp.gameObject);
        }
        // For sprites 26 to 38, i - 25 gives ranks 1 to 13.
        for (int i = 26; i < 39; i++)
        {
            BedelCard temp = Instantiate(Card).GetComponent<BedelCard>();
            temp.FrontCard.sprite = Cardsprite[i];
            temp.mode = BedelCard.CardMode.Khesht;
            temp.Score = temp.Cardvalue = i - 25;
            temp.name = "Khesht " + (i - 24);
            temp.gameObject.transform.SetParent(gameObject.transform);
            temp.trans.localPosition = Vector3.zero;
            temp.FrontCard.enabled = false;
            list.Add(temp.gameObject);
        }
        // For sprites 39 to 51, i - 38 gives ranks 1 to 13.
        for (int i = 39; i < 52; i++)
        {
            BedelCard temp = Instantiate(Card).GetComponent<BedelCard>();
            temp.FrontCard.sprite = Cardsprite[i];
            temp.mode = BedelCard.CardMode.Pik;
            temp.Score = temp.Cardvalue = i - 38;
            temp.name = "Pik " + (i - 37);
            temp.gameObject.transform.SetParent(gameObject.transform);
            temp.trans.localPosition = Vector3.zero;
            temp.FrontCard.enabled = false;
            list.Add(temp.gameObject);
        }
    }

    /// <summary>
    /// Adds two jokers with mode none. The black one scores 15 and the red one 25, both above any
    /// suit rank.
    /// </summary>
    public void CreateJokers(List<GameObject> list, GameObject Card)
    {
        BedelCard temp = Instantiate(Card).GetComponent<BedelCard>();
        temp.FrontCard.sprite = BlackJoker;
        temp.mode = BedelCard.CardMode.none;
        temp.Score = temp.Cardvalue = 15;
        temp.name = "Black Joker " + 15;
        temp.gameObject.transform.SetParent(gameObject.transform);
        temp.trans.localPosition = Vector3.zero;
        temp.FrontCard.enabled = false;
        list.Add(temp.gameObject);

        temp = Instantiate(Card).GetComponent<BedelCard>();
        temp.FrontCard.sprite = RedJoker;
        temp.mode = BedelCard.CardMode.none;
        temp.Score = temp.Cardvalue = 25;
        temp.name = "Red Joker " + 25;
        temp.gameObject.transform.SetParent(gameObject.transform);
        temp.trans.localPosition = Vector3.zero;
        temp.FrontCard.enabled = false;
        list.Add(temp.gameObject);
    }
}
