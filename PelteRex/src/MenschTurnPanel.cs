/*
 * Spins an arrow to pick which player starts a Mensch game, then lights that player's glow, opens
 * the game panel and gives the turn to MenschManager. StartRotate stores the chosen index and
 * scales the pass limit, then Calculate_the_amount_of_arrow_rotation tweens the arrow to that
 * player's angle plus several full turns. When the tween completes, StartGame runs. The
 * Player_N_Point handlers count how often the arrow passes a seat, and they can also start
 * StartGame once the count reaches the limit on the chosen seat. StartGame finally deactivates the
 * panel.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;


public class MenschTurnPanel : MonoBehaviour
{
    /// <summary>
    /// Index of the starting player. It selects the entry in Glows and is passed to
    /// MenschManager.head.SetTurn.
    /// </summary>
    public int Turn;
    /// <summary>
    /// Limit on point passes. StartRotate multiplies it by 4 on every call, so an inspector value
    /// of 3 becomes 12, and a second call would make it 48.
    /// </summary>
    public int Rotate_Maximome_Number;
    public int PlayersCount;
    /// <summary>
    /// Running count of point passes, raised by the Player_N_Point handlers.
    /// </summary>
    public int rotate;

    [Header("ForRotation")]
    float rotateDiraction;
    (float, float, float, float) ArrowRutationForSelectingPlayer = (1, 180, 270, 90);

    public List<Image> Glows = new List<Image>();
    public List<GameObject> PlayersUI = new List<GameObject>();
    public RectTransform Arrow;

    private void Awake()
    {
        // Counts every present in the room, seated or not. Player_1 to Player_3 use it to decide
        // whether their pass counts.
        PlayersCount = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.Count;
    }
    private void OnEnable()
    {
        AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":SelectPlayer:Start");
    }
    public void StartRotate(int StarterPlayerIndex)
    {
        Turn = StarterPlayerIndex;
        Rotate_Maximome_Number *= 4;
        Calculate_the_amount_of_arrow_rotation();
    }
    #region Players_Point
    /// <summary>
    /// Seat 0 is counted unconditionally. The other seats only count when PlayersCount reaches
    /// their number.
    /// </summary>
    public void Player_0_Point()
    {
        rotate++;
        if (0 == Turn && rotate >= Rotate_Maximome_Number)
        {
            SelvoroLog.Log(0);
            StartCoroutine(StartGame());
        }
    }
    public void Player_1_Point()
    {
        if (PlayersCount >= 1)
        {
            rotate++;
            if (1 == Turn && rotate >= Rotate_Maximome_Number)
            {
                SelvoroLog.Log(1);
                StartCoroutine(StartGame());
            }
        }
    }
    public void Player_2_Point()
    {
        if (PlayersCount >= 2)
        {
            rotate++;
            if (2 == Turn && rotate >= Rotate_Maximome_Number)
            {
                SelvoroLog.Log(2);
                StartCoroutine(StartGame());
            }
        }
    }
    public void Player_3_Point()
    {
        if (PlayersCount >= 3)
        {
            rotate++;
            if (3 == Turn && rotate >= Rotate_Maximome_Number)
            {
                SelvoroLog.Log(3);
                StartCoroutine(StartGame());
            }
        }
    }
    #endregion
    /// <summary>
    /// In online mode, SendReady goes out before SetTurn. Deactivating the object at the end hides
    /// the panel once the turn is handed over.
    /// </summary>
    public IEnumerator StartGame()
    {
        Glows[Turn].gameObject.SetActive(true);
        MenschManager.head.PlaySound(MenschManager.head.StartTurn, 0.1f);

        // Keeps the glow and start sound on screen for two seconds before the game panel appears.
        yield return new WaitForSeconds(2f);

        MenschManager.head.GamePanel.SetActive(true);
        if (MenschManager.head.Mode == MenschManager.GameMode.Online)
        {
            MenschManager.head.network.SendReady();
        }
        MenschManager.head.SetTurn(Turn);
        AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":SelectPlayer:End");


        if (MenschManager.head.Mode == MenschManager.GameMode.Online)
        {
            AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":Game:Online:Start");
        }
        else if (MenschManager.head.Mode == MenschManager.GameMode.Offline)
        {
            AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":Game:Offline:Start");
        }
        gameObject.SetActive(false);
    }
    /// <summary>
    /// Hides lobby and in-game slots above the seated count, walking down from slot 3. For example,
    /// 2 seated presents hides slots 3 and 2, 0 hides all four, and more than 3 hides none.
    /// </summary>
    public void ShutDownUselessProfiles()
    {
        List<Present> Presents = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.Where(x => x.IsSeat == true).ToList();
        for (int i = 3; i >= Presents.Count; i--)
        {
            PlayersUI[i].SetActive(false);
            MenschManager.head.PlayersUI_InGamePanel[i].SetActive(false);

        }
        MenschManager.head.SetPlayersNut();
    }
    void Calculate_the_amount_of_arrow_rotation()
    {
        // Turn is compared with each player's index, not its list position. If nothing matches,
        // rotateDiraction keeps its previous value.
        if (Turn == MenschManager.head.players[0].index)
        {
            rotateDiraction = ArrowRutationForSelectingPlayer.Item1;
        }
        else if (Turn == MenschManager.head.players[1].index)
        {
            rotateDiraction = ArrowRutationForSelectingPlayer.Item2;
        }
        else if (Turn == MenschManager.head.players[2].index)
        {
            rotateDiraction = ArrowRutationForSelectingPlayer.Item3;
        }
        else if (Turn == MenschManager.head.players[3].index)
        {
            rotateDiraction = ArrowRutationForSelectingPlayer.Item4;
        }
        // The integer upper bound is exclusive, so Round is 2, 3 or 4.
        int Round = Random.Range(2, 5);
        // For example, if Turn matches players[1] and Round is 3, then 180 + 1080 = 1260 degrees.
        rotateDiraction = rotateDiraction + (360 * Round);
        Vector3 temp = new Vector3(Arrow.rotation.x, Arrow.rotation.y, rotateDiraction);
        // WorldAxisAdd adds the vector to the current rotation, so the final angle is relative to
        // where the arrow already points. OutCirc slows the last part of the two-second spin.
        Arrow.DORotate(temp, 2, RotateMode.WorldAxisAdd).SetEase(Ease.OutCirc).OnComplete(() => { StartCoroutine(StartGame()); });
    }
}
