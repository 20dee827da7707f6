/*
 * Outcome of one night action sent back to the caller. actorIndex 255 and ActorRole None mark a
 * result with no actor. NightActActivity starts true.
 */
using System.Collections.Generic;
using static Mafia_Player;
using static MafiaLogic;

public class NightActionResult
{
    public NightEffect Effect;
    public MafiaNightAct MafiaNightAct;
    public bool IsActDone;
    public bool ActResult;
    public PlayerRole ActorRole = PlayerRole.None;
    public bool NightActActivity = true;

    public List<byte> TargetsIndex = new List<byte>();

    public byte actorIndex=255;

    public string Message="";
}
