/*
 * Serializable user profile holding contact and OTP fields, settings, currency and level counters,
 * moderation flags and several friend lists. GetGameLevel passes the per-game level request to the
 * user API, and Clone makes a shallow copy of the whole record.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
[System.Serializable]
public class User
{
    public int Id;
    public string Username;
    public string PhoneNumber;
    public string PhoneNumberNotConfirmed;
    public string PhoneNumberOtp;
    public DateTime? PhoneNumberOtpExp;
    public string Email;
    public string EmailNotConfirmed;
    public string EmailOtp;
    public DateTime? EmailOtpExp;
    public DateTime RegisterDateTime;
    public string Name;
    public string Description;
    public DateTime? BirthDate;
    public byte? Gender;
    public string Avatar;
    public string Language;
    public string TimeZone;
    public bool? SoundEffect;
    public bool? Music;
    public string ReferralCode;
    public long? UserScore;
    public long? UserCoin;
    public long? UserGem;
    public long? UserLevel;
    public bool? IsOnline;
    public DateTime? LastOnlineDateTime;
    public bool? IsBlocked;
    public DateTime? BlockDateTime;
    public DateTime? UnblockDateTime;
    public bool? IsDisable;
    public DateTime? DisableDateTime;
    public bool? IsDelete;
    public DateTime? DeleteDateTime;
    public string DeviceGuid;
    public int? BundleVersionCode;
    public DateTime StartDateTime;
    public bool IsActiveAccount;
    /// <summary>
    /// Each friend relation has its own list, and nothing in this class keeps the lists in step
    /// with one another.
    /// </summary>
    public List<Friend> FavoriteFriends;
    public List<Friend> BlockedFriends;
    public List<Friend> Friends;
    public List<Friend> RequestFriends;
    public List<Friend> ResultFriendList;
    public List<Friend> MutedFriends;
    /// <summary>
    /// CanBeNull marks this list for JetBrains code analysis as possibly null, so check it before
    /// iterating.
    /// </summary>
    [CanBeNull]
    public List<UserGameLevel> UserGameLevel;
    public string UserIp;
    public string UserMacAddress;
    public string userHost;
    public List<Achivement> achivements;
    public TypeUser typeUser;

    public GetOtpType getOtpType;

    /// <summary>
    /// The request's task, for the caller to await: blocking on it from Unity's main thread would
    /// freeze the frame, and the request needs that thread to resume.
    /// </summary>
    public System.Threading.Tasks.Task<List<UserGameLevel>> GetGameLevel(int id) => SelvoroManager.Instance.userApi.GetUserGameLevels(id);

    /// <summary>
    /// MemberwiseClone copies fields shallowly, so the clone shares every list and referenced
    /// object with the original, and changing a friend list through one changes it for the other.
    /// The return type is object, so callers must cast the result to User.
    /// </summary>
    public object Clone()
    {
        return this.MemberwiseClone();
    }
}
