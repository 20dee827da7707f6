/*
 * Fills one player's entry on the victory panel: profile image, name, UI index, role icon, and a
 * death icon shown only for dead players. SetBackBoard picks one of four sprites by two tests:
 * whether the player's team equals winnerTeam, and whether the player is the local owner.
 */
using RTLTMPro;
using UnityEngine;
using UnityEngine.UI;

public class MafiaVictoryPanelBoard : MonoBehaviour
{
    public MafiaUIPlayer player;
    public RectTransform rect;
    
    
    [SerializeField] private ProfileImage profileImage;
    [SerializeField] private Image roleIcon;
    [SerializeField] private Image backBoard;
    [SerializeField] private Image DeathIcon;
    [SerializeField] private RTLTextMeshPro name;
    [SerializeField] private RTLTextMeshPro index;
    
    
    public Sprite ownerWinnerBoard;
    public Sprite ownerLoserBoard;
    public Sprite winnerBoard;
    public Sprite loserBoard;
    public void FillData(byte winnerTeam)
    {
        SetBackBoard(winnerTeam);

        profileImage.SetImageByUser(player.present.user);
        name.text = player.present.user.Name;
        index.text = player.indexInUI.ToString();
        roleIcon.sprite = player.roleData.icon;
        if (player.state==Mafia_Player.PlayerHealthState.Dead)
        {
            DeathIcon.enabled = true;
        }
        else
        {
            DeathIcon.enabled = false;
        }
    }

    private void SetBackBoard(byte winnerTeam)
    {
        // winnerTeam is compared with the team enum's byte value, so callers must pass that same
        // numeric encoding.
        if ((byte)player.roleData.team==winnerTeam)
        {
            
            if (player.IsOwner)
            {
                backBoard.sprite = ownerWinnerBoard;
            }
            else
            {
                backBoard.sprite = winnerBoard;
            }
        }
        else
        {
            if (player.IsOwner)
            {
                backBoard.sprite = ownerLoserBoard;
            }
            else
            {
                backBoard.sprite = loserBoard;
            }
        }
    }
}
