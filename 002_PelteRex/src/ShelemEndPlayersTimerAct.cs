using UnityEngine;

public class ShelemEndPlayersTimerAct
{

}
