/*
 * Serializable ticket record: owner id, subject, text, registration date, status, category, and a
 * delete flag with its date.
 */
using System;
using System.Collections.Generic;

[Serializable]

public class MessageTicket
{
    public long Id;
    public int  UserId;
    public string Subject;
    public string   Text;
    public DateTime RegisterDate;
    public byte? Status;
    public byte CategoryId;
    public bool? IsDelete;
    public DateTime? DeleteDate;

    public bool Create(MessageTicket messageTicket)
    {
        return false;
    }

    public List<MessageTicket> GetAllTicket(int? id)
    {
        return new List<MessageTicket>();
    }
}
