/*
 * Implements the shooting night action for a mafia-team player. RoleExecute checks CanAct, clears
 * any earlier pick with UndoLastTarget, switches the team-wide night act held in MafiaLogic to
 * Shoot, and adds a Killed mark to the target's own action. CancelNightTarget reverses this, but
 * only for the player currently picked. Marks are stored on each player's RoleAction through
 * AddEffect and RemoveEffect. ResetAction clears this player's marks and the done flag.
 */
using System;
using System.Collections.Generic;
using static Mafia_Player;
using static MafiaLogic;

public class Mafia_MafiaAction : IMafiaINightAction
{
    public MafiaLogic head { get; private set; }
    public Mafia_Player Player { get; private set; }
    /// <summary>
    /// Set to AtTheEndOfTheNight here, while the negotiator and reporter actions use RealTime.
    /// </summary>
    public EffectMode ActionExecuteMode { get; }
    public IReadOnlyList<NightEffect> Effects => MarkedEffects;
    public bool Negotiated { get; set; }

    /// <summary>
    /// Effects other actions have placed on this player. Because this is a List, the same effect
    /// can appear more than once, and RemoveEffect drops only one occurrence.
    /// </summary>
    List<NightEffect> MarkedEffects = new List<NightEffect>();

    /// <summary>
    /// The player this action has currently marked, kept so that a new pick or a cancel can remove
    /// that player's Killed mark.
    /// </summary>
    private Mafia_Player _target;

    public bool IsActDone;
    /// <summary>
    /// Never set in this class. While it is false, IsRoleActiveForNight and CanAct both refuse.
    /// </summary>
    public bool IsRoleHasGun;

    /// <summary>
    /// A player converted by Mafia_NegotiationAction gets a new instance of this action with the
    /// value changed to 15. The negotiator's own action uses 10.
    /// </summary>
    public byte GetGunPiority = 20;

    public Mafia_MafiaAction(MafiaLogic head, Mafia_Player player)
    {
        Player = player;
        this.head = head;
        Negotiated = false;
        ActionExecuteMode = EffectMode.AtTheEndOfTheNight;
    }
    public bool IsRoleActiveForNight()
    {
        // No night action is possible before the day stored in head.dayAccessToTarget.
        if (head.Day < head.dayAccessToTarget)
        {
            return false;
        }
        if (Player.HealthState == PlayerHealthState.Alive && IsRoleHasGun)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public bool CanAct(Mafia_Player target)
    {
        // Refuses if either player is dead, the team has already acted, this action is already
        // done, there is no gun, the team chose negotiation, or it is not night.
        if (target.HealthState == PlayerHealthState.Dead || Player.HealthState == PlayerHealthState.Dead || head.MafiaActAtNight|| IsActDone|| !IsRoleHasGun||head.mafiaNightAct == MafiaLogic.MafiaNightAct.Negotiation||head.gameState!=MafiaLogic.GameState.Night)
        {
            return false;
        }
        return true;
    }
    public NightActionResult CancelNightTarget(Mafia_Player target)
    {
        // Only the current target can be cancelled. Any other player gets an empty result.
        if (_target == target)
        {
            NightActionResult result = new NightActionResult { ActorRole = PlayerRole.Mafia, Effect=NightEffect.Killed , actorIndex = Player.Index};

            // UndoLastTarget also resets the team night act to none, so the negotiator's
            // CanNegotiationAct can pass again.
            UndoLastTarget();
            _target = null;
            // Clearing IsActDone lets CanAct pass again, so a new target can be chosen.
            IsActDone = false;
            result.IsActDone = true;

            target.RoleAction.RemoveEffect(NightEffect.Killed);

            result.ActResult = false;
            return result;
        }
        return new NightActionResult();
    }
    public bool CanNegotioate()
    {
        // Players holding this action can never be converted by the negotiator.
        return false;
    }
    public bool IsNegotiated()
    {
        return Negotiated;
    }
    public NightActionResult RoleExecute(Mafia_Player target)
    {
        NightActionResult result = new NightActionResult { ActorRole = PlayerRole.Mafia ,Effect = NightEffect.Killed, actorIndex = Player.Index };
        if (CanAct(target))
        {
            // Removes the Killed mark from any earlier target before marking the new one. _target
            // survives ResetAction, so this also covers a pick left over from a previous night.
            UndoLastTarget();
            // While the act is Shoot, the negotiator's CanNegotiationAct refuses, because it
            // requires the act to be none.
            head.ChangeMafiaNightActMode(MafiaLogic.MafiaNightAct.Shoot);
            result.MafiaNightAct = head.mafiaNightAct;
            _target = target;
            IsActDone = true;
            result.IsActDone = true;
            result.IsActDone = true;
            result.TargetsIndex.Clear();
            result.TargetsIndex.Add(_target.Index);
            // The kill is only recorded as an effect on the target's action. The target's health
            // is not changed here.
            target.RoleAction.AddEffect(NightEffect.Killed);

            result.ActResult = true;
        }
        return result;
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
        // _target is not cleared here, so the next successful RoleExecute still removes the old
        // target's mark.
        MarkedEffects.Clear();
        IsActDone = false;
    }
    private void UndoLastTarget()
    {
        if (_target != null)
        {
            head.ChangeMafiaNightActMode(MafiaLogic.MafiaNightAct.none);
            _target.RoleAction.RemoveEffect(NightEffect.Killed);
        }
    }

}
