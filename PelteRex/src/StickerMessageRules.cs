/*
 * Decides whether a chat message counts as a sticker, from its type id (10 or 11), a non-null
 * sticker payload, or a text body beginning with a fixed legacy prefix. Legacy bodies can be
 * parsed into either a positive numeric id or a name. `Preview` uses the three-argument check to
 * replace any sticker message's text with a fixed label.
 */
using Selvoro.Model.Sticker;

/// <summary>
/// Client rules for sticker messages.
/// </summary>
public static class StickerMessageRules
{
    public const string PreviewLabel = "استیکر";

    public static bool IsSticker(byte typeId, StickerMessagePayload sticker)
    {
        // Any one condition suffices, so a non-null payload makes a message a sticker whatever its
        // type id.
        return typeId == 10 || typeId == 11 || sticker != null;
    }

    /// <summary>
    /// Also treats text bodies in the legacy sticker format as stickers.
    /// </summary>
    public static bool IsSticker(byte typeId, StickerMessagePayload sticker, string body)
    {
        return IsSticker(typeId, sticker) || IsLegacyBody(body);
    }

    public const string LegacyBodyPrefix = "#selvoro_sticker:";

    public static bool IsLegacyBody(string body)
    {
        // A body with leading whitespace fails, because `StartsWith` runs on the untrimmed text.
        return !string.IsNullOrWhiteSpace(body) &&
               body.StartsWith(LegacyBodyPrefix, System.StringComparison.Ordinal);
    }

    /// <summary>
    /// Accepted forms: "#selvoro_sticker:n:name", "#selvoro_sticker:42" and "#selvoro_sticker:42|name". The
    /// prefix match is case-sensitive; "n:" is not.
    /// </summary>
    public static bool TryParseLegacyBody(string body,
        out int stickerId, out string stickerName)
    {
        stickerId = 0;
        stickerName = null;
        if (!IsLegacyBody(body))
            return false;

        var rest = body.Substring(LegacyBodyPrefix.Length).Trim();
        if (string.IsNullOrEmpty(rest))
            return false;

        // The name form returns with `stickerId` left at 0, so callers must check the name before
        // the id.
        if (rest.StartsWith("n:", System.StringComparison.OrdinalIgnoreCase))
        {
            stickerName = rest.Substring(2).Trim();
            return !string.IsNullOrEmpty(stickerName);
        }

        // Traces: `42|cat` gives id 42 and name `cat`. `42|` gives id 42 with a null name. `abc|x`
        // sets the name but returns false. `0` and `-3` fail the positive-id check. `int.TryParse`
        // accepts surrounding spaces such as `42 |x`.
        var pipe = rest.IndexOf('|');
        var idPart = pipe >= 0 ? rest.Substring(0, pipe) : rest;
        if (pipe >= 0 && pipe + 1 < rest.Length)
            stickerName = rest.Substring(pipe + 1).Trim();

        return int.TryParse(idPart, out stickerId) && stickerId > 0;
    }

    public static string Preview(byte typeId, StickerMessagePayload sticker, string body)
    {
        // Non-sticker bodies, including null, are returned unchanged.
        return IsSticker(typeId, sticker, body) ? PreviewLabel : body;
    }
}
