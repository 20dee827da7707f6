public static class Constants
{
    /// <summary>
    /// Game ids compared with Game.Id; online and offline copies of a game come in pairs (Helper.GetFarsiGameName).
    /// </summary>
    public enum GameId
    {
        DoozOnline = 1,
        DoozOffline = 2,
        SnakesAndLaddersOnline = 3,
        SnakesAndLaddersOffline = 4,
        MenschOnline = 5,
        MenschOffline = 6,
        TakhteNardOnline = 7,
        TakhteNardOffline = 8,
        HokmOnline = 9,
        HokmOffline = 10,
        ChaarbaroghOnline = 17,
        ChaarbaroghOffline = 18,
        MiniHokmOnline = 27,
        MiniHokmOffline = 28,
        DominoOnline = 29,
        DominoOffline = 30,
        ChessOnline = 31,
        ChessOffline = 32,
        TarneebOnline = 35,
        TarneebOffline = 36,
        OnlineShisheh = 37,
        OnlinePanja = 38,
    }
}
