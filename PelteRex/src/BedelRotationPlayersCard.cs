/*
 * Offline only, sends a player's chosen pass cards to the logic table as deck indices. Once all
 * passes are in, the views are redealt from the result and play starts.
 */
using System.Collections.Generic;
using UnityEngine;

public class BedelRotationPlayersCard : MonoBehaviour
{

    public List<List<BedelCard>> cards = new List<List<BedelCard>>(4);

    public List<BedelCard> player1;

    public List<BedelCard> player2;

    public List<BedelCard> player3;

    public List<BedelCard> player4;

    public List<BedelCard> players;

    public List<int> Cardsrotations = new List<int>();

    public int maxvalue;

    public void Start()
    {
        players = new List<BedelCard>();
        cards.AddRange(new List<List<BedelCard>> { player1, player1, player1, player1 });
    }

    public void SetRotationCards(List<BedelCard> playercards, int index)
    {
        if (BeDelManager._head.Game_Mode == BeDelManager.GameMode.Offline)
        {
            List<int> playercardsint = BeDelManager._head.Getlistindex(playercards);
            Cardsrotations = BeDelManager._head.server.table.Rotation3Cards(playercardsint, index);
            // Copies the logic pass flag onto the view so BedelPlayer.move will act for this seat.
            playercards[0].Myplayer.Isgived = BeDelManager._head.server.Players[playercards[0].Myplayer.index].isgiveCard;
            // Rotation3Cards returns null until 12 cards (four passes of 3) have arrived.
            if (Cardsrotations != null)
            {
                players = BeDelManager._head.GetCards(Cardsrotations);
                BeDelManager._head.SetPlayersCard();
                BeDelManager._head.StartwithGhishNiz();
            }
        }
    }

}
