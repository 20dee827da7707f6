/*
 * Handles one sniper's night. RoleExecute checks CanAct, marks the target's RoleAction with
 * KilledBySniper and spends a shot; CancelNightTarget takes back both the mark and the shot;
 * ResetAction clears the per-night flags so the sniper may act again next night. The kill is
 * recorded on the target's own effect list through AddEffect and RemoveEffect. The sniper keeps
 * its last target in _target so that a later shot can strip the old mark first.
 */
using System;
using System.Collections.Generic;
using static Mafia_Player;
using static MafiaLogic;

/// <summary>
/// Sniper with a limited number of shots, resolved at the end of the night with its own
/// KilledBySniper mark.
/// </summary>
public class Mafia_SniperAction : IMafiaINightAction
{
    public MafiaLogic head { get; }
    public Mafia_Player Player { get; private set; }
    public EffectMode ActionExecuteMode { get; }
    /// <summary>
    /// A read-only view over the same list that AddEffect and RemoveEffect change. Nothing prevents
    /// a duplicate effect, and RemoveEffect drops only one copy.
    /// </summary>
    public IReadOnlyList<NightEffect> Effects => MarkedEffects;
    public bool Negotiated { get; set; }
    List<NightEffect> MarkedEffects = new List<NightEffect>();

    private Mafia_Player _target;
    public bool IsActDone;
    /// <summary>
    /// Used up when a shot is taken and given back when the shot is cancelled, so cancelling costs
    /// nothing.
    /// </summary>
    public byte ShotCount=2;

    public Mafia_SniperAction(MafiaLogic head, Mafia_Player player)
    {
        Player = player;
        this.head = head;
        Negotiated = false;
        // The action resolves at the end of the night, not at the moment it is chosen.
        ActionExecuteMode = EffectMode.AtTheEndOfTheNight;
    }


    public bool IsRoleActiveForNight() {
        // The sniper stays inactive until head.Day reaches head.dayAccessToTarget, however many
        // shots remain.
        if (head.Day < head.dayAccessToTarget)
        {
            return false;
        }
        if (Player.HealthState == PlayerHealthState.Alive && ShotCount>0)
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
        // Any one of these blocks the shot: a dead target, a dead sniper, a phase other than
        // Night, no shots left, or a shot already taken this night.
        if (target.HealthState == PlayerHealthState.Dead || Player.HealthState == PlayerHealthState.Dead|| head.gameState!=MafiaLogic.GameState.Night||ShotCount==0||IsActDone)
        {
            return false;
        }
        return true;
    }
    public NightActionResult RoleExecute(Mafia_Player target)
    {
        // The result is built before the check, so a refused shot still returns it, with IsActDone
        // left false and no targets.
        NightActionResult result = new NightActionResult { ActorRole = PlayerRole.Sniper ,Effect = NightEffect.KilledBySniper , actorIndex = Player.Index};
        if (CanAct(target))
        {
            // _target survives ResetAction, so this removes the mark from the previous target
            // before the new one is stored.
            UndoLastTarget();
            _target = target;
            IsActDone = true;
            // Example: with 2 shots, one shot leaves 1, and cancelling it brings the count back to
            // 2.
            ShotCount--;
            result.IsActDone = true;

            result.ActResult = false;

            // The kill goes onto the target's action as an effect, not onto the sniper's own list.
            target.RoleAction.AddEffect(NightEffect.KilledBySniper);
            result.IsActDone = true;
            result.TargetsIndex.Clear();
            result.TargetsIndex.Add(_target.Index);
        }
        return result;
    }
    /// <summary>
    /// Cleared _target before UndoLastTarget, so that call does nothing here.
    /// </summary>
    public NightActionResult CancelNightTarget(Mafia_Player target)
    {
        // Only the player currently targeted can be cancelled; for any other player an empty
        // result comes back and nothing changes.
        if (_target == target)
        {
            _target.RoleAction.RemoveEffect(NightEffect.KilledBySniper);

            _target = null;
            IsActDone = false;
            ShotCount++;

            NightActionResult result = new NightActionResult { ActorRole = PlayerRole.Sniper, Effect = NightEffect.KilledBySniper, actorIndex = Player.Index };
            UndoLastTarget();

            result.IsActDone = true;
            result.TargetsIndex.Remove(target.Index);
            result.ActResult = false;
            return result;
        }
        return new NightActionResult();
    }

    public bool CanNegotioate() {
        return false;
    }
    public bool IsNegotiated()
    {
        return Negotiated;
    }

    public void AddEffect(NightEffect effect)
    {
        MarkedEffects.Add(effect);
    }
    public void RemoveEffect(NightEffect effect)
    {
        MarkedEffects.Remove(effect);
    }
    /// <summary>
    /// Clears effects and the acted flag for a new night but keeps _target and ShotCount, so spent
    /// shots stay spent.
    /// </summary>
    public void ResetAction()
    {
        MarkedEffects.Clear();
        IsActDone = false;
    }
    private void UndoLastTarget()
    {
        if (_target != null)
        {
            _target.RoleAction.RemoveEffect(NightEffect.KilledBySniper);
        }
    }
}
