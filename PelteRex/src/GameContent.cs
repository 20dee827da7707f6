/*
 * Serializable game content entry with a category id, an icon image and a type byte.
 */
using System;

[Serializable]
public class GameContent
{
    public int Id;
    public string Name;
    public string Description;
    public string Detail;
    public int? CaregorieId;
    public string IconImage;
    public byte? Type;
    
}
