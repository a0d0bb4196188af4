// Part of the stand-in for the app's servers (AppServer): a design's photos (AddDesignPhoto), the designs it was made from
// (GetDesignHeirarchy, and its base design in its listing), its STL sent by e-mail (ExportDesignToSTL, for accounts with export
// rights), in the shapes HandleSocialEvents and the attribution panel read.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace AppServer
{
    public sealed partial class Server
    {
        /// <summary>The designs a design was made from, its parent first, as far as the store knows them (its base design last).</summary>
        List<Design> Parents(Design d)
        {
            var parents = new List<Design>();
            for (var parent = Store.Design(d.parent); parent != null && parent != d && !parents.Contains(parent); parent = Store.Design(parent.parent)) parents.Add(parent);
            return parents;
        }

        /// <summary>The design a design was first made from (none: null).</summary>
        Design BaseParent(Design d) { return Parents(d).LastOrDefault(); }

        /// <summary>Whether an account may have its designs' STL: a class's student (a class code gives those rights, as the app grants them on joining one).</summary>
        bool CanExport(User u) { return u != null && Store.classes.Any(c => c.students.Contains(u.id)); }

        /// <summary>
        /// GetDesignHeirarchy: the designs a design was made from, its base design first and each maker who changed it on the way
        /// once (the limit's number at most), each with its maker, for the attribution panel.
        /// </summary>
        JsonObject DesignHeirarchy(Request r)
        {
            var design = Store.Design(r["designUid"]);
            if (design == null) return Error("Design not found");
            var chain = Parents(design);
            chain.Reverse();
            chain.Add(design);
            var edits = chain.Skip(1).GroupBy(d => d.owner).Select(g => g.First());
            if (r.Int("limit") > 0) edits = edits.Take(r.Int("limit"));
            var rows = chain.Take(1).Concat(edits).Select(d => (JsonNode)new JsonObject
            {
                ["uid"] = d.uid, ["user_id"] = d.owner.ToString(), ["username"] = Store.Account(d.owner)?.name ?? "",
            }).ToArray();
            return new JsonObject { ["result"] = 1, ["baseDesignUid"] = chain[0].uid, ["heirarchy"] = new JsonArray(rows) };
        }

        /// <summary>
        /// AddDesignPhoto: a photo of a design (one's own, or one shared) kept under the asset root with its thumbnail (none sent:
        /// the photo), accepted at once on one's own design; the reply names it and where it is.
        /// </summary>
        JsonObject AddDesignPhoto(Request r, User user)
        {
            var design = Store.Design(r["DesignUID"]);
            if (user == null || design == null || !design.shared && design.owner != user.id) return Error("Design not found");
            if (r["PhotoData"] == "") return Error("No photo was sent");
            var photo = new DesignPhoto { id = Store.NextId(), user = user.id, accepted = design.owner == user.id };
            string path = "assets/img/design/photos/" + design.uid + "/" + photo.id;
            Store.files[photo.url = path + ".jpg"] = Convert.FromBase64String(r["PhotoData"]);
            photo.thumbnail = photo.url;
            if (r["ThumbnailData"] != "") Store.files[photo.thumbnail = path + "_thumbnail.jpg"] = Convert.FromBase64String(r["ThumbnailData"]);
            design.photos.Add(photo);
            return new JsonObject
            {
                ["result"] = 1, ["DesignUID"] = design.uid, ["DesignPhotoUID"] = photo.id.ToString(), ["UserUID"] = user.id.ToString(),
                ["PhotoUrl"] = Address + photo.url, ["ThumbnailUrl"] = Address + photo.thumbnail,
            };
        }

        /// <summary>
        /// ExportDesignToSTL: a design's STL sent to the address given (or, via a notification, to the user), for an account with
        /// export rights alone; the request is kept in the outgoing mail (no mail leaves this machine).
        /// </summary>
        JsonObject ExportDesignToSTL(Request r, User user)
        {
            var design = Store.Design(r["DesignUID"]);
            if (user == null || design == null || !design.shared && design.owner != user.id) return Error("Design not found");
            if (!CanExport(user)) return Error("This account may not export STL files");
            if (r["ReceiverEmail"] == "" && r["viaNotification"] != "1") return Error("No e-mail address was given");
            Store.stlExports.Add(new Dictionary<string, string> { ["user_id"] = user.id.ToString(), ["DesignUID"] = design.uid, ["ReceiverEmail"] = r["ReceiverEmail"], ["viaNotification"] = r["viaNotification"], ["created_at"] = Store.Now() });
            return new JsonObject { ["result"] = 1, ["DesignUID"] = design.uid };
        }
    }
}
