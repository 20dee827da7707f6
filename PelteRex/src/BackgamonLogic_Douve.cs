/// <summary>
/// The doubling cube of the rules model: Coefficient multiplies the round's score.
/// </summary>
public class BackgamonLogic_Douve
{
    public BackgamonLogic head;
    public int Coefficient = 1;

    public BackgamonLogic_Douve(BackgamonLogic head)
    {
        this.head = head;
    }

    /// <summary>
    /// Back to a stake of 1, and both players may offer a double again.
    /// </summary>
    public void Reset()
    {
        Coefficient = 1;
        head.players.ForEach(p => p.DouveTurn = true);
    }
}
