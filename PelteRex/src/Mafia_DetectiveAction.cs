/*
 * Night action for the Detective: one investigation per night, from day dayAccessToTarget onward.
 * RoleExecute checks CanAct, marks the target Investigated and sets ActResult true for a Bad-team
 * target unless it is the Godfather. IsActDone blocks a second investigation until ResetAction
 * clears it; the act applies in real time and cannot be cancelled.
 */
using System;
using System.Collections.Generic;

public class Mafia_DetectiveAction: IMafiaINightAction
{
    #region Variables
    private List<NightEffect> MarkedEffects = new List<NightEffect>();
    private Mafia_Player _target;
    /// <summary>
    /// Set by a successful investigation and cleared only in ResetAction; while true, CanAct and
    /// IsRoleActiveForNight both return false.
    /// </summary>
    private bool IsActDone;
    #endregion

    #region IMafiaINightAction Implementation
    #region varibles
    public MafiaLogic head {get; private set;}
    public Mafia_Player Player {get; private set;}

    public EffectMode ActionExecuteMode {get;}

    public IReadOnlyList<NightEffect> Effects { get { return MarkedEffects; } }
    
    public bool Negotiated{get;set;}
    #endregion

    public Mafia_DetectiveAction(MafiaLogic head, Mafia_Player player)
    {
        this.Player = player;
        this.head = head;
        this.Negotiated = false;
        this.ActionExecuteMode = EffectMode.RealTime;
    }
    public bool IsRoleActiveForNight()
    {
        if (head.Day < head.dayAccessToTarget){
            return false;}
        if (this.Player.HealthState == Mafia_Player.PlayerHealthState.Alive && !IsActDone)
            return true;
        return false;
    }

    public bool CanAct(Mafia_Player target)
    {
        // Needs both players alive, no investigation yet this night, and the game in Night.
        if (target.HealthState == Mafia_Player.PlayerHealthState.Dead || this.Player.HealthState == Mafia_Player.PlayerHealthState.Dead || IsActDone || head.gameState != MafiaLogic.GameState.Night)
        {
            return false;
        }
        return true;
    }
    public bool CanNegotioate()
    {
        return false;
    }
    public bool IsNegotiated()
    {
        return this.Negotiated;
    }
    public NightActionResult RoleExecute(Mafia_Player target)
    {
        NightActionResult response = new NightActionResult()
        {
            ActorRole = Mafia_Player.PlayerRole.Detective,
            Effect = NightEffect.Investigated,
            actorIndex = this.Player.Index,
        };
        if (CanAct(target))
        {
            IsActDone = true;
            _target = target;
            response.IsActDone = true;
            // Only the single current target is reported.
            response.TargetsIndex.Clear();
            response.TargetsIndex.Add(target.Index);
            _target.RoleAction.AddEffect(NightEffect.Investigated);
            // The Godfather is on the Bad team but reads as false, the same as a good player.
            if (_target.Team == MafiaLogic.GameTeams.Bad && _target.Role != Mafia_Player.PlayerRole.Godfather)
            {
                response.ActResult = true;
            }
            else
            {
                response.ActResult = false;
            }
        }
        // After a successful investigation this is false, since IsActDone was just set.
        response.NightActActivity = this.IsRoleActiveForNight();
        return response;
    }

    public NightActionResult CancelNightTarget(Mafia_Player target)
    {
        // An investigation cannot be undone; an empty result is returned.
        return new NightActionResult();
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
        MarkedEffects.Clear();
        IsActDone = false;
    }


    #endregion
}
