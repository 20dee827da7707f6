using System;
using UnityEngine;

public class TurnObject
{
    /// <summary>
    /// A byte, so seat numbers run from 0 to 255.
    /// </summary>
    public byte chairNumber ; // شماره صندلی
    public DateTime StartTurnDateTime = new DateTime(); // تاریخ شروع نوبت
    public int LengthTurnMiliSeconds; // طول زمانی نوبت
    public int DelayStartTurn;
}
