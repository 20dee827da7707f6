/*
 * Shared enums and constant codes used across the app's screens, network calls and games, most
 * with explicit numeric values.
 */
using System;

public enum ActionType
{
    /// <summary>
    /// Values are explicit and not in ascending order, so a member's number, not its position, is
    /// what converts to and from int.
    /// </summary>
    ListRooms = 112,
    CreaetRoom = 151,
    UpdateRoom = 152,
    CreatePresent = 153,
    SetDown = 155,
    SetUp = 156,
    SetReady = 157,
    ExitPresent = 173,
    StartGame = 159,
}

public enum ApiErrorKind
{
    None = 0,
    Cancelled = 1,
    Timeout = 2,
    Network = 3,
    Auth = 4,
    Http = 5,
    Deserialization = 6,
    Configuration = 7,
    Unknown = 8,
}

public enum ApplicationRunMode
{
    Online = 0,
    Offline = 1,
}

public static class AuthV2ErrorCodes
{
    /// <summary>
    /// These constants are compiled into the code that reads them, so changing a value needs those
    /// callers rebuilt.
    /// </summary>
    public const int DeviceGuidRequired = 1101;
    public const int EmailInUse = 1102;
    public const int PhoneInUse = 1103;
    public const int UsernameInUse = 1104;
    public const int OtpCooldown = 1105;
    public const int OtpWrong = 1106;
    public const int OtpNotSent = 1107;
    public const int UserNotFound = 1108;
    public const int PasswordAlreadySet = 1109;
    public const int WrongOldPassword = 1110;
    public const int OperationFailed = 1111;
    public const int DeviceNotFound = 1112;
    public const int DeviceNotOwned = 1113;
    public const int PasswordNotSet = 1114;
    public const int PasswordIncorrect = 1115;
}

public enum BackgammonDicePlayState
{
    InBoard = 0,
    /// <summary>
    /// default(BackgammonDicePlayState) is InBoard, the zero member, not Dead.
    /// </summary>
    Dead = -1,
    Win = 1,
}

/// <summary>
/// A struct, so assigning or storing it copies every field; a default instance has both flags false
/// and every index 0.
/// </summary>
public struct BackgamonLogic_Undo_Data
{
    public bool Killer;
    public bool Active;
    public int Nut_Index;
    public int Deadnut_Index;
    public int Pass_line_Index;
    public int Front_line_Index;
    public int Dice_Index;
}

public enum CardType
{
    /// <summary>
    /// none is 4, so an uninitialized CardType field reads as pic.
    /// </summary>
    pic = 0,
    del = 1,
    khesht = 2,
    ghishniz = 3,
    none = 4,
}

public enum ConversationTabType
{
    All = 0,
    PrivateChat = 1,
    GameRoom = 2,
}

public enum CurrencyType
{
    Coin = 0,
    Diamond = 1,
    Ticket = 2,
    Cup = 3,
    Star = 4,
}

public enum DialogButtonStyle
{
    Purple = 0,
    Green = 1,
    Red = 2,
    Blue = 3,
    Yellow = 4,
    Orange = 5,
    Disable = 6,
}

/// <summary>
/// With [Flags], HasFlag and ToString treat these values as bits: Normal (3) has the veryEasy and
/// Easy bits set, so Normal.HasFlag(Easy) is true.
/// </summary>
[Flags]
public enum DifficultyGame
{
    no = 0,
    veryEasy = 1,
    Easy = 2,
    Normal = 3,
    Hard = 4,
    veryhard = 5,
}

public enum EffectMode
{
    /// <summary>
    /// Listed first but valued 2; default(EffectMode) is RealTime.
    /// </summary>
    WithoutEffect = 2,
    RealTime = 0,
    AtTheEndOfTheNight = 1,
}

public enum GetOtpType
{
    None = 0,
    PhoneNumber = 1,
    EmailAddress = 2,
    guid = 3,
}

public enum HttpVerbs
{
    Get = 0,
    Post = 1,
    Put = 2,
    Delete = 3,
    Patch = 4,
}

public enum LotteryEventState
{
    NotStarted = 0,
    Active = 1,
    Ended = 2,
}

public enum LotteryPrizeUnlockState
{
    Locked = 0,
    Current = 1,
    Unlocked = 2,
}
