/*
 * Holds one integer weight for each game phase; GetValue returns the weight for the given
 * GameTime, or 0 for any other value.
 */
using static BackgamonLogicBot_SetScoreToBotMove;

public class BackgamonLogicBot_ScoringWeights
{
    public int Early { get; set; }
    public int Mid { get; set; }
    public int Late { get; set; }

    public BackgamonLogicBot_ScoringWeights(int early, int mid, int late)
    {
        Early = early;
        Mid = mid;
        Late = late;
    }

    public int GetValue(GameTime time)
    {
        return time switch
        {
            GameTime.Early => Early,
            GameTime.Mid => Mid,
            GameTime.Late => Late,
            _ => 0
        };
    }
}
