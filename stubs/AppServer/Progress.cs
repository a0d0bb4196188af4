// Part of the stand-in for the app's servers (AppServer): a user's progress as the gateway keeps it: the completions the app
// reports (AwardPoints, AddUserCompletionByName), the points they earn by the data file's table and the level those points
// reach (each level 200 points, its title from the data file's titles in the language asked), tokens earned and spent, and
// the small flags the login reply sends back (the level-up seen, the curriculum chosen).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace AppServer
{
    public sealed partial class Server
    {
        /// <summary>
        /// AwardPoints and AddUserCompletionByName: the completion is kept (its count, and the designs it names); its points
        /// (pointsValue where the app sends one, else the table's the first time the user completes it) go to the user, and the
        /// reply says so (new_points_info, which the app animates), unless the app asks for it silently.
        /// </summary>
        JsonObject Completion(Request r, User user)
        {
            if (user == null) return Error("User cannot be found");
            string name = r["completionName"];
            if (name == "") return Error("No completion name");
            int before = user.completions.GetValueOrDefault(name);
            user.completions[name] = before + 1;
            if (r["designUID"] != "") user.completedDesigns.Add(name + ":" + r["designUID"]);
            int points = r.Form.ContainsKey("pointsValue") ? Math.Max(0, r.Int("pointsValue")) : before == 0 ? Store.completionPoints.GetValueOrDefault(name) : 0;
            var reply = new JsonObject { ["result"] = 1, ["completionName"] = name };
            if (points > 0)
            {
                AddPoints(user, points);
                if (r["silent"] != "1") reply["new_points_info"] = PointsInfo(user, points);
            }
            return reply;
        }

        /// <summary>A to-do task done: the first time, its points go to the user and the reply hands them to the app ("getting points"), as an
        /// award's does.</summary>
        void TaskDone(User user, TodoTask task, JsonObject reply)
        {
            if (user.tasksDone.Add(task.id) && task.points > 0) { AddPoints(user, task.points); reply["new_points_info"] = PointsInfo(user, task.points); }
        }

        /// <summary>Points to the user, and the level (and its title) they reach; a new level is one the user has not seen yet.</summary>
        void AddPoints(User user, int points)
        {
            user.points += points;
            int level = user.points / 200 + 1;
            if (level > user.level) user.seenLevelUp = false;
            user.level = Math.Max(user.level, level);
            user.levelName = LevelTitle(user.level, user.language);
        }

        /// <summary>A level's title in a language (the English titles where it has none); past the last title, the last.</summary>
        string LevelTitle(int level, string language)
        {
            var titles = Store.levelTitles.GetValueOrDefault(language) ?? Store.levelTitles.GetValueOrDefault(language.Split('-')[0]) ?? Store.levelTitles.GetValueOrDefault("en");
            if (titles == null || titles.Count == 0) return "";
            return titles[Math.Clamp(level - 1, 0, titles.Count - 1)];
        }

        /// <summary>The points a reply hands the app (SocialManager reads it from any reply): those added and where the user now stands (no
        /// "tokens": those are a reached level's, which the app credits, and the store gives none).</summary>
        JsonObject PointsInfo(User u, int added)
        {
            return new JsonObject
            {
                ["points_added"] = added, ["current_points"] = u.points, ["level_end"] = (u.level * 200).ToString(), ["points_required"] = "200",
                ["level"] = u.level.ToString(), ["title"] = u.levelName,
            };
        }

        /// <summary>GetUserLevelTitle: the title of the user's level in the language asked.</summary>
        JsonObject UserLevelTitle(Request r, User user)
        {
            if (user == null) return Error("User cannot be found");
            string language = r["languageCode"] == "" ? user.language : r["languageCode"];
            return new JsonObject { ["result"] = 1, ["languageCode"] = language, ["title"] = LevelTitle(user.level, language), ["level"] = user.level.ToString() };
        }

        /// <summary>AwardTokens (a negative count: tokens spent) and RemoveTokensFromTeacherGroup (the tokens a teacher gave, taken from the user's class).</summary>
        JsonObject Tokens(Request r, User user)
        {
            if (user == null) return Error("User cannot be found");
            int tokens = r.Int("tokens");
            var holder = r.Method == "AwardTokens" ? user : Store.classes.FirstOrDefault(c => c.students.Contains(user.id));
            if (holder == null) return Error("User is in no class");
            if (r.Method == "RemoveTokensFromTeacherGroup") tokens = -tokens;
            if (holder.tokens + tokens < 0) return Error("Not enough tokens");
            holder.tokens += tokens;
            return new JsonObject { ["result"] = 1, ["tokens"] = holder.tokens.ToString() };
        }
    }
}
