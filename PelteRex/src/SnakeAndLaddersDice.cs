/*
 * Runs the dice for the current turn, with shared state in SnakeAndLaddersManager.Head (turn,
 * players, cells, network). ClickDice starts a roll: offline it plays the animation at once, and
 * online it asks the server, whose answer arrives through GetDiceResultFromnetwork. Offline,
 * StopDiceAnimation ends the animation and calls TakeDice. TakeDice and the network handler both
 * read a list whose first entry is the dice value and whose optional second entry is the target
 * cell index, and they sit the turn's pawn there. Online, a slider counts down to a deadline that
 * ResetDiceTimer sets.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SnakeAndLaddersDice : MonoBehaviour
{
    public Animator anim;
    public GameObject DiceAnimation;
    public GameObject Blocker;
    public GameObject Black_Background;
    public GameObject Glow;
    public GameObject turn_text;
    public Image Dice_Image;

    public Image Timer;
    /// <summary>
    /// Indexed directly by dice value, so values 1 to 6 fit in seven slots.
    /// </summary>
    public Sprite[] Icons = new Sprite[7];
    public Color BlockDiceColor = Color.darkGray;
    public int DiceValue;
    [Header("Timer Temps")]
    public float MovementTime = 5222;
    public bool Is_6_Have_Gift;
    public Slider timer;
    public DateTime StartMove;
    public TimeSpan Time;
    public void Awake()
    {
        anim.speed = 0;
    }
    public void TakeDice(int Playerindex)
    {
        System.Collections.Generic.List<int> GetTarget = new System.Collections.Generic.List<int>();

        if (SnakeAndLaddersManager.Head.Mode == SnakeAndLaddersManager.GameMode.Offline)
            GetTarget = SnakeAndLaddersManager.Head.server.TakeDice_And_MovePlayer();
        else if (SnakeAndLaddersManager.Head.Mode == SnakeAndLaddersManager.GameMode.Online)
            GetTarget = SnakeAndLaddersManager.Head.network.TargetCellsIndex;

        turn_text.SetActive(false);
        Blocker.SetActive(true);
        // With {4, 17}, the face shows Icons[4] and the owner's pawn sits on cells[17]. A value of
        // 0 returns with the blocker still active.
        DiceValue = GetTarget[0];
        if (DiceValue == 0)
        {
            return;
        }
        SnakeAndLaddersManager.Head.ProfilesGlow[SnakeAndLaddersManager.Head.turn].enabled = false;
        if (GetTarget[0] == 6)
        {
            SnakeAndLaddersManager.Head.PlaySound(SnakeAndLaddersManager.Head.Dice_Get_6);

        }
        else
        {
            SnakeAndLaddersManager.Head.PlaySound(SnakeAndLaddersManager.Head.Dice_Click);
        }
        // Pawns owned elsewhere get the face and targets handed over and do their own move, so the
        // turn is not copied below in that case.
        if (!SnakeAndLaddersManager.Head.players[SnakeAndLaddersManager.Head.turn].IsOwner)
        {
            SnakeAndLaddersManager.Head.players[SnakeAndLaddersManager.Head.turn].TakeDiceForOtherClient(Icons[DiceValue], GetTarget);
            return;
        }
        Dice_Image.sprite = Icons[DiceValue];
        if (GetTarget.Count > 1)
        {

            SnakeAndLaddersManager.Head.players[SnakeAndLaddersManager.Head.turn].SitOnCell(SnakeAndLaddersManager.Head.cells[GetTarget[1]]);
        }
        // The turn is synced from the offline server's turn after every owned roll, including
        // online ones.
        SnakeAndLaddersManager.Head.turn = SnakeAndLaddersManager.Head.server.turn;
    }



    public void GetDiceResultFromnetwork(int DiceValue)
    {
        SnakeAndLaddersManager.Head.Dice.StartDiceAnimation();
        Glow.SetActive(false);

        Black_Background.SetActive(false); Blocker.SetActive(true);
        // For another client's token, StartDiceAnimation has already taken the dice.
        if (!SnakeAndLaddersManager.Head.players[SnakeAndLaddersManager.Head.turn].IsOwner)
            return;
        List<int> GetTarget = SnakeAndLaddersManager.Head.network.TargetCellsIndex;
        if (GetTarget[0] == 6)
        {
            SnakeAndLaddersManager.Head.PlaySound(SnakeAndLaddersManager.Head.Dice_Get_6);
        }
        else
        {
            SnakeAndLaddersManager.Head.PlaySound(SnakeAndLaddersManager.Head.Dice_Click);
        }
        DiceValue = GetTarget[0];
        if (DiceValue == 0)
        {
            return;
        }
        if (SnakeAndLaddersManager.Head.players[SnakeAndLaddersManager.Head.turn].IsOwner)
            Dice_Image.sprite = Icons[DiceValue];
        // Another player's pawn moves when its dice clip ends (SnakeAndLaddersPlayer.ShowDiceAndMove), once.
        if (GetTarget.Count > 1 && SnakeAndLaddersManager.Head.players[SnakeAndLaddersManager.Head.turn].IsOwner)
        {
            SelvoroLog.Log(GetTarget[0] + "," + GetTarget[1]);
            SnakeAndLaddersManager.Head.players[SnakeAndLaddersManager.Head.turn].SitOnCell(SnakeAndLaddersManager.Head.cells[GetTarget[1]]);
        }
    }
    public void FixedUpdate()
    {
        MoveTimer();
    }
    /// <summary>
    /// Called every physics step from FixedUpdate.
    /// </summary>
    public void MoveTimer()
    {
        if (SnakeAndLaddersManager.Head.Mode == SnakeAndLaddersManager.GameMode.Offline)
        {
            if (Timer.fillAmount != 0 && SnakeAndLaddersManager.Head.game_panel.gameObject.activeInHierarchy)
            {
                return;
            }
        }
        else
        {
            // Once the slider reaches zero it stops updating until ResetDiceTimer refills it.
            if (timer.value > 0)
            {
                Time = StartMove.Subtract(Utility.GetUtcNow());
                // Remaining milliseconds plus the network's extra time: a deadline 3000 ms ahead
                // with ExtraTime 500 gives 3500.
                timer.value = (float)(Time.TotalMilliseconds + SnakeAndLaddersManager.Head.network.ExtraTime);
            }
        }
    }
    public void ResetDiceTimer()
    {  
        Timer.color = SnakeAndLaddersManager.Head.PlayersColor[SnakeAndLaddersManager.Head.turn];
        // The maximum is taken from the network in both modes, but the countdown below is only set
        // up online.
        timer.maxValue = SnakeAndLaddersManager.Head.network.TimeToPlay;
        if (SnakeAndLaddersManager.Head.Mode == SnakeAndLaddersManager.GameMode.Online)
        {
            timer.value = timer.maxValue;
            MovementTime =   timer.maxValue;
            
            StartMove = SnakeAndLaddersManager.Head.network.StartTime;
            SelvoroLog.Log( string.Format("2222: StartMove:{0}    MovementTime:{1}",StartMove, MovementTime),null, "ResetDiceTimer", "/var/lib/selvoro-gitlab-runner/builds/89lHFrIJI/0/selvoro-game/selvoro-game/Assets/PelteRex/Games/SnakesAndLadders/Script/SnakeAndLaddersDice.cs", 179);

            // Turns the network start time into a deadline. With TimeToPlay 15000, StartMove ends
            // up 15 seconds after the server's start time.
            StartMove = StartMove.AddMilliseconds(MovementTime);
            SelvoroLog.Log( string.Format("3333: StartMove:{0}    MovementTime:{1}", StartMove, MovementTime), null, "ResetDiceTimer", "/var/lib/selvoro-gitlab-runner/builds/89lHFrIJI/0/selvoro-game/selvoro-game/Assets/PelteRex/Games/SnakesAndLadders/Script/SnakeAndLaddersDice.cs", 181);


        }
    }
    public IEnumerator WaitAndChangeTurn()
    {
        // DiceValue is cleared at once and the turn only changes after the 2-second wait. The
        // method must be run with StartCoroutine to do anything.
        DiceValue = 0;
        yield return new WaitForSeconds(2f);

        SnakeAndLaddersManager.Head.ChangeTurn();
    }

    public void ClickDice()
    {
        if (SnakeAndLaddersManager.Head.Mode == SnakeAndLaddersManager.GameMode.Offline)
        {
            StartDiceAnimation();

        }
        else if (SnakeAndLaddersManager.Head.Mode == SnakeAndLaddersManager.GameMode.Online)
        {
            // The request is sent only on this client's own seat and while no pawn is moving; the
            // animation starts later, when the result comes back.
            if (SnakeAndLaddersManager.Head.turn == SnakeAndLaddersManager.Head.MyPresent.ChairNumber && !SnakeAndLaddersManager.Head.NutMoving)
            {
                SnakeAndLaddersManager.Head.network.SendDiceRequest();
            }
        }

    }
    public void StartDiceAnimation()
    {
        Blocker.SetActive(true);
        if (SnakeAndLaddersManager.Head.players[SnakeAndLaddersManager.Head.turn].IsOwner)
        {
            Dice_Image.enabled = false;
            DiceAnimation.SetActive(true);
            // Awake paused the animator at speed 0, so setting speed 1 here is what makes the dice
            // roll.
            anim.speed = 1;
            return;
        }
        // Other clients' pawns skip the animation and take the result straight away.
        TakeDice(0);
    }
    public void StopDiceAnimation()
    {
        anim.speed = 0;
        Dice_Image.enabled = true;

        // Online, the pawn was already moved by GetDiceResultFromnetwork, so only offline reads
        // the result here.
        if (SnakeAndLaddersManager.Head.Mode == SnakeAndLaddersManager.GameMode.Offline)
        {
            TakeDice(0);
        }
        DiceAnimation.SetActive(false);
    }
}
