// Part of the stand-in for the app's servers (AppServer): the app's characters (AppGetMECharacters) and their packages, which the
// app's character cache (GetHeroDesignCache) downloads from the storage root and unpacks: a tar.gz holding the character's hero
// design as designs/{uid}.jpsv and its parts' mesh rows as meshes/QmFzaWNNZXNoSW5mbw==.jmsh, each the base64 of its JSON.
using System;
using System.Formats.Tar;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

namespace AppServer
{
    public sealed partial class Server
    {
        /// <summary>A hero part as a mesh row (the slot lists and the character packages).</summary>
        JsonObject HeroMeshRow(HeroMesh m)
        {
            return new JsonObject
            {
                ["MeshUID"] = m.uid, ["DisplayName"] = m.name, ["description"] = "", ["type"] = m.type.ToString(), ["OwnerUID"] = m.owner.ToString(),
                ["IsPublic"] = "t", ["UseCount"] = "0", ["source_link"] = "", ["unlocked"] = "t", ["design_uid"] = m.design, ["cost"] = m.cost.ToString(),
                ["original_cost"] = m.originalCost.ToString(), ["ModificationDate"] = "2024-01-01 00:00:00",
                // A costume's own texture (a custom costume), where the storage root holds one.
                ["extra_picture_url"] = Store.files.ContainsKey("assets/img/mesh/extra/" + m.uid + ".png") ? "img/mesh/extra/" + m.uid + ".png" : "",
            };
        }

        /// <summary>The characters, each with the path of its package under the asset root; the packages are made from the store as they are listed.</summary>
        JsonObject Characters()
        {
            var rows = new JsonArray();
            foreach (var character in Store.characters)
            {
                var hero = Store.Design(character.hero);
                if (hero == null) continue;
                var design = new JsonObject
                {
                    ["DesignUID"] = hero.uid, ["ParentUID"] = hero.parent, ["BaseParentUID"] = "", ["Type"] = hero.type, ["PictureUrl"] = "", ["ThumbnailUrl"] = "",
                    ["DisplayName"] = hero.title, ["bg_color"] = hero.bgColor, ["Description"] = hero.description, ["Likes"] = 0, ["Comments"] = 0, ["IsShared"] = "t",
                    ["cost"] = 0, ["original_cost"] = 0, ["ViewCount"] = hero.views, ["IsCustomisable"] = "f", ["CreationDate"] = hero.created,
                    ["ModificationDate"] = hero.modified, ["OwnerUID"] = hero.owner, ["OwnerName"] = Store.Account(hero.owner)?.name ?? character.name,
                    ["language_code"] = "en", ["mesh_uid"] = "", ["AppVersion"] = "", ["HasReplayData"] = "f", ["Data"] = hero.data, ["OtherData"] = hero.otherData,
                    ["CameraData"] = hero.cameraData,
                };
                var meshes = new JsonArray(Store.heroMeshes.Where(m => character.parts.Contains(m.uid)).Select(m => (JsonNode)HeroMeshRow(m)).ToArray());
                var package = new MemoryStream();
                using (var gzip = new GZipStream(package, CompressionLevel.Optimal, true))
                using (var tar = new TarWriter(gzip, TarEntryFormat.Ustar, false))
                    foreach (var (name, json) in new[] { ("designs/" + hero.uid + ".jpsv", design), ("meshes/QmFzaWNNZXNoSW5mbw==.jmsh", (JsonNode)meshes) })
                    {
                        var text = Convert.ToBase64String(Encoding.UTF8.GetBytes(json.ToJsonString(JsonOptions)));
                        tar.WriteEntry(new UstarTarEntry(TarEntryType.RegularFile, name) { DataStream = new MemoryStream(Encoding.ASCII.GetBytes(text)) });
                    }
                var path = "characters/" + character.id + ".tar.gz";
                Store.files["assets/" + path] = package.ToArray();
                rows.Add(new JsonObject
                {
                    ["MECharacterID"] = character.id, ["MECharacterName"] = character.name, ["MEHeroUID"] = hero.uid, ["MEHeroUpdatedAt"] = character.updated,
                    ["MECharacterDataUrl"] = path,
                });
            }
            // (No characters: no list, as the app reads a list as rows.)
            var reply = new JsonObject { ["result"] = 1 };
            if (rows.Count > 0) reply["me_characters"] = rows;
            return reply;
        }
    }
}
