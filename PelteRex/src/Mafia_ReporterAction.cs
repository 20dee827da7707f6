/*
 * Implements the reporter's night action, which checks whether a chosen player has been converted
 * by negotiation. It is offered only from head.dayAccessToTarget onward, only while
 * head.NegotiateState.Item1 is set, and only until used. RoleExecute also requires CanReportAct.
 * On success it marks the target Reported and sets ActResult from the target action's
 * IsNegotiated. ResetAction makes it usable again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static Mafia_Player;
using static MafiaLogic;

public class Mafia_ReporterAction : IMafiaINightAction
{
    public MafiaLogic head { get; private set; }
    public Mafia_Player Player { get; private set; }
    public EffectMode ActionExecuteMode { get;}
    public IReadOnlyList<NightEffect> Effects => MarkedEffects;
    public bool Negotiated { get; set; }
    List<NightEffect> MarkedEffects = new List<NightEffect>();

    public bool IsActDone;
    /// <summary>
    /// Never set in this class and starts false. While it is false, CanAct refuses every target.
    /// </summary>
    public bool CanReportAct;

    public Mafia_ReporterAction(MafiaLogic head, Mafia_Player player)
    {
        Player = player;
        this.head = head;
        Negotiated = false;
        ActionExecuteMode = EffectMode.RealTime;
    }
    public bool IsRoleActiveForNight()
    {
        if (head.Day < head.dayAccessToTarget)
        {
            return false;
        }
        // Drops to false as soon as the report is made, because IsActDone is checked here.
        if (Player.HealthState == PlayerHealthState.Alive && head.NegotiateState.Item1 && !IsActDone)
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
        if (target.HealthState == PlayerHealthState.Dead || Player.HealthState == PlayerHealthState.Dead || IsActDone ||head.gameState!=MafiaLogic.GameState.Night||!CanReportAct)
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
        return Negotiated;
    }

    public NightActionResult RoleExecute(Mafia_Player target)
    {
        NightActionResult result=new NightActionResult { ActorRole = PlayerRole.Reporter ,Effect = NightEffect.Reported , actorIndex = Player.Index};
        if (CanAct(target))
        {
            IsActDone = true;
            
            result.IsActDone = true;
            target.RoleAction.AddEffect(NightEffect.Reported);
            // True only for players whose current action carries the Negotiated flag, as set on
            // the Mafia_MafiaAction that conversion creates.
            result.ActResult = target.RoleAction.IsNegotiated();
            result.TargetsIndex.Add(target.Index);
        }
        // After a successful report IsActDone is true, so this returns false.
        result.NightActActivity = IsRoleActiveForNight();
        return result;
    }
    public NightActionResult CancelNightTarget(Mafia_Player target)
    {
        // A report cannot be withdrawn. The Reported mark stays, and an empty result is returned.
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
        // Re-enables the report, subject to CanReportAct and the day and NegotiateState checks.
        IsActDone = false;
    }
}
