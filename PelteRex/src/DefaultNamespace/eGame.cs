namespace DefaultNamespace
{
    /// <summary>
    /// Game ids of the legacy socket stack, in the order of its state-code switch.
    /// </summary>
    public enum eGame
    {
        Checkers = 1, Chess, Tarneeb, Khanashirkat, Checkers1vs1, Batak, Hokom, ParchisComunJoft, Yazy, Shishbesh,
        Poker, Okey, SevenOPoker, Shetaranj, Belote, LostQueen, TrickTaking, Crazy, Archtect, Solo,
        Backgammon, Draughts10x10, GhostChess, BackgammonAcey, MovingBlock, FarmCounting, ParchisEspanol, Mahmodi,
        Rami141, BackgammonPlakoto, Necklace, CheckersPolish, Sinek, GhalamSak
    }
}
