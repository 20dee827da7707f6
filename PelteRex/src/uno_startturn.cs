/*
 * Runs the spinning-arrow intro that picks the starting player. On enable, the starting turn is
 * read from the offline server or from the online room's starter chair and copied into the
 * manager. The arrow is then tweened several full turns to land on that player's angle. Completion
 * of the tween starts StartGamePanel, which highlights the starter; offline it then waits two
 * seconds, deals seven cards and hides the intro, while online it only reports ready to the
 * server.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class uno_startturn : MonoBehaviour
{
    /// <summary>
    /// Filled by SetPlayerProfiles in the same order as uno_manager.head.players, so it needs at
    /// least as many entries as there are players.
    /// </summary>
    public List<ProfileImage> Profiles = new List<ProfileImage>();//Animations Parent 

    public GameObject GamePanel;            //Game Input Panels
    public GameObject StartTurn;            //Send Cards To Players, Start Turn

    public uno_player SetTurn0_player;      //Owner Player
    public uno_player SetTurn1_player;
    public uno_player SetTurn2_player;
    public uno_player SetTurn3_player;

    public uno_player SetTurn4_player;
    public uno_player SetTurn5_player;
    public uno_player SetTurn6_player;
    public uno_player SetTurn7_player;

    public int turn;                        //( player index ) whose turn it is at the beginning
    private int rotatenumber;
    private int Maximomrotatenumber = 3;

    #region Arrow For Select Player
    [Header("ForRotation")]
    public RectTransform Arrow;
    private (float Start0_Player,
        float Start1_Player, float Start2_Player, float Start3_Player,
        float Start4_Player, float Start5_Player, float Start6_Player, float Start7_Player) ArrowRutationForSelectingPlayer
        = (270, 310, 0, 45, 90, 130, 180, 230);
    #endregion

    private float TargetPosition;


    public void Awake()
    {
    }

    private void OnEnable()
    {
        AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":SelectPlayer:Start");

        GamePanel.SetActive(true);

        if (uno_manager.head.GameMode == Uno_Modes.GameMode.Offline)
        {
            //Forward uno_manager to uno_startturn
            turn = uno_manager.head.server.turn;
            uno_manager.head.turn = turn;
            SelvoroLog.Log(turn);
        }
        else if (uno_manager.head.GameMode == Uno_Modes.GameMode.Online)
        {
            //Forward uno_manager to uno_startturn
            turn = SelvoroManager.Instance.gamesManager.ActiveRoom.StarterChairNum.Value;
            uno_manager.head.turn = turn;
            uno_manager.head.network.Turn = turn;
            SelvoroLog.Log(turn);
        }

        // Must run after turn is set above, because the arrow target is read from the player with
        // that index.
        Calculate_the_amount_of_arrow_rotation();

    }


    public IEnumerator StartGamePanel()
    {
        AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":SelectPlayer:End");

        if (uno_manager.head.GameMode == Uno_Modes.GameMode.Offline)
        {
            uno_manager.head.PlaySound(uno_manager.head.SoundStartTurn);
            // Offline uses turn as a list position, while the online branch searches by player
            // index, so offline the players list order must match the turn numbering.
            uno_manager.head.players[turn].StartTurn_Profile_Parent.SetActive(true);

            yield return new WaitForSeconds(2);

            GamePanel.SetActive(true);

            uno_manager.head.GiveCards(7);
            StartTurn.SetActive(false);

        }
        else if (uno_manager.head.GameMode == Uno_Modes.GameMode.Online)//first turn for online game
        {
            uno_manager.head.PlaySound(uno_manager.head.SoundStartTurn);

            uno_manager.head.players.Find((p) => p.index == turn).StartTurn_Profile_Parent.SetActive(true);

            // Online no cards are dealt and StartTurn is not hidden here.
            uno_manager.head.network.SendReadyToServer();
        }
    }

    public void SetPlayerProfiles()
    {
        if (uno_manager.head.GameMode == Uno_Modes.GameMode.Offline)
        {
            for (int i = 0; i < uno_manager.head.players.Count; i++)
            {
                Profiles[i].SetImageByUser(uno_manager.head.players[i].present.user);
            }
        }
    }

    public void Calculate_the_amount_of_arrow_rotation()
    {
        SelvoroLog.Log(ArrowRutationForSelectingPlayer.Start0_Player.ToString() + " | " + ArrowRutationForSelectingPlayer.Item2.ToString());

        //Here we determine how much the arrow will be rotated
        var number = Random.Range(5, 7);

        TargetPosition = uno_manager.head.players.Find((p) => p.index == turn).StartTurnZRotation;
        SelvoroLog.Log("__ Start Pos : " + TargetPosition.ToString());

        TargetPosition += (360 * number);
        SelvoroLog.Log("__ After Rotate Aded Pos : " + TargetPosition.ToString());

        // The value is a delta because the tween adds it to the current angle: with
        // StartTurnZRotation 90, number 5 and current z 30, the delta is 90 + 1800 - 30 = 1860,
        // and 30 + 1860 = 1890, five turns plus 90, so the arrow stops at 90 degrees.
        TargetPosition -= Arrow.eulerAngles.z;
        var target = new Vector3(Arrow.rotation.x, Arrow.rotation.y, TargetPosition);

        // The next phase starts only from this callback, so if the tween is killed the game panel
        // never starts.
        Arrow.DORotate(target, 2, RotateMode.WorldAxisAdd).SetEase(Ease.OutCirc).OnComplete(() =>
        {
            StartCoroutine(StartGamePanel());
        });
    }
}
