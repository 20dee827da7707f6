/*
 * Sticker shop shapes: a pack purchase request with an optional expected price and main unit, its
 * result, and a favorites replace request with a mode and sticker ids.
 */
using System;

namespace Selvoro.Model.Sticker
{
    [Serializable]
    public class StickerPackPurchaseRequest
    {
        public long? expectedPrice;
        public byte? expectedMainUnitId;
    }

    [Serializable]
    public class StickerPackPurchaseResult
    {
        public int packId;
        public bool alreadyOwned;
        public long? pricePaid;
        public byte? mainUnitId;
    }

    [Serializable]
    public class StickerFavoritesReplaceRequest
    {
        public string mode;
        public int[] stickerIds;
    }
}
