/*
 * Picks the seat that deals first and then starts each hand. rotate is a random seat from 0 to 3.
 * Each setPlayerN call records the seat currently indicated and runs IndexPlus, which stops the
 * animator once rotatetime reaches 7 and the indicated seat equals rotate, then deals after two
 * seconds. NextMatchKing deals 13 cards per seat from Player_Index, copies the manager's players
 * into the commitment and makes that seat the starter.
 */
using System.Collections;
using UnityEngine;
public class SpadesStarterPlayer : MonoBehaviour
{
    public SpadesCommitment Commitment;
    public SpadesPlayers King;
    public int rotate;
    public int Player_Index = 1;
    public Animator anim;
    public float rotatetime;
    void Start()
    {
        rotate = Random.Range(0, 4);
    }
    public void startTurn()
    {
        rotate = Random.Range(0, 4);
        anim.speed = 1;
    }

    public void setPlayer1()
    {
        Player_Index = 0;
        StartCoroutine(IndexPlus());
    }
    public void setPlayer2()
    {
        Player_Index = 1;
        StartCoroutine(IndexPlus());
    }
    public void setPlayer3()
    {
        Player_Index = 2;
        StartCoroutine(IndexPlus());
    }
    public void setPlayer4()
    {
        Player_Index = 3;
        StartCoroutine(IndexPlus());
    }
    public IEnumerator IndexPlus()
    {
        rotatetime++;
        if (rotate == Player_Index && rotatetime >= 7)
        {
            anim.speed = 0;
            yield return new WaitForSeconds(2);
            NextMatchKing(false);
        }
    }
    public void NextMatchKing(bool OnKingLoose)
    {
        anim.speed = 0;
        if (OnKingLoose)
        {
            // OnKingLoose moves Player_Index on by one seat with wrap-around (3 becomes 0) before
            // dealing.
            indexPlus();
        }
        SpadesManager._head.SetPlayersCard(Player_Index, 13, 1);
        Commitment.PlayerNumber = Player_Index;
        Commitment.PlayerList.Clear();
        Commitment.PlayerList.AddRange(SpadesManager._head.PlayerList);
        SpadesManager._head.StarterPlayer = SpadesManager._head.PlayerList[Player_Index];
        gameObject.SetActive(false);
    }
    public void indexPlus()
    {
        Player_Index++;
        if (Player_Index > 3)
        {
            Player_Index = 0;
        }
    }
    public void Setking(SpadesPlayers player)
    {
        King = SpadesManager._head.PlayerList[player.index];
        SpadesManager._head.StarterPlayer = King;
        SpadesManager._head.PlayerTurnIndex = King.index;
        SpadesManager._head.StarterPlayer.Crown.enabled = true;
        // Seats 0 and 2 form team1 and seats 1 and 3 form team2, so a king at index 3 gives
        // HokmeKing team2.
        if (King.index == 0 || King.index == 2)
        {
            SpadesManager._head.HokmeKing = SpadesManager.king.team1;
        }
        else
        {
            SpadesManager._head.HokmeKing = SpadesManager.king.team2;
        }
    }
}
