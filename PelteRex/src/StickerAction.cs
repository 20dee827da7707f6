/*
 * Serializable sticker action record: name, user, optional chair, present, room, content id and
 * time.
 */
using System;

[Serializable]
public class StickerAction
{
    public long Id;
    public string Name;
    public int? IdGameContent;
    public int IdUser;
    public byte? ChairNumber;
    public long? IdPresent;
    public long? IdRoom;
    public DateTime? ActionDateTime;
}
