/*
 * Per-player record holding a seat index, a hand of cards, a Dast count and an isused flag.
 */
using System.Collections.Generic;

public class HokmeLogicUser
{
    public int index;
    public List<HokmeLogicCard> Cards = new List<HokmeLogicCard>();
    public int Dast;
    public bool isused;
}
