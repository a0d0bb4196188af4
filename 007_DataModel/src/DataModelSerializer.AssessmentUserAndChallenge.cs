/*
 * Serializes four data-model types with protobuf-net. The Read overloads rebuild assessment, user
 * and challenge objects from a ProtoReader, and the Write overloads emit user, challenge and
 * user-challenge objects to a ProtoWriter. Each Read loops over field headers until the reader
 * reports zero and dispatches on the field number. It creates the target lazily on the first field
 * and skips numbers it does not know. Each Write rejects subtypes, then writes fields in ascending
 * number order. It omits false, zero and null values, except the DateTime fields, which it writes
 * on every call. Nested messages are framed with StartSubItem and EndSubItem around a call to the
 * matching overload, so field numbers must agree between writer and reader.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using ProtoBuf;
using ProtoBuf.Meta;

public sealed partial class DataModelSerializer : TypeModel {
    /// <summary>
    /// Fills obj, or a new DataModelAssessment when obj is null, from the current message: 1
    /// ChallengeId, 2 UserId, 3 DesignId, 4 ResultIndex, 5 Feedback, 6 CurriculumName. A field that
    /// appears twice keeps the later value, because each case simply overwrites the property.
    /// </summary>
    private static DataModel.DataModelAssessment Read(DataModel.DataModelAssessment obj, ProtoReader reader) {
        int num;
        // ReadFieldHeader returns the next field number, or zero once the message ends. When this
        // is nested, the message ends at the boundary set by the caller's StartSubItem, so the
        // loop stops there.
        while ((num = reader.ReadFieldHeader()) > 0) {
            // The nested not-equal checks act as a switch on the field number, and the innermost
            // branch handles any number without a case.
            if (num != 1) {
                if (num != 2) {
                    if (num != 3) {
                        if (num != 4) {
                            if (num != 5) {
                                if (num != 6) {
                                    // Every branch creates the object before reading, so even an
                                    // unknown first field leaves an instance in place. NoteObject
                                    // registers the new instance with the reader.
                                    if (obj == null) {
                                        DataModel.DataModelAssessment dataModelAssessment = new DataModel.DataModelAssessment();
                                        ProtoReader.NoteObject(dataModelAssessment, reader);
                                        obj = dataModelAssessment;
                                    }
                                    // Unknown numbers, for example 7, are consumed by SkipField
                                    // according to their wire type. The loop then continues at the
                                    // next header instead of failing.
                                    reader.SkipField();
                                } else {
                                    if (obj == null) {
                                        DataModel.DataModelAssessment dataModelAssessment2 = new DataModel.DataModelAssessment();
                                        ProtoReader.NoteObject(dataModelAssessment2, reader);
                                        obj = dataModelAssessment2;
                                    }
                                    // ReadString consumes a length-delimited value, so this case
                                    // expects field 6 to have been written with the string wire
                                    // type.
                                    string curriculumName = reader.ReadString();
                                    // A null result never overwrites CurriculumName, so an
                                    // existing value survives. Feedback and DesignId below follow
                                    // the same rule.
                                    if (curriculumName != null) {
                                        obj.CurriculumName = curriculumName;
                                    }
                                }
                            } else {
                                if (obj == null) {
                                    DataModel.DataModelAssessment dataModelAssessment3 = new DataModel.DataModelAssessment();
                                    ProtoReader.NoteObject(dataModelAssessment3, reader);
                                    obj = dataModelAssessment3;
                                }
                                string feedback = reader.ReadString();
                                if (feedback != null) {
                                    obj.Feedback = feedback;
                                }
                            }
                        } else {
                            if (obj == null) {
                                DataModel.DataModelAssessment dataModelAssessment4 = new DataModel.DataModelAssessment();
                                ProtoReader.NoteObject(dataModelAssessment4, reader);
                                obj = dataModelAssessment4;
                            }
                            // Integer fields are assigned without a null or zero check, so a
                            // present 0 overwrites whatever obj already held.
                            obj.ResultIndex = reader.ReadInt32();
                        }
                    } else {
                        if (obj == null) {
                            DataModel.DataModelAssessment dataModelAssessment5 = new DataModel.DataModelAssessment();
                            ProtoReader.NoteObject(dataModelAssessment5, reader);
                            obj = dataModelAssessment5;
                        }
                        string designId = reader.ReadString();
                        if (designId != null) {
                            obj.DesignId = designId;
                        }
                    }
                } else {
                    if (obj == null) {
                        DataModel.DataModelAssessment dataModelAssessment6 = new DataModel.DataModelAssessment();
                        ProtoReader.NoteObject(dataModelAssessment6, reader);
                        obj = dataModelAssessment6;
                    }
                    obj.UserId = reader.ReadInt32();
                }
            } else {
                if (obj == null) {
                    DataModel.DataModelAssessment dataModelAssessment7 = new DataModel.DataModelAssessment();
                    ProtoReader.NoteObject(dataModelAssessment7, reader);
                    obj = dataModelAssessment7;
                }
                // ChallengeId is field 1; the user-challenge Write below nests a whole assessment
                // as its field 5, so these numbers form that nested message's layout.
                obj.ChallengeId = reader.ReadInt32();
            }
        }
        // When the stream has no fields and the caller passed null, obj is still null here.
        // Creating it now means the method never returns null.
        if (obj == null) {
            DataModel.DataModelAssessment dataModelAssessment8 = new DataModel.DataModelAssessment();
            ProtoReader.NoteObject(dataModelAssessment8, reader);
            obj = dataModelAssessment8;
        }
        // Returning obj lets a caller pass an existing instance to merge into, or null to receive
        // a new one.
        return obj;
    }

    /// <summary>
    /// Writes the user's flags and counters as fields 1 to 14 in ascending order. Each value is
    /// emitted only when it differs from its default of false, 0 or null. A user with nothing set
    /// therefore produces an empty message, and reading it back leaves every member as the
    /// constructor left it.
    /// </summary>
    private static void Write(DataModel.DataModelUser obj, ProtoWriter writer) {
        // Only the exact DataModelUser type is accepted, because only the members listed here
        // would be written. A derived instance makes ThrowUnexpectedSubtype throw.
        if (obj.GetType() != typeof(DataModel.DataModelUser)) {
            TypeModel.ThrowUnexpectedSubtype(typeof(DataModel.DataModelUser), obj.GetType());
        }
        bool hasCreatedFirstDesign = obj.hasCreatedFirstDesign;
        if (hasCreatedFirstDesign) {
            // Booleans go out as varints under WireType.Variant. For field 1 the header byte is (1
            // << 3) | 0 = 8, followed by the byte 1 for true.
            ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
            ProtoWriter.WriteBoolean(hasCreatedFirstDesign, writer);
        }
        bool hasUsedFinishProcess = obj.hasUsedFinishProcess;
        if (hasUsedFinishProcess) {
            ProtoWriter.WriteFieldHeader(2, WireType.Variant, writer);
            ProtoWriter.WriteBoolean(hasUsedFinishProcess, writer);
        }
        bool hasMadeMaze = obj.hasMadeMaze;
        if (hasMadeMaze) {
            ProtoWriter.WriteFieldHeader(3, WireType.Variant, writer);
            ProtoWriter.WriteBoolean(hasMadeMaze, writer);
        }
        bool hasUnlockedWorld = obj.hasUnlockedWorld;
        if (hasUnlockedWorld) {
            ProtoWriter.WriteFieldHeader(4, WireType.Variant, writer);
            ProtoWriter.WriteBoolean(hasUnlockedWorld, writer);
        }
        bool seenUserChallenges = obj.seenUserChallenges;
        if (seenUserChallenges) {
            ProtoWriter.WriteFieldHeader(5, WireType.Variant, writer);
            ProtoWriter.WriteBoolean(seenUserChallenges, writer);
        }
        string secret = obj.secret;
        // Strings use WireType.String, the length-delimited wire type. A null secret writes
        // nothing, so the reader keeps whatever value the target already has.
        if (secret != null) {
            ProtoWriter.WriteFieldHeader(6, WireType.String, writer);
            ProtoWriter.WriteString(secret, writer);
        }
        string realname = obj.realname;
        if (realname != null) {
            ProtoWriter.WriteFieldHeader(7, WireType.String, writer);
            ProtoWriter.WriteString(realname, writer);
        }
        int curriculum = obj.curriculum;
        // Int32 fields are skipped at zero. A negative value such as -1 is still written, and
        // WriteInt32 sign-extends it to a ten-byte varint.
        if (curriculum != 0) {
            ProtoWriter.WriteFieldHeader(8, WireType.Variant, writer);
            ProtoWriter.WriteInt32(curriculum, writer);
        }
        bool doneCustomPartTutorial = obj.doneCustomPartTutorial;
        if (doneCustomPartTutorial) {
            ProtoWriter.WriteFieldHeader(9, WireType.Variant, writer);
            ProtoWriter.WriteBoolean(doneCustomPartTutorial, writer);
        }
        int onboardingStep = obj.onboardingStep;
        if (onboardingStep != 0) {
            // Example: onboardingStep 3 writes the header byte (10 << 3) | 0 = 80, followed by the
            // byte 3.
            ProtoWriter.WriteFieldHeader(10, WireType.Variant, writer);
            ProtoWriter.WriteInt32(onboardingStep, writer);
        }
        int unlockCode = obj.unlockCode;
        if (unlockCode != 0) {
            ProtoWriter.WriteFieldHeader(11, WireType.Variant, writer);
            ProtoWriter.WriteInt32(unlockCode, writer);
        }
        int classCode = obj.classCode;
        if (classCode != 0) {
            ProtoWriter.WriteFieldHeader(12, WireType.Variant, writer);
            ProtoWriter.WriteInt32(classCode, writer);
        }
        int memberLevel = obj.memberLevel;
        if (memberLevel != 0) {
            ProtoWriter.WriteFieldHeader(13, WireType.Variant, writer);
            ProtoWriter.WriteInt32(memberLevel, writer);
        }
        bool finishedOnboardingTasks = obj.finishedOnboardingTasks;
        if (finishedOnboardingTasks) {
            ProtoWriter.WriteFieldHeader(14, WireType.Variant, writer);
            ProtoWriter.WriteBoolean(finishedOnboardingTasks, writer);
        }
    }

    /// <summary>
    /// Reads the user back with the same numbering as the Write above, booleans through ReadBoolean
    /// and counters through ReadInt32. Fields absent from the stream leave the member at its
    /// current value, so reading into an existing obj merges rather than resets.
    /// </summary>
    private static DataModel.DataModelUser Read(DataModel.DataModelUser obj, ProtoReader reader) {
        int num;
        // Fields may arrive in any order. The chain below tests numbers 1 through 14 and falls
        // through to the skip branch for anything else.
        while ((num = reader.ReadFieldHeader()) > 0) {
            if (num != 1) {
                if (num != 2) {
                    if (num != 3) {
                        if (num != 4) {
                            if (num != 5) {
                                if (num != 6) {
                                    if (num != 7) {
                                        if (num != 8) {
                                            if (num != 9) {
                                                if (num != 10) {
                                                    if (num != 11) {
                                                        if (num != 12) {
                                                            if (num != 13) {
                                                                if (num != 14) {
                                                                    if (obj == null) {
                                                                        DataModel.DataModelUser dataModelUser = new DataModel.DataModelUser();
                                                                        ProtoReader.NoteObject(dataModelUser, reader);
                                                                        obj = dataModelUser;
                                                                    }
                                                                    // Any number outside 1 to 14 is skipped, so a stream
                                                                    // that carries extra fields still loads.
                                                                    reader.SkipField();
                                                                } else {
                                                                    if (obj == null) {
                                                                        DataModel.DataModelUser dataModelUser2 = new DataModel.DataModelUser();
                                                                        ProtoReader.NoteObject(dataModelUser2, reader);
                                                                        obj = dataModelUser2;
                                                                    }
                                                                    // Field 14 is the last number the user Write emits;
                                                                    // adding a field means extending both methods with
                                                                    // the same number.
                                                                    obj.finishedOnboardingTasks = reader.ReadBoolean();
                                                                }
                                                            } else {
                                                                if (obj == null) {
                                                                    DataModel.DataModelUser dataModelUser3 = new DataModel.DataModelUser();
                                                                    ProtoReader.NoteObject(dataModelUser3, reader);
                                                                    obj = dataModelUser3;
                                                                }
                                                                obj.memberLevel = reader.ReadInt32();
                                                            }
                                                        } else {
                                                            if (obj == null) {
                                                                DataModel.DataModelUser dataModelUser4 = new DataModel.DataModelUser();
                                                                ProtoReader.NoteObject(dataModelUser4, reader);
                                                                obj = dataModelUser4;
                                                            }
                                                            obj.classCode = reader.ReadInt32();
                                                        }
                                                    } else {
                                                        if (obj == null) {
                                                            DataModel.DataModelUser dataModelUser5 = new DataModel.DataModelUser();
                                                            ProtoReader.NoteObject(dataModelUser5, reader);
                                                            obj = dataModelUser5;
                                                        }
                                                        obj.unlockCode = reader.ReadInt32();
                                                    }
                                                } else {
                                                    if (obj == null) {
                                                        DataModel.DataModelUser dataModelUser6 = new DataModel.DataModelUser();
                                                        ProtoReader.NoteObject(dataModelUser6, reader);
                                                        obj = dataModelUser6;
                                                    }
                                                    // onboardingStep, unlockCode, classCode and
                                                    // memberLevel are plain Int32 reads, so each simply
                                                    // takes the last value seen for its number.
                                                    obj.onboardingStep = reader.ReadInt32();
                                                }
                                            } else {
                                                if (obj == null) {
                                                    DataModel.DataModelUser dataModelUser7 = new DataModel.DataModelUser();
                                                    ProtoReader.NoteObject(dataModelUser7, reader);
                                                    obj = dataModelUser7;
                                                }
                                                obj.doneCustomPartTutorial = reader.ReadBoolean();
                                            }
                                        } else {
                                            if (obj == null) {
                                                DataModel.DataModelUser dataModelUser8 = new DataModel.DataModelUser();
                                                ProtoReader.NoteObject(dataModelUser8, reader);
                                                obj = dataModelUser8;
                                            }
                                            obj.curriculum = reader.ReadInt32();
                                        }
                                    } else {
                                        if (obj == null) {
                                            DataModel.DataModelUser dataModelUser9 = new DataModel.DataModelUser();
                                            ProtoReader.NoteObject(dataModelUser9, reader);
                                            obj = dataModelUser9;
                                        }
                                        string realname = reader.ReadString();
                                        // realname and secret keep their earlier values when
                                        // ReadString yields null.
                                        if (realname != null) {
                                            obj.realname = realname;
                                        }
                                    }
                                } else {
                                    if (obj == null) {
                                        DataModel.DataModelUser dataModelUser10 = new DataModel.DataModelUser();
                                        ProtoReader.NoteObject(dataModelUser10, reader);
                                        obj = dataModelUser10;
                                    }
                                    string secret = reader.ReadString();
                                    if (secret != null) {
                                        obj.secret = secret;
                                    }
                                }
                            } else {
                                if (obj == null) {
                                    DataModel.DataModelUser dataModelUser11 = new DataModel.DataModelUser();
                                    ProtoReader.NoteObject(dataModelUser11, reader);
                                    obj = dataModelUser11;
                                }
                                obj.seenUserChallenges = reader.ReadBoolean();
                            }
                        } else {
                            if (obj == null) {
                                DataModel.DataModelUser dataModelUser12 = new DataModel.DataModelUser();
                                ProtoReader.NoteObject(dataModelUser12, reader);
                                obj = dataModelUser12;
                            }
                            obj.hasUnlockedWorld = reader.ReadBoolean();
                        }
                    } else {
                        if (obj == null) {
                            DataModel.DataModelUser dataModelUser13 = new DataModel.DataModelUser();
                            ProtoReader.NoteObject(dataModelUser13, reader);
                            obj = dataModelUser13;
                        }
                        obj.hasMadeMaze = reader.ReadBoolean();
                    }
                } else {
                    if (obj == null) {
                        DataModel.DataModelUser dataModelUser14 = new DataModel.DataModelUser();
                        ProtoReader.NoteObject(dataModelUser14, reader);
                        obj = dataModelUser14;
                    }
                    obj.hasUsedFinishProcess = reader.ReadBoolean();
                }
            } else {
                if (obj == null) {
                    DataModel.DataModelUser dataModelUser15 = new DataModel.DataModelUser();
                    ProtoReader.NoteObject(dataModelUser15, reader);
                    obj = dataModelUser15;
                }
                obj.hasCreatedFirstDesign = reader.ReadBoolean();
            }
        }
        // This is reached only when the stream had no fields and obj was null, so the caller still
        // gets an instance.
        if (obj == null) {
            DataModel.DataModelUser dataModelUser16 = new DataModel.DataModelUser();
            ProtoReader.NoteObject(dataModelUser16, reader);
            obj = dataModelUser16;
        }
        return obj;
    }

    /// <summary>
    /// Writes a challenge as fields 1 to 18. Scalars and strings are omitted at 0 or null. The
    /// curriculum entries become one length-delimited field 13 per element. createdAt is written
    /// unconditionally as a nested DateTime.
    /// </summary>
    private static void Write(DataModel.DataModelChallenge obj, ProtoWriter writer) {
        // A derived challenge makes ThrowUnexpectedSubtype throw, because this overload writes
        // only DataModelChallenge's own members.
        if (obj.GetType() != typeof(DataModel.DataModelChallenge)) {
            TypeModel.ThrowUnexpectedSubtype(typeof(DataModel.DataModelChallenge), obj.GetType());
        }
        // An id of 0 counts as unset and is not written, so a reader cannot tell 0 from absent.
        int id = obj.id;
        if (id != 0) {
            ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
            ProtoWriter.WriteInt32(id, writer);
        }
        string title = obj.title;
        if (title != null) {
            ProtoWriter.WriteFieldHeader(2, WireType.String, writer);
            ProtoWriter.WriteString(title, writer);
        }
        string subTitle = obj.subTitle;
        if (subTitle != null) {
            ProtoWriter.WriteFieldHeader(3, WireType.String, writer);
            ProtoWriter.WriteString(subTitle, writer);
        }
        string description = obj.description;
        if (description != null) {
            ProtoWriter.WriteFieldHeader(4, WireType.String, writer);
            ProtoWriter.WriteString(description, writer);
        }
        int challengeType = obj.challengeType;
        if (challengeType != 0) {
            ProtoWriter.WriteFieldHeader(5, WireType.Variant, writer);
            ProtoWriter.WriteInt32(challengeType, writer);
        }
        int curriculumLevel = obj.curriculumLevel;
        if (curriculumLevel != 0) {
            ProtoWriter.WriteFieldHeader(6, WireType.Variant, writer);
            ProtoWriter.WriteInt32(curriculumLevel, writer);
        }
        int module = obj.module;
        if (module != 0) {
            ProtoWriter.WriteFieldHeader(7, WireType.Variant, writer);
            ProtoWriter.WriteInt32(module, writer);
        }
        int rewardType = obj.rewardType;
        if (rewardType != 0) {
            ProtoWriter.WriteFieldHeader(8, WireType.Variant, writer);
            ProtoWriter.WriteInt32(rewardType, writer);
        }
        string rewardValue = obj.rewardValue;
        if (rewardValue != null) {
            ProtoWriter.WriteFieldHeader(9, WireType.String, writer);
            ProtoWriter.WriteString(rewardValue, writer);
        }
        int authorId = obj.authorId;
        if (authorId != 0) {
            ProtoWriter.WriteFieldHeader(10, WireType.Variant, writer);
            ProtoWriter.WriteInt32(authorId, writer);
        }
        string authorName = obj.authorName;
        if (authorName != null) {
            ProtoWriter.WriteFieldHeader(11, WireType.String, writer);
            ProtoWriter.WriteString(authorName, writer);
        }
        string templateDesignUID = obj.templateDesignUID;
        if (templateDesignUID != null) {
            ProtoWriter.WriteFieldHeader(12, WireType.String, writer);
            ProtoWriter.WriteString(templateDesignUID, writer);
        }
        // A null curriculumInfo writes nothing. An empty list also writes nothing, because the
        // loop never runs, so the reader cannot tell the two apart.
        List<DataModel.ChallengeCurriculumInfo> list = obj.curriculumInfo;
        if (list != null) {
            List<DataModel.ChallengeCurriculumInfo> list2 = list;
            // The enumerator walks the list in order. Changing curriculumInfo while this runs
            // would make MoveNext throw, as List<T> enumerators do.
            using (List<DataModel.ChallengeCurriculumInfo>.Enumerator enumerator = list2.GetEnumerator()) {
                while (enumerator.MoveNext()) {
                    DataModel.ChallengeCurriculumInfo challengeCurriculumInfo = enumerator.Current;
                    // Each element repeats the field 13 header, so three entries produce three
                    // consecutive field 13 records. Read relies on this to collect them in its
                    // do-while loop.
                    ProtoWriter.WriteFieldHeader(13, WireType.String, writer);
                    // StartSubItem opens a length-delimited frame for the element, the nested
                    // Write fills it, and EndSubItem completes its length. These three calls must
                    // stay paired and in this order.
                    SubItemToken subItemToken = ProtoWriter.StartSubItem(challengeCurriculumInfo, writer);
                    Write(challengeCurriculumInfo, writer);
                    ProtoWriter.EndSubItem(subItemToken, writer);
                }
            }
        }
        int idx = obj.idx;
        if (idx != 0) {
            ProtoWriter.WriteFieldHeader(14, WireType.Variant, writer);
            ProtoWriter.WriteInt32(idx, writer);
        }
        string englishTitle = obj.englishTitle;
        if (englishTitle != null) {
            ProtoWriter.WriteFieldHeader(15, WireType.String, writer);
            ProtoWriter.WriteString(englishTitle, writer);
        }
        DateTime createdAt = obj.createdAt;
        // createdAt has no default check, so even an unset DateTime is written, and field 16
        // appears in every challenge message.
        ProtoWriter.WriteFieldHeader(16, WireType.String, writer);
        // BclHelpers encodes the DateTime as its own nested message, which is why the header uses
        // WireType.String rather than Variant.
        BclHelpers.WriteDateTime(createdAt, writer);
        string videoUrl = obj.videoUrl;
        if (videoUrl != null) {
            ProtoWriter.WriteFieldHeader(17, WireType.String, writer);
            ProtoWriter.WriteString(videoUrl, writer);
        }
        // inheritDesignFromId follows the skip-at-zero rule, so 0 is never sent.
        int inheritDesignFromId = obj.inheritDesignFromId;
        if (inheritDesignFromId != 0) {
            ProtoWriter.WriteFieldHeader(18, WireType.Variant, writer);
            ProtoWriter.WriteInt32(inheritDesignFromId, writer);
        }
    }

    /// <summary>
    /// Rebuilds a challenge from fields 1 to 18 using the same numbering as the Write above. Most
    /// fields overwrite their member. Field 13 appends ChallengeCurriculumInfo elements to the
    /// list, and field 16 decodes the nested DateTime through BclHelpers.
    /// </summary>
    private static DataModel.DataModelChallenge Read(DataModel.DataModelChallenge obj, ProtoReader reader) {
        int num;
        // Headers are read until zero. Unlike the user reader, the field 13 case may consume
        // several headers in one pass through its inner loop.
        while ((num = reader.ReadFieldHeader()) > 0) {
            if (num != 1) {
                if (num != 2) {
                    if (num != 3) {
                        if (num != 4) {
                            if (num != 5) {
                                if (num != 6) {
                                    if (num != 7) {
                                        if (num != 8) {
                                            if (num != 9) {
                                                if (num != 10) {
                                                    if (num != 11) {
                                                        if (num != 12) {
                                                            if (num != 13) {
                                                                if (num != 14) {
                                                                    if (num != 15) {
                                                                        if (num != 16) {
                                                                            if (num != 17) {
                                                                                if (num != 18) {
                                                                                    if (obj == null) {
                                                                                        DataModel.DataModelChallenge dataModelChallenge = new DataModel.DataModelChallenge();
                                                                                        ProtoReader.NoteObject(dataModelChallenge, reader);
                                                                                        obj = dataModelChallenge;
                                                                                    }
                                                                                    // Field numbers above 18 are skipped by wire type,
                                                                                    // so the message can gain fields without breaking
                                                                                    // this reader.
                                                                                    reader.SkipField();
                                                                                } else {
                                                                                    if (obj == null) {
                                                                                        DataModel.DataModelChallenge dataModelChallenge2 = new DataModel.DataModelChallenge();
                                                                                        ProtoReader.NoteObject(dataModelChallenge2, reader);
                                                                                        obj = dataModelChallenge2;
                                                                                    }
                                                                                    obj.inheritDesignFromId = reader.ReadInt32();
                                                                                }
                                                                            } else {
                                                                                if (obj == null) {
                                                                                    DataModel.DataModelChallenge dataModelChallenge3 = new DataModel.DataModelChallenge();
                                                                                    ProtoReader.NoteObject(dataModelChallenge3, reader);
                                                                                    obj = dataModelChallenge3;
                                                                                }
                                                                                string videoUrl = reader.ReadString();
                                                                                if (videoUrl != null) {
                                                                                    obj.videoUrl = videoUrl;
                                                                                }
                                                                            }
                                                                        } else {
                                                                            if (obj == null) {
                                                                                DataModel.DataModelChallenge dataModelChallenge4 = new DataModel.DataModelChallenge();
                                                                                ProtoReader.NoteObject(dataModelChallenge4, reader);
                                                                                obj = dataModelChallenge4;
                                                                            }
                                                                            // ReadDateTime consumes the nested message that
                                                                            // BclHelpers.WriteDateTime produced for field 16.
                                                                            obj.createdAt = BclHelpers.ReadDateTime(reader);
                                                                        }
                                                                    } else {
                                                                        if (obj == null) {
                                                                            DataModel.DataModelChallenge dataModelChallenge5 = new DataModel.DataModelChallenge();
                                                                            ProtoReader.NoteObject(dataModelChallenge5, reader);
                                                                            obj = dataModelChallenge5;
                                                                        }
                                                                        string englishTitle = reader.ReadString();
                                                                        if (englishTitle != null) {
                                                                            obj.englishTitle = englishTitle;
                                                                        }
                                                                    }
                                                                } else {
                                                                    if (obj == null) {
                                                                        DataModel.DataModelChallenge dataModelChallenge6 = new DataModel.DataModelChallenge();
                                                                        ProtoReader.NoteObject(dataModelChallenge6, reader);
                                                                        obj = dataModelChallenge6;
                                                                    }
                                                                    obj.idx = reader.ReadInt32();
                                                                }
                                                            } else {
                                                                if (obj == null) {
                                                                    DataModel.DataModelChallenge dataModelChallenge7 = new DataModel.DataModelChallenge();
                                                                    ProtoReader.NoteObject(dataModelChallenge7, reader);
                                                                    obj = dataModelChallenge7;
                                                                }
                                                                // The current field number, 13, is saved so the loop
                                                                // below can test whether the next header repeats it.
                                                                int fieldNumber = reader.FieldNumber;
                                                                List<DataModel.ChallengeCurriculumInfo> curriculumInfo = obj.curriculumInfo;
                                                                List<DataModel.ChallengeCurriculumInfo> list;
                                                                // list and list2 both start as the existing
                                                                // curriculumInfo. list2 keeps that original
                                                                // reference so the code can later tell whether a new
                                                                // list was created.
                                                                List<DataModel.ChallengeCurriculumInfo> list2 = list = curriculumInfo;
                                                                // With no existing list a fresh one is created.
                                                                // Otherwise new elements are appended in place, so
                                                                // reading into a populated obj extends its entries
                                                                // rather than replacing them.
                                                                if (curriculumInfo == null) {
                                                                    list = new List<DataModel.ChallengeCurriculumInfo>();
                                                                }
                                                                // The outer loop has already read the first
                                                                // element's header, so the do-while consumes at
                                                                // least one element before checking for more.
                                                                do {
                                                                    List<DataModel.ChallengeCurriculumInfo> target = list;
                                                                    // StartSubItem limits the reader to this element's
                                                                    // length-delimited bytes, so the nested Read's
                                                                    // header loop stops at the element's end. EndSubItem
                                                                    // then moves the reader past it.
                                                                    SubItemToken token = ProtoReader.StartSubItem(reader);
                                                                    // Each element is read starting from default rather
                                                                    // than from an existing instance, so every entry is
                                                                    // decoded on its own.
                                                                    DataModel.ChallengeCurriculumInfo item = Read(default(DataModel.ChallengeCurriculumInfo), reader);
                                                                    ProtoReader.EndSubItem(token, reader);
                                                                    target.Add(item);
                                                                } while (reader.TryReadFieldHeader(fieldNumber));
                                                                // The list is assigned back only when a new one was
                                                                // created; if curriculumInfo existed, list2 == list
                                                                // and the elements are already in it. Example: with
                                                                // curriculumInfo null, reading two entries stores a
                                                                // new two-element list here. A later, separate run
                                                                // of field 13 then appends to that stored list.
                                                                List<DataModel.ChallengeCurriculumInfo> curriculumInfo2 = (list2 == list) ? null : list;
                                                                if (curriculumInfo2 != null) {
                                                                    obj.curriculumInfo = curriculumInfo2;
                                                                }
                                                            }
                                                        } else {
                                                            if (obj == null) {
                                                                DataModel.DataModelChallenge dataModelChallenge8 = new DataModel.DataModelChallenge();
                                                                ProtoReader.NoteObject(dataModelChallenge8, reader);
                                                                obj = dataModelChallenge8;
                                                            }
                                                            string templateDesignUID = reader.ReadString();
                                                            if (templateDesignUID != null) {
                                                                obj.templateDesignUID = templateDesignUID;
                                                            }
                                                        }
                                                    } else {
                                                        if (obj == null) {
                                                            DataModel.DataModelChallenge dataModelChallenge9 = new DataModel.DataModelChallenge();
                                                            ProtoReader.NoteObject(dataModelChallenge9, reader);
                                                            obj = dataModelChallenge9;
                                                        }
                                                        string authorName = reader.ReadString();
                                                        if (authorName != null) {
                                                            obj.authorName = authorName;
                                                        }
                                                    }
                                                } else {
                                                    if (obj == null) {
                                                        DataModel.DataModelChallenge dataModelChallenge10 = new DataModel.DataModelChallenge();
                                                        ProtoReader.NoteObject(dataModelChallenge10, reader);
                                                        obj = dataModelChallenge10;
                                                    }
                                                    obj.authorId = reader.ReadInt32();
                                                }
                                            } else {
                                                if (obj == null) {
                                                    DataModel.DataModelChallenge dataModelChallenge11 = new DataModel.DataModelChallenge();
                                                    ProtoReader.NoteObject(dataModelChallenge11, reader);
                                                    obj = dataModelChallenge11;
                                                }
                                                string rewardValue = reader.ReadString();
                                                if (rewardValue != null) {
                                                    obj.rewardValue = rewardValue;
                                                }
                                            }
                                        } else {
                                            if (obj == null) {
                                                DataModel.DataModelChallenge dataModelChallenge12 = new DataModel.DataModelChallenge();
                                                ProtoReader.NoteObject(dataModelChallenge12, reader);
                                                obj = dataModelChallenge12;
                                            }
                                            obj.rewardType = reader.ReadInt32();
                                        }
                                    } else {
                                        if (obj == null) {
                                            DataModel.DataModelChallenge dataModelChallenge13 = new DataModel.DataModelChallenge();
                                            ProtoReader.NoteObject(dataModelChallenge13, reader);
                                            obj = dataModelChallenge13;
                                        }
                                        obj.module = reader.ReadInt32();
                                    }
                                } else {
                                    if (obj == null) {
                                        DataModel.DataModelChallenge dataModelChallenge14 = new DataModel.DataModelChallenge();
                                        ProtoReader.NoteObject(dataModelChallenge14, reader);
                                        obj = dataModelChallenge14;
                                    }
                                    obj.curriculumLevel = reader.ReadInt32();
                                }
                            } else {
                                if (obj == null) {
                                    DataModel.DataModelChallenge dataModelChallenge15 = new DataModel.DataModelChallenge();
                                    ProtoReader.NoteObject(dataModelChallenge15, reader);
                                    obj = dataModelChallenge15;
                                }
                                obj.challengeType = reader.ReadInt32();
                            }
                        } else {
                            if (obj == null) {
                                DataModel.DataModelChallenge dataModelChallenge16 = new DataModel.DataModelChallenge();
                                ProtoReader.NoteObject(dataModelChallenge16, reader);
                                obj = dataModelChallenge16;
                            }
                            string description = reader.ReadString();
                            if (description != null) {
                                obj.description = description;
                            }
                        }
                    } else {
                        if (obj == null) {
                            DataModel.DataModelChallenge dataModelChallenge17 = new DataModel.DataModelChallenge();
                            ProtoReader.NoteObject(dataModelChallenge17, reader);
                            obj = dataModelChallenge17;
                        }
                        string subTitle = reader.ReadString();
                        if (subTitle != null) {
                            obj.subTitle = subTitle;
                        }
                    }
                } else {
                    if (obj == null) {
                        DataModel.DataModelChallenge dataModelChallenge18 = new DataModel.DataModelChallenge();
                        ProtoReader.NoteObject(dataModelChallenge18, reader);
                        obj = dataModelChallenge18;
                    }
                    string title = reader.ReadString();
                    if (title != null) {
                        obj.title = title;
                    }
                }
            } else {
                if (obj == null) {
                    DataModel.DataModelChallenge dataModelChallenge19 = new DataModel.DataModelChallenge();
                    ProtoReader.NoteObject(dataModelChallenge19, reader);
                    obj = dataModelChallenge19;
                }
                obj.id = reader.ReadInt32();
            }
        }
        // When the stream was empty and obj was null, a default challenge is created so the method
        // never returns null.
        if (obj == null) {
            DataModel.DataModelChallenge dataModelChallenge20 = new DataModel.DataModelChallenge();
            ProtoReader.NoteObject(dataModelChallenge20, reader);
            obj = dataModelChallenge20;
        }
        return obj;
    }

    /// <summary>
    /// Writes a user's record for a challenge as fields 1 to 13. These hold ids, design and status
    /// strings, a nested assessment, a sync flag, two timestamps, four scores and a session string.
    /// Values at 0, false or null are omitted, but updatedAt and createdAt are written on every
    /// call.
    /// </summary>
    private static void Write(DataModel.DataModelUserChallenge obj, ProtoWriter writer) {
        // Only the exact DataModelUserChallenge type is accepted; a subtype makes
        // ThrowUnexpectedSubtype throw before anything is written.
        if (obj.GetType() != typeof(DataModel.DataModelUserChallenge)) {
            TypeModel.ThrowUnexpectedSubtype(typeof(DataModel.DataModelUserChallenge), obj.GetType());
        }
        int challengeId = obj.challengeId;
        if (challengeId != 0) {
            ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
            ProtoWriter.WriteInt32(challengeId, writer);
        }
        int userId = obj.userId;
        if (userId != 0) {
            ProtoWriter.WriteFieldHeader(2, WireType.Variant, writer);
            ProtoWriter.WriteInt32(userId, writer);
        }
        string designUID = obj.designUID;
        if (designUID != null) {
            ProtoWriter.WriteFieldHeader(3, WireType.String, writer);
            ProtoWriter.WriteString(designUID, writer);
        }
        string status = obj.status;
        if (status != null) {
            ProtoWriter.WriteFieldHeader(4, WireType.String, writer);
            ProtoWriter.WriteString(status, writer);
        }
        // A null assessment writes nothing. Otherwise it becomes one length-delimited field 5,
        // which the assessment Read at the top of this class can decode.
        DataModel.DataModelAssessment assessment = obj.assessment;
        if (assessment != null) {
            ProtoWriter.WriteFieldHeader(5, WireType.String, writer);
            // The token from StartSubItem must reach EndSubItem after the nested Write, so the
            // frame's length covers exactly the assessment's fields.
            SubItemToken subItemToken = ProtoWriter.StartSubItem(assessment, writer);
            Write(assessment, writer);
            ProtoWriter.EndSubItem(subItemToken, writer);
        }
        bool isSynced = obj.isSynced;
        // isSynced is written only when true, so a false flag never reaches the wire.
        if (isSynced) {
            ProtoWriter.WriteFieldHeader(6, WireType.Variant, writer);
            ProtoWriter.WriteBoolean(isSynced, writer);
        }
        DateTime updatedAt = obj.updatedAt;
        // updatedAt and createdAt, fields 7 and 8, have no default check and are each written as a
        // nested DateTime message through BclHelpers.
        ProtoWriter.WriteFieldHeader(7, WireType.String, writer);
        BclHelpers.WriteDateTime(updatedAt, writer);
        DateTime createdAt = obj.createdAt;
        ProtoWriter.WriteFieldHeader(8, WireType.String, writer);
        BclHelpers.WriteDateTime(createdAt, writer);
        // score, score2, score3 and bestScore each follow the skip-at-zero rule, so a real score
        // of 0 looks the same on the wire as an unset one.
        int score = obj.score;
        if (score != 0) {
            ProtoWriter.WriteFieldHeader(9, WireType.Variant, writer);
            ProtoWriter.WriteInt32(score, writer);
        }
        int score2 = obj.score2;
        if (score2 != 0) {
            ProtoWriter.WriteFieldHeader(10, WireType.Variant, writer);
            ProtoWriter.WriteInt32(score2, writer);
        }
        int score3 = obj.score3;
        if (score3 != 0) {
            ProtoWriter.WriteFieldHeader(11, WireType.Variant, writer);
            ProtoWriter.WriteInt32(score3, writer);
        }
        int bestScore = obj.bestScore;
        if (bestScore != 0) {
            ProtoWriter.WriteFieldHeader(12, WireType.Variant, writer);
            ProtoWriter.WriteInt32(bestScore, writer);
        }
        // sessionUID is field 13, the last one. When it is null the message ends after bestScore
        // or, if all scores are zero, after createdAt.
        string sessionUID = obj.sessionUID;
        if (sessionUID != null) {
            ProtoWriter.WriteFieldHeader(13, WireType.String, writer);
            ProtoWriter.WriteString(sessionUID, writer);
        }
    }
}
