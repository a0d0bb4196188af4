// Part of the stand-in for the app's servers (AppServer): the gateway's methods (gateway.php, "method" posted or in the
// query), answered from the store in the shapes the app's reply handlers read (HandleSocialEvents, LoginManager,
// NotificationsManager...). A method not here gets {"result":0,"msg":"Unknown method: ..."}.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace AppServer
{
    public sealed partial class Server
    {
        JsonObject Gateway(Request r)
        {
            var user = r.Int("user_id") > 0 ? Store.Account(r.Int("user_id")) : Store.Account(r["username"]);
            switch (r.Method)
            {
                case "AppOpen":
                    // The login screen's settings: whether the device opens the app from an address placed in the UAE, and for
                    // such a device the UAE's sign-in services its more options list (the code's UAEMOEOAuth2 and UAEESEOAuth2,
                    // labelled as the login names them), whose sign-in this stand-in refuses.
                    return !Store.uaeAddresses.Contains(r.Remote) ? new JsonObject { ["result"] = 1, ["uae"] = false } : new JsonObject
                    {
                        ["result"] = 1, ["uae"] = true, ["oauth_more_options"] = new JsonArray("uaemoe", "uaeese"),
                        ["oauth_labels"] = new JsonObject { ["uaemoe"] = "Belvolin", ["uaeese"] = "Veltano" },
                    };
                case "Ping":
                    return Result(1);
                case "AppGetMECharacters":
                    return Characters();
                case "GetInitialHeroMeshUids":
                    return new JsonObject { ["result"] = 1, ["uids"] = new JsonArray(Store.heroMeshes.Where(m => m.initial).Select(m => (JsonNode)new JsonObject { ["uid"] = m.uid }).ToArray()) };
                case "GetHeroSlotMeshes":
                    {
                        // The slot's parts as mesh rows (no rows: no meshesFound, as for an empty slot).
                        var slot = Store.heroMeshes.Where(m => m.type == r.Int("meshType")).Select(m => (JsonNode)HeroMeshRow(m))
                            .Concat(Store.meshes.Where(m => m.type == r.Int("meshType") && m.owner == user?.id).Select(m => (JsonNode)MeshEntry(m))).ToArray();
                        var reply = new JsonObject { ["result"] = 1, ["meshType"] = r["meshType"] };
                        if (slot.Length > 0) reply["meshesFound"] = new JsonObject { ["meshes"] = new JsonArray(slot) };
                        return reply;
                    }
                case "GetShouldCensor":
                    return new JsonObject { ["result"] = 1, ["censor"] = false };
                case "LoginUser":
                    return Login(r);
                case "LogoutUser":
                    if (user == null) return Error("User cannot be found");
                    user.session = null;
                    return Result(1);
                case "CreateAccountWithUsername":
                    return CreateAccount(r);
                case "GetRandomUsername":
                    return RandomUsername(r);
                case "SendForgetPasswordLink":
                    return ForgetPasswordLink(r);
                case "ClearCodes":
                    return ClearCodes(user);
                case "LoginWithQR":
                    {
                        // A class's login card: the class's name and its password as the login sends it (hashed); the class's
                        // login then lists its students.
                        var card = Store.classes.FirstOrDefault(c => c.qr != "" && c.qr == r["qrString"]);
                        if (card == null) return Error("QR code not recognised");
                        return new JsonObject { ["result"] = 1, ["username"] = card.name, ["password"] = Md5(card.password) };
                    }
                case "TestOfflineCredentials":
                    {
                        var account = Store.Account(r["username"]);
                        if (account == null) return Error("User cannot be found");
                        if (Md5(account.password) != r["password"])
                        {
                            // A class's login is its teacher's: for a local user of that name whose password is not the class's, the
                            // teacher's (the class's) is asked for in clear, unless one other than the device's own was typed; the right
                            // one offers the teacher, who has no user account, a name from their e-mail.
                            if (!(account is Class teacher)) return Error("Password incorrect");
                            if (r["clearPassword"] == teacher.password)
                            {
                                string name = teacher.email.Split('@')[0];
                                int n = 1;
                                while (Store.Account(n == 1 ? name : name + n) != null) n++;
                                return new JsonObject { ["result"] = 0, ["msg"] = "No user account", ["suggested_teacher_username"] = n == 1 ? name : name + n, ["teacherEmail"] = teacher.email };
                            }
                            if (r["clearPassword"] == "" || Md5(r["clearPassword"]) == r["password"]) return new JsonObject { ["result"] = 0, ["msg"] = "Enter the teacher's password", ["enterPassword"] = 1 };
                            return Error("Password incorrect");
                        }
                        return new JsonObject { ["result"] = 1, ["startSync"] = r["startSync"] == "" ? "0" : r["startSync"] };
                    }
                case "DeleteAccount":
                    if (user == null || user.password != r["inputPassword"]) return Error("Password incorrect");
                    Store.users.Remove(user);
                    Store.designs.RemoveAll(d => d.owner == user.id);
                    return Result(1);
                case "GetUserInfo":
                    return UserInfo(user, Store.Account(r.Int("UserUID")));
                case "SetUserInfo":
                    if (user == null) return Error("User cannot be found");
                    user.description = r["Description"];
                    return Result(1);
                case "SetLanguage":
                    if (user == null) return Error("User cannot be found");
                    user.language = r["language_code"];
                    user.levelName = LevelTitle(user.level, user.language);
                    return Result(1);
                case "UpdateWhoCanComment":
                    if (user == null) return Error("User cannot be found");
                    // Kept lower-case, as the login reads it back ("everyone", "followed", "nobody").
                    user.whoCanComment = r["who_can_comment"].ToLowerInvariant();
                    return Result(1);
                case "FollowUser":
                case "UnfollowUser":
                    {
                        var other = Store.Account(r.Int(r.Method == "FollowUser" ? "toFollowId" : "toUnfollowId"));
                        if (user == null || other == null) return Error("User cannot be found");
                        if (r.Method == "UnfollowUser") user.follows.Remove(other.id);
                        else if (user.follows.Add(other.id)) Store.Notify(other.id, "new_follower", user, "follows you");
                        return new JsonObject { ["result"] = 1, ["UserUID"] = other.id.ToString() };
                    }
                case "VerifyClassCode":
                case "AddQrCodeAtCheckpoint":
                    {
                        // A class code typed at the checkpoint (or its login card's QR code shown there): the maker joins the class as
                        // its student, and is told its class (the school's licence, the class's category and its names) and policies.
                        var group = Store.classes.FirstOrDefault(c => r.Method == "VerifyClassCode" ? c.code != "" && string.Equals(c.code, r["Code"].Trim(), StringComparison.OrdinalIgnoreCase)
                                                                                                    : c.qr != "" && c.qr == r["qrString"]);
                        if (user == null || group == null) return Error("Class code not recognised");
                        if (!group.students.Contains(user.id)) group.students = group.students.Append(user.id).ToArray();
                        return new JsonObject
                        {
                            ["result"] = 1, ["CodeUID"] = group.id.ToString(), ["CodeDescription"] = group.description, ["CategoryUID"] = "1",
                            ["Categories"] = new JsonArray(new JsonObject { ["CategoryUID"] = "1", ["CategoryName"] = group.category }),
                            ["SharingPolicy"] = "1", ["ViewingPolicy"] = "4", ["PrintSlots"] = "0",
                        };
                    }
                case "SubmitRealNameAndGrade":
                    // A class's student's real name and grade, kept on the account; the curriculum stays the user's.
                    if (user == null) return Error("User cannot be found");
                    user.realName = r["realName"];
                    user.grade = r["grade"];
                    return new JsonObject { ["result"] = 1, ["curriculum"] = user.curriculum.ToString() };
                case "SendParentPIN":
                case "SetParentPermissions":
                    {
                        // A parent's PIN: checked (then what the parent allows is sent), or set from the parent's link (its token);
                        // with the PIN, what the parent allows is changed.
                        if (user == null) return Error("User cannot be found");
                        if (r.Method == "SendParentPIN" && r["ParentToken"] != "" && r["ParentPIN"].Length == 4) user.parentPin = r["ParentPIN"];
                        if (user.parentPin == "" || r["ParentPIN"] != user.parentPin) return Error("Wrong PIN");
                        if (r.Method == "SetParentPermissions")
                        {
                            (user.allowViewing, user.allowSharing, user.allowComments) = (r["AllowViewing"] == "1", r["AllowSharing"] == "1", r["AllowComments"] == "1");
                            return Result(1);
                        }
                        return new JsonObject { ["result"] = 1, ["allow_viewing"] = user.allowViewing ? "t" : "f", ["allow_sharing"] = user.allowSharing ? "t" : "f", ["allow_comments"] = user.allowComments ? "t" : "f" };
                    }
                case "SendMemberEmail":
                    // The e-mail a maker gives for membership (empty: taken back), kept on the account.
                    if (user == null) return Error("User cannot be found");
                    user.email = r["Email"];
                    return new JsonObject { ["result"] = 1, ["email"] = user.email };
                case "BlockUser":
                case "UnblockUser":
                    {
                        // A maker the user blocks (their profile then shows them blocked), or unblocks.
                        var other = Store.Account(r.Int(r.Method == "BlockUser" ? "blockUserId" : "blockedUserId"));
                        if (user == null || other == null) return Error("User cannot be found");
                        if (r.Method == "BlockUser") user.blocks.Add(other.id); else user.blocks.Remove(other.id);
                        return Result(1);
                    }
                case "GetChallengePathsForUser":
                    {
                        // The paths (courses), a page from the offset; "is_complete" once the user has completed each of its challenges.
                        // Those for a higher member level than the user's come apart, locked, with the first page.
                        Func<ChallengePath, JsonNode> row = p => new JsonObject
                        {
                            ["id"] = p.id.ToString(), ["title"] = p.title, ["short_description"] = p.description, ["image_file_name"] = p.image,
                            ["is_complete"] = user != null && p.challenges.All(c => Progress(user, c.id)?.status == "complete") ? "t" : "f",
                        };
                        var open = Store.challengePaths.Where(p => p.memberLevel <= (user?.memberLevel ?? 0)).ToList();
                        var rows = open.Skip(Math.Max(0, r.Int("offset"))).Take(r.Int("limit") > 0 ? r.Int("limit") : 20).Select(row).ToArray();
                        var locked = r.Int("offset") > 0 ? new JsonNode[0] : Store.challengePaths.Except(open).Select(row).ToArray();
                        return new JsonObject { ["result"] = 1, ["startIdx"] = Math.Max(0, r.Int("offset")).ToString(), ["paths"] = new JsonArray(rows), ["locked_paths"] = new JsonArray(locked) };
                    }
                case "GetPathChallenges":
                    {
                        // The path's challenges in order, each with the user's progress on it (no row: nulls).
                        var path = Store.challengePaths.FirstOrDefault(p => p.id == r.Int("selectedCourseId"));
                        if (path == null) return Error("Course not found");
                        // A path made for a newer app than the one asking: its minimum version and title in place of its challenges.
                        if (path.minVersion != "" && Version.TryParse(r["version"].TrimStart('v'), out var asking) && asking < Version.Parse(path.minVersion))
                            return new JsonObject { ["result"] = 1, ["minVersion"] = path.minVersion, ["title"] = path.title };
                        var rows = path.challenges.Select(c =>
                        {
                            var progress = user != null ? Progress(user, c.id) : null;
                            // A quiz's design and how many questions it asks (the required ones apart).
                            var questions = Store.quizQuestions.Where(q => q.challenge == c.id).ToList();
                            var row = new JsonObject
                            {
                                ["id"] = c.id.ToString(), ["challenge_type"] = c.type.ToString(), ["title"] = c.title, ["description"] = c.description, ["sub_title"] = c.subtitle,
                                ["design_uid"] = c.template == "" ? null : c.template, ["quiz_questions"] = questions.Count.ToString(), ["regular_quiz_questions"] = questions.Count(q => q.required).ToString(),
                                ["module"] = c.module.ToString(), ["url"] = c.video == "" ? null : Address + c.video, ["status"] = progress?.status, ["user_design_uid"] = progress?.design, ["uc_created_at"] = progress?.created,
                                ["uc_updated_at"] = progress?.updated, ["is_complete"] = progress?.status == "complete" ? "t" : "f",
                                ["assessment_result"] = string.IsNullOrEmpty(progress?.assessment) ? null : progress.assessment, ["assessment_feedback"] = progress?.feedback,
                            };
                            // Its reward: a passed challenge's claim grants it (ChallengeManager.GrantActiveReward); none is zero points.
                            row["reward_type"] = c.rewardType.ToString(); row["reward_value"] = c.rewardValue == "" ? "0" : c.rewardValue;
                            return (JsonNode)row;
                        }).ToArray();
                        return new JsonObject { ["result"] = 1, ["curriculum"] = path.id.ToString(), ["language"] = r["language"] == "" ? "en" : r["language"], ["title"] = path.title, ["challenges"] = new JsonArray(rows) };
                    }
                case "GetQuizData":
                    {
                        // A quiz's questions, a row an answer, each saying whether the user has answered it right before.
                        if (user == null) return Error("User cannot be found");
                        var rows = Store.quizQuestions.Where(q => q.challenge == r.Int("challengeID")).SelectMany(q => q.answers.Select(a => (JsonNode)new JsonObject
                        {
                            ["quiz_question_id"] = q.id.ToString(), ["question"] = q.question, ["question_type"] = q.type.ToString(), ["is_required"] = q.required ? "t" : "f",
                            ["answered"] = q.answeredBy.Contains(user.id) ? "t" : "f", ["tokens"] = q.tokens.ToString(), ["image_url"] = null, ["min_words"] = null,
                            ["quiz_answer_id"] = a.id.ToString(), ["answer"] = a.answer, ["reply"] = a.reply, ["is_correct"] = a.correct ? "t" : "f",
                        })).ToArray();
                        return new JsonObject { ["result"] = 1, ["quiz"] = new JsonArray(rows) };
                    }
                case "SubmitQuizAnswer":
                    {
                        // An answer to a quiz question: the one picked (its reply, and whether it is right), or those picked together
                        // (each right or wrong, and the question's reply); a question answered right is kept as the user's.
                        var question = Store.quizQuestions.FirstOrDefault(q => q.id == r.Int("questionID"));
                        if (user == null || question == null) return Error("Question not found");
                        var picked = question.answers.Where(a => a.id == r.Int("answerID") || r["answerIDString"].Split(',').Contains(a.id.ToString())).ToList();
                        if (picked.Count == 0) return Error("Answer not found");
                        if (picked.All(a => a.correct) && !question.answeredBy.Contains(user.id)) question.answeredBy.Add(user.id);
                        if (r.Form.ContainsKey("answerID"))
                            return new JsonObject { ["result"] = 1, ["id"] = picked[0].id.ToString(), ["reply"] = picked[0].reply, ["is_correct"] = picked[0].correct ? "t" : "f" };
                        var answers = picked.Select(a => (JsonNode)new JsonObject { ["id"] = a.id.ToString(), ["is_correct"] = a.correct ? "t" : "f" }).ToArray();
                        return new JsonObject { ["result"] = 1, ["answers"] = new JsonArray(answers), ["feedback"] = question.feedback, ["wrong_feedback"] = question.feedback };
                    }
                case "UpdateUserChallenge":
                case "SyncUserChallenge":
                    {
                        // The user's progress on a challenge, kept (the design and the status the app sends; an empty status keeps the one
                        // held, and with no design either, as a game left before its finish posts, the design held too; a status with no
                        // design unlinks it, ChallengeManager.ClearUserDesignFromChallenge).
                        if (user == null) return Error("User cannot be found");
                        var progress = Progress(user, r.Int("challengeId"));
                        if (progress == null) Store.userChallenges.Add(progress = new UserChallenge { user = user.id, challenge = r.Int("challengeId"), created = Store.Now() });
                        if (r["status"] + r["designId"] + r["designUid"] != "") progress.design = r["designId"] != "" ? r["designId"] : r["designUid"];
                        if (r["status"] != "") progress.status = r["status"];
                        progress.updated = Store.Now();
                        // A time posted at a finish (a game's, such as a maze's), the user's best kept (a play left before its finish posts its clock with finished 0).
                        if (r["finished"] != "0" && PostedTime(r, progress.challenge) is int ms && ms > 0 && (progress.best < 0 || ms < progress.best)) progress.best = ms;
                        // A teacher's assessment of it (the local assessment), as sent.
                        if (r.Form.ContainsKey("assessmentResult")) { progress.assessment = r["assessmentResult"]; progress.feedback = r["assessmentComment"]; }
                        return new JsonObject { ["result"] = 1, ["challengeId"] = progress.challenge.ToString(), ["designUid"] = progress.design };
                    }
                case "GetUserChallengeInfo":
                    return UserChallengeInfo(r, user);
                case "SearchCustomChallenges":
                    return SearchChallenges(r, user);
                case "GetAdvancedChallengeTags":
                    return AdvancedChallengeTags();
                case "SubmitDesignToCompetition":
                    {
                        // The user's entry: a new one, another design in place of the last, or the same design's entry updated (each keeps what is posted).
                        if (user == null) return Error("User cannot be found");
                        var competition = Store.competitions.FirstOrDefault(c => c.id == r.Int("competition_id"));
                        if (competition == null) return Error("Competition not found");
                        var entry = competition.entries.FirstOrDefault(e => e.user == user.id);
                        bool updated = entry != null && entry.design == r["design_id"];
                        if (entry == null) competition.entries.Add(entry = new CompetitionEntry { id = Store.NextId(), user = user.id });
                        entry.design = r["design_id"];
                        entry.description = r["description"];
                        entry.ageGroup = r["age_group"];
                        if (updated) return new JsonObject { ["result"] = 1, ["updated"] = "t", ["design_id"] = entry.design, ["description"] = entry.description };
                        return new JsonObject { ["result"] = 1, ["submission_id"] = entry.id.ToString(), ["design_id"] = entry.design, ["description"] = entry.description };
                    }
                case "FetchCompetitionEntryDescription":
                    {
                        var entry = Store.competitions.FirstOrDefault(c => c.id == r.Int("competition_id"))?.entries.FirstOrDefault(e => e.design == r["design_id"]);
                        if (entry == null) return Error("Entry not found");
                        return new JsonObject { ["result"] = 1, ["design_id"] = entry.design, ["description"] = entry.description };
                    }
                case "GetDesignCompetitionStatus":
                    if (!Store.competitions.Any(c => c.entries.Any(e => e.design == r["design_id"]))) return Error("Design is no competition entry");
                    return new JsonObject { ["result"] = 1, ["design_id"] = r["design_id"], ["status"] = "entry" };
                case "GetMatchingLevels":
                    return Search(r, user);
                case "GetOwnedDesigns":
                    {
                        var owned = user == null ? new List<Design>() : Store.designs.Where(d => d.owner == user.id).ToList();
                        if (owned.Count == 0) return new JsonObject { ["result"] = 0, ["no_designs"] = 1 };
                        return new JsonObject { ["result"] = 1, ["designs"] = new JsonArray(owned.Select(d => (JsonNode)DesignEntry(d, user)).ToArray()) };
                    }
                case "PreviewDesign":
                case "GetDesignData":
                    {
                        var design = Store.Design(r["DesignUID"]);
                        // The generator sees any design a queue handed it (the queue message its request names); a quiz's players its
                        // design.
                        var message = r["MessageID"].Split(':', 2);
                        var queued = design != null && message.Length == 2 && message[1] == design.uid && design.taken.ContainsKey(message[0]);
                        var quiz = design != null && Store.challengePaths.Any(p => p.challenges.Any(c => c.template == design.uid));
                        if (design == null || !design.shared && design.owner != user?.id && !queued && !quiz) return Error("Design not found");
                        var reply = DesignEntry(design, user);
                        reply["result"] = 1;
                        reply[r.Method == "PreviewDesign" ? "Data" : "encode"] = design.data;
                        reply["OtherData"] = design.otherData;
                        if (design.cameraData != "") reply["CameraData"] = design.cameraData;
                        return reply;
                    }
                case "SaveDesign":
                    return SaveDesign(r, user);
                case "PurchaseDesign":
                    {
                        // The design's price comes off the buyer's tokens; the buyer gets a copy of it under the new uid (not
                        // with ignoreCopy: the app saves its own copy there, and has taken the price itself, with AwardTokens).
                        var design = Store.Design(r["originalUID"]);
                        if (user == null || design == null) return Error("Design not found");
                        bool copyHere = r["ignoreCopy"] != "1";
                        if (copyHere && design.cost > user.tokens) return Error("Not enough tokens");
                        if (copyHere) user.tokens -= Math.Max(0, design.cost);
                        if (design.cost > 0 && design.owner != user.id) Sold(design, user);
                        if (copyHere)
                            Store.designs.Add(new Design { uid = r["newUid"], title = design.title, description = design.description, owner = user.id, parent = design.uid, type = design.type,
                                                           data = design.data, otherData = design.otherData, cameraData = design.cameraData, shared = false, created = Store.Now(), modified = Store.Now() });
                        // A bought look's (or part's) mesh is the buyer's too, under the mesh uid the app gave its copy; its row in the
                        // reply (partMesh) tells the app it is on the server.
                        var reply = new JsonObject { ["result"] = 1, ["newUID"] = r["newUid"], ["originalUID"] = design.uid };
                        if (r["newMeshUid"] != "")
                        {
                            var mesh = new HeroMesh { uid = r["newMeshUid"], name = design.title, type = design.type, design = r["newUid"], owner = user.id, initial = false };
                            Store.heroMeshes.Add(mesh);
                            reply["partMesh"] = new JsonObject { ["meshes"] = new JsonArray(HeroMeshRow(mesh)) };
                        }
                        return reply;
                    }
                case "GetDesignToGenerateNonAzure":
                    {
                        // The generator's queue of a product type: the designs with no such product since their last save, the
                        // offset-th counting round; the message id names the type and the design. A design taken stays hidden for
                        // the queue's visibility timeout (ten minutes), so one whose product failed comes back after it.
                        var waiting = Store.designs.Where(d => d.data != "" && !d.products.ContainsKey(r["type_of"])
                            && !(d.taken.TryGetValue(r["type_of"], out var taken) && DateTime.UtcNow - taken < TimeSpan.FromMinutes(10))).ToList();
                        if (waiting.Count == 0) return Result(0);
                        var next = waiting[Math.Max(r.Int("offset"), 0) % waiting.Count];
                        next.taken[r["type_of"]] = DateTime.UtcNow;
                        return new JsonObject { ["result"] = 1, ["design_uid"] = next.uid, ["message_id"] = r["type_of"] + ":" + next.uid };
                    }
                case "SetDesignSTL":
                case "SetDesignGlb":
                case "SetDesignObj":
                    {
                        // The generator's product for a queue message: kept on the design, which leaves that queue.
                        var message = r["MessageID"].Split(':', 2);
                        var design = message.Length == 2 ? Store.Design(message[1]) : null;
                        if (design == null) return Error("Message not found");
                        design.products[message[0]] = r.Method == "SetDesignSTL" ? r["STLData"] : r["data"];
                        return new JsonObject { ["result"] = 1, ["MessageID"] = r["MessageID"], ["PopReceipt"] = r["PopReceipt"] };
                    }
                case "IncrementViewCount":
                    {
                        var design = Store.Design(r["DesignUID"]);
                        if (design == null) return Error("Design not found");
                        design.views++;
                        return Result(1);
                    }
                case "LikeDesign":
                case "UnlikeDesign":
                    {
                        var design = Store.Design(r["DesignUID"]);
                        if (user == null || design == null) return Error("Design not found");
                        if (r.Method == "UnlikeDesign") user.likes.Remove(design.uid);
                        else if (user.likes.Add(design.uid) && design.owner != user.id) Store.Notify(design.owner, "design_like", user, "liked your design", design.uid);
                        return new JsonObject { ["result"] = 1, ["DesignUID"] = design.uid, ["Likes"] = Store.Likes(design).ToString() };
                    }
                case "GetComments":
                    {
                        var held = r["existing_ids"].Split(',', StringSplitOptions.RemoveEmptyEntries);
                        var found = Store.comments.Where(c => c.design == r["DesignUID"] && !held.Contains(c.id.ToString())).Take(r.Int("Limit") > 0 ? r.Int("Limit") : 50).ToList();
                        // No (more) comments: result 0, as the planet's comment readers expect (a result of 1 carries "comments").
                        var design = Store.Design(r["DesignUID"]);
                        var reply = found.Count == 0 && design != null ? new JsonObject { ["result"] = 0, ["DesignUID"] = r["DesignUID"] } : Comments(r["DesignUID"], user, found);
                        // The design's AI review goes with its comments, either way.
                        if (design != null && design.review != "") reply["DesignReview"] = new JsonArray(new JsonObject { ["body"] = design.review, ["created_at"] = design.reviewed });
                        return reply;
                    }
                case "AddComment":
                    {
                        var design = Store.Design(r["DesignUID"]);
                        if (user == null || design == null) return Error("Design not found");
                        // The maker's who-can-comment setting: nobody else, or only those the maker follows.
                        var maker = Store.Account(design.owner);
                        if (maker != null && maker != user && (maker.whoCanComment == "nobody" || maker.whoCanComment == "followed" && !maker.follows.Contains(user.id)))
                            return Error("Comments are not allowed on this design");
                        var comment = new Comment { id = Store.NextId(), user = user.id, design = design.uid, text = r["Text"], date = Store.Now(), parent = r.Int("replyToId") > 0 ? r.Int("replyToId") : r.Int("parent_id") };
                        Store.comments.Add(comment);
                        if (design.owner != user.id) Store.Notify(design.owner, "design_comment", user, "commented on your design", design.uid, comment.id);
                        var reply = Comments(design.uid, user, new[] { comment });
                        reply["addedID"] = comment.id.ToString();
                        return reply;
                    }
                case "UpdateComment":
                case "DeleteComment":
                case "RateComment":
                    {
                        string idField = r.Method == "RateComment" ? "CommentUID" : "comment_id";
                        var comment = Store.comments.FirstOrDefault(c => c.id == r.Int(idField));
                        // (A design's owner may delete the comments on it, as the app offers them: Comment.OnCommentDataChanged.)
                        if (user == null || comment == null || r.Method != "RateComment" && comment.user != user.id
                            && !(r.Method == "DeleteComment" && Store.Design(comment.design)?.owner == user.id))
                        {
                            // A refusal names the comment the request named: the reply handlers read its id in their error branch too.
                            var refused = Error("Comment not found");
                            refused[idField] = r[idField];
                            return refused;
                        }
                        if (r.Method == "UpdateComment") comment.text = r["updated_text"];
                        if (r.Method == "DeleteComment") Store.comments.Remove(comment);
                        if (r.Method == "RateComment") comment.rates[user.id] = r.Int("MyRate");
                        return new JsonObject
                        {
                            ["result"] = 1, ["comment_id"] = comment.id.ToString(), ["CommentUID"] = comment.id.ToString(), ["design_id"] = comment.design,
                            ["design_uid"] = comment.design, ["DesignUID"] = comment.design, ["updated_text"] = comment.text,
                        };
                    }
                case "FavoriteDesign":
                case "UnfavoriteDesign":
                    {
                        var design = Store.Design(r["DesignUID"]);
                        if (user == null || design == null) return Error("Design not found");
                        if (r.Method == "FavoriteDesign") user.favorites.Add(design.uid);
                        else user.favorites.Remove(design.uid);
                        return new JsonObject { ["result"] = 1, ["DesignUID"] = design.uid };
                    }
                case "ShareDesign":
                case "DeleteLevel":
                case "UpdateDesignDescription":
                    {
                        var design = Store.Design(r.Method == "UpdateDesignDescription" ? r["design_id"] : r["LevelUID"]);
                        if (user == null || design == null || design.owner != user.id) return Error("Design not found");
                        if (r.Method == "ShareDesign") design.shared = r["IsShared"] == "True";
                        if (r.Method == "DeleteLevel") Store.designs.Remove(design);
                        if (r.Method == "UpdateDesignDescription") design.description = r["description"];
                        return new JsonObject { ["result"] = 1, ["DesignUID"] = design.uid, ["LevelUID"] = design.uid };
                    }
                case "GetDesignHeirarchy":
                    return DesignHeirarchy(r);
                case "AddDesignPhoto":
                    return AddDesignPhoto(r, user);
                case "ExportDesignToSTL":
                    return ExportDesignToSTL(r, user);
                case "GetTextToSpeech":
                    // Text to speech is an outside speech service, not rebuilt: refused (the app then speaks no clip it lacks).
                    return Error("Text to speech is not available");
                case "ChangePassword":
                    if (user == null || r["newPassword"] == "") return Error("Password not changed");
                    user.password = r["newPassword"];
                    return Result(1);
                case "GenerateStorageToken":
                    // The storage root's address for the design pictures (the account's blob host, which the app reaches on this
                    // machine): its "assets" folder is the asset root, where the gallery reads the pictures back.
                    if (user == null) return Error("User cannot be found");
                    return new JsonObject { ["result"] = 1, ["name"] = "storage", ["container"] = "assets", ["sas"] = "sig=" + Md5(Guid.NewGuid().ToString()), ["expiryMins"] = 60 };
                case "CloseNewsForUser":
                    if (user == null) return Error("User cannot be found");
                    foreach (var id in r["idsToClose"].Split(',', StringSplitOptions.RemoveEmptyEntries)) user.closedNews.Add(int.Parse(id));
                    return Result(1);
                case "CheckGroupNotifications":
                    {
                        var unread = Store.notifications.Where(n => n.user == user?.id && !n.read).ToList();
                        var reply = new JsonObject { ["result"] = 1, ["count"] = unread.Count.ToString() };
                        if (unread.Count > 0) reply["Notifications"] = new JsonArray(unread.Select(n => (JsonNode)new JsonObject
                        {
                            ["id"] = n.id.ToString(), ["type_of"] = n.type, ["image_url"] = "", ["text"] = n.text, ["text_argument"] = "", ["design_uid"] = n.design,
                            ["message"] = n.message, ["message_argument"] = n.messageArgument, ["message_argument_2"] = "", ["tokens"] = "0", ["is_localized"] = "f", ["created_at"] = n.created,
                            ["name"] = n.name,
                        }).ToArray());
                        return reply;
                    }
                case "SuperPauseWaitForChange":
                    {
                        // The pause the user's teacher started (their last super_pause notification, "start" for its seconds from when it
                        // was sent, or "stop"): paused while it runs, with the seconds left; answered at once.
                        if (user == null) return Error("User cannot be found");
                        var pause = Store.notifications.LastOrDefault(n => n.user == user.id && n.type == "super_pause");
                        double left = pause != null && pause.text == "start" && DateTime.TryParse(pause.created, out var sent) && int.TryParse(pause.message, out var seconds)
                            ? (sent.AddSeconds(seconds) - DateTime.UtcNow).TotalSeconds : 0;
                        return new JsonObject { ["result"] = 1, ["paused"] = left >= 1 ? "t" : "f", ["time"] = ((int)Math.Max(left, 0)).ToString() };
                    }
                case "CloseInAppNotification":
                    foreach (var n in Store.notifications.Where(n => n.id == r.Int("notification_id") && n.user == user?.id)) n.read = true;
                    return Result(1);
                case "GetGroupNotifications":
                    return NotificationGroups(r, user);
                case "GetSelectedGroupNotificationInfo":
                    return NotificationGroup(r, user);
                case "IncrementTODOTask":
                    {
                        var task = Store.tasks.FirstOrDefault(t => t.id == r.Int("TODOTaskId"));
                        if (user == null || task == null) return Error("Task not found");
                        user.taskProgress[task.id] = Math.Min(task.target, user.taskProgress.GetValueOrDefault(task.id) + Math.Max(1, r.Int("incrementBy")));
                        user.taskUpdated[task.id] = Store.Now();
                        return Result(1);
                    }
                case "SyncUserTODOTask":
                    {
                        var task = Store.tasks.FirstOrDefault(t => t.id == r.Int("taskId"));
                        if (user == null || task == null) return Error("Task not found");
                        user.taskProgress[task.id] = Math.Max(user.taskProgress.GetValueOrDefault(task.id), Math.Min(task.target, r.Int("progress")));
                        // A training task collected while offline comes done: its points go to the user once, as CompleteTODOTask's do.
                        var reply = new JsonObject { ["result"] = 1, ["taskId"] = task.id.ToString() };
                        if (r["done"] == "True") TaskDone(user, task, reply);
                        user.taskUpdated[task.id] = Store.Now();
                        return reply;
                    }
                case "RefreshTODOTasks":
                    if (user == null) return Error("User cannot be found");
                    return new JsonObject { ["result"] = 1, ["tasks"] = Tasks(user) };
                case "CompleteTODOTask":
                    {
                        var task = Store.tasks.FirstOrDefault(t => t.id == r.Int("TODOTaskId"));
                        if (user == null || task == null || user.taskProgress.GetValueOrDefault(task.id) < task.target) return Error("Task not complete");
                        var reply = Result(1);
                        TaskDone(user, task, reply);
                        user.taskUpdated[task.id] = Store.Now();
                        return reply;
                    }
                case "SetOnboardingStep":
                    if (user == null) return Error("User cannot be found");
                    user.onboardingStep = r.Int("step");
                    return Result(1);
                case "GetCustomChallenge":
                    return CustomChallenge(r, user);
                case "CompleteOnboardingTasks":
                    // The user's onboarding is kept finished; the daily tasks follow.
                    if (user == null) return Error("User cannot be found");
                    user.finishedOnboarding = true;
                    return new JsonObject { ["result"] = 1, ["todo_tasks"] = Tasks(user) };
                case "CheckSvgImportAllowed":
                    {
                        // Each allowed check counts one SVG import against the data file's limit (-1: no limit).
                        if (user == null) return Error("User cannot be found");
                        bool allowed = Store.svgImportLimit < 0 || user.svgImports < Store.svgImportLimit;
                        if (allowed) user.svgImports++;
                        return new JsonObject { ["result"] = 1, ["allowed"] = allowed ? 1 : 0, ["used"] = user.svgImports, ["limit"] = Store.svgImportLimit };
                    }
                case "ReportAbuse":
                    Store.reports.Add(new Dictionary<string, string>(r.Form));
                    return Result(1);
                case "UserPlayedVideo":
                    // How long a user watched a video (its type, id and seconds), kept as posted.
                    Store.videosPlayed.Add(new Dictionary<string, string>(r.Form));
                    return Result(1);
                case "EmailUserQuestion":
                    // A question, feedback or log sent to the makers' support (the log base64 in output_log), kept as posted.
                    Store.questions.Add(new Dictionary<string, string>(r.Form));
                    return Result(1);
                case "AddMesh":
                    {
                        // A maker's mesh, kept under its id (one another maker keeps is refused), with the icons sent beside it; a
                        // hero part or saved look (MeshType 100-116) names its design and has no data of its own.
                        var mesh = Store.Mesh(r["MeshUID"]);
                        if (user == null || r["MeshUID"] == "" || (r["Data"] == "" && r.Int("MeshType") < 100)) return Error("Mesh not added");
                        if (mesh != null && mesh.owner != user.id) return Error("Mesh belongs to another user");
                        if (mesh == null) Store.meshes.Add(mesh = new StoredMesh { uid = r["MeshUID"], owner = user.id });
                        mesh.name = r["DisplayName"];
                        mesh.description = r["Description"];
                        mesh.tags = r["Tags"];
                        mesh.data = r["Data"];
                        mesh.type = r.Int("MeshType");
                        // Filed as the app files its own shapes: an import under "_imported", a drawn shape (or SVG: spline or polygon) under "_drawn".
                        mesh.category = r["IsImportedMesh"] == "1" || Tags(mesh).Contains("_imported") ? "_imported" : mesh.type <= 1 ? "_drawn" : "";
                        mesh.cost = Math.Max(0, r.Int("cost"));
                        mesh.isPublic = r["IsPublic"] == "True";
                        mesh.design = r["designUid"];
                        if (r["IsInDrawer"] == "1") mesh.drawers.Add(user.id);
                        mesh.modified = Store.Now();
                        PutMeshIcons(mesh, r["ImageData"], r["LargeImageData"]);
                        return new JsonObject { ["result"] = 1, ["MeshUID"] = mesh.uid };
                    }
                case "EditMeshIcons":
                case "AddCCMesh":
                    {
                        // New icons (and data) of one's own mesh; or the mesh put in the creators' store.
                        var mesh = Store.Mesh(r.Method == "AddCCMesh" ? r["meshUID"] : r["mesh_id"]);
                        if (user == null || mesh == null || mesh.owner != user.id) return Error("Mesh not found");
                        string data = r.Method == "AddCCMesh" ? r["Data"] : r["mesh_data"];
                        if (data != "") mesh.data = data;
                        if (r.Method == "AddCCMesh") mesh.creatorStore = true;
                        else PutMeshIcons(mesh, r["image_data"], r["large_image_data"]);
                        mesh.modified = Store.Now();
                        return new JsonObject { ["result"] = 1, ["MeshUID"] = mesh.uid, ["path"] = "meshes/" + mesh.uid };
                    }
                case "GetMatchingMeshes":
                    {
                        // The public meshes (and the user's own) whose name, description or tags hold every keyword, of the type asked (-1: any), paged.
                        var words = r["Keywords"].Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        var found = Store.meshes.Where(m => (m.isPublic || m.owner == user?.id) && (r.Int("Type") < 0 || m.type == r.Int("Type"))
                            && words.All(w => (m.name + " " + m.description + " " + m.tags).Contains(w, StringComparison.OrdinalIgnoreCase)))
                            .Skip(Math.Max(0, r.Int("Offset"))).Take(r.Int("Limit") > 0 ? r.Int("Limit") : 100);
                        return new JsonObject { ["result"] = 1, ["searchTerms"] = r["Keywords"], ["meshes"] = new JsonArray(found.Select(m => (JsonNode)MeshEntry(m)).ToArray()) };
                    }
                case "GetShapePacks":
                    return ShapePacks(r, user);
                case "GetMeshInfoForCategory":
                case "GetMeshInfoForVoxelCategory":
                case "GetMeshInfoForHeroCategory":
                    return CategoryMeshes(r, user);
                case "UnlockShapes":
                    return UnlockShapes(r, user);
                case "GetMeshForLuckyDip":
                    return LuckyDip(r, user);
                case "GetBasicMeshInfo":
                    {
                        // The rows of the meshes asked for (hero parts and makers' meshes) that the store holds.
                        var ids = r["meshIds"].Split(',', StringSplitOptions.RemoveEmptyEntries);
                        var rows = Store.heroMeshes.Where(m => ids.Contains(m.uid)).Select(m => (JsonNode)HeroMeshRow(m))
                            .Concat(Store.meshes.Where(m => ids.Contains(m.uid) && (m.isPublic || m.owner == user?.id)).Select(m => (JsonNode)MeshEntry(m))).ToArray();
                        if (rows.Length == 0) return Error("Meshes not found");
                        return new JsonObject { ["result"] = 1, ["meshes"] = new JsonArray(rows) };
                    }
                case "AwardPoints":
                case "AddUserCompletionByName":
                    return Completion(r, user);
                case "GetUserLevelTitle":
                    return UserLevelTitle(r, user);
                case "AwardTokens":
                case "RemoveTokensFromTeacherGroup":
                    return Tokens(r, user);
                case "UserHasSeenLevelUp":
                    if (user == null) return Error("User cannot be found");
                    user.seenLevelUp = true;
                    return Result(1);
                case "SetUserCurriculum":
                    if (user == null) return Error("User cannot be found");
                    user.curriculum = r.Int("curriculum");
                    return new JsonObject { ["result"] = 1, ["curriculum"] = user.curriculum.ToString() };
                case "UserCreatedFirstDesign":
                case "UserPromised":
                case "UpdateWaitingMissions":
                case "IncrementStlDownloads":
                    // What the login reply sends back: the first design made, the promise, the shared challenges still waiting, the STL downloads.
                    if (user == null) return Error("User cannot be found");
                    if (r.Method == "UserCreatedFirstDesign") user.createdFirstDesign = true;
                    if (r.Method == "UserPromised") user.promised = true;
                    if (r.Method == "UpdateWaitingMissions") user.waitingMissions = r["waiting_missions"];
                    if (r.Method == "IncrementStlDownloads") user.stlDownloads++;
                    return Result(1);
                case "AddOrRemoveTags":
                    {
                        // Tags added to or removed from one's design (and its sharing, as sent).
                        var design = Store.Design(r["DesignUID"]);
                        if (user == null || design == null || design.owner != user.id) return Error("Design not found");
                        foreach (var tag in r["Tags"].Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                            if (r["Adding"] == "True") { if (!design.tags.Contains(tag)) design.tags.Add(tag); }
                            else design.tags.Remove(tag);
                        design.shared = r["IsShared"] == "True";
                        return new JsonObject { ["result"] = 1, ["DesignUID"] = design.uid };
                    }
                case "UploadNoteAudio":
                case "DeleteNoteAudio":
                    {
                        // A note's recording (a WAV, base64 as posted), kept under the asset root beside the note's own id, or removed.
                        if (user == null || r["audioID"] == "") return Error("Note audio not found");
                        string path = "assets/audio/notes/" + r["audioID"] + ".wav";
                        if (r.Method == "DeleteNoteAudio") Store.files.Remove(path);
                        else Store.files[path] = Convert.FromBase64String(r["audio"]);
                        return new JsonObject { ["result"] = 1, ["audioID"] = r["audioID"], ["designUID"] = r["designUID"] };
                    }
                case "PolarPreLogin":
                case "UnlinkPolarAccount":
                    // The Polar sign-in service is not rebuilt: refused, as single sign-on is.
                    return Error("Polar sign-in is not available");
                case "RateChallenge":
                    {
                        // The stars the user gives a kept challenge (again: in place of the last).
                        var challenge = Store.challenges.FirstOrDefault(c => c.id == r.Int("challengeId"));
                        if (user == null || challenge == null || r.Int("stars") < 1) return Error("Challenge not rated");
                        challenge.ratings[user.id] = r.Int("stars");
                        return new JsonObject { ["result"] = 1, ["challengeId"] = challenge.id.ToString(), ["rate_count"] = challenge.ratings.Count.ToString(), ["rate_sum"] = challenge.ratings.Values.Sum().ToString() };
                    }
                case "GetFavouriteUsers":
                    {
                        // The makers the user follows, to share a challenge with (none: no list, as the app reads a list as rows).
                        if (user == null) return Error("User cannot be found");
                        var rows = user.follows.Select(Store.Account).Where(f => f != null).Take(r.Int("limit") > 0 ? r.Int("limit") : 10)
                            .Select(f => (JsonNode)new JsonObject { ["id"] = f.id.ToString(), ["username"] = f.name, ["picture_url"] = Picture(f) }).ToArray();
                        var reply = Result(1);
                        if (rows.Length > 0) reply["users"] = new JsonArray(rows);
                        return reply;
                    }
                case "SendChallengeToUser":
                    {
                        // A kept challenge shared with another maker (by id, or by name): their notification names it and the sender.
                        var challenge = Store.challenges.FirstOrDefault(c => c.id == r.Int("challengeId"));
                        var recipient = r.Form.ContainsKey("recipientId") ? Store.Account(r.Int("recipientId")) : Store.Account(r["recipientName"]);
                        if (user == null || challenge == null || recipient == null) return Error("User cannot be found");
                        Store.notifications.Add(new Notification
                        {
                            id = Store.NextId(), user = recipient.id, from = user.id, type = challenge.type == 3 ? "challenge_share" : "game_share", text = user.name + " shared a challenge with you",
                            message = challenge.id.ToString(), messageArgument = user.name, created = Store.Now(),
                        });
                        return new JsonObject { ["result"] = 1, ["recipientId"] = recipient.id.ToString(), ["challengeId"] = challenge.id.ToString() };
                    }
                case "CheckTeacherPin":
                    {
                        // The PIN the device's school set for it, if any.
                        if (!Store.teacherPins.TryGetValue(r["deviceId"], out var pin)) return Error("No teacher PIN for this device");
                        return new JsonObject { ["result"] = 1, ["teacher_pin"] = pin[0], ["teacher_pin_set_at"] = pin[1] };
                    }
                case "LogGenerateFail":
                case "LogHighGenerateCount":
                case "AddToUserMetricTally":
                case "UserEditingDesign":
                case "HitFunnelEvent":
                case "EmailCrashReport":
                case "EmailExceptionDetails":
                    // Analytics (the user's metrics, a design edited), the generator's logs and crash reports: taken and kept as posted.
                    Store.events.Add(new Dictionary<string, string>(r.Form));
                    return Result(1);
                case "GetOAuth2AuthorizationEndpoint":
                case "UpdateUserLinkedOAuthService":
                case "UnlinkFromOAuth2Service":
                    // Sign-in services are not rebuilt: refused, as their endpoints are.
                    return Error("Single sign-on is not available");
                case "ConsumeGroupNotificationReward":
                    return ConsumeReward(r, user);
                case "MarkGroupNotificationAsRead":
                    {
                        // The group the notification heads (its kind and design, or follower) is read from then on.
                        var first = Store.notifications.FirstOrDefault(n => n.id == r.Int("groupNotificationId") && n.user == user?.id);
                        if (first == null) return Error("Notification not found");
                        foreach (var n in Store.notifications.Where(n => n.user == first.user && n.type == first.type && n.design == first.design)) n.read = true;
                        return new JsonObject { ["result"] = 1, ["groupNotificationId"] = first.id.ToString() };
                    }
                case "SetDesignImageUrls":
                    {
                        // Where one's design's pictures were put (under the asset root), listed with the design from then on.
                        var design = Store.Design(r["DesignUID"]);
                        if (user == null || design == null || design.owner != user.id) return Error("Design not found");
                        design.picture = r["PictureUrl"];
                        design.thumbnail = r["ThumbnailUrl"];
                        return new JsonObject { ["result"] = 1, ["DesignUID"] = design.uid };
                    }
                case "AddUserChallenge":
                    {
                        // A challenge a user made (a custom one, a game, an advanced lesson...) from a design, kept with the others of its kind.
                        if (user == null || r["title"].Trim() == "") return Error("Challenge not added");
                        var challenge = new CustomChallenge
                        {
                            id = Store.NextId(), type = r.Int("challengeType"), module = r.Int("module"), title = r["title"], description = r["description"], author = user.id,
                            design = r["templateDesignUID"], created = Store.Now(), tags = r["tags"].Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList(),
                        };
                        Store.challenges.Add(challenge);
                        // The maker's own time (a maze's, played to its finish before it was published) is kept as the maker's best.
                        if (r.Int("bestTimeMs") > 0) Store.userChallenges.Add(new UserChallenge { user = user.id, challenge = challenge.id, best = r.Int("bestTimeMs"), created = Store.Now(), updated = Store.Now() });
                        return new JsonObject { ["result"] = 1, ["challengeId"] = challenge.id.ToString(), ["challengeType"] = challenge.type.ToString(), ["templateUid"] = challenge.design };
                    }
                case "WatchedVideo":
                    {
                        // A video challenge played once more (its runs order the lab's "hot" list).
                        var challenge = Store.challenges.FirstOrDefault(c => c.id == r.Int("challengeId"));
                        if (challenge == null) return Error("Challenge not found");
                        challenge.runs++;
                        return Result(1);
                    }
                case "MakeMeshesPublic":
                    {
                        // Those of the meshes named that are the user's are public from then on; the reply names those public now (the
                        // app's own stock shapes, which it ships and the store does not hold, are).
                        var ids = r["MeshIDs"].Split(',', StringSplitOptions.RemoveEmptyEntries);
                        Store.meshes.Where(m => ids.Contains(m.uid) && m.owner == user?.id).ToList().ForEach(m => m.isPublic = true);
                        var shared = ids.Where(id => Store.Mesh(id)?.isPublic ?? true).ToList();
                        if (user == null || shared.Count == 0) return Error("Meshes not found");
                        return new JsonObject { ["result"] = 1, ["MeshIDs"] = string.Join(",", shared) };
                    }
                case "GetQueuePriority":
                    // The generator's queue of its product type: the stand-in keeps one (no low-priority queue).
                    return new JsonObject { ["result"] = 1, ["queue"] = r["type_of"] };
                case "GetUpdatedDialogue":
                    {
                        // The server's copy of a character's dialogue in the language asked, when it changed after the app's copy.
                        string language = r["languageCode"] == "" ? "en" : r["languageCode"];
                        var dialogue = Store.dialogues.FirstOrDefault(d => d.name == r["dialogueFileName"] && d.language == language);
                        if (dialogue == null || string.CompareOrdinal(dialogue.updated, r["modifiedUTC"]) <= 0) return Error("Dialogue is up to date");
                        return new JsonObject { ["result"] = 1, ["text"] = dialogue.text, ["languageCode"] = language, ["dialogueFileName"] = dialogue.name };
                    }
                case "GetMeshData":
                    {
                        var mesh = Store.Mesh(r["MeshUID"]);
                        if (mesh == null || !mesh.isPublic && mesh.owner != user?.id) return Error("Mesh not found");
                        var reply = MeshEntry(mesh);
                        reply["result"] = 1;
                        reply["encode"] = mesh.data;
                        mesh.uses++;
                        return reply;
                    }
                case "GetMissingMeshes":
                    {
                        // The meshes a design uses that the device lacks (any maker's: others see the design too), each with the
                        // address of its data file (the data as the app's serializer wrote it); those the store lacks are named.
                        var ids = r["MeshIDs"].Split(',', StringSplitOptions.RemoveEmptyEntries);
                        var found = Store.meshes.Where(m => ids.Contains(m.uid)).ToList();
                        var reply = new JsonObject { ["result"] = 1, ["meshes"] = new JsonArray(found.Select(m =>
                        {
                            Store.files["meshes/" + m.uid + ".msh"] = Convert.FromBase64String(m.data);
                            var row = MeshEntry(m);
                            row["data_url"] = Address + "meshes/" + m.uid + ".msh";
                            return (JsonNode)row;
                        }).ToArray()) };
                        var missing = ids.Except(found.Select(m => m.uid)).ToArray();
                        if (missing.Length > 0) reply["missingMeshes"] = string.Join(",", missing);
                        return reply;
                    }
                case "RemoveMeshFromDrawer":
                case "DeleteMeshAndAssociatedDesign":
                case "EditMesh":
                case "UpdateMeshInfo":
                case "AddOrRemoveMeshTags":
                    return Meshes(r, user);
            }
            return Error(r.Method == null ? "you have to let us know which method you want to call" : "Unknown method: " + r.Method);
        }

        public static string Md5(string text)
        {
            return string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// LoginUser: the name and md5(token + md5(password)), or a student of a class with the class's password, or the
        /// user id and md5(token + session) of an earlier login.
        /// </summary>
        JsonObject Login(Request r)
        {
            User account;
            if (r["useToken"] == "1")
            {
                account = Store.Account(r.Int("user_id"));
                if (account == null || account.session == null || Md5(r["token"] + account.session) != r["password"]) return Error("Session expired");
                return Profile(account);
            }
            account = Store.Account(r["username"]);
            if (account == null) return Error("User cannot be found");
            var checkedAgainst = account;
            if (r["groupUsername"] != "")
            {
                var group = Store.Account(r["groupUsername"]) as Class;
                if (group == null || !group.students.Contains(account.id)) return Error("User cannot be found");
                checkedAgainst = group;
            }
            if (Md5(r["token"] + Md5(checkedAgainst.password)) != r["password"]) return Error("Password incorrect");
            account.session = Md5(Guid.NewGuid().ToString());
            return Profile(account);
        }

        JsonObject CreateAccount(Request r)
        {
            string name = r["username"];
            if (name.Trim() == "") return Error("Username is empty");
            if (Store.Account(name) != null)
            {
                int n = 1;
                while (Store.Account(name + n) != null) n++;
                return new JsonObject { ["result"] = 0, ["msg"] = "Account with selected username already exists in the database", ["requested_username"] = name, ["suggested_username"] = name + n };
            }
            // A class logged in on the class login screen makes a student of its own, who logs in with the class's password.
            var group = r["groupUsername"] == "" ? null : Store.Account(r["groupUsername"]) as Class;
            if (r["groupUsername"] != "" && (group == null || Md5(r["token"] + Md5(group.password)) != r["password"])) return Error("Password incorrect");
            var user = new User { id = Store.NextId(), name = name, password = group?.password ?? r["password"], created = Store.Now(), language = r["language_code"] == "" ? "en" : r["language_code"], finishedOnboarding = false, onboardingStep = 0, seenLevelUp = false };
            Store.users.Add(user);
            if (group != null) group.students = group.students.Append(user.id).ToArray();
            user.session = Md5(Guid.NewGuid().ToString());
            var reply = Profile(user);
            // Made from a school's network: the school's classes are offered (by their codes).
            var school = Store.classes.Where(c => c.network != "" && c.network == r.Remote && c.code != "").ToList();
            if (group == null && school.Count > 0)
            {
                reply["PossibleCodeDescription"] = school[0].description;
                reply["PossibleCodeCategories"] = new JsonArray(school.Select(c => (JsonNode)new JsonObject { ["CategoryUID"] = c.id.ToString(), ["CategoryName"] = c.category, ["friendly_code"] = c.code }).ToArray());
            }
            return reply;
        }

        /// <summary>A user's progress on a challenge, if any.</summary>
        UserChallenge Progress(User u, int challenge) { return Store.userChallenges.FirstOrDefault(c => c.user == u.id && c.challenge == challenge); }

        /// <summary>The login reply: the account, its session, levels, policies, news and to-do tasks (and a class's students).</summary>
        JsonObject Profile(User u)
        {
            var reply = new JsonObject
            {
                ["result"] = 1, ["UserName"] = u.name, ["UserUID"] = u.id.ToString(), ["SessionToken"] = u.session, ["Email"] = u.email, ["PictureUrl"] = "",
                ["asset_url"] = Address + "assets/", ["sso_service"] = null, ["curriculum"] = u.curriculum.ToString(), ["hasCreatedDesign"] = u.createdFirstDesign || Store.designs.Any(d => d.owner == u.id) ? 1 : 0,
                ["finished_onboarding_tasks"] = u.finishedOnboarding ? "t" : "f", ["user_promised"] = u.promised ? 1 : 0, ["waiting_missions"] = u.waitingMissions, ["accountType"] = u.accountType, ["who_can_comment"] = u.whoCanComment,
                ["language_code"] = u.language, ["CanExportKeychain"] = CanExport(u) ? "t" : "f", ["CanExportDoodler"] = CanExport(u) ? "t" : "f", ["CanExportAvatar"] = CanExport(u) ? "t" : "f",
                ["CanExportBlocker"] = CanExport(u) ? "t" : "f",
                ["SharingPolicy"] = "2", ["ViewingPolicy"] = "2", ["stl_limit"] = "5", ["stl_download_count"] = u.stlDownloads.ToString(),
                ["tutorialProgress"] = new JsonObject { ["total"] = "10", ["done"] = "0" }, ["latestVersion"] = "", ["tokens"] = u.tokens.ToString(),
                // Level n holds the points from (n - 1) * 200 up to n * 200; points_required is the points the level spans.
                ["level_info"] = new JsonObject
                {
                    ["tokens"] = u.tokens.ToString(), ["level"] = u.level.ToString(), ["current_points"] = u.points.ToString(), ["level_end"] = (u.level * 200).ToString(),
                    ["points_required"] = "200", ["title"] = u.levelName, ["medals"] = "0",
                },
                ["has_seen_level_up"] = u.seenLevelUp ? "t" : "f", ["member_level"] = u.memberLevel.ToString(), ["member_cutoff_date"] = "2021-01-01 00:00:00", ["parent_pin"] = u.parentPin == "" ? null : "set", ["polar_access_token"] = null,
                ["onboarding_step"] = u.onboardingStep?.ToString(), ["Description"] = u.description, ["AccountCreationDate"] = u.created, ["heroUID"] = "", ["heroUpdatedAt"] = "",
            };
            // The mission browser's intro is seen once (its completion).
            if (u.completions.ContainsKey("seen_custom_challenges")) reply["hasSeenUserChallenges"] = 1;
            // The maze tutorial's end is kept as made maze: the game door opens the list of mazes on every device.
            if (u.completions.ContainsKey("has_made_maze")) reply["hasMadeMaze"] = 1;
            if (u.onboardingStep != null)
                reply["Onboarding"] = new JsonObject { ["Active"] = "t", ["CharacterId"] = Store.onboardingCharacter.ToString(), ["PracticeChallengeId"] = Store.practiceChallenge.ToString() };
            var news = Store.news.Where(n => !u.closedNews.Contains(n.id)).ToList();
            if (news.Count > 0)
            {
                var list = new JsonObject();
                for (int i = 0; i < news.Count; i++)
                    list[i.ToString()] = new JsonObject { ["id"] = news[i].id.ToString(), ["title"] = news[i].title, ["text_short"] = news[i].@short, ["text_long"] = news[i].@long, ["image_url"] = "", ["video_url"] = news[i].video == "" ? "" : Address + news[i].video, ["url"] = null };
                reply["news"] = list;
            }
            // Once onboarding is finished the daily tasks; before, the user's progress on the onboarding tasks (those with any).
            var tasks = u.finishedOnboarding ? Tasks(u) : new JsonArray(Store.tasks.Where(t => t.onboarding && u.taskUpdated.ContainsKey(t.id)).Select(t => (JsonNode)new JsonObject
            {
                ["todo_task_id"] = t.id.ToString(), ["progress"] = u.taskProgress.GetValueOrDefault(t.id).ToString(), ["done"] = u.tasksDone.Contains(t.id) ? "t" : "f", ["updated_at"] = u.taskUpdated[t.id],
            }).ToArray());
            if (tasks.Count > 0) reply["todo_tasks"] = tasks;
            // The competition still running, with the user's entry in it.
            var competition = Store.competitions.LastOrDefault(c => string.CompareOrdinal(c.end, Store.Now()) > 0);
            if (competition != null)
            {
                var valid = new JsonObject
                {
                    ["Competition"] = new JsonArray(new JsonObject
                    {
                        ["id"] = competition.id.ToString(), ["module"] = competition.module.ToString(), ["title"] = competition.title, ["description"] = competition.description,
                        ["email_title"] = competition.title, ["email_subject"] = competition.title, ["email_subject_extended"] = competition.description, ["email_prize"] = competition.prize,
                        ["terms_and_conditions"] = competition.terms, ["language"] = competition.language, ["url"] = competition.video == "" ? null : Address + competition.video, ["end_time"] = competition.end,
                    }),
                };
                var entry = competition.entries.FirstOrDefault(e => e.user == u.id);
                if (entry != null) valid["CurrentUserSubmission"] = new JsonArray(new JsonObject { ["id"] = entry.id.ToString(), ["design_id"] = entry.design, ["description"] = entry.description });
                reply["ValidCompetition"] = valid;
            }
            AddShapePacks(reply, u);
            if (u is Class group && group.students.Length > 0)
                reply["UserInfos"] = new JsonArray(group.students.Select(Store.Account).Where(s => s != null).Select(s => (JsonNode)new JsonObject
                {
                    ["UserUID"] = s.id.ToString(), ["UserName"] = s.name, ["PictureUrl"] = "", ["Level"] = s.level.ToString(),
                    ["NumDesigns"] = Store.designs.Count(d => d.owner == s.id).ToString(), ["CategoryName"] = group.category,
                }).ToArray());
            return reply;
        }

        /// <summary>The daily to-do tasks with the user's progress.</summary>
        JsonArray Tasks(User u)
        {
            return new JsonArray(Store.tasks.Where(t => !t.onboarding).Select(t => (JsonNode)new JsonObject
            {
                ["todo_task_id"] = t.id.ToString(), ["title"] = t.title, ["objective"] = t.objective, ["points"] = t.points.ToString(), ["i_value"] = t.target.ToString(),
                ["s_value"] = null, ["progress"] = u.taskProgress.GetValueOrDefault(t.id).ToString(), ["cumulative"] = "f", ["parent_id"] = null,
                ["done"] = u.tasksDone.Contains(t.id) ? "t" : "f", ["icon_type"] = t.icon, ["time_remaining"] = "05:00:00",
            }).ToArray());
        }

        /// <summary>GetGroupNotifications: the user's notifications (of the message group asked for, or all: -1) grouped by kind and design (or follower), newest first, paged.</summary>
        JsonObject NotificationGroups(Request r, User user)
        {
            var reply = new JsonObject { ["result"] = 1, ["startIdx"] = Math.Max(0, r.Int("offset")).ToString(), ["groupNum"] = r["groupNum"] };
            int groupNum = r.Int("groupNum");
            var groups = Store.notifications.Where(n => n.user == user?.id && GroupOf(n.type) >= 0 && (groupNum < 0 || GroupOf(n.type) == groupNum)).GroupBy(n => (n.type, n.design)).OrderByDescending(g => g.Max(n => n.created))
                .Skip(Math.Max(0, r.Int("offset"))).Take(r.Int("limit") > 0 ? r.Int("limit") : 20).ToList();
            if (groups.Count > 0)
                reply["groupNotifications"] = new JsonArray(groups.Select(g => (JsonNode)new JsonObject
                {
                    ["id"] = g.First().id.ToString(), ["type_of"] = g.Key.type, ["group_num"] = GroupOf(g.Key.type).ToString(), ["target_id"] = g.Key.design == "" ? user.id.ToString() : g.Key.design,
                    ["param1"] = Store.Account(g.Last().from)?.name ?? "", ["param2"] = Store.Design(g.Key.design)?.title ?? "", ["count"] = g.Select(n => n.from).Distinct().Count().ToString(), ["value"] = g.Sum(n => n.tokens).ToString(),
                    ["points"] = null, ["tokens"] = Uncollected(g), ["read"] = g.All(n => n.read) ? "t" : "f", ["updated_at"] = g.Max(n => n.created),
                }).ToArray());
            return reply;
        }

        /// <summary>The message group a kind of notification is listed under, as the app numbers them (CyneRa, Teacher, News, Likes, Comments, ... Sales, Followers);
        /// -1 for the kinds that come as a banner or a command alone (the makers' message, the teacher's pause), which no group lists.</summary>
        static int GroupOf(string type) => type switch { "design_like" => 3, "design_comment" => 4, "sold_design" => 7, "new_follower" => 8, _ => -1 };

        /// <summary>GetSelectedGroupNotificationInfo: each notification of one group (who liked, commented or followed).</summary>
        JsonObject NotificationGroup(Request r, User user)
        {
            string type = r["groupType"], target = r["targetId"];
            var group = Store.notifications.Where(n => n.user == user?.id && n.type == type && (n.design == target || n.design == "" && target == user.id.ToString()))
                .OrderByDescending(n => n.created).Skip(Math.Max(0, r.Int("offset"))).Take(r.Int("limit") > 0 ? r.Int("limit") : 20).ToList();
            var reply = new JsonObject { ["result"] = 1, ["startIdx"] = Math.Max(0, r.Int("offset")).ToString(), ["groupType"] = type, ["targetId"] = target };
            if (group.Count > 0)
                reply["info"] = new JsonArray(group.Select(n =>
                {
                    var from = Store.Account(n.from);
                    var comment = Store.comments.FirstOrDefault(c => c.id == n.comment);
                    return (JsonNode)new JsonObject
                    {
                        ["id"] = (comment?.id ?? n.id).ToString(), ["user_id"] = n.from.ToString(), ["username"] = from?.name ?? "", ["picture_url"] = "", ["created_at"] = n.created,
                        ["display_name"] = Store.Design(n.design)?.title ?? "", ["design_uid"] = n.design, ["text"] = comment?.text ?? n.text,
                        ["parent_id"] = comment == null || comment.parent < 0 ? "0" : comment.parent.ToString(), ["rate"] = comment?.rates.GetValueOrDefault(user.id).ToString(),
                        ["is_following"] = from != null && user.follows.Contains(from.id) ? "1" : null,
                    };
                }).ToArray());
            return reply;
        }

        JsonObject UserInfo(User me, User u)
        {
            if (u == null) return Error("User cannot be found");
            var designs = Store.designs.Where(d => d.owner == u.id).ToList();
            return new JsonObject
            {
                ["result"] = 1, ["UserUID"] = u.id.ToString(), ["UserName"] = u.name, ["Description"] = u.description, ["Location"] = "", ["AccountCreationDate"] = u.created,
                ["Designs"] = designs.Count, ["Views"] = designs.Sum(d => d.views), ["Likes"] = designs.Sum(Store.Likes), ["Followers"] = Store.Followers(u).ToString(),
                ["Comments"] = Store.comments.Count(c => c.user == u.id), ["IsFollowedByMe"] = me != null && me.follows.Contains(u.id) ? "1" : "0", ["Blocked"] = me != null && me.blocks.Contains(u.id) ? "t" : "f",
                ["LevelName"] = u.levelName, ["LevelNum"] = u.level.ToString(), ["tokens"] = u.tokens.ToString(), ["mentions"] = 0, ["heroUID"] = "",
            };
        }

        /// <summary>Where a user's profile picture is kept, or none.</summary>
        string Picture(User u) { return u == null || u.picture == "" ? "" : Address + u.picture; }

        /// <summary>Where a design's thumbnail is kept ("thumbnails/{uid}.jpg" under the storage root), or none.</summary>
        string Thumbnail(Design d) { return Store.files.ContainsKey("thumbnails/" + d.uid + ".jpg") ? Address + "thumbnails/" + d.uid + ".jpg" : ""; }

        /// <summary>A design as the gateway lists it (HandleSocialEvents.ParseDesign's fields).</summary>
        JsonObject DesignEntry(Design d, User me)
        {
            var owner = Store.Account(d.owner);
            var entry = new JsonObject
            {
                ["DesignUID"] = d.uid, ["DisplayName"] = d.title, ["OwnerUID"] = d.owner.ToString(), ["OwnerName"] = owner?.name ?? "", ["OwnerPictureUrl"] = "",
                ["Type"] = d.type.ToString(), ["CreationDate"] = d.created, ["ModificationDate"] = d.modified, ["ParentUID"] = d.parent, ["PictureUrl"] = d.picture, ["ThumbnailUrl"] = d.thumbnail != "" ? d.thumbnail : Thumbnail(d),
                ["Likes"] = Store.Likes(d).ToString(), ["ViewCount"] = d.views.ToString(), ["Comments"] = Store.comments.Count(c => c.design == d.uid).ToString(),
                ["Description"] = d.description, ["language_code"] = "en", ["cost"] = d.cost.ToString(), ["bg_color"] = d.bgColor, ["IsShared"] = d.shared ? "t" : "f",
                ["IsCustomisable"] = d.customisable ? "t" : "f", ["IsLikedByMe"] = me != null && me.likes.Contains(d.uid) ? "1" : "0",
                ["IsFavorited"] = me != null && me.favorites.Contains(d.uid) ? "1" : "0", ["HasReplayData"] = d.hasReplay ? "t" : "f",
            };
            // A hero part's or look's design names its mesh.
            if (d.type >= 100 && Store.heroMeshes.FirstOrDefault(m => m.design == d.uid) is HeroMesh mesh) entry["mesh_uid"] = mesh.uid;
            if (d.challengeId > 0)
            {
                entry["challenge_id"] = d.challengeId.ToString();
                entry["challenge_type"] = d.challengeType.ToString();
                entry["challenge_title"] = d.challengeTitle;
            }
            // The design it was first made from, and its maker.
            var baseParent = BaseParent(d);
            if (baseParent != null)
            {
                entry["base_parent_uid"] = baseParent.uid;
                entry["base_author_id"] = baseParent.owner.ToString();
                entry["base_username"] = Store.Account(baseParent.owner)?.name ?? "";
            }
            var competition = Store.competitions.FirstOrDefault(c => c.entries.Any(e => e.design == d.uid));
            if (competition != null)
            {
                entry["competition_id"] = competition.id.ToString();
                entry["competition_title"] = competition.title;
            }
            return entry;
        }

        /// <summary>GetMatchingLevels: the shared designs (and the user's own) whose title, description, owner or tags hold every keyword, by gallery, type, owner and likes, sorted and paged.</summary>
        JsonObject Search(Request r, User user)
        {
            var words = r["Keywords"].Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // "_challenge<id>": the designs made for that challenge (kept with it, or named by a user's progress on it).
            var challenge = words.FirstOrDefault(w => w.StartsWith("_challenge"));
            words = words.Where(w => w != challenge).ToArray();
            // "_cid<id>": the designs entered in that competition.
            IEnumerable<Design> found = Store.designs.Where(d => d.shared || d.owner == user?.id).Where(d => words.All(w =>
                w.StartsWith("_cid") ? Store.competitions.Any(c => w == "_cid" + c.id && c.entries.Any(e => e.design == d.uid)) :
                (d.title + " " + d.description + " " + Store.Account(d.owner)?.name + " " + string.Join(" ", d.tags)).Contains(w, StringComparison.OrdinalIgnoreCase)));
            if (challenge != null) found = found.Where(d => "_challenge" + d.challengeId == challenge || Store.userChallenges.Any(c => "_challenge" + c.challenge == challenge && c.design == d.uid));
            // Avatars (hero designs) are listed in the hero gallery only.
            found = found.Where(d => (d.type == 11 || d.type >= 100) == (r["HeroGallery"] == "1"));
            if (r.Form.ContainsKey("Type") && r.Int("Type") >= 0) found = found.Where(d => d.type == r.Int("Type"));
            if (r.Form.ContainsKey("OwnerUID")) found = found.Where(d => d.owner == r.Int("OwnerUID"));
            if (r["MyDesigns"] == "True") found = found.Where(d => d.owner == user?.id);
            if (r.Form.ContainsKey("competitionId")) found = found.Where(d => Store.competitions.Any(c => c.id == r.Int("competitionId") && c.entries.Any(e => e.design == d.uid)));
            // The hall of fame: the entries of the competitions that have ended.
            if (r["HallOfFame"] == "True") found = found.Where(d => Store.competitions.Any(c => string.CompareOrdinal(c.end, Store.Now()) <= 0 && c.entries.Any(e => e.design == d.uid)));
            if (r["IsFavorited"] == "True") found = found.Where(d => user != null && user.favorites.Contains(d.uid));
            if (r["OrderBy"] == "staffpick") found = found.Where(d => d.featured);
            Func<Design, IComparable> key = r["OrderBy"] == "views" ? d => d.views : r["OrderBy"] == "hot" ? d => Store.Likes(d) * 10 + d.views : d => d.modified;
            found = r["ShowBy"] == "asc" ? found.OrderBy(key) : found.OrderByDescending(key);
            int offset = Math.Max(0, r.Int("Offset")), limit = r.Int("Limit") > 0 ? r.Int("Limit") : 20;
            return new JsonObject
            {
                ["result"] = 1, ["offset"] = offset, ["Date"] = Store.Now(),
                ["designs"] = new JsonArray(found.Skip(offset).Take(limit).Select(d => (JsonNode)DesignEntry(d, user)).ToArray()),
            };
        }

        /// <summary>SaveDesign: a new design is kept under the user, an existing one of theirs updated.</summary>
        JsonObject SaveDesign(Request r, User user)
        {
            if (user == null) return Error("User cannot be found");
            var design = Store.Design(r["DesignUID"]);
            if (design != null && design.owner != user.id) return Error("Design belongs to another user");
            if (design == null) Store.designs.Add(design = new Design { uid = r["DesignUID"], owner = user.id, created = Store.Now(), parent = r["ParentUID"] });
            design.title = r["DisplayName"];
            design.description = r["Description"];
            design.bgColor = r["bgColor"];
            design.type = r.Int("Type");
            design.otherData = r["OtherData"];
            design.shared = r["IsShared"] == "True";
            design.customisable = r["IsCustomisable"] == "True";
            design.hasReplay = r["HasReplayData"] == "True";
            design.cost = r.Int("Cost");
            design.tags = r["Tags"].Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
            if (r.Form.ContainsKey("Data")) design.data = r["Data"];
            design.cameraData = r["CameraData"];
            // The challenge it is made for (none: 0), with that challenge's title where the store holds it (else the one it had).
            int challengeId = Math.Max(0, r.Int("ChallengeID"));
            design.challengeTitle = Store.challengePaths.SelectMany(p => p.challenges).Concat(Store.challenges).FirstOrDefault(c => c.id == challengeId)?.title ?? (challengeId == design.challengeId ? design.challengeTitle : "");
            design.challengeId = challengeId;
            design.challengeType = r.Int("ChallengeType");
            design.modified = Store.Now();
            design.products.Clear();
            design.taken.Clear();
            return new JsonObject { ["result"] = 1, ["DesignUID"] = design.uid };
        }

        /// <summary>The icons of a mesh (PNG, base64 as posted), kept where its entry's picture urls point.</summary>
        void PutMeshIcons(StoredMesh mesh, string small, string large)
        {
            if (small != "") Store.files["meshes/" + mesh.uid + ".png"] = Convert.FromBase64String(small);
            if (large != "") Store.files["meshes/" + mesh.uid + "_large.png"] = Convert.FromBase64String(large);
        }

        /// <summary>A mesh as the gateway lists it (HandleSocialEvents' mesh rows).</summary>
        JsonObject MeshEntry(StoredMesh m)
        {
            string icon = "meshes/" + m.uid;
            var entry = new JsonObject
            {
                ["MeshUID"] = m.uid, ["DisplayName"] = m.name, ["description"] = m.description, ["type"] = m.type.ToString(), ["OwnerUID"] = m.owner.ToString(),
                ["OwnerName"] = Store.Account(m.owner)?.name ?? "", ["IsPublic"] = m.isPublic ? "t" : "f", ["UseCount"] = m.uses.ToString(), ["source_link"] = m.source,
                ["design_uid"] = m.design, ["PopularTags"] = MeshTags(m),
                ["cost"] = m.cost.ToString(), ["unlocked"] = "t", ["category"] = m.category, ["ModificationDate"] = m.modified,
                ["picture_url"] = Store.files.ContainsKey(icon + ".png") ? Address + icon + ".png" : "", ["large_picture_url"] = Store.files.ContainsKey(icon + "_large.png") ? Address + icon + "_large.png" : "",
            };
            // A mesh with no tags has no list (the app reads an empty list as other than rows).
            if (entry["PopularTags"].AsArray().Count == 0) entry.Remove("PopularTags");
            return entry;
        }

        /// <summary>A design's comments as the gateway lists them.</summary>
        JsonObject Comments(string designUid, User me, IEnumerable<Comment> list)
        {
            if (Store.Design(designUid) == null) return Error("Design not found");
            var comments = list.ToList();
            var reply = new JsonObject { ["result"] = 1, ["DesignUID"] = designUid };
            if (comments.Count > 0)
                reply["comments"] = new JsonArray(comments.Select(c => (JsonNode)new JsonObject
                {
                    ["CommentUID"] = c.id.ToString(), ["UserUID"] = c.user.ToString(), ["UserName"] = Store.Account(c.user)?.name ?? "", ["PictureUrl"] = Picture(Store.Account(c.user)), ["Text"] = c.text,
                    ["Date"] = c.date, ["Likes"] = c.rates.Values.Count(v => v > 0).ToString(), ["Dislikes"] = c.rates.Values.Count(v => v < 0).ToString(),
                    ["MyRate"] = (me != null ? c.rates.GetValueOrDefault(me.id) : 0).ToString(), ["language_code"] = "en", ["parent_id"] = c.parent.ToString(),
                }).ToArray());
            return reply;
        }
    }
}
