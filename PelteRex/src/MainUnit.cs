/*
 * Serializable main unit definition with a double value and an initial amount.
 */
using System;

[Serializable]
public class MainUnit
{
    public int Id;
    public string Name;
    public string Description;
    public double? Value;
    public long? InitialAmount;
    
}
