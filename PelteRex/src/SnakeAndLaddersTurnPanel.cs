using UnityEngine;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Networking;
using PelteRex;
using TMPro;
using System.Linq;
using RTLTMPro;

/// <summary>
/// Start panel that spins an arrow to the first player and then opens the board.
/// </summary>
public class SnakeAndLaddersTurnPanel : MonoBehaviour
{
    public int Turn;
    public List<ProfileImage> Profiles = new List<ProfileImage>();
    public List<GameObject> profiles_obj = new List<GameObject>();
    public List<Image> Glows = new List<Image>();
    public int PlayerCount = 6;
    public byte rotationTime, MaximomrotationTime = 5;
    [Header("ForRotation")]
    private float rotateDiraction;
    /// <summary>
    /// Final arrow angle for each seat from 0 to 5, in degrees. Seat 0 uses 1 rather than 0.
    /// </summary>
    private (float, float, float, float, float, float) ArrowRutationForSelectingPlayer = (1, 180.0f, 300, 120, 230, 60);
    public RectTransform Arrow;
    private float TargetPosition;

    public void Awake()
    {
        if (SnakeAndLaddersManager.Head.Mode == SnakeAndLaddersManager.GameMode.Offline)
        {
            // Offline the local server picks the first turn; online it comes from the room's
            // starter chair.
            Turn = SnakeAndLaddersManager.Head.server.GetFirstTurn();
            SnakeAndLaddersManager.Head.turn = Turn;
        }
        else
        {
            this.Turn = SelvoroManager.Instance.gamesManager.ActiveRoom.StarterChairNum.Value;
        }
    }


    private void OnEnable()
    {
        AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":SelectPlayer:Start", null);

    }

    public void LetsStartTurn()
    {
        SelvoroLog.Log(Turn);
        CreateUserProfileInTurnBoard();
        Calculate_the_amount_of_arrow_rotation();
    }

    public void CreateUserProfileInTurnBoard()
    {
        // Hides the seat profiles left over from six. For example, 4 present players hide the last
        // 2.
        int Range = 6 - SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.Count;
        for (int i = 0; i < Range; i++)
        {
            profiles_obj.Last().SetActive(false);
            profiles_obj.Remove(profiles_obj.Last());
        }
    }
    //بررسی می شود که چرخش توسط ان ببازیکن فعلی انجام شده یا خیر
    public IEnumerator CheckEndRotate(int turn)
    {

        // اگر برگ اشاره گر رو به بازیکن جاری اشاره کرده باشد عملیات و فرایند شروع بازی و نمایش پنل او آغاز می شود.
        if (turn == Turn)
        {
            Glows[Turn].gameObject.SetActive(true);
            SnakeAndLaddersManager.Head.PlaySound(SnakeAndLaddersManager.Head.player_Starter, 0.1f);
            SnakeAndLaddersManager.Head.players[turn].Glow.enabled = true;//حرکت در روی تس
            SnakeAndLaddersManager.Head.ProfilesGlow[turn].enabled = true;
            SnakeAndLaddersManager.Head.Dice.Timer.color = SnakeAndLaddersManager.Head.PlayersColor[turn]; //تغییر رنگ تایمر به رنگ متناظر با بازیکن در حال حاظر

            //به اندازه طول کلیپ صوتی صبر کن مزور
            yield return new WaitForSeconds(3f);
            AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":SelectPlayer:End", null);
            //پنل انتخاب باردی پلیر را متوقف کن
            this.gameObject.SetActive(false);

            //هر زمان که بازی در حالت آنلاین است برای اطلاع رساندن عمل فرستاده بزن _ مزور _ اگر بازی آفلاین بود هیچ اتفاقی بیفتد

            if (SnakeAndLaddersManager.Head.Mode == SnakeAndLaddersManager.GameMode.Online)
            {
                AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":Game:Online:Start", null);
                //پیام آمادگی به سرور ارسال کن
                SnakeAndLaddersManager.Head.network.SendReadyToServer();
            }
            else
            {
                AnalyticsManager.LogEvent(SelvoroManager.Instance.gamesManager.ActiveGame.Name + ":Game:Offline:Start", null);
            }

            //نمایش بردهای بازی
            SnakeAndLaddersManager.Head.game_panel.gameObject.SetActive(true);

            //شروع بازی - به نسبت آفلاین یا آنلاین به بازی شروع می کند.
            SnakeAndLaddersManager.Head.StartPlay();
        }//if (turn == Turn)

    }//IEnumerator CheckEndRotate(int turn)

    #region مشخص سازی تصاویر ابتدایی بازیکن و شروع چرخش زمانی که برگ چرخش به بازیکن جاری اشاره می کند
    //برای حالتی که بازیکن در حالت آفلاین است این متد به اتمام زمان چرخش برگ به مدت 3 ثانیه صبر می کند
    public void PlayerTurn_0()
    {
        StartCoroutine(CheckEndRotate(0));
    }//public void PlayerTurn_0()

    //برای حالتی که بازیکن در حالت آفلاین است این متد به اتمام زمان چرخش برگ به مدت 3 ثانیه صبر می کند
    public void PlayerTurn_1()
    {
        StartCoroutine(CheckEndRotate(1));
    }//public void PlayerTurn_1()

    //برای حالتی که بازیکن در حالت آفلاین است این متد به اتمام زمان چرخش برگ به مدت 3 ثانیه صبر می کند
    public void PlayerTurn_2()
    {
        // These guards use PlayerCount, which defaults to 6, so every seat check passes unless it
        // is set lower.
        if (PlayerCount >= 2)
        {
            StartCoroutine(CheckEndRotate(2));
        }
    }//public void PlayerTurn_2()

    //برای حالتی که بازیکن در حالت آفلاین است این متد به اتمام زمان چرخش برگ به مدت 3 ثانیه صبر می کند
    public void PlayerTurn_3()
    {
        if (PlayerCount >= 3)
        {
            StartCoroutine(CheckEndRotate(3));
        }
    }//public void PlayerTurn_3()

    //برای حالتی که بازیکن در حالت آفلاین است این متد به اتمام زمان چرخش برگ به مدت 3 ثانیه صبر می کند
    public void PlayerTurn_4()
    {
        if (PlayerCount >= 4)
        {
            StartCoroutine(CheckEndRotate(4));
        }
    }//public void PlayerTurn_4()

    //برای حالتی که بازیکن در حالت آفلاین است این متد به اتمام زمان چرخش برگ به مدت 3 ثانیه صبر می کند
    public void PlayerTurn_5()
    {
        if (PlayerCount >= 5)
        {
            StartCoroutine(CheckEndRotate(5));
        }
    }//public void PlayerTurn_5()
    #endregion

    #region محاسبه میزان چرخش برگ
    private void Calculate_the_amount_of_arrow_rotation()
    {
        //اگر باردی نفر 1 باشد
        if (Turn == SnakeAndLaddersManager.Head.players[0].index)
        {
            rotateDiraction = ArrowRutationForSelectingPlayer.Item1;
        }//if (Turn == SnakeAndLaddersManager.Head.players[0].index)
         //اگر باردی نفر 2 باشد
        else if (Turn == SnakeAndLaddersManager.Head.players[1].index)
        {
            rotateDiraction = ArrowRutationForSelectingPlayer.Item2;
        }//else if (Turn == SnakeAndLaddersManager.Head.players[1].index)
         //اگر باردی نفر 3 باشد
        else if (Turn == SnakeAndLaddersManager.Head.players[2].index)
        {
            rotateDiraction = ArrowRutationForSelectingPlayer.Item3;
        }//else if (Turn == SnakeAndLaddersManager.Head.players[2].index)
         //اگر باردی نفر 4 باشد
        else if (Turn == SnakeAndLaddersManager.Head.players[3].index)
        {
            rotateDiraction = ArrowRutationForSelectingPlayer.Item4;
        }//if (Turn == SnakeAndLaddersManager.Head.players[3].index)
         //اگر باردی نفر 5 باشد
        else if (Turn == SnakeAndLaddersManager.Head.players[4].index)
        {
            rotateDiraction = ArrowRutationForSelectingPlayer.Item5;
        }//else if (Turn == SnakeAndLaddersManager.Head.players[4].index)
         //اگر باردی نفر 6 باشد
        else if (Turn == SnakeAndLaddersManager.Head.players[5].index)
        {
            rotateDiraction = ArrowRutationForSelectingPlayer.Item6;
        }//else if (Turn == SnakeAndLaddersManager.Head.players[5].index)
        // Range with int arguments excludes the maximum, so the default of 5 gives 3 or 4 extra
        // full turns.
        int TempRand = UnityEngine.Random.Range(3, MaximomrotationTime);
        // For example, seat 1 with 3 extra turns gives 180 + 1080 = 1260 degrees.
        rotateDiraction = rotateDiraction + (360 * TempRand);
        Vector3 targetrotate = new Vector3(Arrow.rotation.x, Arrow.rotation.y, rotateDiraction);
        // The rotation is added to the current angle, so the final angle is only correct if the
        // arrow starts at zero.
        Arrow.DORotate(targetrotate, 2, RotateMode.WorldAxisAdd).SetEase(Ease.OutCirc).OnComplete(() => { StartCoroutine(CheckEndRotate(Turn)); });
    }//private void Calculate_the_amount_of_arrow_rotation()
    #endregion
}
