/*
 * Engine-neutral move result: steps with die and game lines, evaluation numbers, and readable
 * text.
 */
using System.Collections.Generic;

public class GnuBgStep
{
    public int Die;
    public int FromLine;
    public int ToLine;
}

public class GnuBgAnswer
{
    public bool HasMove;
    public float Equity;
    public float WinProbability;
    public string Text;
    public List<GnuBgStep> Steps = new List<GnuBgStep>();
}
