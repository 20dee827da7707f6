using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One checker on the client board. Move hands the tween to backgamon_manager.MoveNut, whose
/// OnMoveComplete finishes the move.
/// </summary>
public class backgamon_nut : MonoBehaviour
{
    public backgamon_manager.Nutmode Mode;
    public backgamon_manager.NutState state;
    public Image Icon;
    public Image Glow;
    public Image BlueGlow;
    public RectTransform trans;
    public backgamon_line MyLine;
    public backgamon_player MyPlayer;
    public int Index;
    public bool Killer;
    public bool MoveWithOutDice;
    /// <summary>
    /// Pips this checker still has to travel to bear off: 25 on the bar, 0 once borne off.
    /// </summary>
    public int SpaceValue;

    /// <summary>
    /// MyLine is set at once (callers read it right after); the checker then slides to slot.
    /// </summary>
    public void Move(backgamon_line line, RectTransform slot)
    {
        MyLine = line;
        trans.SetParent(slot.parent);
        backgamon_manager.head._selected_nut = this;
        backgamon_manager.head._target_position = slot;
        backgamon_manager.head.Nut_Movementing = true;
        backgamon_manager.head.MoveNut();
    }

    public void SetScpaceValue()
    {
        if (MyLine.state == backgamon_manager.NutState.Win)
            SpaceValue = 0;
        else if (MyLine.state == backgamon_manager.NutState.Dead)
            SpaceValue = 25;
        else
            SpaceValue = Mode == backgamon_manager.Nutmode.white ? 24 - MyLine.index : MyLine.index + 1;
    }

    /// <summary>
    /// Lights the checker when it can be picked.
    /// </summary>
    public void SetNutMode(bool active)
    {
        Glow.enabled = active;
    }

    /// <summary>
    /// Called on the checker that has just hit: it stays a Killer for the rest of the turn.
    /// </summary>
    public void CheckKillerActivity()
    {
        Killer = true;
    }
}
