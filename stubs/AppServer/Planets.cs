// Part of the stand-in for the app's servers (AppServer): the dashboard's planet API (/go/v1/...), which the planet
// scene's Rails_QueryHandler calls: a planet's summary (environment, lobby), its placed designs, the designs a user may
// place, placing/moving/removing a design, and each user's reactions to a placed design.
using System.Linq;
using System.Text.Json.Nodes;

namespace AppServer
{
    public sealed partial class Server
    {
        JsonObject Planet(Request r)
        {
            var user = Store.Account(r.Int("user_id"));
            var planet = Store.planets.FirstOrDefault(p => p.code == r["code"] || p.id == r.Int("planet_id"));
            var placed = planet?.designs.FirstOrDefault(d => d.id == r.Int("planet_design_id"));
            if (r.Path.StartsWith("/go/v1/planet_design_reactions/")) placed = Store.planets.SelectMany(p => p.designs).FirstOrDefault(d => d.id == r.Int("planet_design_id"));
            switch (r.Path)
            {
                case "/go/v1/planets/info":
                    if (planet == null) return Error("Planet not found");
                    var settings = new JsonObject();
                    foreach (var s in planet.settings) settings[s.Key] = s.Value;
                    return new JsonObject
                    {
                        ["result"] = 1, ["id"] = planet.id, ["code"] = planet.code, ["display_name"] = planet.name, ["environment"] = planet.environment,
                        ["multiplayer_address"] = planet.lobbyAddress, ["multiplayer_port"] = planet.lobbyPort, ["settings"] = settings, ["settings_changed_at"] = planet.settingsChanged,
                    };
                case "/go/v1/planets/designs":
                    if (planet == null) return Error("Planet not found");
                    return new JsonObject
                    {
                        ["result"] = 1,
                        ["designs"] = new JsonArray(planet.designs.Select(d => (JsonNode)new JsonObject
                        {
                            ["planet_design_uid"] = d.uid, ["id"] = d.id.ToString(), ["design_uid"] = d.design, ["user_id"] = d.user.ToString(), ["created_at"] = d.created,
                            ["updated_at"] = d.updated, ["transform"] = d.transform, ["reactions"] = Reactions(d, null), ["reactions_changed"] = d.reactionsChanged,
                        }).ToArray()),
                    };
                case "/go/v1/planets/allowed_designs":
                    {
                        if (planet == null) return Error("Planet not found");
                        var reply = Result(1);
                        if (planet.allowed.Count > 0) reply["designs"] = new JsonArray(planet.allowed.Select(d => (JsonNode)d).ToArray());
                        return reply;
                    }
                case "/go/v1/planet_designs/update":
                    if (planet == null || user == null) return Error("Planet not found");
                    if (r["transform"] == "")
                    {
                        // An empty transform removes the placement.
                        if (placed == null) return Error("Planet design not found");
                        planet.designs.Remove(placed);
                        return new JsonObject { ["result"] = 1, ["planet_design_id"] = placed.id };
                    }
                    if (placed == null)
                    {
                        if (Store.Design(r["design_uid"]) == null) return Error("Design not found");
                        planet.designs.Add(placed = new PlanetDesign { id = Store.NextId(), uid = r["planet_design_uid"], design = r["design_uid"], user = user.id, created = Store.Now() });
                    }
                    placed.transform = r["transform"];
                    placed.updated = Store.Now();
                    return new JsonObject { ["result"] = 1, ["planet_design_id"] = placed.id };
                case "/go/v1/planet_design_reactions/for_user":
                    if (placed == null || user == null) return Error("Planet design not found");
                    return new JsonObject { ["result"] = 1, ["reactions"] = Reactions(placed, user) };
                case "/go/v1/planet_design_reactions/update":
                    if (placed == null || user == null) return Error("Planet design not found");
                    placed.reactions[user.id] = r["reactions"];
                    placed.reactionsChanged = Store.Now();
                    return Result(1);
            }
            return null;
        }

        /// <summary>A placed design's reactions: per slot, how many users turned it on (or, for one user, 1 for each slot they turned on).</summary>
        static JsonObject Reactions(PlanetDesign d, User only)
        {
            var counts = new JsonObject();
            foreach (var slot in d.reactions.Where(p => only == null || p.Key == only.id).SelectMany(p => p.Value.Split(',', System.StringSplitOptions.RemoveEmptyEntries)).GroupBy(s => s))
                counts[slot.Key] = slot.Count();
            return counts;
        }
    }
}
