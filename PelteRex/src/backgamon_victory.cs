using System.Collections;
using RTLTMPro;
using UnityEngine;

/// <summary>
/// End-of-match panel: winner and loser with their match scores, and the win or loss sound for
/// the local player.
/// </summary>
public class backgamon_victory : MonoBehaviour
{
    public ProfileImage Winner_Image;
    public ProfileImage Loser_Image;
    public RTLTextMeshPro Winner_Name;
    public RTLTextMeshPro Loser_Name;
    public RTLTextMeshPro Winner_Score;
    public RTLTextMeshPro Loser_Score;
    public RTLTextMeshPro StateText;

    public IEnumerator fillVictoryPanelData(backgamon_player winner, backgamon_player loser, float delay = 0.7f)
    {
        yield return new WaitForSeconds(delay);
        var head = backgamon_manager.head;
        string game = SelvoroManager.Instance.gamesManager.ActiveGame.Name;
        AnalyticsManager.LogEvent(game + ":Game:" + head.GameMode + ":End");
        AnalyticsManager.LogEvent(game + ":Result:Start");
        gameObject.SetActive(true);

        Winner_Image.SetImageByUser(winner.present.user);
        Loser_Image.SetImageByUser(loser.present.user);
        Winner_Name.text = winner.present.user.Name;
        Loser_Name.text = loser.present.user.Name;
        Winner_Score.text = MatchScore(winner).ToString();
        Loser_Score.text = MatchScore(loser).ToString();

        bool won = winner.present == head.MyPresent;
        StateText.text = won ? "شما بردید" : "شما باختید";
        head.PlaySound(won ? head.Win_sound : head.Loos_sound, 0.1f);
    }

    /// <summary>
    /// The final score comes from the local logic offline and from the server's last message online.
    /// </summary>
    private int MatchScore(backgamon_player player)
    {
        var head = backgamon_manager.head;
        if (head.GameMode == backgamon_manager.Mode.Offline)
            return head.server.players[player.index].Score;
        return player.index == 0 ? head.network.Player_0_Score : head.network.Player_1_Score;
    }
}
