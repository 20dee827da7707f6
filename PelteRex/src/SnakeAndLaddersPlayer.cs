using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections;
using PelteRex;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Board token for one player: walks a cell-by-cell path to its destination cell and hands the turn
/// on when it lands.
/// </summary>
public class SnakeAndLaddersPlayer : MonoBehaviour
{
    public RectTransform trans;
    public Vector3 localscal;
    public SnakeAndLaddersCell MyCell;
    public SnakeAndLaddersCell PassCell;
    public Image image, Glow;
    public User user;
    public int index, MoveSpeed = 10;//سرعت حرکت
    public long ID;
    public bool go, intro_Game, Bot;

    private List<int> moveSteps = new List<int>();

    public bool IsOwner;

    [Header("For Show Other Players Dice")] public RectTransform DicePanel;
    public Image DiceIcon;
    public Image DiceAnimIcon;
    public Animator DiceAnim;

    private void Awake()
    {
        DiceAnim.speed = 0;
        PlayerDicePanelActivity(false);
    }

    //هر زمان که بازیکن حرکت میکند این متد اجرا می شود.
    public void SitOnCell(SnakeAndLaddersCell nextcell)
    {
        //اگر از جعبه خودش مستقیم به خودش ارجاع داده شده باز گردد.
        if (nextcell == MyCell && MyCell.Cellindex > 0)
        {
            // Being sent to the cell it already holds, past the first cell, counts as a blocked
            // move; the turn passes after one second with no animation.
            StartCoroutine(CantMove());
            return;
        }//if (nextcell == MyCell && MyCell.Cellindex > 0)

        //دگرگون کردن مقیاس باردی پلیر به مقیاس اصلی
        trans.localScale = localscal;
        // The start-of-turn highlight is cleared before moving; the turn panel switches it on.
        Glow.enabled = false;
        //اگر باردی پلیر همان جعبه اول بازی است.
        if (MyCell == SnakeAndLaddersManager.Head.cells[0] && !intro_Game)
        {
            //جعبه اول بازی را به عنوان مالک باردی پلیر فعلی قرار بده
            trans.SetParent(SnakeAndLaddersManager.Head.Board);
        }//if (MyCell==SnakeAndLaddersManager.Head.cells[0]&&!intro_Game)

        //جعبه فعلی باردی پلیر جعبه مبدا است.
        MyCell.MyPlayers.Remove(this);
        //جعبه مبدا برای همین راه رفتن به مقصد
        PassCell = MyCell;
        //باردی پلیر از جعبه مبدا خارج می شود.
        PassCell.MyPlayers.Remove(this);
        //موقعیت باردی پلیر شیل شدن نهفعلی جعبه مبدا تغییر میدهند.
        PassCell.SetPlayersTransform();
        //چک کن که آیا پس از حرکت بازیکن تنها باردی پلیر در جعبه مبدا باقی مانده یا خیر
        PassCell.CheckonePlayerinCell();
        //حرکتی از جعبه مبدا به جعبه مقصد آغاز شود
        StartCoroutine(Move(MyCell, nextcell));
        //جعبه مقصد تبدیل به جعبه فعلی باردی پلیر میشود.
        MyCell = nextcell;
        //باردی پلیر به جعبه مقصد وارد میشود.
        MyCell.MyPlayers.Add(this);

    }//public void SitOnCellMove(SnakeAndLaddersCell nextcell)

    public List<SnakeAndLaddersCell> Movelist = new List<SnakeAndLaddersCell>(); //مسیر
    public IEnumerator Move(SnakeAndLaddersCell MyCell, SnakeAndLaddersCell targetCell)
    {
        // Waits half a second before the walk starts, so the dice result can be seen first.
        yield return new WaitForSeconds(0.5f);
        SnakeAndLaddersManager.Head.NutMoving = true;
        // The path is rebuilt from scratch, so a new move never continues a leftover path.
        Movelist.Clear();
        //اگر بازیکن در جعبه اول بازی است.
        if (MyCell == SnakeAndLaddersManager.Head.cells[0] && !intro_Game)
        {
            //جعبه اول را به مسیر حرکت بازیکن اضافه کن.
            Movelist.Add(MyCell);
            //نمایش داده شده است intro_Game باردی پلیر در  expression
            intro_Game = true;
        }//if (MyCell == SnakeAndLaddersManager.Head.cells[0] && !intro_Game)

        //جعبه هایی که بین جعبه مبدا و مقصد قرار دارند را اضافه میکند به درازه حرکت کردن بازیکن
        Movelist.AddRange(SnakeAndLaddersManager.Head.cells.Where(x => x.Cellindex > MyCell.Cellindex && x.Cellindex <= targetCell.Cellindex).ToList());

        //حرکت بازیکن را آغاز کن.
        GoToTranform();
    }//IEnumerator Move(SnakeAndLaddersCell MyCell,SnakeAndLaddersCell targetCell)

    //زمانی که بازیکن نتواند به سمت جلو حرکت کند
    public IEnumerator CantMove()
    {
        yield return new WaitForSeconds(1);
        SnakeAndLaddersManager.Head.ChangeTurn();
    }//public IEnumerator CantMove()

    //برای حرکت دادن باردی در محدوده میسر
    public void GoToTranform()
    {
        //اگر حداقل یک عدد در مسیر باردی پلیر وجود دارد.
        if (Movelist.Count > 0)
        {
            // Each hop takes 0.2 s, and the parameterless SitOnCell continues the chain from the
            // tween's completion, so steps never overlap.
            trans.DOLocalMove(Movelist.First().MyTrans.localPosition, 0.2f).OnComplete(() => { SitOnCell(); });//حرکت دادن باردی پلیر به جعبه بعدی

        }
    }//public void GoToTranform()

    /// <summary>
    /// Jumps straight to one cell with no walk; it is used for the follow-up move after landing on
    /// a snake or ladder.
    /// </summary>
    public void GoAnotherCell(SnakeAndLaddersCell NextCell)
    {
        Movelist.Clear();
        Movelist.Add(NextCell);
        MyCell.MyPlayers.Remove(this);
        MyCell.SetPlayersTransform();
        MyCell.CheckonePlayerinCell();
        MyCell = NextCell;
        MyCell.MyPlayers.Add(this);

        go = true;
        GoToTranform();
    }//public void GoAnotherCell(SnakeAndLaddersCell NextCell)

    /// <summary>
    /// Called once per hop: snaps to the reached cell, drops it from the path, and either takes the
    /// next hop or finishes.
    /// </summary>
    public void SitOnCell()
    {
        //موقعیت باردی پلیر را با موقعیت اولین جعبه در مسیر هماهنگ کن.
        trans.localPosition = Movelist.First().MyTrans.localPosition;
        //افکت صدای حرکت بازیکن را بزن
        SnakeAndLaddersManager.Head.PlaySound(SnakeAndLaddersManager.Head.player_Move, 0.1f);
        //اولین جعبه در مسیر باردی پلیر را از لیست حرکت باردی پلیر حذف کن.
        Movelist.RemoveAt(0);
        //باردی پلیر دیگر توقف دارد.
        go = false;

        //اگر باردی پلیر دیگر از جعبه در مسیر خویش باقی نمانده
        if (Movelist.Count == 0)
        {
            FinishSit();
            return;
        }

        //حرکت باردی پلیر آغاز کن
        GoToTranform();
    }//public void SitOnCell()

    /// <summary>
    /// Runs once the path is empty. On a snake or ladder cell the turn is kept, so the follow-up
    /// jump can happen before play passes on.
    /// </summary>
    public void FinishSit()
    {
        PlayerDicePanelActivity(false);
        //اگر حالات بازی در لوکال است
        if (SnakeAndLaddersManager.Head.Mode == SnakeAndLaddersManager.GameMode.Offline)
        {
            //اگر بازی پایان یافته باشد
            if (SnakeAndLaddersManager.Head.server.finishGame)
            {
                SnakeAndLaddersManager.Head.FinishGame();
            }//if (SnakeAndLaddersManager.Head.server.finishGame)
             //در غیر اینصورت اگر جعبه فعلی باردی پلیر مار یا نردبان نباشد
            else if (!MyCell.IsSnake && !MyCell.IsLadder)
            {
                SnakeAndLaddersManager.Head.ChangeTurn();
            }//else if (!MyCell.IsSnake && !MyCell.IsLadder)

            // The player is seated after the turn change so the cell can lay out every token in
            // it, this one included.
            MyCell.SitPlayer(this);
            MyCell.SetPlayersTransform();//دگرگون کردن موقعیت باردی پلیر نشسته

            return;
        }//if (SnakeAndLaddersManager.Head.Mode == SnakeAndLaddersManager.GameMode.Offline)

        // Only online play clears NutMoving here; offline returns above without clearing it.
        SnakeAndLaddersManager.Head.NutMoving = false;
        //اگر بازی به اتمام رسیده باشد.
        if (SnakeAndLaddersManager.Head.network.FinishGame)
        {
            // There is no return after the game ends, so the turn still changes and the player is
            // still seated.
            SnakeAndLaddersManager.Head.FinishGame();
        }//if (SnakeAndLaddersManager.Head.network.FinishGame)
         //اگر جعبه فعلی باردی پلیر نردبان یا مار نباشد
        if (!MyCell.IsSnake && !MyCell.IsLadder)
        {
            SnakeAndLaddersManager.Head.ChangeTurn();
            SnakeAndLaddersManager.Head.Dice.ResetDiceTimer();
        }//if (!MyCell.IsSnake && !MyCell.IsLadder)
        MyCell.SitPlayer(this);
        MyCell.SetPlayersTransform();
    }//public  void FinishSit()

    /// <summary>
    /// this for show anoter players dice onlly on online mode
    /// </summary>
    /// <param name="Dicesprite"> player's dice sprite </param>
    /// <param name="arrey">dice's numbers</param>
    public void TakeDiceForOtherClient(Sprite Dicesprite, List<int> arrey)
    {
        // moveSteps keeps a copy of the received dice numbers until the animation event reads
        // them.
        moveSteps.Clear();
        moveSteps.AddRange(arrey);
        PlayerDicePanelActivity(true);
        DiceAnimIcon.enabled = true;
        DiceAnim.speed = 1;
        DiceIcon.sprite = Dicesprite;
    }

    public void PlayerDicePanelActivity(bool active)
    {
        DicePanel.gameObject.SetActive(active);

    }
    //this called in anim events in last 4s
    public void ShowDiceAndMove()
    {
        DiceAnim.speed = 0;
        DiceAnimIcon.enabled = false;
        // With fewer than two numbers only the animation stops and nothing moves.
        if (moveSteps.Count > 1)
        {
            SnakeAndLaddersManager.Head.players[SnakeAndLaddersManager.Head.turn].SitOnCell(SnakeAndLaddersManager.Head.cells[moveSteps[1]]);
            if (SnakeAndLaddersManager.Head.Mode == SnakeAndLaddersManager.GameMode.Offline)
            { SnakeAndLaddersManager.Head.turn = SnakeAndLaddersManager.Head.server.turn; }

        }


    }

}
