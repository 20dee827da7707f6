/*
 * Links a user to a task id, with a time.
 */
using System;

[Serializable]
public class UserTask
{
    public long Id;
    public int? IdUser;
    public int? IdTask;
    public DateTime? DateTime;
}
