/*
 * Moves one player's piece between board cells. MoveToCell unlinks the piece from its old cell,
 * then either tweens it across the board or snaps it into place. It then reports the piece's index
 * back to its player through SetReadyItemForMove. Start picks the icon from the player's
 * ChairNumber.
 */
using DG.Tweening;

using UnityEngine;
using UnityEngine.UI;

public class TikTakToeItem : MonoBehaviour
{
    [SerializeField]private byte index;
   
    public RectTransform RectTrans;
    public TikTokToePlayer player;
    public TikTokToeCell cell;
    [SerializeField] private AnimationCurve scaleEase;
    public bool ReadyForMovement=true;
    public Sprite[] Icons;
    public Image Icon;
    private void Start()
    {
        if(player != null)
        {
            Icon.sprite = Icons[(int)player.ChairNumber];
        }
        else
        {
            SelvoroLog.Error("> No player found !");
        }
    }
    public void MoveToCell(TikTokToeCell newCell,bool Moving = true)
    {
        if (cell != null)
            cell.item = null;
        cell = newCell;
        if(Moving)
        {
            SelvoroLog.Log("player"+player.playermode.ToString() + " item " + name + "Set To move To Cell " + newCell.name);
            // Parenting to the cell's parent with world position kept lets the tween use the
            // cell's localPosition in the same space; SetAsLastSibling draws the piece above the
            // cells while it moves.
            RectTrans.SetParent(newCell.RectTrans.parent,true);
            RectTrans.SetAsLastSibling();
            RectTrans.DOAnchorPos(newCell.RectTrans.localPosition, 0.3f, false).OnComplete(() => 
            {
                RectTrans.SetParent(newCell.RectTrans);
                TikTokToeManager.head.PlaySound(TikTokToeManager.head.Cell_Click,0.15f);
            });
            
            RectTrans.DOScale(new Vector3(2, 2, 2), 0.3f).SetEase(scaleEase);
        }
        else
        {
            RectTrans.SetParent(newCell.RectTrans);
            RectTrans.localPosition = Vector3.zero;
            SelvoroLog.Log($"player{player.playermode.ToString()} {name}Set To Parent Cell {newCell.name}" + $"\n item Parent is :{RectTrans.parent.name}");
        }
        player.SetReadyItemForMove(index);
    }
}
