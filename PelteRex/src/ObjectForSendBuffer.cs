/*
 * Serializable holder with no behavior, pairing an ObjectForSend and its byte payload with send
 * and acknowledgement bookkeeping fields.
 */
using System;

[Serializable]
public class ObjectForSendBuffer
{
    public ObjectForSend objectForSend;
    public int counterDown;
    public DateTime lastDateTime;
    public bool importantData;
    public int userIdForSend;
    public bool ack;
    public int requestAckIndex;
    public byte[] data;

    public string SessionId;
}
