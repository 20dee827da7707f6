// The game server's stand-in: the sticker catalog (packs, mood categories, stickers), the packs a user owns, and the
// user's recents (from the sticker messages sent) and favourites, per mode ("normal" chat, "game" room).
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    static partial class Rest
    {
        // Pack 1 is free; pack 2 costs 50 coins. Each sticker: id, pack, mood category.
        static readonly JsonObject[] StickerPacks =
        {
            new JsonObject { ["id"] = 1, ["name"] = "Hello", ["imageUrl"] = "stickers/pack1.png", ["displayOrder"] = 1, ["price"] = null, ["mainUnitId"] = null },
            new JsonObject { ["id"] = 2, ["name"] = "Party", ["imageUrl"] = "stickers/pack2.png", ["displayOrder"] = 2, ["price"] = 50, ["mainUnitId"] = 1 },
        };
        static readonly (int id, int pack, int category)[] Stickers = { (11, 1, 1), (12, 1, 2), (21, 2, 1), (22, 2, 2) };
        static readonly (int id, string name)[] StickerMoods = { (1, "Love"), (2, "Happy") };

        static bool OwnsPack(int me, int pack) => StickerPacks.First(p => Int(p["id"]) == pack)["price"] == null || (U(me)["stickerPacks"] as JsonArray)?.Any(p => Int(p) == pack) == true;

        static JsonObject StickerCard((int id, int pack, int category) s, int me, int order = 0) => new JsonObject
        {
            ["id"] = s.id, ["stickerPackId"] = s.pack, ["categoryId"] = s.category, ["imageUrl"] = "stickers/" + s.id + ".png", ["displayOrder"] = order,
            ["emojis"] = new JsonArray(), ["usage"] = "both", ["active"] = true, ["usable"] = OwnsPack(me, s.pack)
        };

        static JsonArray StickerCards(IEnumerable<int> ids, int me) => new JsonArray(ids.Select(i => Stickers.FirstOrDefault(s => s.id == i)).Where(s => s.id != 0).Select(s => (JsonNode)StickerCard(s, me)).ToArray());

        static JsonObject StickerPack(JsonObject p, int me, bool detail)
        {
            var o = (JsonObject)p.DeepClone();
            int id = Int(p["id"]);
            o["owned"] = OwnsPack(me, id);
            o["stickerCount"] = Stickers.Count(s => s.pack == id);
            if (detail) { o["active"] = true; o["stickers"] = new JsonArray(Stickers.Where(s => s.pack == id).Select((s, i) => (JsonNode)StickerCard(s, me, i)).ToArray()); }
            return o;
        }

        // A user's list of sticker ids under a key per mode, most recent first where it is the recents.
        static JsonArray StickerList(int me, string key) => (JsonArray)(U(me)[key] ??= new JsonArray());

        /// <summary>Records a sticker message's sticker in the sender's recents of its mode (typeId 11: the room's "game").</summary>
        static void StickerSent(Req r)
        {
            int id = Int(r.F("stickerId"));
            if (id == 0) return;
            var recents = StickerList(r.Me, "stickerRecents_" + (Int(r.F("typeId")) == 11 ? "game" : "normal"));
            foreach (var old in recents.Where(x => Int(x) == id).ToList()) recents.Remove(old);
            recents.Insert(0, id);
        }

        static void MapStickers(Microsoft.AspNetCore.Builder.WebApplication app)
        {
            string Mode(Req r) => r.Q("mode") == "game" ? "game" : "normal";
            Get(app, "/api/v2/sticker-packs", r => new JsonArray(StickerPacks.Select(p => (JsonNode)StickerPack(p, r.Me, false)).ToArray()));
            Get(app, "/api/v2/sticker-packs/{id}", r => StickerPacks.FirstOrDefault(p => Int(p["id"]) == r.I("id")) is JsonObject p ? StickerPack(p, r.Me, true) : Err(404, 2501, "Sticker pack not found"));
            Post(app, "/api/v2/sticker-packs/{id}/purchase", r =>
            {
                if (!(StickerPacks.FirstOrDefault(p => Int(p["id"]) == r.I("id")) is JsonObject p)) return Err(404, 2501, "Sticker pack not found");
                if (p["price"] == null) return Err(400, 2502, "The pack is free");
                if (OwnsPack(r.Me, r.I("id"))) return new JsonObject { ["packId"] = r.I("id"), ["alreadyOwned"] = true };
                if (r.F("expectedPrice") != null && (Long(r.F("expectedPrice")) != Long(p["price"]) || Int(r.F("expectedMainUnitId")) != Int(p["mainUnitId"])))
                    return Err(409, 2510, "The pack's price changed");
                if (!S.AddUnit(r.Me, Int(p["mainUnitId"]), -Long(p["price"]))) return Err(400, 2504, "Not enough balance");
                StickerList(r.Me, "stickerPacks").Add(r.I("id"));
                return new JsonObject { ["packId"] = r.I("id"), ["alreadyOwned"] = false, ["pricePaid"] = Long(p["price"]), ["mainUnitId"] = Int(p["mainUnitId"]) };
            });
            Get(app, "/api/v2/stickers/{id}", r =>
            {
                var s = Stickers.FirstOrDefault(x => x.id == r.I("id"));
                if (s.id == 0) return Err(404, 2501, "Sticker not found");
                var card = StickerCard(s, r.Me);
                card["packName"] = Clone(StickerPacks.First(p => Int(p["id"]) == s.pack)["name"]);
                card["owned"] = OwnsPack(r.Me, s.pack);
                return card;
            });
            Get(app, "/api/v2/sticker-categories", r => new JsonArray(StickerMoods.Select(m => (JsonNode)new JsonObject
                { ["id"] = m.id, ["name"] = m.name, ["icon"] = "", ["displayOrder"] = m.id, ["stickerCount"] = Stickers.Count(s => s.category == m.id) }).ToArray()));
            Get(app, "/api/v2/sticker-categories/{id}/stickers", r => StickerMoods.Any(m => m.id == r.I("id"))
                ? StickerCards(Stickers.Where(s => s.category == r.I("id")).Select(s => s.id), r.Me) : Err(404, 2511, "Category not found"));
            Get(app, "/api/v2/stickers/me/recents", r => StickerCards(StickerList(r.Me, "stickerRecents_" + Mode(r)).Select(Int), r.Me));
            Get(app, "/api/v2/stickers/me/favorites", r => StickerCards(StickerList(r.Me, "stickerFavorites_" + Mode(r)).Select(Int), r.Me));
            Put(app, "/api/v2/stickers/me/favorites", r =>
            {
                var ids = (r.F("stickerIds") as JsonArray ?? new JsonArray()).Select(Int).ToList();
                if (ids.Any(i => !Stickers.Any(s => s.id == i && OwnsPack(r.Me, s.pack)))) return Err(400, 2505, "Invalid favourites");
                U(r.Me)["stickerFavorites_" + (r.F("mode")?.ToString() == "game" ? "game" : "normal")] = new JsonArray(ids.Select(i => (JsonNode)i).ToArray());
                return StickerCards(ids, r.Me);
            });
            Del(app, "/api/v2/stickers/me/favorites/{id}", r =>
            {
                var fav = StickerList(r.Me, "stickerFavorites_" + Mode(r));
                foreach (var hit in fav.Where(f => Int(f) == r.I("id")).ToList()) fav.Remove(hit);
                return StickerCards(fav.Select(Int), r.Me);
            });
        }
    }
}
