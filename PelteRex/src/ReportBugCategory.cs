/*
 * Bug report category with a description, an optional game id and a priority.
 */
using System;

[Serializable]

public class ReportBugCategory
{
    public int Id;
    
    public string Description;

    public int? GameId ;

    public short? Priority { get; set; }
}
