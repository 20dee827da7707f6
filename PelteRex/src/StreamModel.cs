/*
 * Serializable holder for a room id, a user id array and two strings.
 */
using System;

[Serializable]
public class StreamModel
{
    public long roomId;
    public int[] userId;
    public string sdp;
    public string rTCIceCandidateInit;
}
