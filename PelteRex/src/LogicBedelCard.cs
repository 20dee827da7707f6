/// <summary>
/// Logic card: suit, face value in Score (zeroed off-suit during a trick), listindex in
/// BedelLogic.Cards, owner, and a playable flag.
/// </summary>
public class LogicBedelCard
{
    public int listindex;

    public int Score;

    public BedelLogic.Mode mode = BedelLogic.Mode.none;

    public LogicBedelPlayer Myplayer;

    public bool isActive;

    public LogicBedelCard(int Value, BedelLogic.Mode mode, int listindex)
    {
        this.mode = mode;
        this.listindex = listindex;
        Score = Value;
    }






}
