/*
 * Resets player profiles for night: every player's role board is hidden, and each living player
 * shows SleepIcon.
 */
using UnityEngine;

public class MafiaUIProfilesNightStateManageMent : MonoBehaviour
{
    

    public Sprite SleepIcon;

    public void GenerateProfilesState()
    {
        
    }

    public void ResetNightState()
    {
        foreach(MafiaUIPlayer player in MafiaUIGameManager.head.players)
        {
            player.RoleBoard.gameObject.SetActive(false);
            if (player.state == Mafia_Player.PlayerHealthState.Alive)
                player.ShowProfileIcon(SleepIcon, true);
        }
    }
}
