/*
 * Decides whether free-text market details (name, description, URL) refer to the Bazaar or Myket
 * store by looking for each store's name in Latin or local spelling. Any other store kind never
 * matches.
 */
namespace PelteRex.Domain.StoreCore
{
    public static class MarketPlatformMatcher
    {
        public static bool MatchesStore(StoreKind store, string name, string description, string addressUrl)
        {
            var haystack = ((name ?? string.Empty) + " " +
                            (description ?? string.Empty) + " " +
                            (addressUrl ?? string.Empty));

            // The joined text always contains two separators, so this is true only when all three
            // inputs are null, empty or whitespace.
            if (string.IsNullOrWhiteSpace(haystack))
                return false;

            var lower = haystack.ToLowerInvariant();

            switch (store)
            {
                case StoreKind.Bazaar:
                    // The non-Latin spelling is searched in the original text, since lowercasing
                    // does not affect it.
                    return lower.Contains("bazaar") || haystack.Contains("بازار");

                case StoreKind.Myket:
                    return lower.Contains("myket") || haystack.Contains("مایکت");

                default:
                    return false;
            }
        }
    }
}
