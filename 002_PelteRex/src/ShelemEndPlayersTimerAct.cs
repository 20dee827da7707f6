
public class ShelemEndPlayersTimerAct
{

}
