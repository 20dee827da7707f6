/*
 * Drives a seat automatically when Power is on: Play clicks a random playable card after a
 * half-second delay, and PickHokme chooses a random suit from 0 to 3 (Pik to Del).
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpadesBot : MonoBehaviour
{
    public bool Power;
    public SpadesPlayers player;
    /// <summary>
    /// Plays one random active card after half a second. With no active cards, nothing is played.
    /// </summary>
    public IEnumerator Play()
    {
        if (Power && player.Cards.Count > 0)
        {

            List<SpadesCard> cards = new List<SpadesCard>();

            foreach (var item in player.Cards)
            {
                if (item.isactive)
                {

                    cards.Add(item);
                }
            }
            // The card is chosen before the wait; with no active cards the range gives 0, which
            // the check after the wait guards against.
            int pick = UnityEngine.Random.Range(0, cards.Count);
            yield return new WaitForSeconds(0.5f);
            if (cards.Count > 0 && cards[pick] != null)
            {
                cards[pick].OnClick();
            }
        }
    }

    public void PickHokme()
    {
        if (Power)
        {
            SpadesManager._head.NormalHokm( Random.Range(0, 4));
        }
    }

}
