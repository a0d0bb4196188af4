/*
 * Local storage for the user's profile flags, onboarding progress and codes, using the same
 * copy-then-serialize pattern as the challenge record. Serialize copies the inherited fields into
 * a fresh DataModelUser and returns the DataModelSerializer bytes. Deserialize reads into a
 * temporary object and then copies each field back onto this instance. Save writes the bytes to a
 * .user file named after SocialManager's current user ID, not a field of this object, so it always
 * overwrites that user's file.
 */
using DataModel;
using System.IO;
using ProtoBuf;

namespace CyneRa.Legacy
{
	public class UserInfo : DataModelUser
	{
		public byte[] Serialize()
		{
			// Only the fields listed here are written; any other DataModelUser fields are not
			// persisted by this method.
			DataModelUser value = new DataModelUser
			{
				hasCreatedFirstDesign = base.hasCreatedFirstDesign,
				hasUsedFinishProcess = base.hasUsedFinishProcess,
				hasMadeMaze = base.hasMadeMaze,
				hasUnlockedWorld = base.hasUnlockedWorld,
				seenUserChallenges = base.seenUserChallenges,
				secret = base.secret,
				curriculum = base.curriculum,
				realname = base.realname,
				doneCustomPartTutorial = base.doneCustomPartTutorial,
				onboardingStep = base.onboardingStep,
				unlockCode = base.unlockCode,
				classCode = base.classCode,
				memberLevel = base.memberLevel,
				finishedOnboardingTasks = base.finishedOnboardingTasks
			};
			DataModelSerializer dataModelSerializer = new DataModelSerializer();
			MemoryStream memoryStream = new MemoryStream();
			dataModelSerializer.Serialize(memoryStream, value);
			byte[] result = memoryStream.ToArray();
			memoryStream.Close();
			return result;
		}

		public void Deserialize(byte[] data)
		{
			DataModelUser value = new DataModelUser();
			DataModelSerializer dataModelSerializer = new DataModelSerializer();
			MemoryStream memoryStream = new MemoryStream(data, 0, data.Length);
			// No exception handling here: bad data throws to the caller, and because fields are
			// copied only afterwards, this object stays unchanged.
			dataModelSerializer.Deserialize(memoryStream, value, typeof(DataModelUser));
			memoryStream.Close();
			base.hasCreatedFirstDesign = value.hasCreatedFirstDesign;
			base.hasUsedFinishProcess = value.hasUsedFinishProcess;
			base.hasMadeMaze = value.hasMadeMaze;
			base.hasUnlockedWorld = value.hasUnlockedWorld;
			base.seenUserChallenges = value.seenUserChallenges;
			base.secret = value.secret;
			base.curriculum = value.curriculum;
			base.realname = value.realname;
			base.doneCustomPartTutorial = value.doneCustomPartTutorial;
			base.onboardingStep = value.onboardingStep;
			base.unlockCode = value.unlockCode;
			base.classCode = value.classCode;
			base.memberLevel = value.memberLevel;
			base.finishedOnboardingTasks = value.finishedOnboardingTasks;
		}

		public void Save()
		{
			byte[] buffer = Serialize();
			FileStream fileStream = new FileInfo(MakerAssets.PATH_USER_ROOT + SocialManager.Instance.m_nUserID + ".user").OpenWrite();
			// OpenWrite keeps the old length, so the file is cut to zero first to leave no stale
			// trailing bytes from a longer earlier save.
			fileStream.SetLength(0L);
			fileStream.Flush();
			fileStream.Write(buffer, 0, buffer.Length);
			fileStream.Close();
		}
	}
}
