// Part of the stand-in for the app's servers (AppServer): the login screens' account methods beyond logging in: a random
// name no account has (GetRandomUsername), the link to reset a forgotten password mailed to the account's e-mail
// (SendForgetPasswordLink, the mail kept with those sent) and a maker's class codes taken back (ClearCodes), in the shapes
// LoginManager and HandleSocialEvents read.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace AppServer
{
    public sealed partial class Server
    {
        /// <summary>GetRandomUsername: the name typed with a random number after it, one no account has yet.</summary>
        JsonObject RandomUsername(Request r)
        {
            string original = r["original"].Trim();
            if (original == "") return Error("Username is empty");
            string name;
            do name = original + Random.Shared.Next(10, 1000); while (Store.Account(name) != null);
            return new JsonObject { ["result"] = 1, ["randomUsername"] = name };
        }

        /// <summary>
        /// SendForgetPasswordLink: a link to reset the password, mailed to the account's e-mail. A name no account has is told
        /// so (the app's own message); an account with no e-mail (a class's student) is to ask their teacher.
        /// </summary>
        JsonObject ForgetPasswordLink(Request r)
        {
            var account = Store.Account(r["username"].Trim());
            if (account == null) return new JsonObject { ["result"] = 0, ["msg"] = "User cannot be found", ["msgKey"] = "ServerMessage8" };
            if (account.email == "") return Error("There is no e-mail for this account: ask your teacher to reset your password.");
            Store.mails.Add(new Dictionary<string, string>
            {
                ["to"] = account.email, ["username"] = account.name, ["subject"] = "Reset your password",
                ["link"] = Address + "reset-password?user=" + account.id + "&token=" + Md5(Guid.NewGuid().ToString()),
            });
            return Result(1);
        }

        /// <summary>ClearCodes: the maker leaves the classes they joined by their codes (the new account's class taken back).</summary>
        JsonObject ClearCodes(User user)
        {
            if (user == null) return Error("User cannot be found");
            foreach (var group in Store.classes) group.students = group.students.Where(s => s != user.id).ToArray();
            return Result(1);
        }
    }
}
