/*
 * Brings each player's hand in line with the card-index lists the server sends on reconnect. The
 * list at position i in PlayersCard is applied to the player whose index equals i. Local cards
 * missing from the server list are removed, except the top table card and the card at
 * network.CardIndex. Server cards not yet held are claimed from table storage, assigned to the
 * player and laid out.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class uno_Reconnect : MonoBehaviour
{
    public void CheckAndReconnect(List<List<int>> PlayersCard)
    {
        _UpdateTable();
        _UpdatePlayersCards(PlayersCard);
    }
    private void _UpdateTable()
    {
    }

    private void _UpdatePlayersCards(List<List<int>> PlayersCard)
    {
        for (var i = 0; i < PlayersCard.Count; i++)
        {
            // Players are matched by their index field, not by their position in the players list.
            UpdatePlayer(uno_manager.head.players.Find(delegate (uno_player p) {
                return p.index == i;
                        }), PlayersCard[i]);
        }
    }
    private void UpdatePlayer(uno_player player, List<int> cards)
    {
        List<int> RemoveCardsIndexes = new List<int>();
        List<uno_card> AddCards = new List<uno_card>();
        uno_card card;
        SelvoroLog.Log("plaeyr " + player.index + " cards count in server " + cards.Count);

        for (int i = 0; i < player.cards.Count; i++)
        {
            if (!cards.Contains(player.cards[i].index))
            {
                // The card on top of the table pile and the card whose index is network.CardIndex
                // are kept even when the server list lacks them.
                if (player.cards[i] != uno_manager.head.table.tableCards.Last())
                {
                    if (player.cards[i].index != uno_manager.head.network.CardIndex)
                    {
                        SelvoroLog.Log("Remove Card in Reconnect : Card Parent :" + player.cards[i].name);

                        RemoveCardsIndexes.Add(player.cards[i].index);
                    }
                }
            }
        }

        player.RemoveCardsInHand(RemoveCardsIndexes);

        // Adds every manager card whose index is in the server list and that the player doesn't
        // hold yet.
        AddCards = uno_manager.head.cards.Where(card => cards.Contains(card.index) && !player.cards.Contains(card)).ToList();
        if (AddCards.Count > 0)
        {
            SelvoroLog.Log("Player" + player.index + " => Extra Cards = " + AddCards.Count + "\n All Player Cards = " + cards.Count);

            for (int i = 0; i < AddCards.Count; i++)
            {
                card = AddCards[i];
                card.SetCardOnHand = true;
                card.myPlayer = player;
                player.cards.Add(card);
                // Each claimed card is marked as used and leaves table storage so it can't be
                // dealt again.
                uno_manager.head.Ussedcards.Add(card);
                uno_manager.head.table.tableStorageCards.Remove(card);
            }
            // The owner's hand is laid out by the sorting system; other hands go through
            // AddRangeCards.
            if (player.IsOwner)
            {
                player.sortingcardssystem.AddCards(AddCards);
            }
            else
            {
                player.AddRangeCards(AddCards);
            }
            player.SortingCardOnHandsPoints();
        }
        // The count label is refreshed even when nothing changed.
        player.cardsCounttext.text = player.cards.Count().ToString();
        RemoveCardsIndexes.Clear();
        AddCards.Clear();
    }


}
