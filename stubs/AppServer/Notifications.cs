// Part of the stand-in for the app's servers (AppServer): the rewards a notification group carries (a design's sale: its price
// in tokens for its maker to collect) and their collecting (ConsumeGroupNotificationReward), in the shapes HandleSocialEvents and
// NotificationsManager read.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace AppServer
{
    public sealed partial class Server
    {
        /// <summary>A design bought: its maker is told who bought it, with its price as tokens to collect.</summary>
        void Sold(Design design, User buyer)
        {
            Store.notifications.Add(new Notification
            {
                id = Store.NextId(), user = design.owner, from = buyer.id, type = "sold_design", text = buyer.name + " bought your design", design = design.uid,
                tokens = design.cost, created = Store.Now(),
            });
        }

        /// <summary>A group's tokens still to collect, as its listing gives them (none: null).</summary>
        static string Uncollected(IEnumerable<Notification> group)
        {
            int left = group.Where(n => !n.collected).Sum(n => n.tokens);
            return left > 0 ? left.ToString() : null;
        }

        /// <summary>
        /// ConsumeGroupNotificationReward: the tokens of the group the notification heads, collected once; the reply names them
        /// (tokensAdded) and the app keeps them on the account itself (AwardTokens). Nothing left to collect (or points asked, which
        /// no group here carries): refused.
        /// </summary>
        JsonObject ConsumeReward(Request r, User user)
        {
            var first = Store.notifications.FirstOrDefault(n => n.id == r.Int("groupNotificationId") && n.user == user?.id);
            var group = first == null || r.Int("rewardType") != 1 ? new Notification[0]
                : Store.notifications.Where(n => n.user == first.user && n.type == first.type && n.design == first.design && !n.collected).ToArray();
            int tokens = group.Sum(n => n.tokens);
            if (tokens <= 0) return Error("No reward to collect");
            foreach (var n in group) n.collected = true;
            return new JsonObject { ["result"] = 1, ["groupNotificationId"] = first.id.ToString(), ["tokensAdded"] = tokens.ToString() };
        }
    }
}
