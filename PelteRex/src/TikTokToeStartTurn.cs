/*
 * Plays the start-of-match spinner that decides who moves first. In offline mode it takes the
 * starting turn from the offline logic; in online mode it takes the room's starter chair. It then
 * spins the arrow toward that side with DOTween and calls SetTurn when the spin ends. SetTurn
 * changes the manager's turn and then either reports ready to the server (online) or closes the
 * panel and shows the your-turn hint (offline). Viewers close the panel immediately.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
public class TikTokToeStartTurn : MonoBehaviour
{
    public int Turn;
    internal int Rotation;
    internal int RotationMaxValue = 4;
    (float, float) ArrowRutationForSelectingPlayer = (-90f, -270f);
    float TargetPosition;
    public RectTransform Arrow;
    public GameObject GamePanel;
    public Animator anim;



    public void OnEnable()
    {
        // New random stop angles each time the panel opens, one range per side, so the arrow never
        // lands on exactly the same spot.
        ArrowRutationForSelectingPlayer = (Random.Range(-65, -115), Random.Range(-245, -295)); //Player || Enemy
        GamePanel.SetActive(true);
        if (TikTokToeManager.head.Mode == TikTokToeManager.GameMode.Offline)
        {
            TikTokToeManager.head.Turn = (TikTokToeLogic.mode)TikTokToeManager.head.OfflineLogic.GetStartTurn();
            Turn = (byte)TikTokToeManager.head.Turn;
            Calculate_the_amount_of_arrow_rotation();
        }
        else if (TikTokToeManager.head.Mode == TikTokToeManager.GameMode.Online && !TikTokToeManager.head.ClientViewer)
        {
            // Online players take the starter chair from the room and also copy it into the
            // network's turn, so the first confirmed move resolves against it.
            byte turn = SelvoroManager.Instance.gamesManager.ActiveGame.room.StarterChairNum.Value;
            TikTokToeManager.head.Turn = (TikTokToeLogic.mode)turn;
            TikTokToeManager.head.network.turn = (byte)TikTokToeManager.head.Turn;
            Turn = (byte)TikTokToeManager.head.Turn;
            Calculate_the_amount_of_arrow_rotation();
        }
        else if (TikTokToeManager.head.ClientViewer)
        {
            // Viewers skip the spin entirely; the analytics event below still fires.
            gameObject.SetActive(false);
        }
        AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":SelectPlayer:Start");
    }
    public void PlayerTurn()
    {
        // Counts passes; only after 4 of them, and only when the current turn is the side this
        // method checks, does the animator stop and SetTurn start.
        Rotation++;
        if ((byte)TikTokToeManager.head.Turn == 0 && Rotation >= RotationMaxValue)
        {
            anim.speed = 0;
            StartCoroutine(SetTurn());
        }
    }
    public void EnemyTurn()
    {
        Rotation++;
        if (TikTokToeManager.head.Turn == TikTokToeLogic.mode.X && Rotation >= RotationMaxValue)
        {
            anim.speed = 0;
            StartCoroutine(SetTurn());
        }
    }
    /// <summary>
    /// Waits 1s so the arrow's final position is visible. It then switches turn and plays the
    /// starter sound, and after another 0.25s continues according to the game mode.
    /// </summary>
    public IEnumerator SetTurn()
    {
        yield return new WaitForSeconds(1);
        TikTokToeManager.head.ChangeTurn();
        TikTokToeManager.head.YourTurn.enabled = false;
        TikTokToeManager.head.PlaySound(TikTokToeManager.head.player_Starter, 0.1f);
        yield return new WaitForSeconds(0.25f);
        AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":SelectPlayer:End");

        if (TikTokToeManager.head.Mode == TikTokToeManager.GameMode.Online)
        {
            AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":Game:Online:Start");
            TikTokToeManager.head.network.SendReadyToServer();
        }
        else if (TikTokToeManager.head.Mode == TikTokToeManager.GameMode.Offline)
        {
            AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":Game:Offline:Start");
            gameObject.SetActive(false);
            // Offline, only turn 0 shows the your-turn hint.
            if (Turn == 0)
            {
                TikTokToeManager.head.YourTurn.enabled = true;
            }
        }
    }



    public void Calculate_the_amount_of_arrow_rotation()
    {
        SelvoroLog.Log(ArrowRutationForSelectingPlayer.Item1.ToString() + " | " + ArrowRutationForSelectingPlayer.Item2.ToString());
        // Random.Range with ints excludes the upper bound, so the arrow spins 5 or 6 extra full
        // turns.
        int RandomRotation = Random.Range(5, 7);
        if (Turn == 0)
        {
            TargetPosition = ArrowRutationForSelectingPlayer.Item1;
        }
        else if (Turn == 1)
        {
            TargetPosition = ArrowRutationForSelectingPlayer.Item2;
        }
        // Each extra turn subtracts 360: an angle of -90 with 5 turns gives -1890. If Turn is
        // neither 0 nor 1, the previous target is reused.
        TargetPosition = TargetPosition + (-360 * (float)RandomRotation);

        Vector3 targetRotation = new Vector3(Arrow.rotation.x, Arrow.rotation.y, TargetPosition);
        // Rotation is added to the current one over 2s with a decelerating ease, and SetTurn
        // starts when the tween finishes.
        Arrow.DORotate(targetRotation, 2f, RotateMode.WorldAxisAdd).SetEase(Ease.OutCirc).OnComplete(() => StartCoroutine(SetTurn()));
    }


}
