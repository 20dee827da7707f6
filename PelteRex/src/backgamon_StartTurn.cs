/*
 * Picks which of two players starts a backgammon match by spinning a wheel, then hands that
 * starting index to the game. The index is fixed in Awake, from the offline logic or the online
 * room, before any spin. The wheel therefore only animates to a sector that matches it. SetTurn is
 * started either when the wheel tween finishes or when a Turn_0/Turn_1 call reaches the random
 * count. SetTurn highlights the starter and writes the turn into the manager. It then opens the
 * game panel offline, or reports readiness to the server online.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;
using UnityEngine.UI;

public class backgamon_StartTurn : MonoBehaviour
{



    /// <summary>
    /// Indexed by turn, so turn must be 0 or 1.
    /// </summary>
    public Image[] Players_Glow = new Image[2];
    public RectTransform WheelRect;
    /// <summary>
    /// Number of Turn_0/Turn_1 calls that must pass before a call matching the starter can start
    /// SetTurn; Awake replaces this value.
    /// </summary>
    private int change_Turn_Time = 8;
    public int turn;
    private int circle_Turn;
    private int change_turn_Number;


    void Awake()
    {
        // Integer Random.Range excludes the upper bound, so the threshold is 4, 5 or 6.
        change_Turn_Time = Random.Range(4, 7);
        if(backgamon_manager.head.GameMode == backgamon_manager.Mode.Offline)
        {
            turn = backgamon_manager.head.server.GetTurn();
        }
        else
        {
            turn = SelvoroManager.Instance.gamesManager.ActiveRoom.StarterChairNum.Value;
        }

    }


    public void OnEnable()
    {
        AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":SelectPlayer:Start");

    }
    public void StartCircleRotation()
    {
        MoveWheel();
    }
    public void Turn_0()
    {
        change_turn_Number++;
        circle_Turn = 0;

        // Each call counts one pass. With a threshold of 5, the fifth or any later call whose
        // index equals turn starts SetTurn. The activeInHierarchy check is there because Unity
        // does not run coroutines on inactive objects.
        if (change_turn_Number >= change_Turn_Time && circle_Turn == turn && gameObject.activeInHierarchy)
        {
            StartCoroutine(SetTurn());
        }

    }
    public void Turn_1()
    {
        change_turn_Number++;
        circle_Turn = 1;


        if (change_turn_Number >= change_Turn_Time && circle_Turn == turn && gameObject.activeInHierarchy)
        {
            StartCoroutine(SetTurn());
        }

    }

    public IEnumerator SetTurn()
    {
       

        backgamon_manager.head.PlaySound(backgamon_manager.head.StarterPlayer_sound, 0.1f);
        Players_Glow[turn].enabled = true;


        yield return new WaitForSeconds(0.5f);
        // The manager's turn is set only after the half-second glow.
        backgamon_manager.head.turn = turn;

        if(backgamon_manager.head.GameMode == backgamon_manager.Mode.Offline)
        {
            AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":SelectPlayer:End");
            AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":Game:Offline:Start");
       

            // The logic hands the first turn to the starter (its SetTurn passes it on from the other chair).
            backgamon_manager.head.server.turn = 1 - turn;
            backgamon_manager.head.server.SetTurn();
            backgamon_manager.head.Factor.StartNutsMovToitsParents();
            backgamon_manager.head.Panel_game.SetActive(true);
            this.gameObject.SetActive(false);
        }
        else
        {
            // Online, the game panel is not opened here; StartPlayWith1901 performs that switch.
            backgamon_manager.head.network.SendReadyToServer();
        }

    }

    /// <summary>
    /// Same panel transition as the offline branch of SetTurn, but logged as an online start.
    /// </summary>
    public void StartPlayWith1901()
    {
        AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":SelectPlayer:End");
        AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":Game:Online:Start");

        backgamon_manager.head.Factor.StartNutsMovToitsParents();
        backgamon_manager.head.Panel_game.SetActive(true);
        this.gameObject.SetActive(false);
    }


    // Players entrance turn part ------------------------
    private void MoveWheel()
    {
        float stand_angle = _CalculatingTheWheelStandAngle(turn);

        // WorldAxisAdd adds the angle to the wheel's current rotation over 3 seconds, easing out,
        // so the end angle also depends on where the wheel started.
        WheelRect.DORotate(new Vector3(0, 0, stand_angle), 3, RotateMode.WorldAxisAdd).SetEase(Ease.OutCirc).OnComplete(() =>
        {
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(SetTurn());
            }
           
        }
        );
    }
    /// <summary>
    /// Adds 2 or 3 full turns to a sector offset: player 0 gets 1 to 44 degrees, player 1 gets 45
    /// to 89. For example, index 1 with 3 turns and an offset of 60 gives 1140 degrees. Any other
    /// index yields whole turns only.
    /// </summary>
    private float _CalculatingTheWheelStandAngle(int FirstPlayerIndex)
    {
        (Vector2 FirtsPlayerRange, Vector2 SecondPlayerRange) = System.ValueTuple.Create(new Vector2(1, 44), new Vector2(45, 89));
        float NewStandAngle = 0;

        NewStandAngle += Random.Range(2, 4) * 360;
        switch (FirstPlayerIndex)
        {
            case 0:
                NewStandAngle += Random.Range(FirtsPlayerRange.x, FirtsPlayerRange.y);
                break;
            case 1:
                NewStandAngle += Random.Range(SecondPlayerRange.x, SecondPlayerRange.y);
                break;


        }


        return NewStandAngle;
    }

    // Players entrance turn part ------------------------
}
