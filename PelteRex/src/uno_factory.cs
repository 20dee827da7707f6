/*
 * Builds the card deck. Each CreateCard instantiates the Card prefab under ParentCards, sets its
 * color, value, front sprite and index, and registers it in uno_manager.head.cards.
 * StartWithMore4User creates 52 numbered cards that include zeros, 48 more without zeros, and two
 * each of values 13 and 14, for 104 cards, then puts them all into table storage. The sprite list
 * is read as four blocks of 13 (yellow, blue, red, green) followed by entries 52 and 53.
 */
using System.Collections.Generic;
using UnityEngine;
public class uno_factory : MonoBehaviour
{
    public List<Sprite> sprites = new List<Sprite>();
    public GameObject Card;

    public RectTransform ParentCards;

    private void Start()
    { 

    }
    public void StartWithMore4User()
    {
        SelvoroLog.Log("Create Cards");
        CreateCardsWithZero();
        CreateCards();
        // Values 13 and 14 use color All and reuse sprites 52 and 53.
        CreateCard(13, Uno_Modes.CardColor.All, sprites[52], "");
        CreateCard(13, Uno_Modes.CardColor.All, sprites[52], "");

        CreateCard(14, Uno_Modes.CardColor.All, sprites[53], "");
        CreateCard(14, Uno_Modes.CardColor.All, sprites[53], "");

        uno_manager.head.table.tableStorageCards.AddRange(uno_manager.head.cards);
    }
    public void CreateCardsWithZero()
    {
        CreateCard(0, Uno_Modes.CardColor.Yellow, sprites[0], "", 0);
        for (int i = 1; i <= 12; i++)
        {
            // Sprite i of each color block maps to value i minus the block start, so blue sprite
            // 14 is value 1.
            CreateCard(i, Uno_Modes.CardColor.Yellow, sprites[i]);
        }
        CreateCard(0, Uno_Modes.CardColor.Blue, sprites[13], "", 13);
        for (int i = 14; i <= 25; i++)
        {
            CreateCard(i - 13, Uno_Modes.CardColor.Blue, sprites[i]);
        }

        CreateCard(0, Uno_Modes.CardColor.Red, sprites[26], "", 26);
        for (int i = 27; i <= 38; i++)
        {
            CreateCard(i - 26, Uno_Modes.CardColor.Red, sprites[i]);
        }

        CreateCard(0, Uno_Modes.CardColor.Green, sprites[39], "", 39);
        for (int i = 40; i <= 51; i++)
        {
            CreateCard(i - 39, Uno_Modes.CardColor.Green, sprites[i]);
        }

    }

    public void CreateCards()
    {
        for (int i = 1; i <= 12; i++)
        {
            CreateCard(i, Uno_Modes.CardColor.Yellow, sprites[i]);
        }
        for (int i = 14; i <= 25; i++)
        {
            CreateCard(i - 13, Uno_Modes.CardColor.Blue, sprites[i]);
        }

        for (int i = 27; i <= 38; i++)
        {
            CreateCard(i - 26, Uno_Modes.CardColor.Red, sprites[i]);
        }

        for (int i = 40; i <= 51; i++)
        {
            CreateCard(i - 39, Uno_Modes.CardColor.Green, sprites[i]);
        }

    }
    public void CreateCard(int value, Uno_Modes.CardColor color, Sprite front_image, string name = "", int index = -1)
    {

        uno_card current_card = Instantiate(Card, ParentCards).GetComponent<uno_card>();
        current_card.color = color;
        current_card.value = value;
        current_card.ForeGround.sprite = front_image;
        // The default index is the card's position in uno_manager.head.cards. The explicit indexes
        // for zero cards (0, 13, 26, 39) equal that position when CreateCardsWithZero runs first
        // on an empty list.
        current_card.index = uno_manager.head.cards.Count;
        if (index != -1)
        {
            current_card.index = index;
        }
        uno_manager.head.cards.Add(current_card);
        // Example: a yellow 3 with no name prefix is named "Yellow_3".
        current_card.gameObject.name = name + color.ToString() + "_" + value.ToString();

        // Values above 9 become abilities by casting the value to CardAbility, so ability
        // numbering follows card values; values 0 to 9 keep the default ability.
        if (current_card.value > 9)
        {
            current_card.ability = (Uno_Modes.CardAbility)current_card.value;
        }
    }


}
