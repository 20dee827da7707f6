/*
 * Implements the negotiator's night action, which has two modes chosen by currentEffect. It starts
 * in Negotiated mode, and ChangeActMode can switch it to Killed. In negotiation mode, a valid
 * target starts a negotiation in MafiaLogic. If the target's action accepts, the target is
 * converted: its team and role change and it gets a new Mafia_MafiaAction, and the team night act
 * becomes Negotiation, which blocks shooting. In kill mode the action behaves like the mafia
 * shooter: it sets the team act to Shoot and marks the target Killed. Both modes read and write
 * the same shared state on head: mafiaNightAct, Players and NegotiateState.
 */
using System.Linq;
using System.Collections.Generic;
using static Mafia_Player;
using static MafiaLogic;

public class Mafia_NegotiationAction : IMafiaINightAction
{
    public MafiaLogic head { get; private set; }
    public Mafia_Player Player { get; private set; }
    public EffectMode ActionExecuteMode { get; }
    public IReadOnlyList<NightEffect> Effects=>MarkedEffects;
    public bool Negotiated { get; set; }
    List<NightEffect> MarkedEffects=new List<NightEffect>();

    private Mafia_Player _target;
    bool IsActDone ;
    public bool IsRoleHasGun;

    /// <summary>
    /// Only ChangeActMode changes this field, and it only ever assigns Negotiated or Killed.
    /// </summary>
    NightEffect currentEffect = NightEffect.Negotiated;

    public byte GetGunPiority = 10;
    public Mafia_NegotiationAction(MafiaLogic head, Mafia_Player player)
    {
        Player = player;
        this.head = head;
        Negotiated = false;
        ActionExecuteMode = EffectMode.RealTime;
    }

    public NightActionResult RoleExecute(Mafia_Player target)
    {
        if(currentEffect==NightEffect.Negotiated)
        {
            return Negotiation(target);
        }
        else if(currentEffect == NightEffect.Killed) {
            return KillWithGun(target);
        }
        // This cannot be reached, because currentEffect only ever holds Negotiated or Killed.
        return null;
    }

    public NightActionResult Negotiation(Mafia_Player target)
    {
        NightActionResult result=new NightActionResult {ActorRole = PlayerRole.Negotiator ,Effect = NightEffect.Negotiated , actorIndex = Player.Index};
        if (CanNegotiationAct(target))
        {
            // The attempt is used up, and StartNegotiation is called, before the target's answer
            // is known. A refused offer therefore still spends this night's action.
            IsActDone = true;
            head.StartNegotiation();
            result.TargetsIndex.Clear();
            result.TargetsIndex.Add(target.Index);
            result.IsActDone = true;
            // The Negotiated mark is added whether or not the target accepts.
            target.RoleAction.AddEffect(NightEffect.Negotiated);

            // All three action classes here return false, so a mafia shooter, a negotiator or a
            // reporter is never converted.
            if (target.RoleAction.CanNegotioate())
            {
                result.ActResult = true;
                target.RoleAction.Negotiated = true;
                // While the act is Negotiation, CanAct and CanKillAct refuse, so no shot follows
                // on this night.
                head.ChangeMafiaNightActMode(MafiaLogic.MafiaNightAct.Negotiation);
                result.MafiaNightAct = head.mafiaNightAct;

                // A successful conversion moves the target to the fenveza and swaps its action for
                // a mafia shooter flagged as negotiated. That action starts without a gun, so
                // IsRoleHasGun must be set elsewhere before it can shoot.
                target.Team=MafiaLogic.GameTeams.Bad;
                target.Role= PlayerRole.Mafia;
                Mafia_MafiaAction newAction = new Mafia_MafiaAction(head,target);
                // The reporter reads this flag through IsNegotiated, so reporting on a converted
                // player gives ActResult true.
                newAction.Negotiated = true;
                newAction.GetGunPiority = 15;
                target.RoleAction = newAction;
            }
            else
            {
                result.ActResult = false;
            }
        }
        // After a successful conversion mafiaNightAct is no longer none, so in negotiation mode
        // this reports false.
        result.NightActActivity = IsRoleActiveForNight();
        return result;
    }

    /// <summary>
    /// Refused once the team has chosen any night act, and also when more than two fenveza players
    /// are alive.
    /// </summary>
    private bool CanNegotiationAct(Mafia_Player target)
    {
        // Example: with three living players on the Bad team, 3 > 2, so the call is refused.
        if(target.HealthState==PlayerHealthState.Dead
            || head.mafiaNightAct!=MafiaLogic.MafiaNightAct.none 
            || Player.HealthState == PlayerHealthState.Dead 
            || IsActDone 
            || head.gameState!=MafiaLogic.GameState.Night
            || head.MafiaActAtNight
            || head.Players.Where(x =>x.Team==MafiaLogic.GameTeams.Bad&& x.HealthState==PlayerHealthState.Alive).Count()>2)
        {
            return false;
        }
        return true;
    }
    private NightActionResult KillWithGun(Mafia_Player target)
    {
        // In kill mode the result names Godfather as the actor role.
        NightActionResult result = new NightActionResult {ActorRole = PlayerRole.Godfather ,Effect = NightEffect.Killed, actorIndex = Player.Index };
        if (CanKillAct(target))
        {
            // Only the last pick stays marked Killed: each call first clears the previous target's
            // mark.
            UndoLastTarget();
            head.ChangeMafiaNightActMode(MafiaLogic.MafiaNightAct.Shoot);
            result.MafiaNightAct = head.mafiaNightAct;
            _target = target;

            result.IsActDone = true;
            result.TargetsIndex.Clear();
            result.TargetsIndex.Add(target.Index);
            target.RoleAction.AddEffect(NightEffect.Killed);

            // In this mode ActResult stays false even when the target is marked.
            result.ActResult = false;
        }
        return result;
    }
    /// <summary>
    /// Negotiation mode is offered only when no negotiation is recorded, a fenveza player is already
    /// dead, and the team has not acted yet.
    /// </summary>
    public bool IsRoleActiveForNight()
    {
        if (head.Day < head.dayAccessToTarget)
        {
            return false;
        }
        if (currentEffect == NightEffect.Negotiated)
        {
            if (!head.NegotiateState.Item1 && Player.HealthState == PlayerHealthState.Alive && head.Players.Any(p=>p.HealthState==PlayerHealthState.Dead&&p.Team==GameTeams.Bad)&&head.mafiaNightAct==MafiaLogic.MafiaNightAct.none)
            {
                return true;
            }
        }
        else if (currentEffect == NightEffect.Killed)
        {
            // In kill mode, only having a gun and being alive matter. The day gate above still
            // applies.
            if (IsRoleHasGun && Player.HealthState == PlayerHealthState.Alive)
            {
                return true;
            }
        }
        return false;
    }

    private bool CanKillAct(Mafia_Player target)
    {
        // KillWithGun never sets IsActDone, so in kill mode repeated calls move the pick rather
        // than being refused. IsActDone only blocks this after a negotiation attempt.
        if (target.HealthState == PlayerHealthState.Dead || IsActDone || Player.HealthState == PlayerHealthState.Dead || head.MafiaActAtNight|| !IsRoleHasGun||head.mafiaNightAct==MafiaLogic.MafiaNightAct.Negotiation||head.gameState!=MafiaLogic.GameState.Night)
        {
            return false;
        }
        return true;
    }
    public NightActionResult CancelNightTarget(Mafia_Player target)
    {
        // Cancelling only applies in kill mode, and only to the player currently picked. Otherwise
        // an empty result is returned.
        if (currentEffect == NightEffect.Killed && _target == target)
        {
            NightActionResult result = new NightActionResult { ActorRole = PlayerRole.Mafia, Effect = NightEffect.Killed, actorIndex=Player.Index };

            UndoLastTarget();
            _target = null;
            result.IsActDone = true;

            target.RoleAction.RemoveEffect(NightEffect.Killed);
            head.ChangeMafiaNightActMode(MafiaLogic.MafiaNightAct.none);

            result.ActResult = false;
            return result;
        }
        return new NightActionResult();
    }

    private void UndoLastTarget()
    {
        if (_target != null)
        {
            _target.RoleAction.RemoveEffect(NightEffect.Killed);
            head.ChangeMafiaNightActMode(MafiaLogic.MafiaNightAct.none);
        }
    }

    public NightEffect ChangeActMode(NightEffect newEffect)
    {
        // A switch to Killed needs IsRoleHasGun. A switch to Negotiated needs this action not to
        // be negotiated. Returning the mode in force tells the caller whether the switch happened.
        // Example: requesting Killed without a gun leaves Negotiated and returns it.
        if (newEffect == NightEffect.Killed && IsRoleHasGun|| newEffect==NightEffect.Negotiated && !Negotiated )
        {
            currentEffect = newEffect;
        }
        return currentEffect;
    }
    public void AddEffect(NightEffect effect)
    {
        MarkedEffects.Add(effect);
    }
    public void RemoveEffect(NightEffect effect)
    {
        MarkedEffects.Remove(effect);
    }
    public void ResetAction()
    {
        // currentEffect is not reset, so the mode chosen stays in force for the next night.
        IsActDone = false;
        MarkedEffects.Clear();
    }

    /// <summary>
    /// Players holding this action can never be converted.
    /// </summary>
    public bool CanNegotioate() {
        return false;
    }
    public bool IsNegotiated()
    {
        return Negotiated;
    }

}
