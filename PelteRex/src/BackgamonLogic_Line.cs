using System.Collections.Generic;

/// <summary>
/// One line of the rules model: a board point (index 0-23), a bar (state Dead) or a borne-off line
/// (state Win). The last nut in nuts is the top one.
/// </summary>
public class BackgamonLogic_Line
{
    public BackgamonLogic_DiceManager dice_manager;
    public int index;
    public BackgamonLogic.Nutmode line_Mode = BackgamonLogic.Nutmode.none;
    public BackgamonLogic.NutState state;
    public List<BackgamonLogic_Nut> nuts = new List<BackgamonLogic_Nut>();
    public bool Active;

    public BackgamonLogic_Line(BackgamonLogic_DiceManager manager)
    {
        dice_manager = manager;
    }

    public void ActiveLine(bool active)
    {
        Active = active;
    }

    /// <summary>
    /// As backgamon_line.Set_Mode: none when empty, else the first nut's mode; a Dead line keeps
    /// its mode.
    /// </summary>
    public void SetMode()
    {
        if (state != BackgamonLogic.NutState.Dead)
            line_Mode = nuts.Count == 0 ? BackgamonLogic.Nutmode.none : nuts[0].Mode;
    }
}
