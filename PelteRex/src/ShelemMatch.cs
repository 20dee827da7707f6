/*
 * Holds the data of one match: its winner, background suit, score and played card ids.
 */
using System.Collections.Generic;

public class ShelemMatch
{
    public byte? winnerPlayerId;
    public ShelemCard.CardType backgroundType;
    public byte score;
    public List<byte> cardsPlayed = new List<byte>();
}
