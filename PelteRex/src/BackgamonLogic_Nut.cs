/// <summary>
/// One checker of the rules model. Index is its position in BackgamonLogic.nuts, equal to the
/// client's backgamon_nut.Index. A Killer has hit a nut this turn.
/// </summary>
public class BackgamonLogic_Nut
{
    public int Index;
    public bool Killer;
    public BackgamonLogic.Nutmode Mode;
    public BackgamonLogic_Line MyLine;
}
