/*
 * Builds the 52-card deck from one prefab. Each card is registered in
 * HokmeManager._head.PassoreCards, and listindex stores its position there, so
 * PassoreCards[listindex] returns the card. Suits are added as Del, Ghishniz, Khesht, then Pik, 13
 * cards each, and Cardsprite must hold 52 sprites in that same order. After the deck is built,
 * every card in PassoreCards is copied into PlayersCard. CreateJokers adds two extra cards.
 */
using System.Collections.Generic;
using UnityEngine;

public class PassorCardCreator : MonoBehaviour
{
	public GameObject Card;
	public List<Sprite> Cardsprite = new List<Sprite>();
	public List<GameObject> Cardslist = new List<GameObject>();
	public Sprite BlackJoker, RedJoker;
	public RectTransform Rtransform;

	private void Start()
	{
	}


	private void Update()
	{
	}


	public void CreateCards()
	{
		// Within each suit, Cardvalue and Score run from 1 to 13, and the name number is one
		// higher than the Score. For example, i = 20 gives Ghishniz with Score 8, named "Gish 9".
		for (var i = 0; i < 13; i++)
		{
			var Del = Instantiate(Card).GetComponent<PassoreCard>();
			Del.FrontCard.sprite = Cardsprite[i];
			Del.mode = PassoreCard.CardMode.Del;
			Del.Cardvalue = Del.Score = i + 1;
			Del.gameObject.name = "Del " + (i + 2);
			// After SetParent, the position is zeroed and the scale is copied from the prefab, so
			// every card starts stacked on this object.
			Del.gameObject.transform.SetParent(gameObject.transform);
			Del.trans.localPosition = Vector3.zero;
			Del.trans.localScale = Card.transform.localScale;
			// Cards start face down and show their front only when played.
			Del.FrontCardActivity(false);
			HokmeManager._head.PassoreCards.Add(Del);
			Del.listindex = HokmeManager._head.PassoreCards.Count - 1;
		}

		for (var i = 13; i < 26; i++)
		{
			var Del = Instantiate(Card).GetComponent<PassoreCard>();
			Del.FrontCard.sprite = Cardsprite[i];
			Del.mode = PassoreCard.CardMode.Ghishniz;
			Del.Cardvalue = Del.Score = i - 12;
			Del.gameObject.name = "Gish " + (i - 11);
			Del.gameObject.transform.SetParent(gameObject.transform);
			Del.trans.localPosition = Vector3.zero;
			Del.trans.localScale = Card.transform.localScale;
			Del.FrontCardActivity(false);
			HokmeManager._head.PassoreCards.Add(Del);
			Del.listindex = HokmeManager._head.PassoreCards.Count - 1;
		}

		for (var i = 26; i < 39; i++)
		{
			var Del = Instantiate(Card).GetComponent<PassoreCard>();
			Del.FrontCard.sprite = Cardsprite[i];
			Del.mode = PassoreCard.CardMode.Khesht;
			Del.Cardvalue = Del.Score = i - 25;
			Del.gameObject.name = "Khesht " + (i - 24);
			Del.gameObject.transform.SetParent(gameObject.transform);
			Del.trans.localPosition = Vector3.zero;
			Del.trans.localScale = Card.transform.localScale;
			Del.FrontCardActivity(false);
			HokmeManager._head.PassoreCards.Add(Del);
			Del.listindex = HokmeManager._head.PassoreCards.Count - 1;
		}

		for (var i = 39; i < 52; i++)
		{
			var Del = Instantiate(Card).GetComponent<PassoreCard>();
			Del.FrontCard.sprite = Cardsprite[i];
			Del.mode = PassoreCard.CardMode.Pik;
			Del.Cardvalue = Del.Score = i - 38;

			Del.gameObject.name = "Pik " + (i - 37);
			Del.gameObject.transform.SetParent(gameObject.transform);
			Del.trans.localPosition = Vector3.zero;
			Del.trans.localScale = Card.transform.localScale;
			// Same effect as FrontCardActivity(false) in the other suit loops.
			Del.FrontCard.enabled = false;
			HokmeManager._head.PassoreCards.Add(Del);
			Del.listindex = HokmeManager._head.PassoreCards.Count - 1;
		}

		// This copies whatever PassoreCards holds at this point, so jokers reach PlayersCard only
		// if CreateJokers ran before CreateCards.
		HokmeManager._head.PlayersCard.AddRange(HokmeManager._head.PassoreCards);
		
	}

	/// <summary>
	/// Adds a black joker with Score 15 and a red joker with Score 25, both with mode none and the
	/// front hidden, at the end of PassoreCards.
	/// </summary>
	public void CreateJokers()
	{
		var BlackJoker = Instantiate(Card).GetComponent<PassoreCard>();
		BlackJoker.FrontCard.sprite = this.BlackJoker;
		BlackJoker.mode = PassoreCard.CardMode.none;
		BlackJoker.Cardvalue = BlackJoker.Score = 15;
		BlackJoker.gameObject.name = "Black Joker " + 15;
		BlackJoker.gameObject.transform.SetParent(gameObject.transform);
		BlackJoker.trans.localPosition = Vector3.zero;
		BlackJoker.FrontCard.enabled = false;
		HokmeManager._head.PassoreCards.Add(BlackJoker);

		var RedJoker = Instantiate(Card).GetComponent<PassoreCard>();
		RedJoker.FrontCard.sprite = this.RedJoker;
		RedJoker.mode = PassoreCard.CardMode.none;
		RedJoker.Cardvalue = RedJoker.Score = 25;
		RedJoker.gameObject.name = "Red Joker " + 25;
		RedJoker.gameObject.transform.SetParent(gameObject.transform);
		RedJoker.trans.localPosition = Vector3.zero;
		RedJoker.FrontCard.enabled = false;
		HokmeManager._head.PassoreCards.Add(RedJoker);
	}
}
