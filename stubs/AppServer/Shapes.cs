// Part of the stand-in for the app's servers (AppServer): the shape shop's packs and the shapes of a category, in the shapes
// HandleSocialEvents and UserSettings read: the packs of a kind the login sends (currentShapeCategories...) and GetShapePacks
// lists with their meshes, a category's meshes (GetMeshInfoForCategory, ...ForVoxelCategory, ...ForHeroCategory: a pack's,
// "_N", or those tagged with an internal category such as "_imported" and the user's own in their drawer filed under it, such
// as "_drawn"; "_mine", the user's own), shapes unlocked for tokens
// (UnlockShapes) and the lucky dip's prize (GetMeshForLuckyDip), a locked mesh of the kind for a token.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace AppServer
{
    public sealed partial class Server
    {
        /// <summary>The packs' kinds as the app numbers them (pack_type: shaper 0, blocks 1, hero 2) and the login's list of each.</summary>
        static readonly string[] s_PackLists = { "currentShapeCategories", "currentVoxelCategories", "currentHeroCategories" };

        /// <summary>The packs of each kind, as the login reply lists them (the app keeps them as the shop's packs and the drawer's categories;
        /// a kind with none has no list, as the app reads a list as rows).</summary>
        void AddShapePacks(JsonObject reply, User user)
        {
            for (int type = 0; type < s_PackLists.Length; type++)
            {
                if (Store.shapePacks.Any(p => p.type == type))
                    reply[s_PackLists[type]] = new JsonArray(Store.shapePacks.Where(p => p.type == type).Select(p => (JsonNode)PackRow(p)).ToArray());
                // A kind with no shape left for the user to win closes its lucky dip.
                if (Locked(type, user).Count == 0) reply[s_NoUnlocksLeft[type]] = 1;
            }
        }

        static readonly string[] s_NoUnlocksLeft = { "noUnlocksLeft", "noVoxelUnlocksLeft", "noHeroUnlocksLeft" };

        /// <summary>The shop's meshes of a kind the user has not got.</summary>
        System.Collections.Generic.List<StoredMesh> Locked(int type, User user)
        {
            return Store.shapePacks.Where(p => p.type == type).SelectMany(p => p.meshes).Select(Store.Mesh)
                .Where(m => m != null && m.owner != user.id && !m.unlockedBy.Contains(user.id)).Distinct().ToList();
        }

        JsonObject PackRow(ShapePack p)
        {
            return new JsonObject
            {
                ["category"] = "_" + p.id, ["name"] = p.name, ["cost"] = p.cost.ToString(), ["text_position"] = "0", ["description"] = p.description,
                ["image_updated_at"] = "2024-01-01 00:00:00", ["order_by"] = p.id.ToString("000"), ["mesh_type"] = p.type == 2 ? p.meshType.ToString() : null,
            };
        }

        /// <summary>A mesh of the shop as the user sees it: its category, and whether it is theirs to use (free, their own or unlocked).</summary>
        JsonObject ShopMeshRow(StoredMesh m, User user, string category)
        {
            var row = MeshEntry(m);
            row["category"] = category;
            row["unlocked"] = m.cost == 0 || user != null && (m.owner == user.id || m.unlockedBy.Contains(user.id)) ? "t" : "f";
            return row;
        }

        /// <summary>The category a mesh is listed under: its pack's, or else the first internal category (one starting "_") it is tagged with.</summary>
        string CategoryOf(StoredMesh m)
        {
            var pack = Store.shapePacks.FirstOrDefault(p => p.meshes.Contains(m.uid));
            if (pack != null) return "_" + pack.id;
            return Tags(m).FirstOrDefault(t => t.StartsWith("_")) ?? "";
        }

        static string[] Tags(StoredMesh m) { return m.tags.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries); }

        JsonObject ShapePacks(Request r, User user)
        {
            var packs = Store.shapePacks.Where(p => p.type == r.Int("pack_type")).Select(p =>
            {
                var row = PackRow(p);
                var meshes = p.meshes.Select(Store.Mesh).Where(m => m != null).Select(m => (JsonNode)ShopMeshRow(m, user, "_" + p.id)).ToArray();
                row["meshes"] = new JsonObject { ["meshes"] = new JsonArray(meshes) };
                return (JsonNode)row;
            }).ToArray();
            if (packs.Length == 0) return Error("No shape packs");
            return new JsonObject { ["result"] = 1, ["shapePacks"] = new JsonArray(packs) };
        }

        /// <summary>The meshes of a category, echoing the category and the shop's flag (none: a null list, which the app takes as no
        /// shapes; it reads an empty list as other than rows, and asks again after a failure for the category it shows).</summary>
        JsonObject CategoryMeshes(Request r, User user)
        {
            string category = r["category"];
            var pack = Store.shapePacks.FirstOrDefault(p => "_" + p.id == category);
            var meshes = (pack != null ? pack.meshes.Select(Store.Mesh).Where(m => m != null)
                       : category == "_mine" ? Store.meshes.Where(m => user != null && m.owner == user.id)
                       : Store.meshes.Where(m => (m.isPublic || m.owner == user?.id) && Tags(m).Contains(category) || user != null && m.drawers.Contains(user.id) && m.category == category)).ToList();
            var rows = meshes.Count == 0 ? null : new JsonArray(meshes.Select(m => (JsonNode)ShopMeshRow(m, user, category)).ToArray());
            var reply = new JsonObject { ["result"] = 1, ["category"] = category, ["meshesFound"] = new JsonObject { ["meshes"] = rows } };
            if (r["shapeExplorer"] == "1") reply["shapeExplorer"] = 1;
            return reply;
        }

        /// <summary>UnlockShapes: the price (a shape's or its pack's) comes off the user's tokens, and the shapes are theirs from then on.</summary>
        JsonObject UnlockShapes(Request r, User user)
        {
            if (user == null) return Error("User cannot be found");
            var meshes = r["meshIds"].Split(',', StringSplitOptions.RemoveEmptyEntries).Select(Store.Mesh).Where(m => m != null).ToList();
            if (meshes.Count == 0) return Error("Meshes not found");
            int cost = Math.Max(0, r.Int("cost"));
            if (cost > user.tokens) return Error("Not enough tokens");
            user.tokens -= cost;
            foreach (var m in meshes)
                if (!m.unlockedBy.Contains(user.id)) m.unlockedBy.Add(user.id);
            return new JsonObject { ["result"] = 1, ["meshIds"] = string.Join(",", meshes.Select(m => m.uid)), ["tokens"] = user.tokens.ToString() };
        }

        /// <summary>GetMeshForLuckyDip: for a token, one of the shop's meshes of the kind asked (blocks, hero parts or shapes) the user has not got, now theirs.</summary>
        JsonObject LuckyDip(Request r, User user)
        {
            if (user == null) return Error("User cannot be found");
            if (user.tokens < 1) return Error("Not enough tokens");
            int type = r["isVoxelMesh"] == "1" ? 1 : r["isHeroMesh"] == "1" ? 2 : 0;
            var locked = Locked(type, user).Where(m => r["forcedMeshId"] == "" || m.uid == r["forcedMeshId"]).ToList();
            if (locked.Count == 0) return Error("No shapes left");
            var prize = locked[new Random().Next(locked.Count)];
            user.tokens -= 1;
            prize.unlockedBy.Add(user.id);
            var reply = new JsonObject { ["result"] = 1, ["meshes"] = new JsonArray(ShopMeshRow(prize, user, CategoryOf(prize))) };
            if (Locked(type, user).Count == 0) reply["noUnlocksLeft"] = 1;
            return reply;
        }
    }
}
