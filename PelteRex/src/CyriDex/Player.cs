namespace CyriDex
{
    /// <summary>The two sides of a BackgammonBoard.</summary>
    public enum Player
    {
        White,
        Black
    }
}
