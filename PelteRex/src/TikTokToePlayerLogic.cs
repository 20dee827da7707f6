/*
 * Per-player record for the three-in-a-row game: mode, occupied cells, score, id and chair number.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
public class TikTokToePlayerLogic
{
    public TikTokToeLogic.mode playermode;
    public List<int> PlayerCells;
    public byte Score;
    public byte id;
    public byte ChairNumber;
}
