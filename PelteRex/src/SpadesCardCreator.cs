/*
 * Builds the 52-card deck at startup and registers it with the SpadesManager singleton.
 * CreateCards instantiates four runs of 13 cards from the Card prefab. Each run gets one CardMode
 * and takes its faces from consecutive Cardsprite entries, and every card is appended to
 * PassoreCards before the manager applies the initial trump. Start then copies the whole deck into
 * PlayersCard, the pool GiveCard deals from, and SetCardsScors assigns CardScore by rank.
 * SpadesManager._head must already be set when Start runs.
 */
using UnityEngine;
using System.Collections.Generic;
public class SpadesCardCreator : MonoBehaviour
{
    void Start()
    {
        
        // CreateCards must run first, because PassoreCards is empty until it does and the AddRange
        // below would copy nothing.
        CreateCards();
        SpadesManager._head.PlayersCard.AddRange(SpadesManager._head.PassoreCards);
        SetCardsScors();
    }
    void Update()
    {

    }
    public List<Sprite> Cardsprite = new List<Sprite>();
    public List<GameObject> Cardslist = new List<GameObject>();
    public GameObject Card;
    public RectTransform Rtransform;
    /// <summary>
    /// Cardsprite needs at least 52 sprites, since deck position i uses sprite i, so the list order
    /// decides which face each card shows.
    /// </summary>
    public void CreateCards()
    {
        int i;
        for (i = 0; i < 13; i++)
        {
            SpadesCard NewCarddel = Instantiate(Card).GetComponent<SpadesCard>();
            NewCarddel.FrontCard.sprite = Cardsprite[i];
            NewCarddel.mode = SpadesCard.CardMode.Del;
            // Cardvalue runs 1 to 13 in each suit and the name number is one higher, so i = 0
            // gives Cardvalue 1 named "Del 2".
            NewCarddel.Cardvalue = NewCarddel.Score = i + 1;
            NewCarddel.gameObject.name = "Del " + (i + 2);
            NewCarddel.gameObject.transform.SetParent(this.gameObject.transform);
            NewCarddel.trans.localPosition = Vector3.zero;
            NewCarddel.FrontCard.enabled = false;
            SpadesManager._head.PassoreCards.Add(NewCarddel);
        }
        for (int T1 = 13; T1 < 26; T1++)
        {
            SpadesCard NewCardGhishniz = Instantiate(Card).GetComponent<SpadesCard>();
            NewCardGhishniz.FrontCard.sprite = Cardsprite[T1];
            NewCardGhishniz.mode = SpadesCard.CardMode.Ghishniz;
            // T1 - 12 maps 13..25 to Cardvalue 1..13, and the name uses T1 - 11, so T1 = 13
            // becomes Cardvalue 1 named "Gish 2".
            NewCardGhishniz.Cardvalue = NewCardGhishniz.Score = T1 - 12;
            NewCardGhishniz.gameObject.name = "Gish " + (T1 - 11);
            NewCardGhishniz.gameObject.transform.SetParent(this.gameObject.transform);
            NewCardGhishniz.trans.localPosition = Vector3.zero;
            NewCardGhishniz.FrontCard.enabled = false;
            SpadesManager._head.PassoreCards.Add(NewCardGhishniz);
        }
        for (int T2 = 26; T2 < 39; T2++)
        {
            SpadesCard NewCardKhesht = Instantiate(Card).GetComponent<SpadesCard>();
            NewCardKhesht.FrontCard.sprite = Cardsprite[T2];
            NewCardKhesht.mode = SpadesCard.CardMode.Khesht;
            NewCardKhesht.Cardvalue = NewCardKhesht.Score = T2 - 25;
            NewCardKhesht.gameObject.name = "Khesht " + (T2 - 24);
            NewCardKhesht.gameObject.transform.SetParent(this.gameObject.transform);
            NewCardKhesht.trans.localPosition = Vector3.zero;
            NewCardKhesht.FrontCard.enabled = false;
            SpadesManager._head.PassoreCards.Add(NewCardKhesht);
        }
        for (int T3 = 39; T3 < 52; T3++)
        {
            SpadesCard NewCardPik = Instantiate(Card).GetComponent<SpadesCard>();
            NewCardPik.FrontCard.sprite = Cardsprite[T3];
            NewCardPik.mode = SpadesCard.CardMode.Pik;
            NewCardPik.Cardvalue = NewCardPik.Score = T3 - 38;
            NewCardPik.gameObject.name = "Pik " + (T3 - 37);
            NewCardPik.gameObject.transform.SetParent(this.gameObject.transform);
            NewCardPik.trans.localPosition = Vector3.zero;
            NewCardPik.FrontCard.enabled = false;
            SpadesManager._head.PassoreCards.Add(NewCardPik);
        }
        // NormalHokm overwrites Score for every card in PassoreCards, so the Score values set in
        // the loops above only last until this call.
        SpadesManager._head.NormalHokm(0);
    }
    /// <summary>
    /// Gives CardScore 5 to each card of Cardvalue 4 and 10 to each card of Cardvalue 9 or 13 in
    /// every suit; all other cards keep the CardScore they already had.
    /// </summary>
    public void SetCardsScors()
    {
        for (int i = 0; i < SpadesManager._head.PassoreCards.Count; i++)
        {
            if (SpadesManager._head.PassoreCards[i].Cardvalue == 4)
            {
                SpadesManager._head.PassoreCards[i].CardScore = 5;
            }
            if (SpadesManager._head.PassoreCards[i].Cardvalue == 9 || SpadesManager._head.PassoreCards[i].Cardvalue == 13)
            {
                SpadesManager._head.PassoreCards[i].CardScore = 10;
            }
        }
    }
}
