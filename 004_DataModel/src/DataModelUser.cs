/*
 * Serializable per-user record: five progression flags, a secret and a real name, integer settings
 * for curriculum, onboarding, codes and member level, and two further completion flags.
 */
namespace DataModel
{
    [ProtoBuf.ProtoContract()]
    public class DataModelUser
    {
        //Progression flags
        [ProtoBuf.ProtoMember(1)]
        public bool hasCreatedFirstDesign = false;
        [ProtoBuf.ProtoMember(2)]
        public bool hasUsedFinishProcess = false;
        [ProtoBuf.ProtoMember(3)]
        public bool hasMadeMaze = false;
        [ProtoBuf.ProtoMember(4)]
        public bool hasUnlockedWorld = false;
        [ProtoBuf.ProtoMember(5)]
        public bool seenUserChallenges = false;
        [ProtoBuf.ProtoMember(6)]
        public string secret;
        [ProtoBuf.ProtoMember(7)]
        public string realname;
        [ProtoBuf.ProtoMember(8)]
        public int curriculum;
        [ProtoBuf.ProtoMember(9)]
        public bool doneCustomPartTutorial;
        /// <summary>
        /// onboardingStep is a plain int starting at zero. finishedOnboardingTasks at tag 14 is a
        /// separate bool, and nothing in this class keeps the two in step.
        /// </summary>
        [ProtoBuf.ProtoMember(10)]
        public int onboardingStep;
        [ProtoBuf.ProtoMember(11)]
        public int unlockCode;
        [ProtoBuf.ProtoMember(12)]
        public int classCode;
        [ProtoBuf.ProtoMember(13)]
        public int memberLevel;
        [ProtoBuf.ProtoMember(14)]
        public bool finishedOnboardingTasks;
    }
}
