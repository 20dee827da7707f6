using System;

namespace Selvoro.Model.Sticker
{
    public static class StickerUrls
    {
        /// <summary>
        /// Only absolute http or https URLs pass; relative paths and blank strings are rejected.
        /// </summary>
        public static bool IsHttpUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return false;
            return url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                   url.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
        }
    }
}
