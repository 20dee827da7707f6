/*
 * Counts down a turn against a fixed end time, the given start time plus the given length. Because
 * the remainder is measured against the clock each frame rather than accumulated, a timer started
 * late shows less time. StartTimer clears previous state, attaches the optional slider and text,
 * and lets Initialize compute the end. Update then refreshes the UI until the remainder reaches
 * zero and fires OnTimerEnd. StopTimer and ContinueTimer only toggle running, and since the end
 * time is fixed, time keeps passing while the timer is stopped.
 */
using JetBrains.Annotations;
using RTLTMPro;
using System;
using UnityEngine;
using UnityEngine.UI;

public class GamesTimer : MonoBehaviour
{
    private TimeSpan remainingTimeSpan;
    private DateTime endTurnDateTime;
    public int LengthTurnMiliSeconds;
    public DateTime StartTurnDateTime;

    private float totalDurationSeconds = 0.0f;
    private float timeRemaining;
    private bool isRunning = false;
    
    public bool IsTextTimer;
    public bool IsSliderTimer;

    public Slider Timer_Slider;
    public RTLTextMeshPro Timer_Text;

    public Action OnTimerEnd;
    

    void Update()
    {
        if (!isRunning) return;

        remainingTimeSpan = endTurnDateTime - Utility.GetUtcNow();
        timeRemaining = (float)remainingTimeSpan.TotalSeconds;

        if (IsSliderTimer)
        {
            // The slider shows the fraction left; for example, 7.5 s left of 15 s gives 0.5. A
            // zero duration gives 0 instead of dividing by zero.
            Timer_Slider.value = totalDurationSeconds > 0 ? timeRemaining / totalDurationSeconds : 0;
        }

        if (IsTextTimer)
        {
            // Rounds up, so 2.1 s shows 3.
            Timer_Text.text = Mathf.CeilToInt(timeRemaining).ToString();
        }

        // isRunning is cleared before the callback, so one start fires OnTimerEnd at most once.
        if (timeRemaining <= 0)
        {
            timeRemaining = 0;
            isRunning = false;

            OnTimerEnd?.Invoke();
        }
    }

    public void StartTimer(int LengthTurnMiliSeconds, DateTime StartTurnDateTime , [CanBeNull] Slider slider = default , 
        [CanBeNull] RTLTextMeshPro text  = default , [CanBeNull] Action OnTimerEnd = default)
    {
        // Clears the earlier callback and UI, so a previous turn's OnTimerEnd cannot fire for this
        // one.
        CancelTimer();

        // A null slider or text leaves the earlier flag and target as they were.
        if(slider != null)
        {
            IsSliderTimer = true;
            Timer_Slider = slider;
        }

        if(text != null)
        {
            IsTextTimer = true;
            Timer_Text = text;
        }

        this.LengthTurnMiliSeconds = LengthTurnMiliSeconds;
        this.StartTurnDateTime = StartTurnDateTime;

        Initialize();
        // The callback is assigned after CancelTimer has already cleared the old one.
        this.OnTimerEnd = OnTimerEnd;

        isRunning = true; //Start The Timer
    }

    public void StopTimer()
    {
        isRunning = false;
    }

    public void ContinueTimer()
    {

        isRunning = true;
    }

    public void CancelTimer()
    {
        if(Timer_Slider != null)
            Timer_Slider.value = 0;

        if(Timer_Text != null)
            Timer_Text.text = "0";

        totalDurationSeconds = 0.0f;
        timeRemaining = 0.0f;
        isRunning = false;
        OnTimerEnd = null;
    }

    private void Initialize()
    {
        endTurnDateTime = StartTurnDateTime.AddMilliseconds(LengthTurnMiliSeconds);
        // For example, 30000 ms becomes 30 s for both the total and the starting remainder.
        totalDurationSeconds = LengthTurnMiliSeconds / 1000f;
        timeRemaining = totalDurationSeconds;
    }

    public enum TimerMode
    {
        None,
        slider,
        text
    }
}
