/*
 * Holds the signed-in user's relation to another user and sends relation changes through
 * SelvoroManager.Instance.friendApi. Each request method passes the signed-in user's id from
 * SelvoroManager.Instance.userData and a target FriendId to the API. On a true result, some
 * methods copy the new status, mute or favorite value into the local fields so the object matches
 * the server. Block and UnBlock catch every exception and return false; the other synchronous
 * methods let exceptions propagate. GetDataAsync builds a new Friend from the relationship
 * endpoint and maps its status to a FriendStatusType value.
 */
using System;

[Serializable]

public class Friend
{
    /// <summary>
    /// Id of the user who holds this relation; GetDataAsync fills it with the signed-in user's id.
    /// </summary>
    public int UserId;
    /// <summary>
    /// Id of the other user; the request methods send this value as the target, except
    /// Block(Friend).
    /// </summary>
    public int FriendId;
    /// <summary>
    /// Relation status as a byte. After a successful call, ConfirmRequest sets it to 1, SendRequest
    /// to 2, and UnBlock and RejectRequest to 0. GetDataAsync stores a cast FriendStatusType here.
    /// </summary>
    public byte? FriendStatusId;
    public DateTime? StatusChangeDateTime;
    public bool? Mute;
    public bool? Favorite;

    /// <summary>
    /// Profile fields of the other user; GetDataAsync fills Username, Name and Avatar from the
    /// relationship's user and leaves them null when that user is missing.
    /// </summary>
    public string Username;
    public string Name;
    public string Description;
    public string Avatar;
    public bool IsOnline;
    public DateTime LastOnlineDateTime;

/// <summary>
/// Sends the status value 8 for FriendId and returns whether the API answered true; any exception
/// thrown by the call is turned into false.
/// </summary>
public bool Block()
{
    try
    {
        var result = SelvoroManager.Instance.friendApi.RequestSend(SelvoroManager.Instance.userData.user.Id, this.FriendId, (int)(byte.Parse("8")));
        // The is-true pattern gives false for any result other than true.
        if (result is true)
        {
            return true;
        }
        else return false;
    }
    catch (Exception e)
    {
        return false;
    }


}

    /// <summary>
    /// Same request as Block(), but it targets the given friend's FriendId; a null friend throws
    /// inside the try, so the method returns false.
    /// </summary>
    public bool Block(Friend friend)
    {
        try
        {
            var result = SelvoroManager.Instance.friendApi.RequestSend(SelvoroManager.Instance.userData.user.Id, friend.FriendId, (int)(byte.Parse("8")));
            if (result is true)
            {
                return true;
            }
            else return false;
        }
        catch (Exception e)
        {
            return false;
        }
    }

    /// <summary>
    /// Sends status 0 and, on success, resets FriendStatusId to 0; exceptions become false.
    /// </summary>
    public bool UnBlock()
    {
        try
        {
            var result = SelvoroManager.Instance.friendApi.RequestSend(SelvoroManager.Instance.userData.user.Id, this.FriendId, 0);
            if (result is true)
            {
                this.FriendStatusId = 0;
                return true;
            }
            else return false;
        }
        catch (Exception e)
        {
            return false;
        }
    }

    /// <summary>
    /// Sends status 1 and records it locally on success; exceptions from the API are not caught
    /// here, unlike in Block and UnBlock.
    /// </summary>
    public bool ConfirmRequest()
        {
            var result = SelvoroManager.Instance.friendApi.RequestSend(SelvoroManager.Instance.userData.user.Id, this.FriendId, 1);
            if (result is true)
            {
                this.FriendStatusId = 1;
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Sends status 2 for FriendId and stores it in FriendStatusId on success.
        /// </summary>
        public bool SendRequest()
        {
            var result = SelvoroManager.Instance.friendApi.RequestSend(SelvoroManager.Instance.userData.user.Id, this.FriendId, 2);
            if (result is true)
            {
                this.FriendStatusId = 2;
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Sends the same status 0 as UnBlock, parsed from a string, and clears FriendStatusId on
        /// success.
        /// </summary>
        public bool RejectRequest()
        {
            var result = SelvoroManager.Instance.friendApi.RequestSend(SelvoroManager.Instance.userData.user.Id, this.FriendId, (int)(byte.Parse("0")));
            if (result is true)
            {
                this.FriendStatusId = 0;
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Mute is changed only after the API confirms, so a failed call leaves the old value in
        /// place.
        /// </summary>
        public bool SetMute(bool state)
        {
            var result = SelvoroManager.Instance.friendApi.SetMute(SelvoroManager.Instance.userData.user.Id, this.FriendId, state);
            if (result is true)
            {
                this.Mute = state;
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Favorite is changed only after the API confirms; otherwise the method returns false and
        /// nothing changes.
        /// </summary>
        public bool SetFavorite(bool state)
        {
            var result = SelvoroManager.Instance.friendApi.SetFavorite(SelvoroManager.Instance.userData.user.Id, this.FriendId, state);
            if (result is true)
            {
                this.Favorite = state;
                return true;
            }
            else return false;

        }

        /// <summary>
        /// Fetches the friend list for id and returns its first entry. A null or empty list returns
        /// a new default Friend, not null.
        /// </summary>
        public Friend GetData(int id)
        {
            var result = SelvoroManager.Instance.friendApi.GetFriends(id);
            if (result != null && result.Count > 0)
                return result[0];

            return new Friend();
        }

        /// <summary>
        /// Calls RemoveFromFriend with the flag true and returns its outcome without touching the
        /// local fields.
        /// </summary>
        public bool Remove()
        {
            var result = SelvoroManager.Instance.friendApi.RemoveFromFriend(SelvoroManager.Instance.userData.user.Id, this.FriendId, true);
            if (result is true)
            {
                return true;

            }
            return false;
        }

        /// <summary>
        /// Passes FriendId to ReportFriend with the flag true and returns its outcome.
        /// </summary>
        public bool Report()
        {
            var result = SelvoroManager.Instance.friendApi.ReportFriend(SelvoroManager.Instance.userData.user.Id, this.FriendId, true);
            if (result is true)
            {
                return true;
            }
            return false;
        }




    /// <summary>
    /// The relation to userId as the friend API reports it, its status in FriendStatusType's numbering; null
    /// when the call failed.
    /// </summary>
    public static async System.Threading.Tasks.Task<Friend> GetDataAsync(int userId)
    {
        // Static, so no existing Friend instance is needed to load a relation.
        var result = await SelvoroManager.Instance.friendApi.GetRelationshipAsync(userId);
        // A successful call that carries no value is handled the same way as a failed call.
        if (!result.IsSuccess || result.Value == null)
            return null;
        // Any relationship status other than the four listed maps to FriendStatusType.Error.
        FriendStatusType status = result.Value.status switch
        {
            Selvoro.Model.Friend.RelationshipStatus.Friends => FriendStatusType.Verify,
            Selvoro.Model.Friend.RelationshipStatus.RequestSent => FriendStatusType.Request,
            Selvoro.Model.Friend.RelationshipStatus.RequestReceived => FriendStatusType.PreVerify,
            Selvoro.Model.Friend.RelationshipStatus.Blocked => FriendStatusType.Block,
            _ => FriendStatusType.Error
        };
        // Description, IsOnline and LastOnlineDateTime keep their default values; Mute and
        // Favorite are copied from the result as they are.
        return new Friend
        {
            UserId = SelvoroManager.Instance.userData.user.Id, FriendId = userId, FriendStatusId = (byte)status,
            Mute = result.Value.isMuted, Favorite = result.Value.isFavorite,
            Username = result.Value.user?.username, Name = result.Value.user?.name, Avatar = result.Value.user?.avatar
        };
    }
}
