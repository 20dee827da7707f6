/*
 * Record of a user's daily main unit change, with its time and amount.
 */
using System;

[Serializable]
public class TransactionDailyMainUnit
{
    public int Id;
    public int? IdUser;
    public int? IdDailyMainUnit;
    public DateTime? ChangeDateTime;
    public long? Amount;
    
}
