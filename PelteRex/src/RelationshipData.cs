/*
 * Groups a user's friend relationships as seven separately settable lists of Friend, one per
 * category, such as friends, blocked, requests, favorites, mutes and sent requests.
 */
using System.Collections.Generic;

public class RelationshipData
{
    public List<Friend> GetListFromServer { get; set; }

    public List<Friend> Friends { get; set; }
    public List<Friend> BlockedLists { get; set; }

    public List<Friend> Requests { get; set; }

    public List<Friend> Favorites { get; set; }

    public List<Friend> Mutes { get; set; }

    public List<Friend> SendRequests { get; set; }
}
