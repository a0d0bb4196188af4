// Part of the stand-in for the app's servers (AppServer): the challenges kept beyond the paths' (the training lab's rooms): the
// user's progress on those of a kind (GetUserChallengeInfo), a search of them (SearchCustomChallenges), one by its id
// (GetCustomChallenge) and the advanced ones' tags (GetAdvancedChallengeTags), in the shapes HandleSocialEvents reads.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace AppServer
{
    public sealed partial class Server
    {
        /// <summary>GetUserChallengeInfo: the user's progress on each challenge of the kind asked for (the kept ones and the paths').</summary>
        JsonObject UserChallengeInfo(Request r, User user)
        {
            if (user == null) return Error("User cannot be found");
            int type = r.Int("challengeType");
            var ids = Store.challengePaths.SelectMany(p => p.challenges).Concat(Store.challenges).Where(c => c.type == type).Select(c => c.id).ToHashSet();
            var rows = Store.userChallenges.Where(p => p.user == user.id && ids.Contains(p.challenge)).Select(p => (JsonNode)new JsonObject
            {
                ["challenges_id"] = p.challenge.ToString(), ["design_uid"] = p.design, ["status"] = p.status, ["best_time_ms"] = p.best > 0 ? p.best.ToString() : null,
                ["created_at"] = p.created, ["updated_at"] = p.updated,
            }).ToArray();
            var reply = new JsonObject { ["result"] = 1, ["challengeType"] = type.ToString() };
            // (No progress: no list, as the app reads a list as rows.)
            if (rows.Length > 0) reply["userChallenges"] = new JsonArray(rows);
            return reply;
        }

        /// <summary>
        /// SearchCustomChallenges: the kept challenges of the kind asked for whose title or description holds every keyword, by
        /// author (or the user's own: scope "mine"), tag and status (those the user completed, or the others), the most run first
        /// ("hot") or else the newest, paged (none: a failed reply with its offset, as the app reads a reply's challenges as rows).
        /// </summary>
        JsonObject SearchChallenges(Request r, User user)
        {
            int type = r.Int("challengeType");
            var words = r["keywords"].Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var found = Store.challenges.Where(c => c.type == type && words.All(w => (c.title + " " + c.description).Contains(w, StringComparison.OrdinalIgnoreCase)));
            if (r.Form.ContainsKey("authorId")) found = found.Where(c => c.author == r.Int("authorId"));
            if (r["scope"] == "mine") found = found.Where(c => c.author == user?.id);
            if (r["tag"] != "") found = found.Where(c => c.tags.Contains(r["tag"]));
            if (r["status"] == "complete" || r["status"] == "todo") found = found.Where(c => (user != null && Progress(user, c.id)?.status == "complete") == (r["status"] == "complete"));
            found = r["sort"] == "hot" ? found.OrderByDescending(c => c.runs) : found.OrderByDescending(c => c.created);
            int offset = Math.Max(0, r.Int("offset")), limit = r.Int("limit") > 0 ? r.Int("limit") : 20;
            var rows = found.Skip(offset).Take(limit).Select(c => (JsonNode)Row(c, user)).ToArray();
            var reply = new JsonObject { ["result"] = rows.Length > 0 ? 1 : 0, ["challengeType"] = type.ToString(), ["offset"] = offset.ToString() };
            if (rows.Length > 0) reply["challenges"] = new JsonArray(rows);
            return reply;
        }

        /// <summary>A kept challenge as the app reads one: its maker, runs, date, shares (the makers told of it), completions, stars and best times (all of them, and the user's own).</summary>
        JsonObject Row(CustomChallenge c, User user)
        {
            var row = WithDesign(c.design, user, new JsonObject
            {
            ["id"] = c.id.ToString(), ["challenge_type"] = c.type.ToString(), ["title"] = c.title, ["description"] = c.description, ["sub_title"] = c.subtitle,
            ["module"] = c.module.ToString(), ["username"] = Store.Account(c.author)?.name ?? "", ["author_id"] = c.author.ToString(), ["runs"] = c.runs.ToString(),
            ["design_uid"] = c.design == "" ? null : c.design, ["url"] = c.video == "" ? null : Address + c.video, ["created_at"] = c.created,
            ["shares"] = Store.notifications.Count(n => n.message == c.id.ToString() && n.type.EndsWith("_share")).ToString(),
            ["completes"] = Store.userChallenges.Count(u => u.challenge == c.id && u.status == "complete").ToString(),
            ["rate_count"] = c.ratings.Count.ToString(), ["rate_sum"] = c.ratings.Values.Sum().ToString(), ["my_rating"] = user != null && c.ratings.TryGetValue(user.id, out var mine) ? mine.ToString() : null,
            ["my_best_time"] = user != null && Progress(user, c.id)?.best > 0 ? Progress(user, c.id).best.ToString() : null,
            });
            // Its five best times, the best first (none: no list, as the app reads a list as rows).
            var best = Store.userChallenges.Where(u => u.challenge == c.id && u.best > 0).OrderBy(u => u.best).Take(5)
                .Select(u => (JsonNode)new JsonObject { ["username"] = Store.Account(u.user)?.name ?? "", ["best_time_ms"] = u.best.ToString() }).ToArray();
            if (best.Length > 0) row["bestTimes"] = new JsonArray(best);
            return row;
        }

        /// <summary>The time a user posts (bestTimeMs, else timeMs): in ms, or as a maze sends it, its challenge id and ms packed as two ints in base64 (none: -1).</summary>
        static int PostedTime(Request r, int challenge)
        {
            string posted = r.Form.ContainsKey("bestTimeMs") ? r["bestTimeMs"] : r["timeMs"];
            if (int.TryParse(posted, out int ms)) return ms;
            var bytes = new byte[8];
            return Convert.TryFromBase64String(posted, bytes, out int n) && n == 8 && BitConverter.ToInt32(bytes, 0) == challenge ? BitConverter.ToInt32(bytes, 4) : -1;
        }

        /// <summary>A game's row with its design's fields besides, kept (the app lists a maze's design in the gallery too).</summary>
        JsonObject WithDesign(string uid, User user, JsonObject row)
        {
            if (Store.Design(uid) is Design d) foreach (var field in DesignEntry(d, user)) if (!row.ContainsKey(field.Key)) row[field.Key] = field.Value?.DeepClone();
            return row;
        }

        /// <summary>GetCustomChallenge: a kept challenge by its id (none: a failed reply naming the id).</summary>
        JsonObject CustomChallenge(Request r, User user)
        {
            var c = Store.challenges.FirstOrDefault(c => c.id == r.Int("challengeId"));
            if (c == null) return new JsonObject { ["result"] = 0, ["msg"] = "Challenge not found", ["challengeId"] = r.Int("challengeId").ToString() };
            return new JsonObject { ["result"] = 1, ["challenge"] = new JsonArray(Row(c, user)) };
        }

        /// <summary>GetAdvancedChallengeTags: the tags of the kept advanced challenges (none: a failed reply, as the app reads a reply's tags as rows).</summary>
        JsonObject AdvancedChallengeTags()
        {
            var tags = Store.challenges.Where(c => c.type == 12).SelectMany(c => c.tags).Distinct().Select(t => (JsonNode)new JsonObject { ["tag_text"] = t }).ToArray();
            if (tags.Length == 0) return Error("No tags");
            return new JsonObject { ["result"] = 1, ["tags"] = new JsonArray(tags) };
        }
    }
}
