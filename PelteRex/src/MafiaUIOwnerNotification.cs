using static MafiaLogic;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A microphone status banner for the local player only.
/// </summary>
public class MafiaUIOwnerNotification : MonoBehaviour
{
    //بورد پانل نشان دهنده وضعیت باز و بسته نشاون دهنده
    public RectTransform board;
    public RTLTMPro.RTLTextMeshPro notificationText;
    /// <summary>
    /// The list of game phases in which the banner may appear. It can be edited in the inspector.
    /// </summary>
    public List<MafiaLogic.GameState> AllowsStateForNotification = new List<MafiaLogic.GameState>() {
        MafiaLogic.GameState.DayTalking,
        MafiaLogic.GameState.Vindication,
        MafiaLogic.GameState.Execution,
        MafiaLogic.GameState.Night
    };

    public void RefreshState()
    {
        //  برای جنبه بصری بودن در صورتی که بازیکن صاحب اختیار زنده نباشد
        if(MafiaUIGameManager.head.ownerPlayer.state != Mafia_Player.PlayerHealthState.Alive)
        {
            board.gameObject.SetActive(false);
            return;
        }

        //در صورتی که با توجه به مراحل نوبت بازیکن صاحب نقش باشد
        //و یا این فازی باشد که بازیکنان باید با هم صحبت کند
        if (MafiaUIGameManager.head.network.Turn == MafiaUIGameManager.head.ownerPlayer.index
            || (MafiaUIGameManager.head.gameState == MafiaLogic.GameState.Night && MafiaUIGameManager.head.ownerPlayer.roleData.team == GameTeams.Bad))
        {
            //در صورتی که فاز بازی پیام نمایشگر وضیعت موقعیت نوبت روی بازیکن و نوع صدای بازیکن باشد
            if (AllowsStateForNotification.Contains(MafiaUIGameManager.head.gameState) == true)
            {
                board.gameObject.SetActive(true);

                if (MafiaUIGameManager.head.ownerPlayer.IsMicrophoneActive == true)
                {
                    notificationText.text = "صدای شما در حال پخش شدن است.";
                }
                else
                {
                    notificationText.text = "صدای شما قطع است لطفا میکروفون را فعال کنید.";
                }
            }
            //خاموش نمودن پانل در غیر این صورت
            else
            {
                board.gameObject.SetActive(false);
            }
        }
        else
        {
            board.gameObject.SetActive(false);
        }
    }
}
