/*
 * Shows an incoming sticker on the seat whose MyPlayerIndex equals the action's chair number,
 * looking up the sprite by sticker Name. If the seat, the sticker or the sprite is missing, the
 * method returns silently. The action is stored before these checks, even when it is null.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Sticker_Manager : MonoBehaviour
{
    public StickerSystem stickerSystem;

    public StickerAction action;

    public List<StickerMessage> PlayersStickerMessage = new();

    public void ShowSticker(StickerAction action)
    {
        this.action = action;
        if (action == null || stickerSystem == null || !action.ChairNumber.HasValue)
        {
            return;
        }

        StickerMessage receiver = PlayersStickerMessage.Find(x =>
            x != null && x.MyPlayerIndex == action.ChairNumber.Value);
        StickerSystem.Sticker sticker = stickerSystem.sticker.Find(s => s != null && s.Name == action.Name);
        if (receiver == null || sticker == null || sticker.sprite == null)
        {
            return;
        }

        receiver.StartShow(sticker.sprite);
    }
}
