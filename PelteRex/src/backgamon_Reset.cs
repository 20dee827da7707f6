/*
 * Round-end score panel. Start fills both profile images and names. The ShowScores coroutine
 * pauses the bots, shows each player's current score after one second, and restores the bot flags
 * after another second. It then adds scores and sets the turn from the local server when offline
 * or from the network when online. Finally it re-enables both timers, passes an empty list to
 * ActiveBlueGlows and hides itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class backgamon_Reset : MonoBehaviour
{
    public ProfileImage Player_0;
    public ProfileImage Player_1;

    public RTLTMPro.RTLTextMeshPro Player_0_Username;
    public RTLTMPro.RTLTextMeshPro Player_1_Username;

    public RTLTMPro.RTLTextMeshPro Player_0_Score;
    public RTLTMPro.RTLTextMeshPro Player_1_Score;

    public bool bot_0;
    public bool bot_1;

    public void Start()
    {
        Player_0.SetImageByUser(backgamon_manager.head.players[0].present.user);
        Player_1.SetImageByUser(backgamon_manager.head.players[1].present.user);

        Player_0_Username.text = backgamon_manager.head.players[0].present.user.Name;
        Player_1_Username.text = backgamon_manager.head.players[1].present.user.Name;
    }

    public IEnumerator ShowScores(int winner = -1 , int value = 1)
    {
        // Bot flags are saved and cleared so neither bot acts during the two one-second waits,
        // then restored.
        bot_0 = backgamon_manager.head.players[0].IsBot;
        bot_1 = backgamon_manager.head.players[1].IsBot;

        backgamon_manager.head.players[0].IsBot = false;
        backgamon_manager.head.players[1].IsBot = false;

        yield return new WaitForSeconds(1f);

        // These are the scores held before the authority's scores are added below.
        Player_0_Score.text = backgamon_manager.head.players[0].Score.ToString();
        Player_1_Score.text = backgamon_manager.head.players[1].Score.ToString();

        yield return new WaitForSeconds(1f);
        backgamon_manager.head.players[0].IsBot = bot_0;
        backgamon_manager.head.players[1].IsBot = bot_1;

        if (backgamon_manager.head.GameMode == backgamon_manager.Mode.Offline)
        {
            // The "+value" indicator goes to the player whose turn the server reports.
            backgamon_manager.head.players[backgamon_manager.head.server.turn].ShowPlusScoreInBoard(value);
            backgamon_manager.head.players[0].AddScore(backgamon_manager.head.server.players[0].Score);
            backgamon_manager.head.players[1].AddScore(backgamon_manager.head.server.players[1].Score);
            backgamon_manager.head.SetTurn(backgamon_manager.head.server.turn);
        }
        else if (backgamon_manager.head.GameMode == backgamon_manager.Mode.Online)
        {
            backgamon_manager.head.players[backgamon_manager.head.network.Turn].ShowPlusScoreInBoard(value);
            backgamon_manager.head.players[0].AddScore(backgamon_manager.head.network.Player_0_Score);
            backgamon_manager.head.players[1].AddScore(backgamon_manager.head.network.Player_1_Score);
            backgamon_manager.head.SetTurn(backgamon_manager.head.network.Turn);
        }

        backgamon_manager.head.players[0].timer.enabled = true;
        backgamon_manager.head.players[1].timer.enabled = true;

        backgamon_manager.head.DiceManager.ActiveBlueGlows(new List<backgamon_nut>());
        // This comes last because coroutines started on this object stop once it is deactivated.
        this.gameObject.SetActive(false);
    }
}
