/*
 * A board cell that sends an arriving pawn along its snake or ladder link and lays out the pawns
 * listed in MyPlayers on itself. SetPlayersTransform spreads several pawns over per-slot offsets
 * and shrinks them, while CheckonePlayerinCell recentres a lone pawn; both animate with 0.3-second
 * DOTween moves.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SnakeAndLaddersCell : MonoBehaviour
{
    [SerializeField]
    public SnakeAndLaddersCell NextCellToMove;
    public RectTransform MyTrans;

    public int Cellindex;
    public bool IsSnake;
    public bool IsLadder;

    void Start()
    {

    }
    public System.Collections.Generic.List<SnakeAndLaddersPlayer> MyPlayers = new System.Collections.Generic.List<SnakeAndLaddersPlayer>();
    public void SitPlayer(SnakeAndLaddersPlayer player)
    {
        if (NextCellToMove != null)
        {
            // The direction of the jump picks the sound: a higher target index is a ladder, a
            // lower one a snake.
            if (NextCellToMove.Cellindex > Cellindex)
            {
                SnakeAndLaddersManager.Head.PlaySound(SnakeAndLaddersManager.Head.Ladder);
            }
            else
            {
                SnakeAndLaddersManager.Head.PlaySound(SnakeAndLaddersManager.Head.Snake);
            }
            player.GoAnotherCell(NextCellToMove);
        }
    }

    public void SetPlayersTransform()
    {
        SelvoroLog.Log("SetTransform Cell :" + Cellindex);
        if (MyPlayers.Count > 1)
        {
            // Shrink grows with crowding: three pawns take 0.09 off each axis of every pawn's base
            // scale.
            float Scale = MyPlayers.Count * 0.03f;
            for (byte i = 0; i < MyPlayers.Count; i++)
            { 
                MyPlayers[i].trans.localScale = MyPlayers[i].localscal - new Vector3(Scale, Scale, Scale);
                // Slot i takes offset i from Cells_Positions, so that list needs an entry for
                // every pawn that can share a cell.
                var localPosition = MyTrans.localPosition + SnakeAndLaddersManager.Head.Cells_Positions[i];
                MyPlayers[i].trans.DOLocalMove(localPosition, 0.3f);
                if (i < 4)
                    MyPlayers[i].trans.SetAsLastSibling();

            }
        }

    }
    public void CheckonePlayerinCell()
    {
        if (MyPlayers.Count == 1)
        {
            MyPlayers[0].trans.DOLocalMove(MyTrans.localPosition, 0.3f);
            MyPlayers[0].trans.DOScale(new Vector3(0.85f, 0.85f, 0.85f), 0.3f);
        }
    }
}
