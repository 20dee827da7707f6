/*
 * Sticker data attached to a message: a field named v, sticker and pack ids, and an image URL.
 */
using System;
using Newtonsoft.Json;

namespace Selvoro.Model.Sticker
{
    [Serializable]
    public class StickerMessagePayload
    {
        public int v;
        public int stickerId;
        public int stickerPackId;
        public string imageUrl;
    }
}
