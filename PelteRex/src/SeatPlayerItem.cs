using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One seat icon: occupied by a user, occupied by a bot, or empty.
/// </summary>
public class SeatPlayerItem : MonoBehaviour
{
    [Space(20)]
    public Sprite IsSeatSprite;
    public Sprite EmptySeatSprite;
    public Sprite BotSeatSprite;
    public Image seatImage;
    
    // this section is for Bot int Multiplayer games
    public bool isBot;
    /// <summary>
    /// A null present or a present with IsSeat false shows the empty sprite.
    /// </summary>
    public void SetData(Room room, Present present)
    {
        if (present != null)
        {
            
            if (present.IsSeat == true)
            {
                isBot = false;
                // if bot exist
                if (SelvoroManager.Instance.BotList != null)
                {
                    // for on list botList
                    for (int i = 0; i < SelvoroManager.Instance.BotList.Count; i++)
                    {
                        // if bot is presnet bot
                        if (present.UserId == SelvoroManager.Instance.BotList[i].UserId)
                        {
                            // isBot is cleared before the search, so it reflects only
                            // the present passed to this SetData call.
                            isBot = true;
                            // get out the loop
                            break;
                        }
                    }
                }
                if (!isBot)// user
                {
                    seatImage.sprite = IsSeatSprite;
                }
                else// bot
                {
                    seatImage.sprite = BotSeatSprite;
                }
            }
            else
            {
                seatImage.sprite = EmptySeatSprite;
            }
        }
        else
        {
            seatImage.sprite = EmptySeatSprite;
        }
    }
}
