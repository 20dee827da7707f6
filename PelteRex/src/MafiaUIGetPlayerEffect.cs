using UnityEngine;
using static MafiaLogic;
using UnityEngine.UI;

/// <summary>
/// Drives one seat's night-selection overlay: the animator effect, plus the Done and Cancel
/// buttons. RefreshState switches between them according to the mode.
/// </summary>
public class MafiaUIGetPlayerEffect : MonoBehaviour
{
    public enum GetPlayerEffectModes
    {
        ReadyForSelect, SelectedWithDone, SelectedWithCancel,
        // The owner's pick shown with its Done button.
        Selecting = SelectedWithDone
    }

    public Animator effectsAnimations;
    public bool IsSelected;
    public GetPlayerEffectModes Mode;
    [SerializeField]
    MafiaUIPlayer MyPlayer;
    [SerializeField]
    private GameObject Parent;
    [SerializeField]
    public GameObject TargetParent;
    [SerializeField]
    private Button Done;
    [SerializeField]
    private Button Cancel;
    [SerializeField]
    private int _nightEffectValue;


    /// <summary>
    /// Starts hidden and frozen so no effect shows before the first RefreshState call.
    /// </summary>
    private void Awake()
    {
        StopNightEffect();
    }
    /// <summary>
    /// role is the night effect to show on this seat. isOwnerRole decides whether the Done or
    /// Cancel buttons appear, and is true only for the local player's own action.
    /// </summary>
    public void RefreshState(GetPlayerEffectModes newMode, NightEffect role, bool isOwnerRole)
    {
        Mode = newMode;

        switch (Mode)
        {
            case GetPlayerEffectModes.ReadyForSelect:

                IsSelected = false;

                Parent.SetActive(true);
                Done.gameObject.SetActive(false);
                Cancel.gameObject.SetActive(false);

                // At night, an alive seat gets the idle sleep effect if either the local player or
                // this seat is on the Good team. The return skips the StopNightEffect below.
                if (MafiaUIGameManager.head.gameState == MafiaLogic.GameState.Night)
                {
                    //در صورتی که بازیکن صاحب نقش یا این بازیکن در تیم خوب باشد
                    if (MafiaUIGameManager.head.ownerPlayer.roleData.team == GameTeams.Good || MyPlayer.roleData.team == GameTeams.Good)
                    {
                        //برای بازیکنانی که زنده هستند باید این چشمک زدن نمایانگر باشد
                        if (MyPlayer.state == Mafia_Player.PlayerHealthState.Alive)
                        {
                            SetUIEffectSleep();
                            return;
                        }
                    }
                }
                // Every other ReadyForSelect case ends with the effect hidden.
                StopNightEffect();
                break;
            case GetPlayerEffectModes.SelectedWithDone:
                
                // If the local player cannot act tonight, the mode has already changed but nothing
                // else is touched.
                if(MafiaUIGameManager.head.ownerPlayer.CanActAtNight == false)
                {
                    return;
                }
                //بازگردانی وضعیت همه ی بازیکنروا به حالت یا انتخاب نشده
                foreach (var item in MafiaUIGameManager.head.players)
                {
                    //تغییر وضعیت وضعیت بازیکنانی که اکنون در حالت انتخاب هستند
                    if (item.mafiaUIGetPlayerEffect.Mode == GetPlayerEffectModes.SelectedWithDone && item.mafiaUIGetPlayerEffect != this)
                    {
                        // Only one seat may hold SelectedWithDone at a time, so the others drop
                        // back to ReadyForSelect. That branch does not loop over players again, so
                        // the recursion stops after one level.
                        item.mafiaUIGetPlayerEffect.RefreshState(GetPlayerEffectModes.ReadyForSelect, NightEffect.None, false);
                    }
                }

                Parent.SetActive(true);

                SetUIEffect(role);

                //فقط نقش خودتان مردان و زنان بتوانند با همصحبتی هایین افکت را ببنیند
                if (isOwnerRole == true)
                {
                    //نمایش و مخفی کردن درست دکمه های رد و تایید چشمک زدن بازیکنی که انتخاب شده
                    Done.gameObject.SetActive(true);
                    Cancel.gameObject.SetActive(false);
                }
                break;
            // Setting IsSelected here is what makes SendTarget ignore this seat and lets
            // CancelTarget act on it.
            case GetPlayerEffectModes.SelectedWithCancel:

                //تایین وضعیین که بازیکن انتخاب شده
                IsSelected = true;

                Parent.SetActive(true);
                SetUIEffect(role);

                //فقط نقش خودتان مردان و زنان بتوانند با همصحبتی هایین افکت را ببنیند
                if (isOwnerRole == true)
                {
                    //نمایش و مخفی کردن درست دکمه های رد و تایید چشمک زدن بازیکنی که انتخاب شده
                    Done.gameObject.SetActive(false);
                    Cancel.gameObject.SetActive(true);
                }
                break;
            default:
                break;
        }
    }

    //متد  مدیریت کلیک های بازکنان
    public void ClickProfile()
    {
        // Clicks do nothing before day dayAccessToTarget, when the local player or this seat is
        // killed, or when the local player cannot act at night.
        if ((MafiaUIGameManager.head.network.dayCount < MafiaUIGameManager.head.dayAccessToTarget) || MafiaUIGameManager.head.ownerPlayer.state == Mafia_Player.PlayerHealthState.Dead || MyPlayer.state == Mafia_Player.PlayerHealthState.Dead || MafiaUIGameManager.head.ownerPlayer.CanActAtNight == false)
        {
            return;
        }

        // RealTime only previews the pick locally with a Done button. AtTheEndOfTheNight
        // sends the target at once. Any other mode just shows Parent.
        EffectMode effectMode = MafiaUIGameManager.head.ownerPlayer.roleData.ActionExecuteMode;

        Parent.SetActive(true);

        //در صورت اجرا حالت انتخاب هدف
        if (effectMode == EffectMode.RealTime)
        {
            RefreshState(GetPlayerEffectModes.SelectedWithDone, MafiaUIGameManager.head.ownerPlayer.roleData.nightEffect, true);
        }
        //هدف اجاری آن در پایان شب
        else if (effectMode == EffectMode.AtTheEndOfTheNight)
        {
            SendTarget();
        }
    }

    //متد فرستادن نشنانکر هدف
    public void SendTarget()
    {
        // Only an unselected seat is sent, so repeated clicks do not send the same target twice.
        if (IsSelected == false)
        {
            MafiaUIGameManager.head.panelMafiaUIPlayerInputPanelManager.TargetPlayers(MyPlayer.index);
        }
    }

    //متد بازگردانی نشانکر مربوط به هدف اپلای شده
    public void CancelTarget()
    {
        // Only a seat already selected can be cancelled.
        if(IsSelected == true)
        {
            MafiaUIGameManager.head.panelMafiaUIPlayerInputPanelManager.CancelTarget(MyPlayer.index);
        }        
    }

    //متد تغییر افکت ها بر اساس مد
    void SetUIEffect(NightEffect role)
    {
        //در صورتی که بازیکن هدف کشته شده باشد پخش شدن نشانگر
        //و یا در حالت انجام کار عوام جاسوس با کارآگاه بد نه عمل هیجکدام نشاخر نمایان نباشند
        if (MyPlayer.state == Mafia_Player.PlayerHealthState.Dead || (role == NightEffect.Negotiated && MyPlayer.roleData.team == GameTeams.Bad))
        {
            StopNightEffect();
        }
        //در صورت خالی بودن یک بازیکن
        else if (role == NightEffect.None)
        {
            if (MafiaUIGameManager.head.gameState == MafiaLogic.GameState.Night && MyPlayer.roleData.team == GameTeams.Good && MyPlayer.state == Mafia_Player.PlayerHealthState.Alive)
            {
                //پخش شدن نشانگر آرام
                SetUIEffectSleep();
            }
            else
            {
                StopNightEffect();
            }
        }
        //در صورت فعال بودن یک بازیکن
        else
        {
            //در صورت انتخاب شدن بازیکن به هر بازیکن دیگری
            PlayAnimation((int)role);
        }
    }

    //متد برگرداندن افکت های بازیکن به حالت تمام شده
    public void StopNightEffect()
    {
        // The value -2 marks "stopped". It differs from the -1 used by sleep, so the next
        // PlayAnimation call writes the parameter again.
        _nightEffectValue = -2;
        effectsAnimations.gameObject.SetActive(false);
        effectsAnimations.speed = 0;
    }

    //متد فعال کردن افکت اماده باش
    public void SetUIEffectSleep()
    {
        // The value -1 selects the sleep state through the animator's NightEffectValue parameter.
        PlayAnimation(-1);
    }

    //متد پخش انیمیشن افکت واکنش به انتخاب شدن
    void PlayAnimation(int newValue)
    {
        // A killed seat never animates, whichever caller asks.
        if (MyPlayer.state == Mafia_Player.PlayerHealthState.Dead)
        {
            StopNightEffect();
            return;
        }

        effectsAnimations.gameObject.SetActive(true);
        effectsAnimations.speed = 1;

        if (newValue == _nightEffectValue && effectsAnimations.speed > 0) { return; }

        _nightEffectValue = newValue;

        effectsAnimations.SetInteger("NightEffectValue", _nightEffectValue);
        // Update(0) applies the new parameter in this frame instead of waiting for the next
        // animator tick.
        effectsAnimations.Update(0);
    }

}
