namespace CyriDex
{
    /// <summary>
    /// Position class, which picks the net: Over (a side has no checkers), Race (no contact left),
    /// Crashed (a side has at most six checkers in play) or Contact.
    /// </summary>
    internal enum PosClass
    {
        Over,
        Race,
        Crashed,
        Contact
    }
}
