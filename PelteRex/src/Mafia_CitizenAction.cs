/*
 * Night action for the Citizen role, which has no night act: it is never active, RoleExecute only
 * reports the actor with effect None, and cancelling returns an empty result. It still stores
 * effects that other roles place on this player, and it can always be negotiated.
 */
using System;
using System.Collections.Generic;

public class Mafia_CitizenAction: IMafiaINightAction
{
    #region Variables
    private List<NightEffect> MarkedEffects = new List<NightEffect>();
    #endregion

    #region IMafiaINightAction Implementation
    #region varibles
    public MafiaLogic head {get; private set;}
    public Mafia_Player Player {get; private set;}

    public EffectMode ActionExecuteMode {get;}

    /// <summary>
    /// Read-only view over the same list, so effects added later show through it.
    /// </summary>
    public IReadOnlyList<NightEffect> Effects { get { return MarkedEffects; } }

    public bool Negotiated{get;set;}
    #endregion

    public Mafia_CitizenAction(MafiaLogic head, Mafia_Player player)
    {
        this.Player = player;
        this.head = head;
        this.Negotiated = false;
        this.ActionExecuteMode = EffectMode.WithoutEffect;
    }
    public bool IsRoleActiveForNight()
    {
        return false;
    }

    public bool CanNegotioate()
    {
        return true;
    }
    public bool IsNegotiated()
    {
        return this.Negotiated;
    }
    public NightActionResult RoleExecute(Mafia_Player target)
    {
        NightActionResult response = new NightActionResult()
        {
            ActorRole = Mafia_Player.PlayerRole.Citizen,
            Effect = NightEffect.None,
            actorIndex = this.Player.Index,
        };
        return response;
    }

    public NightActionResult CancelNightTarget(Mafia_Player target)
    {
        return new NightActionResult();
    }

    public void AddEffect(NightEffect effect)
    {
        // Duplicates are kept; RemoveEffect takes away one occurrence per call.
        MarkedEffects.Add(effect);
    }
    public void RemoveEffect(NightEffect effect)
    {
        MarkedEffects.Remove(effect);
    }
    public void ResetAction()
    {
        // Clears all marks; this role has no other night state to reset.
        MarkedEffects.Clear();
    }
    #endregion
}
