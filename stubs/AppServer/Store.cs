// Part of the stand-in for the app's servers (AppServer): the in-memory store, seeded from AppServer.json beside it
// (users with passwords, a class with its students, designs, a planet, the news and the to-do tasks). What the app
// posts is kept here (sessions, likes, follows, comments, notifications, reports, questions to support, videos played, planet placements, meshes, files) and
// listed back from here; nothing is written to disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace AppServer
{
    public class User
    {
        public int id;
        public string name, password, email = "", description = "", created = "2024-01-01 00:00:00", whoCanComment = "everyone", language = "en";
        /// <summary>"user", or "admin" for an account that manages the school's planets.</summary>
        public string accountType = "user";
        public int level = 1, points, tokens, memberLevel;
        public string levelName = "Beginner";
        /// <summary>The PIN a parent set for the account (none: ""), and what the parent allows it (its designs seen, shared, commented on).</summary>
        public string parentPin = "";
        public bool allowViewing = true, allowSharing = true, allowComments = true;
        /// <summary>The user's profile picture, a path under the storage root (none: "").</summary>
        public string picture = "";
        // Kept at run time.
        public string session;
        public HashSet<int> follows = new HashSet<int>();
        public HashSet<int> blocks = new HashSet<int>();
        public HashSet<int> closedNews = new HashSet<int>();
        public Dictionary<int, int> taskProgress = new Dictionary<int, int>();
        public HashSet<int> tasksDone = new HashSet<int>();
        /// <summary>Whether the user has finished the onboarding (training) tasks: a seeded user has, one made in the app has not; and when the user's progress on each task last changed.</summary>
        public bool finishedOnboarding = true;
        /// <summary>The step of the guided onboarding on the home hub the user is at (none: no onboarding, as a seeded user; one made in the app starts at 0).</summary>
        public int? onboardingStep;
        public Dictionary<int, string> taskUpdated = new Dictionary<int, string>();
        public HashSet<string> likes = new HashSet<string>();
        public HashSet<string> favorites = new HashSet<string>();
        public int svgImports;
        /// <summary>The completions the app reported (by name, how many times), the designs named with them ("name:uid"), whether the user has seen their last level-up, and the curriculum chosen.</summary>
        public Dictionary<string, int> completions = new Dictionary<string, int>();
        public HashSet<string> completedDesigns = new HashSet<string>();
        public bool seenLevelUp = true;
        public int curriculum = 1;
        /// <summary>Whether the user has made a design, has promised (the app's promise popup), the challenges shared with them still waiting (ids, "12,15") and their STL downloads.</summary>
        public bool createdFirstDesign, promised = true;
        public string waitingMissions = "";
        public int stlDownloads;
        /// <summary>A class's student's real name and grade, as given at the checkpoint.</summary>
        public string realName = "", grade = "";
    }

    /// <summary>A class account: it logs in with its own name and password and lists its students, who then log in with the class's password.</summary>
    public class Class : User
    {
        public string category = "";
        /// <summary>The class code a maker adds (at the checkpoint, or the settings' add-class-code button) to join the class.</summary>
        public string code = "";
        /// <summary>The address its school's devices come from (none: ""): a new account made from it is offered the class.</summary>
        public string network = "";
        public int[] students = new int[0];
        /// <summary>The text of the class's login card's QR code (the QR login logs the class in with it).</summary>
        public string qr = "";
    }

    public class Design
    {
        public string uid, title, description = "", otherData = "", parent = "", bgColor = "", created, modified;
        /// <summary>Where the design's picture and thumbnail are kept under the asset root, as the app sent them (SetDesignImageUrls; none: "").</summary>
        public string picture = "", thumbnail = "";
        /// <summary>The design's tags, as saved and as added or removed (AddOrRemoveTags); a search's keywords match them too.</summary>
        public List<string> tags = new List<string>();
        public int owner, type = 1, views;
        /// <summary>Its price in tokens, as its maker set it (free: 0, not for sale: -1).</summary>
        public int cost;
        public bool shared = true, customisable = true, featured;
        /// <summary>Whether its data holds the steps it was made in, which the replay and learn mode play (as the app saved it).</summary>
        public bool hasReplay;
        /// <summary>The design's data as the app's serializer writes it, base64.</summary>
        public string data = "";
        public string cameraData = "";
        /// <summary>The challenge the design was made for (none: 0), its kind and title.</summary>
        public int challengeId, challengeType;
        public string challengeTitle = "";
        /// <summary>The design's AI review (none: "") and when it was made, sent with its comments.</summary>
        public string review = "", reviewed = "";
        /// <summary>The products the generator made of it since its last save (type of "stl", "glb", "obj": the file as uploaded, base64).</summary>
        public Dictionary<string, string> products = new Dictionary<string, string>();
        /// <summary>When the generator last took it from the queue of a product type (until its last save).</summary>
        public Dictionary<string, DateTime> taken = new Dictionary<string, DateTime>();
        /// <summary>The photos users added to it.</summary>
        public List<DesignPhoto> photos = new List<DesignPhoto>();
    }

    /// <summary>A photo of a design: who added it, where it and its thumbnail are kept under the storage root, and whether the design's maker accepted it.</summary>
    public class DesignPhoto { public int id, user; public string url = "", thumbnail = ""; public bool accepted; }

    public class Comment
    {
        public int id, user;
        public string design, text, date;
        public int parent = -1;
        public Dictionary<int, int> rates = new Dictionary<int, int>();
    }

    /// <summary>A news item; its video (a path under the storage root) plays in the app's video popup.</summary>
    public class News { public int id; public string title, @short, @long, video = ""; }

    /// <summary>A to-do task: a daily one, or one of the onboarding tasks the app ships (the user's progress on those is sent while they are not finished).</summary>
    public class TodoTask { public int id, points, target = 1; public string title, objective, icon = ""; public bool onboarding; }

    /// <summary>
    /// What happened to a user's account or designs (a like, a comment, a new follower): by whom, on which design, which comment;
    /// or a message to the user (its name says which, e.g. a teacher trial prompt), or a teacher's pause ("super_pause": text
    /// "start" and its seconds as the message, from when it was sent).
    /// </summary>
    public class Notification { public int id, user, from, comment, tokens; public string type, text, design = "", created, name = "", message = "", messageArgument = ""; public bool read, collected; }

    public class PlanetDesign
    {
        public int id, user;
        public string uid, design, transform, created, updated, reactionsChanged;
        /// <summary>Each user's reactions: the slots (0 to 5) they turned on, "0,3".</summary>
        public Dictionary<int, string> reactions = new Dictionary<int, string>();
    }

    public class Planet
    {
        public int id;
        public string code, name, environment, lobbyAddress = "127.0.0.1", settingsChanged = "2024-01-01 00:00:00";
        public int lobbyPort;
        public Dictionary<string, string> settings = new Dictionary<string, string>();
        /// <summary>The designs the planet allows its players to place (none listed: any of their own).</summary>
        public List<string> allowed = new List<string>();
        public List<PlanetDesign> designs = new List<PlanetDesign>();
    }

    /// <summary>A hero part a maker made from one of their designs: its slot (a mesh type), the design, its price and maker; or one of the hero's initial parts, which the app ships.</summary>
    public class HeroMesh { public string uid, name, design = ""; public int type, cost, originalCost, owner = -1; public bool initial; }

    /// <summary>A character of the app's own (its scenes show it by its user id): its name, its hero design, the hero meshes it wears and when its look last changed.</summary>
    public class Character { public int id; public string name, hero, updated; public List<string> parts = new List<string>(); }

    /// <summary>
    /// A mesh a maker uploaded (AddMesh): its data as the app's serializer writes it (base64), kept under its id; its icons are the
    /// files "meshes/{uid}.png" and "meshes/{uid}_large.png"; creatorStore once it is put in the creators' store (AddCCMesh); the design
    /// it was made from, its source's address, the users who have it in their drawer, the tags users put on it and the users who
    /// unlocked it in the shop (UnlockShapes); the drawer's category its maker's shape is filed under ("_imported", "_drawn").
    /// </summary>
    public class StoredMesh
    {
        public string uid, name, description = "", tags = "", data = "", modified, design = "", source = "", category = ""; public int type, cost, owner, uses; public bool isPublic, creatorStore;
        public HashSet<int> drawers = new HashSet<int>(); public List<MeshTag> userTags = new List<MeshTag>(); public List<int> unlockedBy = new List<int>();
    }

    /// <summary>A pack of the shape shop: its kind (0 shapes, 1 blocks, 2 hero parts, with the hero parts' mesh type), its price for all its shapes, its meshes (uids of the store's).</summary>
    public class ShapePack { public int id, type, cost, meshType; public string name, description = ""; public List<string> meshes = new List<string>(); }

    /// <summary>A character's dialogue as the server holds it (its file name, "MissionMaker_600": the character's dialogue and user id), in one language, and when it last changed.</summary>
    public class CharacterDialogue { public string name, language = "en", text = "", updated = "2024-01-01 00:00:00.000"; }

    /// <summary>A challenge path (a course): its challenges in order; a user of a lower member level sees it locked; the app version it
    /// needs (any: "").</summary>
    public class ChallengePath { public int id, memberLevel; public string title, description = "", image = "", minVersion = ""; public List<PathChallenge> challenges = new List<PathChallenge>(); }

    /// <summary>A challenge of a path; its video (a path under the storage root, or none), which its card's watch-video button plays; the
    /// design a quiz is played in (none: ""); a reward card's reward (the app's RewardType, 0 points or 1 tokens, and how many; none: "").</summary>
    public class PathChallenge { public int id, type = 1, module = 1, rewardType; public string title, description = "", subtitle = "", video = "", template = "", rewardValue = ""; }

    /// <summary>
    /// A quiz challenge's question: its kind (the app's QuestionType), whether the quiz requires it (else a bonus one), its tokens, its
    /// answers (each right or wrong, with the host's reply to it), the host's reply to the answers picked together, and the users who
    /// have answered it right.
    /// </summary>
    public class QuizQuestion { public int id, challenge, type, tokens; public bool required = true; public string question, feedback = ""; public List<QuizAnswer> answers = new List<QuizAnswer>(); public List<int> answeredBy = new List<int>(); }

    public class QuizAnswer { public int id; public string answer, reply = ""; public bool correct; }

    /// <summary>
    /// A challenge kept beyond the paths': the training lab's basic ones (as the app ships them), its video room's (a video, a path
    /// under the storage root, whose length the description gives) and its advanced room's (a lesson that replays a design, with its
    /// tags); each made by a user and run so many times.
    /// </summary>
    public class CustomChallenge : PathChallenge
    {
        public int author = -1, runs; public string design = "", created = "2024-01-01 00:00:00"; public List<string> tags = new List<string>();
        /// <summary>The stars each user gave it (RateChallenge).</summary>
        public Dictionary<int, int> ratings = new Dictionary<int, int>();
    }

    /// <summary>A user's progress on a challenge (its design, status, best time in ms: -1 none, and a teacher's assessment), as the app posts it.</summary>
    public class UserChallenge { public int user, challenge, best = -1; public string design = "", status = "", created = "2024-01-01 00:00:00", updated = "2024-01-01 00:00:00", assessment = "", feedback = ""; }

    /// <summary>A design competition (one still running is sent at login) and its entries, one a user; its video (a path under the storage root), which a user sees before entering.</summary>
    public class DesignCompetition { public int id, module = 1; public string title, description = "", prize = "", terms = "", end, language = "en", video = ""; public List<CompetitionEntry> entries = new List<CompetitionEntry>(); }

    public class CompetitionEntry { public int id, user; public string design, description = "", ageGroup = ""; }

    public class Store
    {
        public List<User> users = new List<User>();
        public List<Class> classes = new List<Class>();
        public List<Design> designs = new List<Design>();
        public List<Planet> planets = new List<Planet>();
        public List<News> news = new List<News>();
        public List<TodoTask> tasks = new List<TodoTask>();
        public List<HeroMesh> heroMeshes = new List<HeroMesh>();
        public List<Character> characters = new List<Character>();
        public List<StoredMesh> meshes = new List<StoredMesh>();
        public List<ShapePack> shapePacks = new List<ShapePack>();
        public List<ChallengePath> challengePaths = new List<ChallengePath>();
        public List<CustomChallenge> challenges = new List<CustomChallenge>();
        public List<UserChallenge> userChallenges = new List<UserChallenge>();
        public List<QuizQuestion> quizQuestions = new List<QuizQuestion>();
        public List<DesignCompetition> competitions = new List<DesignCompetition>();
        /// <summary>The guide (a character's id) and the practice challenge (a kept challenge's id) of a new account's onboarding.</summary>
        public int onboardingCharacter, practiceChallenge;
        public List<CharacterDialogue> dialogues = new List<CharacterDialogue>();
        /// <summary>The teacher's PIN a school set for a device on its dashboard, by the device's id: the PIN and when it was set ("2024-03-01 10:00:00").</summary>
        public Dictionary<string, string[]> teacherPins = new Dictionary<string, string[]>();
        /// <summary>The addresses the server places in the UAE (none in the seed): a device opening the app from one gets the UAE public login.</summary>
        public List<string> uaeAddresses = new List<string>();
        /// <summary>How many SVG imports a user may make (-1: no limit).</summary>
        public int svgImportLimit = -1;
        /// <summary>The points each completion earns the first time (AwardPoints, AddUserCompletionByName), and the levels' titles by language.</summary>
        public Dictionary<string, int> completionPoints = new Dictionary<string, int>();
        public Dictionary<string, List<string>> levelTitles = new Dictionary<string, List<string>>();
        // Kept at run time.
        public List<Comment> comments = new List<Comment>();
        public List<Notification> notifications = new List<Notification>();
        /// <summary>The abuse reports, as posted (type, AssetUID, message, email, user_id...).</summary>
        public List<Dictionary<string, string>> reports = new List<Dictionary<string, string>>();
        /// <summary>What users sent to support (EmailUserQuestion: question, device_info, output_log...), as posted.</summary>
        public List<Dictionary<string, string>> questions = new List<Dictionary<string, string>>();
        /// <summary>The mails the server sent (SendForgetPasswordLink: to, username, subject, link).</summary>
        public List<Dictionary<string, string>> mails = new List<Dictionary<string, string>>();
        /// <summary>The videos users played (UserPlayedVideo: videoType, videoID, watchedSeconds, user_id...), as posted.</summary>
        public List<Dictionary<string, string>> videosPlayed = new List<Dictionary<string, string>>();
        /// <summary>What the app sends for analytics and crash reports (HitFunnelEvent, EmailCrashReport, EmailExceptionDetails...), as posted.</summary>
        public List<Dictionary<string, string>> events = new List<Dictionary<string, string>>();
        /// <summary>The STL files users asked to have sent (ExportDesignToSTL: user_id, DesignUID, ReceiverEmail, viaNotification, created_at): the outgoing mail.</summary>
        public List<Dictionary<string, string>> stlExports = new List<Dictionary<string, string>>();
        /// <summary>The files under the update and storage roots, by path ("assets/world/credits.png"): the folder "files" beside the data file, and what is put.</summary>
        public Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
        public int nextId = 1000;

        /// <summary>A new record's id: counted on from above the seed's ids and those of the challenges the app ships (a store kept before included).</summary>
        public int NextId() { return nextId = Math.Max(nextId, 10000) + 1; }

        /// <summary>The file the store is written to after each call that can change it, as a server keeps its data between starts (none: kept in memory only).</summary>
        [System.Text.Json.Serialization.JsonIgnore] public string SavePath { get; set; }

        public void Save()
        {
            if (SavePath != null) File.WriteAllText(SavePath, JsonSerializer.Serialize(this, new JsonSerializerOptions { IncludeFields = true }));
        }

        /// <summary>The seed beside this assembly (AppServer/AppServer.json and AppServer/files).</summary>
        public static string DefaultDataFile => Path.Combine(AppContext.BaseDirectory, "AppServer", "AppServer.json");

        public static Store Load(string dataFile = null)
        {
            dataFile = dataFile ?? DefaultDataFile;
            var store = JsonSerializer.Deserialize<Store>(File.ReadAllText(dataFile), new JsonSerializerOptions { IncludeFields = true });
            string files = Path.Combine(Path.GetDirectoryName(dataFile), "files");
            if (Directory.Exists(files))
                foreach (var file in Directory.GetFiles(files, "*", SearchOption.AllDirectories))
                    store.files[Path.GetRelativePath(files, file).Replace('\\', '/')] = File.ReadAllBytes(file);
            // A seeded notification with no date is sent as the server starts.
            foreach (var n in store.notifications) n.created ??= Now();
            return store;
        }

        /// <summary>A user or class account by name (any case).</summary>
        public User Account(string name) { return users.Concat(classes).FirstOrDefault(u => string.Equals(u.name, name, StringComparison.OrdinalIgnoreCase)); }

        public User Account(int id) { return users.Concat(classes).FirstOrDefault(u => u.id == id); }

        public Design Design(string uid) { return designs.FirstOrDefault(d => d.uid == uid); }

        public StoredMesh Mesh(string uid) { return meshes.FirstOrDefault(m => m.uid == uid); }

        public int Likes(Design d) { return users.Concat(classes).Count(u => u.likes.Contains(d.uid)); }

        public int Followers(User u) { return users.Concat(classes).Count(f => f.follows.Contains(u.id)); }

        public void Notify(int user, string type, User from, string text, string design = "", int comment = 0)
        {
            notifications.Add(new Notification { id = NextId(), user = user, type = type, from = from.id, text = from.name + " " + text, design = design, comment = comment, created = Now() });
        }

        public static string Now() { return DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"); }
    }
}
