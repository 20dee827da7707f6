/*
 * Builds the 52-card deck UI: each card object is spawned under the start parent, given its suit,
 * rank, id and sprites, and added to the shared manager's card list, which is then rotated.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ShelemCardCreator : MonoBehaviour
{
    public RectTransform StartCardsParent;
    public GameObject card;
    public Sprite backCard;
    public List<Sprite> cardsSprites = new List<Sprite>();
    private bool IsCardsCreated = false;
    void Start()
    {
    }

    public bool CreateCards()
    {
        // Suit index i runs 0 to 3 and rank j maps to 2 to 14. Each card takes and removes the
        // front sprite, so the sprites must be ordered suit by suit with ranks ascending, and each
        // call consumes 52 of them.
        for (int i = 0; i < 4; i++)
        {
            for (int j = 0; j < 13; j++)
            {
                ShelemUICard shelemCard = Instantiate(card, StartCardsParent.transform).GetComponent<ShelemUICard>();
                shelemCard.basicRank = (ShelemCard.Rank)(j + 2);
                shelemCard.type = (ShelemCard.CardType)i;
                shelemCard.position = ShelemCard.Position.InStorage;
                // The id comes from the list size before this card is added. With two entries
                // already present, the first card gets 0 and the last gets 51.
                shelemCard.id = (byte)(ShelemUIManager.Instance.cards.Count - 2);
                shelemCard.backCard = backCard;
                shelemCard.frontCard = cardsSprites[0];
                cardsSprites.RemoveAt(0);
                shelemCard.gameObject.name = shelemCard.type.ToString() + shelemCard.basicRank.ToString();
                ShelemUIManager.Instance.cards.Add(shelemCard);

            }
        }
        // Moves the first two entries behind the new cards, so in that case each card's index in
        // the list equals its id.
        ShelemUIManager.Instance.cards = ShelemUIManager.Instance.cards
    .Skip(2)
    .Concat(ShelemUIManager.Instance.cards.Take(2))
    .ToList();
        IsCardsCreated = true;
        return IsCardsCreated;
    }
}
