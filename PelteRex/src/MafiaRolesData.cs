/*
 * Asset that describes one Mafia role: its team, when its action runs, its night effect, and its
 * display text and sprites. changeNegotiationNightEffect changes the asset only when its role is
 * Negotiator.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "MafiaRolesData", menuName = "Scriptable Objects/MafiaRolesData")]
public class MafiaRolesData : ScriptableObject
{
    public Mafia_Player.PlayerRole role;
    public MafiaLogic.GameTeams team;
    public EffectMode ActionExecuteMode;
    public NightEffect nightEffect;
    
    public string displayName;
    [TextArea(5,8)]
    public string description;
    public Sprite cardPicture;
    public Sprite icon;
    public Sprite NightIcon;

    public void  changeNegotiationNightEffect(NightEffect newEffect)
    {
        if (role != Mafia_Player.PlayerRole.Negotiator)
            return;

        // Killed moves the action to the end of the night and Negotiated makes it real time; any
        // other effect leaves the asset unchanged.
        if (newEffect == NightEffect.Killed)
        {
            nightEffect = newEffect;
            ActionExecuteMode = EffectMode.AtTheEndOfTheNight;
            return;
        }        
        if (newEffect == NightEffect.Negotiated)
        {
            nightEffect = newEffect;
            ActionExecuteMode = EffectMode.RealTime;
        }
        
    }
}
