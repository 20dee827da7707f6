using System.Collections.Generic;

/// <summary>
/// Places the 30 nuts of the rules model. The layout and order are those of backgamon_NutCreator,
/// so a nut's Index is the same on the client and in the logic.
/// </summary>
public class BackgamonLogic_NutCreator
{
    public BackgamonLogic head;
    /// <summary>
    /// Parallel lists: entry i puts Nut_Line_Value_Data[i] nuts of mode Nuts_Mode_Data[i] on line
    /// Nuts_Line_Data[i].
    /// </summary>
    public List<int> Nuts_Line_Data = new List<int>() { 23, 18, 16, 12, 11, 7, 5, 0 };
    public List<int> Nut_Line_Value_Data = new List<int>() { 2, 5, 3, 5, 5, 3, 5, 2 };
    public List<int> Nuts_Mode_Data = new List<int>() { 1, 0, 0, 1, 0, 1, 1, 0 };

    public BackgamonLogic_NutCreator(BackgamonLogic head)
    {
        this.head = head;
    }

    /// <summary>
    /// Creates the nuts into head.nuts and their owner's nuts list, then places them.
    /// </summary>
    public void CreateNuts(List<BackgamonLogic_Line> lines, List<int> Nuts_Line, List<int> Nut_Line_Value, List<int> Nuts_Mode)
    {
        for (int i = 0; i < Nuts_Line.Count; i++)
        {
            for (int j = 0; j < Nut_Line_Value[i]; j++)
            {
                var nut = new BackgamonLogic_Nut() { Index = head.nuts.Count, Mode = (BackgamonLogic.Nutmode)Nuts_Mode[i] };
                head.nuts.Add(nut);
                head.players[Nuts_Mode[i]].nuts.Add(nut);
            }
        }
        ResetNuts(lines, Nuts_Line, Nut_Line_Value, Nuts_Mode);
    }

    /// <summary>
    /// Puts the existing nuts, in head.nuts order, back on the (emptied) lines of the layout.
    /// </summary>
    public void ResetNuts(List<BackgamonLogic_Line> lines, List<int> Nuts_Line, List<int> Nut_Line_Value, List<int> Nuts_Mode)
    {
        int n = 0;
        for (int i = 0; i < Nuts_Line.Count; i++)
        {
            BackgamonLogic_Line line = lines.Find(x => x.index == Nuts_Line[i]);
            for (int j = 0; j < Nut_Line_Value[i]; j++)
            {
                BackgamonLogic_Nut nut = head.nuts[n++];
                nut.Mode = (BackgamonLogic.Nutmode)Nuts_Mode[i];
                nut.Killer = false;
                nut.MyLine = line;
                line.nuts.Add(nut);
            }
            line.line_Mode = (BackgamonLogic.Nutmode)Nuts_Mode[i];
        }
    }
}
