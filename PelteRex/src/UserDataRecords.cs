/*
 * Plain data records for adverts, bots, chests and consumed content items. Classes marked
 * [System.Serializable] can be serialized by Unity. Nullable fields let a value stay null instead
 * of defaulting to zero.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Security.Claims;
using System;

[System.Serializable]
public class Achivement
{    
}

[System.Serializable]
public class Advertise
{
    public int id;

    public string url;

    public string imageUrl;
    public string name;
    public string description;
    public int type;
}

[System.Serializable]
public class Bot
{
    public int Id;
    public int UserId;
    public byte DifficultyGrade;
    /// <summary>
    /// Nullable, unlike DifficultyGrade, so a bot may have no type.
    /// </summary>
    public byte? BotType;
    public User user;
    
    public bool IsEnable;
}

public class Conversation
{   
}

public class ConversationUser
{

}

[System.Serializable]
public class Chest
{
    public int Id;
    public string Name;
    public string Description;
    public int? IdMainUnit;
    /// <summary>
    /// Long and nullable, so a chest may carry no price at all.
    /// </summary>
    public long? Price;
    public double? RewardPercent;
}

[System.Serializable]
public class ChestDetail
{
    public int Id;
    public int? IdChest;
    public int? IdMainUnit;
    public double? MainUnitRewardPercent;
    public State state;

    /// <summary>
    /// Byte-backed with fixed values 0 to 3, so a stored number always maps to the same result.
    /// </summary>
    public enum State : byte
    {
        None = 0,
        Win = 1,
        Lose = 2,
        Draw = 3
    }
}

[System.Serializable]
public class ChestDetailsWeight
{
    public int Id;
    public double? RewardTier;
    public double? Chance;
}

[System.Serializable]
public class ChestGame
{
    public int Id;
    public int? GameId;
    public int? ChestId;
}

[System.Serializable]
public class ConsumeContentItem
{
    public long Id;
    public int IdUser;
    public int? IdGameContentItem;
    public int? Value;
    public DateTime? ConsumeDateTime;
    public string Description;
}
