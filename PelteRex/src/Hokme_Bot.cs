/*
 * Plays for a bot seat. Playe waits one second and, only when Power is on and the game is offline,
 * asks the server for a card position, clicks that card and logs the move. Pickrandom does the
 * same pick at once, with no Power, mode or log step. PickHokme gets the bot's trump choice first
 * and applies it three seconds later.
 */
using System.Linq;
using UnityEngine;

public class Hokme_Bot : MonoBehaviour
{
    public bool Power;
    public HokmePlayer player;
    public System.Collections.IEnumerator Playe()
    {
        if (Power)
        {
            yield return new WaitForSeconds(1);
            
            if(HokmeManager._head.Game_Mode == HokmeManager.GameMode.Offline)
                {
                    // BotPlay must return a position in PassoreCards, because it indexes that list
                    // directly.
                    int cardindex = HokmeManager._head.server.BotPlay();
                    HokmeManager._head.PassoreCards[cardindex].OnClick();
                    // Last throws if the bot's Logs list is empty, so BotPlay has to leave at
                    // least one entry.
                    HokmeManager._head.Offlinelogs.Add(HokmeManager._head.server.Bot.Logs.Last() +","+ HokmeManager._head.PassoreCards[cardindex].gameObject.name);
                    
                }
            
            
        }
    }
    public void Pickrandom()
    {
        int cardindex = HokmeManager._head.server.BotPlay();
        HokmeManager._head.PassoreCards[cardindex].OnClick();
    }
    public void PickHokme()
    {
        StartCoroutine(WaitAndHokmeBot());
    }
    private System.Collections.IEnumerator WaitAndHokmeBot()
    {
            if (Power)
            {
                var hokmmode = (int)HokmeManager._head.server.Bot.PickHokme();
                yield return new WaitForSeconds(3);
                 HokmeManager._head.NormalHokm(hokmmode);
                
            }
    }
}
