using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Selvoro.Model.Social
{
    [Serializable]
    public class CreateConversationRequest
    {
        public string name;
        public string description;
        public string avatarPic;

        /// <summary>Selvoro.ConversationType: 1 Private, 2 Group, 3 Channel</summary>
        public int typeId = (int)ConversationType.Private;

        /// <summary>
        /// Starts as an empty list so a request serialized with no members carries an empty array
        /// instead of null.
        /// </summary>
        public List<int> memberIds = new List<int>();
    }

    [Serializable]
    public class ConversationDto
    {
        public long Id;
        public string Name;
        public string Description;

        /// <summary>Group/channel avatar URL; for Private conversations the other user's avatar is typically in OtherUserAvatar.</summary>
        public string AvatarPic;

        public string Type;

        public byte TypeId;

        public string OtherUserName;
        public string OtherUserAvatar;
        public int? OtherUserId;

        public string LastMessagePreview;
        public string LastMessageAt;
        public long? LastMessageId;

        public int UnreadCount;
        public byte UserRole;
        public bool PeerLeft;
        public string RegisterDateTime;
        public bool IsDeleted;
        public bool IsBlocked;

        /// <summary>Populated for Group / Channel conversations; 0 if N/A.</summary>
        public int GameId;

        /// <summary>Room id for group listing; use roomId for sending on group endpoint.</summary>
        public long RoomId;
    }

    [Serializable]
    public class ConversationMember
    {
        public int UserId;
        public byte RoleId;
        public bool IsRemoved;

        /// <summary>Present on API when returning user profiles (can differ from UserId in some clients).</summary>
        public string id;
        public string username;
        public string avatar;
    }

    [Serializable]
    public class AddMemberRequest
    {
        public int UserId;
        /// <summary>
        /// Defaults to role 2 when the caller sets no role.
        /// </summary>
        public byte Role = 2;
    }
}
