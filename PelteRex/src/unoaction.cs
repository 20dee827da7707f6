/*
 * Plain data record for one Uno action and the game state around it: seat, played card, chosen
 * colour, turn, table card, pending draws, direction, finisher and card lists.
 */
using System.Collections.Generic;
public class UnoAction
{
    public long Id;
    public long RoomId;
    public int UserId;
    public byte? ChairNumber;
    public int? CardIndex;
    public int? SelectedTableColor;
    public int? Turn;
    public int? TableCard;
    public int? TableTakeCardValue;
    public int? TableZarib;
    public int? FinishGame = -1;
    public bool? ChangeColorPanel = false;
    public List<int> PlayersSortingByWin = new List<int>();
    public List<int> PlayerTakeCardsOnTable = new List<int>();
    public List<List<int>> PlayersCard = new List<List<int>>();

}
