// Part of the stand-in for the app's servers (AppServer): a maker's meshes kept beyond their upload (AddMesh): taken out of
// the user's drawer (RemoveMeshFromDrawer), deleted with the design they were made from (DeleteMeshAndAssociatedDesign),
// renamed and edited by their maker (EditMesh, UpdateMeshInfo), and tagged by the users who see them (AddOrRemoveMeshTags), in the
// shapes HandleSocialEvents reads.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace AppServer
{
    public sealed partial class Server
    {
        /// <summary>The mesh methods of this part.</summary>
        JsonObject Meshes(Request r, User user)
        {
            switch (r.Method)
            {
                case "RemoveMeshFromDrawer":
                    {
                        // The mesh leaves the user's drawer; it stays kept (the designs made with it still use it).
                        var mesh = Store.Mesh(r["MeshUID"]);
                        if (user == null || mesh == null || !mesh.drawers.Remove(user.id)) return Error("Mesh not in the drawer");
                        return new JsonObject { ["result"] = 1, ["MeshUID"] = mesh.uid };
                    }
                case "DeleteMeshAndAssociatedDesign":
                    {
                        // One's own mesh (or hero part) is deleted with its icons, and the design it was made from with it.
                        var mesh = Store.Mesh(r["meshUid"]);
                        var part = Store.heroMeshes.FirstOrDefault(m => m.uid == r["meshUid"]);
                        if (user == null || (mesh?.owner ?? part?.owner) != user.id) return Error("Mesh not found");
                        Store.meshes.Remove(mesh);
                        Store.heroMeshes.Remove(part);
                        foreach (var icon in new[] { ".png", "_large.png", ".msh" }) Store.files.Remove("meshes/" + r["meshUid"] + icon);
                        var reply = new JsonObject { ["result"] = 1, ["MeshUID"] = r["meshUid"] };
                        var design = Store.Design(mesh?.design ?? part.design);
                        if (design != null && design.owner == user.id)
                        {
                            Store.designs.Remove(design);
                            reply["DesignUID"] = design.uid;
                        }
                        return reply;
                    }
                case "EditMesh":
                case "UpdateMeshInfo":
                    {
                        // One's own mesh renamed (an empty name is refused), with what else is sent: its description, price, source,
                        // its maker's tags, the design it was made from, new data.
                        var mesh = Store.Mesh(r.Method == "EditMesh" ? r["MeshUID"] : r["meshId"]);
                        string name = r.Method == "EditMesh" ? r["DisplayName"] : r["title"];
                        if (user == null || mesh == null || mesh.owner != user.id) return Error("Mesh not found");
                        if (name.Trim() == "") return Error("The mesh needs a name");
                        mesh.name = name;
                        if (r["description"] != "") mesh.description = r["description"];
                        if (r.Form.ContainsKey("cost")) mesh.cost = Math.Max(0, r.Int("cost"));
                        if (r.Form.ContainsKey("source_link")) mesh.source = r["source_link"];
                        if (r["Tags"] != "") mesh.tags = r["Tags"];
                        if (r["DesignUID"] != "") mesh.design = r["DesignUID"];
                        if (r["Data"] != "") mesh.data = r["Data"];
                        mesh.modified = Store.Now();
                        return new JsonObject { ["result"] = 1, ["MeshUID"] = mesh.uid };
                    }
                case "AddOrRemoveMeshTags":
                    {
                        // The user's tags on a mesh they see (their own or a public one), added or removed.
                        var mesh = Store.Mesh(r["MeshUID"]);
                        if (user == null || mesh == null || !mesh.isPublic && mesh.owner != user.id) return Error("Mesh not found");
                        foreach (var tag in r["Tags"].Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                        {
                            mesh.userTags.RemoveAll(t => t.user == user.id && t.text == tag);
                            if (r["adding"] == "True") mesh.userTags.Add(new MeshTag { user = user.id, text = tag });
                        }
                        return new JsonObject { ["result"] = 1, ["MeshUID"] = mesh.uid };
                    }
            }
            return Error("Unknown method: " + r.Method);
        }

        /// <summary>A mesh's tags as its rows list them: its maker's (from the upload and edits) and each user's, with who put them.</summary>
        JsonArray MeshTags(StoredMesh m)
        {
            return new JsonArray(m.tags.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(t => new MeshTag { user = m.owner, text = t })
                .Concat(m.userTags).Select(t => (JsonNode)new JsonObject { ["TagText"] = t.text, ["user_id"] = t.user.ToString() }).ToArray());
        }
    }

    /// <summary>A tag a user put on a mesh.</summary>
    public class MeshTag { public int user; public string text; }
}
