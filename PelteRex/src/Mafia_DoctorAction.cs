/*
 * Night action for the Doctor: heals up to HealCount targets per night, two while the day number
 * is 2 or less and one after. Heal marks are placed as targets are picked, while the action's mode
 * resolves them at the end of the night. Picking past the limit drops the oldest pick, and each
 * result lists every current target.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class Mafia_DoctorAction: IMafiaINightAction
{
    #region Variables
    private List<NightEffect> MarkedEffects = new List<NightEffect>();
    /// <summary>
    /// This night's picks in pick order, oldest first, so UndoLastTarget drops the first entry.
    /// </summary>
    private List<Mafia_Player> _targets = new List<Mafia_Player>();
    /// <summary>
    /// Recomputed from head.Day in CanAct and ResetAction rather than counted down per heal.
    /// </summary>
    public byte HealCount;
    #endregion

    #region IMafiaINightAction Implementation
    #region varibles
    public MafiaLogic head {get; private set;}
    public Mafia_Player Player {get; private set;}

    public EffectMode ActionExecuteMode {get;}

    public IReadOnlyList<NightEffect> Effects { get { return MarkedEffects; } }
    
    public bool Negotiated{get;set;}
    #endregion

    public Mafia_DoctorAction(MafiaLogic head, Mafia_Player player)
    {
        this.Player = player;
        this.head = head;
        this.MarkedEffects = new List<NightEffect>();
        this.Negotiated = false;
        this.ActionExecuteMode = EffectMode.AtTheEndOfTheNight;
        SetHealCount(0);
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
        // The limit is refreshed from the current day before each check.
        SetHealCount(head.Day);
        if (target.HealthState == Mafia_Player.PlayerHealthState.Dead || this.Player.HealthState == Mafia_Player.PlayerHealthState.Dead || HealCount <= 0 || head.gameState != MafiaLogic.GameState.Night)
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
            ActorRole = Mafia_Player.PlayerRole.Doctor,
            Effect = NightEffect.Healed,
            actorIndex = this.Player.Index,
        };
        if (CanAct(target))
        {
            // Add first, then trim: with HealCount 1 and A already picked, picking B gives [A, B],
            // UndoLastTarget cancels A, leaving [B].
            _targets.Add(target);
            UndoLastTarget();
            response.IsActDone = true;
            foreach (Mafia_Player target_ in _targets)
            {
                response.TargetsIndex.Add(target_.Index);
            }
            // The mark is placed after trimming, so the dropped pick loses its mark while this one
            // gains one.
            target.RoleAction.AddEffect(NightEffect.Healed);
            response.ActResult = false;
        }
        return response;
    }

    public NightActionResult CancelNightTarget(Mafia_Player target)
    {
        NightActionResult response = new NightActionResult()
        {
            ActorRole = Mafia_Player.PlayerRole.Doctor,
            Effect = NightEffect.Healed,
            actorIndex = this.Player.Index,
        };
        // Only a listed target can be cancelled; anything else gets an empty result.
        if (_targets.Contains(target))
        {
            target.RoleAction.RemoveEffect(NightEffect.Healed);
            _targets.Remove(target);
            UndoLastTarget();
            response.IsActDone = true;
            foreach (Mafia_Player target_ in _targets)
            {
                response.TargetsIndex.Add(target_.Index);
            }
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
        MarkedEffects.Clear();
        _targets.Clear();
        // Clears the picks for a new night and resets the limit from the current day.
        SetHealCount(head.Day);
    }
    #endregion
    public void SetHealCount(byte DayCounter)
    {
        // Day 0, 1 or 2 gives 2 heals; day 3 onward gives 1.
        if (DayCounter <= 2)
        {
            HealCount = 2;
        }
        else
        {
            HealCount = 1;
        }
    }
    /// <summary>
    /// Cancels the oldest pick while there are more picks than HealCount; CancelNightTarget calls
    /// this again, so it repeats until the count fits, each time removing that pick's Healed mark.
    /// </summary>
    private void UndoLastTarget()
    {
        if (_targets.Count > HealCount)
            CancelNightTarget(_targets.First());
    }
}
