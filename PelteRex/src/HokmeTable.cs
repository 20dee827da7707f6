using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
//١. اسکریپت مربوط به روند بازی در هنگام شروع بازی یک دست
public class HokmeTable : MonoBehaviour
{
    public GameObject VectoryPanel;                             //پنل پیروزی بازی
    public UnityEngine.UI.Text team1txt;                        //تکست امتیاز تیم شماره 1
    public UnityEngine.UI.Text team2txt;                        //تکست امتیاز تیم  شماره 2
    public List<RectTransform>  CardsPlace = new();             //محل های قرار گیری کارت های روی میز
    public List<PassoreCard> Cards = new();                     //کارت های روی میز
    public GameObject cardplace;                                //محل کارت های 4 نفر در روی میز
    public RectTransform CancelDragPlace;                       //محل کارت که اگر کارت آقای کاربر روی این محل باشد کارت ناپدید می شود و جای اش را به کارت قبلی می دهد
    public List<HokmePlayer> team_1 = new();                    //اطلاعات بازیکنان تیم شماره 1
    public List<HokmePlayer> team_2 = new();                    //اطلاعات بازیکنان تیم شماره 2
    public PassoreCard.CardMode TableMode;                      //حالت انتخاب شده
    public int team_1_score;                                    //امتیاز تیم شماره 1
    public int team_2_score;                                    //امتیاز تیم شماره 2
    public int team_1_round;                                    //دست تیم شماره 1
    public int team_2_round;                                    //دست تیم شماره 2
    public bool winGame;                                        //برای پایان بازی
    public PassoreCard SelectedCard = new PassoreCard();        //اطلاعات کارت سپاری شده توسط کاربر
    public bool MoveCardAccess;                                 //مجوز حرکت کارت

    public float Cardmovetopvalue;                              //مقدار حرکت عمودی کارت سپاری شده توسط کاربر
    [Header("ForCardsMove")]
    public AnimationCurve CardMoveEase;                         //منحنی حرکت کارت 
    public AnimationCurve CardRotateEase;                       //منحنی چرخش کارت
    /// <summary>
    /// The table mode is applied 0.8 seconds after the call, taken from the server's table state.
    /// </summary>
    public IEnumerator setwinner(bool movecards = true)
    {
        yield return new WaitForSeconds(.8f);
        TableMode = (PassoreCard.CardMode)HokmeManager._head.server.table.tablemode;   // ا دادن نقشه مربوط به تعیین شده توسط سرور به متن نمایش در بالای میز
    }
    public void addScore(PassoreCard best)
    {
    }
    public void addScoretxt(int team1, int team2)                          //اضافه کردن امتیاز به همان تیم برنده شده پنل نتیجه
    {
        // In offline mode the values are shown as they are. In online mode they are swapped for
        // players on seats 1 and 3.
        if (HokmeManager._head.Game_Mode == HokmeManager.GameMode.Offline)
        {
            team_1_round = team1;
            team_2_round = team2;

            HokmeManager._head.hokmewaittingforpickhokme.Team_0_AllScore.text = team_1_round.ToString();
            HokmeManager._head.hokmewaittingforpickhokme.Team_1_AllScore.text = team_2_round.ToString();

            team1txt.text = team_1_round.ToString();
            team2txt.text = team_2_round.ToString();

            // The new-round step runs only when no trump suit is chosen, the game is not a sweep,
            // and the game is not over.
            if (HokmeManager._head.server.Hokme == HokmeLogic.CardMode.none && !HokmeManager._head.server.SarasOrNaras && !HokmeManager._head.server.FinishGame)
            {
                if (HokmeManager._head.server.KingPlayer == HokmeManager._head.PlayerList[0].index || HokmeManager._head.server.KingPlayer == HokmeManager._head.PlayerList[2].index)
                {
                    HokmeManager._head.hokmewaittingforpickhokme.Team_0_DastNumber++;
                }
                else if (HokmeManager._head.server.KingPlayer == HokmeManager._head.PlayerList[1].index || HokmeManager._head.server.KingPlayer == HokmeManager._head.PlayerList[3].index)
                {
                    HokmeManager._head.hokmewaittingforpickhokme.Team_1_DastNumber++;
                }
                // Each team's hand count is capped at 7.
                if (HokmeManager._head.hokmewaittingforpickhokme.Team_0_DastNumber >= 7) //---اگر تعداد دست های روی میز بیشتر مساوی با هفت تا  بود از یک واحد بیشتر نکن
                {
                    HokmeManager._head.hokmewaittingforpickhokme.Team_0_DastNumber = 7;
                }
                if (HokmeManager._head.hokmewaittingforpickhokme.Team_1_DastNumber >= 7)  //--اگر تعداد دست های روی میز بیشتر مساوی با هفت تا  بود از یک واحد بیشتر نکن
                {
                    HokmeManager._head.hokmewaittingforpickhokme.Team_1_DastNumber = 7;
                }

                HokmeManager._head.hokmewaittingforpickhokme.OnHokme();
                // GetScores runs before the cards are reset, while PlayerTurnIndex still points to
                // the seat that won the round.
                HokmeManager._head.Reset_panel.GetScores();
                HokmeManager._head.UselessCard.Clear();
                HokmeManager._head.RestartCards();
                HokmeManager._head.RestartKingIcon();
                HokmeManager._head.turn_panel.NextMatchKing(false);
            }

            //پایان بازی
            if (HokmeManager._head.server.FinishGame)
            {
                HokmeManager._head.UselessCard.Clear();
                HokmeManager._head.RestartCards();
                HokmeManager._head.RestartKingIcon();
                VectoryPanel.SetActive(true);
                // Returns after showing the victory panel, so nothing after it runs at game end.
                return;
            }
        }
        else if (HokmeManager._head.Game_Mode == HokmeManager.GameMode.Online)
        {
            // Seats 0 and 2 see their own team as team 1, while seats 1 and 3 get the two values
            // swapped. This keeps the local team in the first text field.
            if (HokmeManager._head.Client_Index == 0 || HokmeManager._head.Client_Index == 2)
            {
                team_1_round = team1;
                team_2_round = team2;
            }
            else
            {
                team_1_round = team2;
                team_2_round = team1;
            }
            team1txt.text = team_1_round.ToString();
            team2txt.text = team_2_round.ToString();
        }
    }
    public void CheckToWinRound()
    {
        team1txt.text = team_1_round.ToString();
        team2txt.text = team_2_round.ToString();
    }
    public void CancelCardMove()
    {
        cardplace.gameObject.SetActive(false);
        SelectedCardUp(false);
        CancelDragPlace.gameObject.SetActive(false);
    }
    public void Click()
    {
        SelectedCard.OnClick();
    }
    
    public void SelectedCardUp(bool isUp) //بالا آمدن کارت انتخاب شده
    {
        if (SelectedCard != null)
        {
            RectTransform rt = SelectedCard.gameObject.GetComponent<RectTransform>();
            if (isUp)
            {
                // Raises the card from its current height by Cardmovetopvalue and zeroes x.
                // Lowering it returns it to the origin.
                Vector3 pos = new Vector3(0, rt.anchoredPosition.y + Cardmovetopvalue, 0);
                rt.DOAnchorPos(pos, .2f);
            }
            else
            {
                rt.DOAnchorPos(new Vector3(0, 0, 0), .2f);
            }
        }
    }

    public void SelectedCardUpForDragging(bool isUp) //تغییر مکان دادن کارت انتخاب شده برای حرکت 
    {
        if (SelectedCard != null)
        {
            RectTransform rt = SelectedCard.gameObject.GetComponent<RectTransform>();
            if (!isUp)
            {
                rt.anchoredPosition = Vector2.zero;
            }
        }
    }


    public void SetMoveCardAccess(bool isMove)
    {
    }
    
    //حذف موقت کارت در مواقعی که روی میز هست اگر کاربر دوباره کارتی که پاس داده بود را انتخاب کرده باشد
    public void CheckUseLessCardsOnTable()
    {
        // When the table holds more cards than the server reports, the local table cards are
        // handed to the manager for removal.
        if (Cards.Count > HokmeManager._head.network.tableCards.Count)
        {
            HokmeManager._head.removeuesedcards(Cards);
        }

    }
}
