/*
 * Holds one challenge's metadata, ratings, best scores and per-user attempts, and exposes itself
 * to search through ISearchable. Serialize copies a fixed subset of fields into a
 * DataModelChallenge and writes it to bytes with DataModelSerializer; Deserialize reads the same
 * subset back. Counters, ratings, bestScores, userChallenges and the other unmapped fields are not
 * carried through that round trip. Save and SaveAs write the bytes to an "<id>.chl.bytes" file in
 * either a derived or a given folder. BestScore pairs a user name with a score.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DataModel;
using CyneRa.Extensions;
using ProtoBuf;

namespace CyneRa.Legacy
{
    public class Challenge : ISearchable
    {
        /// <summary>
        /// Stored as an int by Serialize and cast back by Deserialize, so inserting or reordering
        /// members changes what saved files mean. none is -1, so tutorial is 0 and the rest count
        /// up from there.
        /// </summary>
        public enum ChallengeType
        {
            none = -1,
            tutorial,
            curriculum,
            daily,
            custom,
            iso,
            maze,
            blockDrop,
            captureTheFlag,
            towerDefence,
            crazyCostumes,
            gameKit,
            robot,
            advanced,
            video,
            quiz,
            autoPass,
            pathAssessment,
            planet,
            reward,
            talkShow,
            planetCollab,
            // Used by the server replies' handlers (HandleSocialEvents) but missing here; numbers after the others.
            testYourMetal,
            seeResults,
            gallery,
            // Values the callers use that were missing:
            all,
            easy,
            practice,
            rocket
        }

        /// <summary>
        /// Also stored as an int: points 0, tokens 1, shape 2, none 3.
        /// </summary>
        public enum RewardType
        {
            points,
            tokens,
            shape,
            // Values the callers use that were missing:
            none
        }

        public int idx;
        public string templateDesignUID = "";
        public string topDesignThumbUrl = "";
        public int id;
        public int authorId = -1;
        public string authorName = string.Empty;
        public int myRating = -1;
        public int bestScore = -1;
        /// <summary>
        /// Five fixed slots that may hold null; a slot's index is the rank that GetUserRank
        /// returns.
        /// </summary>
        public BestScore[] bestScores = new BestScore[5];
        public ChallengeType challengeType;
        public string title;
        public string englishTitle;
        public string subtitle;
        public string description;
        public EnuDesignType module;
        public RewardType rewardType;
        public string rewardValue;
        public string url;
        public int rateCount;
        public int rateSum;
        public int completes;
        public int shares;
        public int runs;
        public int quizScore;
        public int quizRegularScore;
        public int quizRegularQuestions;
        public int quizQuestions;
        public int inheritDesignFromId = -1;
        public Dictionary<string, string> contentLocalisations = new Dictionary<string, string>();
        public string designNameLocalisation = "";
        public int accuracy = -1;
        public int difficulty = -1;
        public int curriculumLevel;
        public DateTime creationDate;
        public List<ChallengeCurriculumInfo> curriculumInfo = new List<ChallengeCurriculumInfo>();
        public bool newlyCompleted;
        public List<UserChallenge> userChallenges = new List<UserChallenge>();
        public bool hidden;


        /// <summary>
        /// The last element is treated as the current attempt. When the list is empty this is null,
        /// and UserDesignUID and Status then return "".
        /// </summary>
        public UserChallenge UserChallenge => userChallenges.Count <= 0 ? null : userChallenges[userChallenges.Count - 1];

        public string UserDesignUID => UserChallenge == null ? "" : UserChallenge.designUID;

        public string Status => UserChallenge == null ? "" : UserChallenge.status;

        /// <summary>
        /// Compares englishTitle exactly, case-sensitively, against four fixed titles.
        /// </summary>
        public bool IsCameraTutorial => englishTitle == "Catch the rabbit" || englishTitle == "Where's my candy?" || englishTitle == "Happy banana"
            || englishTitle == "Fancy shapes";

        public string GetId()
        {
            return id.ToString();
        }

        public object GetValue()
        {
            return this;
        }

        /// <summary>
        /// Null slots are skipped, and names are compared with ordinal string equality.
        /// </summary>
        public bool UserInBestTimes(string username)
        {
            foreach (var bestScore in bestScores)
            {
                if (bestScore != null)
                {
                    if (bestScore.username == username)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the zero-based index of the first matching slot, or -1 if the user is absent.
        /// </summary>
        public int GetUserRank(string username)
        {
            if (UserInBestTimes(username))
            {
                for (int i = 0; i < bestScores.Length; i++)
                {
                    if (bestScores[i] != null)
                    {
                        if (bestScores[i].username == username)
                        {
                            return i;
                        }
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// The rank is 1 plus the number of filled slots with a strictly lower score. Example:
        /// scores 900, 1200 and 3000 with 1000 ms gives rank 2. Ties do not push the rank down, and
        /// five filled slots cap it at 6.
        /// </summary>
        public int GetTimeRanking(int milliseconds)
        {
            var rank = 1;
            for (int i = 0; i < bestScores.Length; i++)
            {
                if (bestScores[i] != null)
                {
                    if (bestScores[i].score < milliseconds)
                    {
                        rank++;
                    }
                }
            }

            return rank;
        }

        /// <summary>
        /// Some field names differ between the two models: subtitle maps to subTitle, creationDate
        /// to createdAt and url to videoUrl. The curriculumInfo list is assigned by reference.
        /// </summary>
        public byte[] Serialize()
        {
            DataModel.DataModelChallenge data = new DataModel.DataModelChallenge();
            data.authorId = authorId;
            data.authorName = authorName;
            data.challengeType = (int) challengeType;
            data.curriculumInfo = curriculumInfo;
            data.curriculumLevel = curriculumLevel;
            data.description = description;
            data.id = id;
            data.idx = idx;
            data.module = (int) module;
            data.rewardType = (int) rewardType;
            data.rewardValue = rewardValue;
            data.subTitle = subtitle;
            data.templateDesignUID = templateDesignUID;
            data.title = title;
            data.englishTitle = englishTitle;
            data.createdAt = creationDate;
            data.videoUrl = url;
            data.inheritDesignFromId = inheritDesignFromId;

            DataModelSerializer serializer = new DataModelSerializer();
            MemoryStream memStrm = new MemoryStream();
            serializer.Serialize(memStrm, data);

            // ToArray copies the whole written buffer, whatever the stream position is.
            var bytes = memStrm.ToArray();
            memStrm.Close();
            return bytes;
        }

        public void Deserialize(byte[] data)
        {
            DataModel.DataModelChallenge challenge = new DataModel.DataModelChallenge();
            DataModelSerializer serializer = new DataModelSerializer();
            // A null array throws at data.Length before any deserialization.
            MemoryStream memStrm = new MemoryStream(data, 0, data.Length);
            serializer.Deserialize(memStrm, challenge, typeof(DataModel.DataModelChallenge));
            memStrm.Close();

            // Fields outside this mapping keep their current values. An int with no matching enum
            // member is still cast, to an unnamed value, without an error.
            authorId = challenge.authorId;
            authorName = challenge.authorName;
            challengeType = (ChallengeType) challenge.challengeType;
            curriculumInfo = challenge.curriculumInfo;
            curriculumLevel = challenge.curriculumLevel;
            description = challenge.description;
            id = challenge.id;
            idx = challenge.idx;
            module = (EnuDesignType) challenge.module;
            rewardType = (RewardType) challenge.rewardType;
            rewardValue = challenge.rewardValue;
            subtitle = challenge.subTitle;
            templateDesignUID = challenge.templateDesignUID;
            title = challenge.title;
            englishTitle = challenge.englishTitle;
            creationDate = challenge.createdAt;
            url = challenge.videoUrl;
            inheritDesignFromId = challenge.inheritDesignFromId;
        }

        /// <summary>
        /// With pathIdx -1, a curriculum challenge in language "en" at level 3 goes to PATH_ROOT +
        /// "challenges/curriculum/en/3/". The enum concatenates by name, and other types get no
        /// level segment.
        /// </summary>
        public void Save(string languageShortCode, int pathIdx = -1)
        {
            var bytes = Serialize();
            string dirPath;
            {
                if (pathIdx == -1)
                {
                    //Save in the default development folder for this challenge type
                    dirPath = MakerAssets.PATH_ROOT + "challenges/" + challengeType + "/" + languageShortCode + "/" +
                              (challengeType == ChallengeType.curriculum ? curriculumLevel + "/" : "");
                }
                else
                {
                    //Save specifically for a specific module path
                    dirPath = MakerAssets.PATH_ROOT + "challenges/paths/" + languageShortCode + "/" + pathIdx + "/";
                }
            }




            UnityEngine.Debug.Log("Development Hack Saving to: " + dirPath);
            var directory = new DirectoryInfo(dirPath);
            if (!directory.Exists)
            {
                directory.Create();
            }

            // OpenWrite does not truncate an existing file. SetLength(0) clears it first, so a
            // shorter payload cannot leave old trailing bytes behind.
            FileStream stream = new FileInfo(dirPath + id + ".chl.bytes").OpenWrite();

            stream.SetLength(0);
            stream.Flush();
            stream.Write(bytes, 0, bytes.Length);
            stream.Close();
        }

        /// <summary>
        /// The path is used both as the directory and as the file-name prefix, so it must end with
        /// a separator. For example, "out" with id 42 creates the folder "out" but writes
        /// "out42.chl.bytes" beside it.
        /// </summary>
        public void SaveAs(string path)
        {
            var bytes = Serialize();

            var directory = new DirectoryInfo(path);
            if (!directory.Exists)
            {
                directory.Create();
            }

            FileStream stream = new FileInfo(path + id + ".chl.bytes").OpenWrite();
            stream.SetLength(0);
            stream.Flush();
            stream.Write(bytes, 0, bytes.Length);
            stream.Close();
        }
    }

    /// <summary>
    /// GetTimeRanking compares score against a millisecond value, so a lower score ranks higher.
    /// </summary>
    public class BestScore
    {
        public string username;
        public int score;

        public BestScore(string username, int score)
        {
            this.username = username;
            this.score = score;
        }
    }
}
