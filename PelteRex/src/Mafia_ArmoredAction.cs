/*
 * Night action for the Armored role, which never acts at night and whose only feature is a shield.
 * While HasSheild is true, Killed and KilledBySniper marks placed by other roles' actions are
 * dropped, and the player can be negotiated; every other effect is stored as usual.
 */
using System;
using System.Collections.Generic;

public class Mafia_ArmoredAction: IMafiaINightAction
{
    #region Variables
    private List<NightEffect> MarkedEffects = new List<NightEffect>();
    /// <summary>
    /// Set true in the constructor and never cleared within this class.
    /// </summary>
    public bool HasSheild{get;set;}
    #endregion

    #region IMafiaINightAction Implementation
    #region varibles
    public MafiaLogic head {get; private set;}
    public Mafia_Player Player {get; private set;}

    public EffectMode ActionExecuteMode {get;}

    public IReadOnlyList<NightEffect> Effects { get { return MarkedEffects; } }

    public bool Negotiated{get;set;}
    #endregion
    public Mafia_ArmoredAction(MafiaLogic head, Mafia_Player player)
    {
        HasSheild = true;
        this.Player = player;
        this.head = head;
        this.Negotiated = false;
        this.ActionExecuteMode = EffectMode.WithoutEffect;
    }
    public bool IsRoleActiveForNight()
    {
        return false;
    }

    public bool CanNegotioate(){
        if (HasSheild){
          return true;}
        return false;
    }
    public bool IsNegotiated()
    {
        return this.Negotiated;
    }
    /// <summary>
    /// Only role and actor index are filled; no target is recorded and no effect is applied.
    /// </summary>
    public NightActionResult RoleExecute(Mafia_Player target)
    {
        NightActionResult response = new NightActionResult()
        {
            ActorRole = Mafia_Player.PlayerRole.Armored,
            actorIndex = this.Player.Index,
        };
        return response;
    }

    /// <summary>
    /// Nothing to cancel, so an empty result is returned.
    /// </summary>
    public NightActionResult CancelNightTarget(Mafia_Player target)
    {
        return new NightActionResult();
    }

    public void AddEffect(NightEffect effect)
    {
        // A shielded player never stores a kill mark, so a later RemoveEffect for that kill finds
        // nothing and does nothing.
        if (effect == NightEffect.Killed || effect == NightEffect.KilledBySniper){
        if (HasSheild){
        return;}}
        MarkedEffects.Add(effect);
    }


    public void RemoveEffect(NightEffect effect)
    {
        MarkedEffects.Remove(effect);
    }
    public void ResetAction()
    {
        MarkedEffects.Clear();
    }
    #endregion
}
