/*
 * Inspector context-menu actions that drive the game manager for the one assigned player, so
 * challenges, votes and night targets can be triggered by hand without the real UI. Each call acts
 * through the shared MafiaUIGameManager.head.
 */
using UnityEngine;

public class MafiaUiPlayer_Test : MonoBehaviour
{
    [SerializeField]
    MafiaUIPlayer player;
    public byte TargetIndex;
    [ContextMenu("Send Challenge")]
    public void SendChallengeRequest()
    {
        // Works as a toggle: a player with no pending challenge request sends one, and a player
        // who already has one cancels it instead.
        if (!player.IsRequestForChallenge)
            MafiaUIGameManager.head.PlayerGetChallengeRequest(player.index);
        else
            MafiaUIGameManager.head.PlayerCancelChallenge(player.index);
        
    }

    [ContextMenu("Send Vote")]
    public void SendVoteRequest()
    {
        // A vote is only sent or cancelled during Vote or FinalVote. Inquiry sends an inquiry vote
        // with no toggle. Every other game state does nothing.
        if (MafiaUIGameManager.head.gameState == MafiaLogic.GameState.FinalVote || MafiaUIGameManager.head.gameState == MafiaLogic.GameState.Vote)
        {
            if (!player.IsVoted)
                MafiaUIGameManager.head.PlayerSendVoteRequest(player.index);
            else
                MafiaUIGameManager.head.CancelVote(player.index);
        }
        else if (MafiaUIGameManager.head.gameState == MafiaLogic.GameState.Inquiry)
            MafiaUIGameManager.head.PlayerSendInquiryVoteRequest(player.index);
    }

    [ContextMenu("SendNightTarget")]
    public void SendNightTarget()
    {
        // Sends the player's night action at the Inspector-set TargetIndex.
        MafiaUIGameManager.head.SendNightAction(player.index, TargetIndex);
    }
}
