/*
 * Night shot for the Godfather on behalf of the mafia team. RoleExecute clears any earlier
 * target's mark, switches the shared mafia night act to Shoot and marks the new target Killed; the
 * shot is resolved at the end of the night. Only one target is held, and cancelling it resets the
 * shared act to none.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class Mafia_GodfatherAction: IMafiaINightAction
{
    #region Variables
    /// <summary>
    /// Must be true for CanAct to allow a shot; nothing in this class changes it.
    /// </summary>
    public bool IsRoleHasGun = true;
    public byte GetGunPiority = 100;
    private List<NightEffect> MarkedEffects = new List<NightEffect>();
    /// <summary>
    /// The one player currently shot at; null after a cancel.
    /// </summary>
    private Mafia_Player _target;

    #endregion

    #region IMafiaINightAction Implementation
    #region varibles
    public MafiaLogic head {get; private set;}
    public Mafia_Player Player {get; private set;}

    public EffectMode ActionExecuteMode {get;}

    public IReadOnlyList<NightEffect> Effects { get { return MarkedEffects; } }
    
    public bool Negotiated{get;set;}
    #endregion

    public Mafia_GodfatherAction(MafiaLogic head, Mafia_Player player)
    {
        this.Player = player;
        this.head = head;
        this.Negotiated = false;
        this.ActionExecuteMode = EffectMode.AtTheEndOfTheNight;
    }
    public bool IsRoleActiveForNight()
    {
        if (head.Day < head.dayAccessToTarget){
            return false;}
        if (this.Player.HealthState == Mafia_Player.PlayerHealthState.Alive)
            return true;
        return false;
    }

    public bool CanAct(Mafia_Player target)
    {
        // Refused if either player is dead, head.MafiaActAtNight is set, there is no gun, the
        // mafia chose Negotiation, or it is not Night.
        if (target.HealthState == Mafia_Player.PlayerHealthState.Dead || this.Player.HealthState == Mafia_Player.PlayerHealthState.Dead || head.MafiaActAtNight || !(IsRoleHasGun) || head.mafiaNightAct == MafiaLogic.MafiaNightAct.Negotiation || head.gameState !=MafiaLogic.GameState.Night)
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
            ActorRole = Mafia_Player.PlayerRole.Godfather,
            Effect = NightEffect.Killed,
            actorIndex = this.Player.Index,
        };
        if (CanAct(target))
        {
            // Clears the previous target's Killed mark and the shared act first, so only one
            // player carries this shot's mark.
            UndoLastTarget();
            head.ChangeMafiaNightActMode(MafiaLogic.MafiaNightAct.Shoot);
            response.MafiaNightAct = head.mafiaNightAct;
            _target = target;
            response.IsActDone = true;
            response.IsActDone = true;
            response.TargetsIndex.Clear();
            response.TargetsIndex.Add(_target.Index);
            target.RoleAction.AddEffect(NightEffect.Killed);
            response.ActResult = false;
        }
        return response;
    }

    public NightActionResult CancelNightTarget(Mafia_Player target)
    {
        // Reference comparison: only the current target can be cancelled.
        if (_target == target)
        {
            NightActionResult response = new NightActionResult()
            {
                ActorRole = Mafia_Player.PlayerRole.Godfather,
                Effect = NightEffect.Killed,
                actorIndex = this.Player.Index,
            };
            // Resets the shared act to none and removes the target's Killed mark before the target
            // is dropped.
            UndoLastTarget();
            _target = null;
            response.IsActDone = true;
            target.RoleAction.RemoveEffect(NightEffect.Killed);
            response.ActResult = false;
            return response;
        }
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
        // Only the marks are cleared; _target stays set until it is cancelled or replaced.
        MarkedEffects.Clear();
    }
    #endregion
    /// <summary>
    /// Used before a new shot and on cancel; does nothing when no target is held.
    /// </summary>
    private void UndoLastTarget()
    {
        if (_target != null)
        {
            head.ChangeMafiaNightActMode(MafiaLogic.MafiaNightAct.none);
            _target.RoleAction.RemoveEffect(NightEffect.Killed);
        }
    }
}
