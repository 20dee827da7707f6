/// <summary>
/// A nut's state as sent in MenschAction.Nuts_Data. A class, so the views share and change the
/// same entry.
/// </summary>
public class MenschLogicNut_DataForSend
{
    public int Nutindex;
    public int Defult_Cell_Index;
    public int My_Cell_Index;
    public int My_Cell_PlayerList_Index;
    public bool inBoard;
    public bool CanMove;
    public bool Win;
}
