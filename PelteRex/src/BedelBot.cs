using System.Collections;
using System.Linq;
using UnityEngine;

public class BedelBot : MonoBehaviour
{
    public bool Power;
    public BedelPlayer player;

    /// <summary>
    /// Acts only when Power is set, after a one-second delay. Before the pass it hands on its three
    /// highest cards; afterwards it plays its lowest playable card, so as to take few points.
    /// </summary>
    public IEnumerator Playe()
    {
        if (Power)
        {
            yield return new WaitForSeconds(1);
            if (!player.Isgived)
            {
                foreach (BedelCard card in player.Cards.OrderByDescending(c => c.Score).Take(3).ToList())
                    card.OnClick();
            }
            else
            {
                BedelCard card = player.Cards.Where(c => c.isactive).OrderBy(c => c.Score).FirstOrDefault();
                if (card != null)
                    card.OnClick();
            }
        }
    }
}
