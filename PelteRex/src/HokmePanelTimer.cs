/*
 * Shows a turn countdown on a slider. startTime reveals the panel, takes TimeToPlay from the
 * network as a number of milliseconds, and sets the deadline to the network StartTime plus that
 * amount. FixedUpdate then sets the slider to the milliseconds left until the value reaches zero.
 * Calling startTime again refills the slider and starts the countdown over.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class HokmePanelTimer : MonoBehaviour
{
    public Slider Timer;
    public DateTime StartMove ;
    public float MovementTime;
    public TimeSpan Time;
    public bool go;

    public void startTime()
    {
        gameObject.SetActive(true);
        Timer.maxValue = HokmeManager._head.network.TimeToPlay;
        MovementTime =   Timer.maxValue ;
        StartMove = HokmeManager._head.network.StartTime;
        // For example, a TimeToPlay of 15000 puts the deadline 15 seconds after StartTime.
        StartMove = StartMove.AddMilliseconds(MovementTime);
        Timer.value = Timer.maxValue;
    }


    public void Start()
    {
        if (HokmeManager._head.Game_Mode == HokmeManager.GameMode.Offline)
            Timer.gameObject.SetActive(false);
    }

    private void FixedUpdate()
    {
        // After the value reaches 0 the countdown stops updating, until startTime sets it back to
        // maxValue.
        if (Timer.value > 0)
        {
            Time =   StartMove.Subtract(Utility.GetUtcNow());
            
            Timer.value = (float)Time.TotalMilliseconds ;
        }
    }

    public IEnumerator HokmeTime(float Time)
    {
        DateTime EndMove =  StartMove.AddMilliseconds(MovementTime);
        TimeSpan Dtime =   EndMove.Subtract(System.DateTime.UtcNow);
        Timer.value = (float)Dtime.TotalMilliseconds ;
        
        // Takes 100 off the slider every 0.1 seconds, which matches milliseconds at real time.
        while (Timer.value > 0)
        {
            Timer.value -= 100;
            SelvoroLog.Log(Timer.value);
            yield return new WaitForSeconds(0.1f);
        }
    }
}
