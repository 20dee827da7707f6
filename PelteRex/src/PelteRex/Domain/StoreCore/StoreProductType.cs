namespace PelteRex.Domain.StoreCore
{
    /// <summary>
    /// Unknown is the default of a serialized product and is never remembered as owned.
    /// </summary>
    public enum StoreProductType
    {
        Unknown,
        Consumable,
        NonConsumable
    }
}
