/*
 * Local storage for one user's challenge record. Serialize copies the inherited fields into a
 * fresh DataModelUserChallenge and writes it through DataModelSerializer to a byte array.
 * Deserialize reads bytes back into a temporary object and copies its fields onto this instance,
 * returning false if deserialization throws. Save serializes and writes the bytes to a .uchl file
 * named from userId, challengeId and designUID, so those three values decide which file is
 * overwritten.
 */
using DataModel;
using System;
using System.IO;
using ProtoBuf;
using UnityEngine;

namespace CyneRa.Legacy
{
	public class UserChallenge : DataModelUserChallenge
	{
		public UserChallenge()
		{
			// An empty designUID, not null, keeps the file name in Save well formed before a
			// design is assigned.
			designUID = "";
		}

		public byte[] Serialize()
		{
			// The serializer receives a plain DataModelUserChallenge instance rather than this
			// subclass.
			DataModelUserChallenge value = new DataModelUserChallenge
			{
				userId = base.userId,
				challengeId = base.challengeId,
				designUID = base.designUID,
				status = base.status,
				assessment = base.assessment,
				isSynced = base.isSynced,
				createdAt = base.createdAt,
				updatedAt = base.updatedAt,
				score = base.score,
				score2 = base.score2,
				score3 = base.score3,
				bestScore = base.bestScore,
				sessionUID = base.sessionUID
			};
			DataModelSerializer dataModelSerializer = new DataModelSerializer();
			MemoryStream memoryStream = new MemoryStream();
			dataModelSerializer.Serialize(memoryStream, value);
			byte[] result = memoryStream.ToArray();
			memoryStream.Close();
			return result;
		}

		public bool Deserialize(byte[] data)
		{
			DataModelUserChallenge value = new DataModelUserChallenge();
			DataModelSerializer dataModelSerializer = new DataModelSerializer();
			// data must not be null; data.Length is read before the try block.
			MemoryStream memoryStream = new MemoryStream(data, 0, data.Length);
			try
			{
				dataModelSerializer.Deserialize(memoryStream, value, typeof(DataModelUserChallenge));
			}
			catch (Exception ex)
			{
				// On failure this object is left unchanged, since fields are copied only after a
				// successful read.
				Debug.LogError("Deserialize error Code: " + ex);
				memoryStream.Close();
				return false;
			}
			memoryStream.Close();
			base.userId = value.userId;
			base.challengeId = value.challengeId;
			base.designUID = value.designUID;
			base.status = value.status;
			base.assessment = value.assessment;
			base.isSynced = value.isSynced;
			base.score = value.score;
			base.score2 = value.score2;
			base.score3 = value.score3;
			base.bestScore = value.bestScore;
			base.sessionUID = value.sessionUID;
			// Formats and reparses each timestamp so the result is marked DateTimeKind.Local,
			// keeping millisecond precision and dropping finer ticks; if the parse fails, TryParse
			// sets the field to DateTime.MinValue.
			if (DateTime.TryParse(value.updatedAt.ToString("yyyy-MM-dd HH:mm:ss.fff"), out base.updatedAt))
			{
				base.updatedAt = DateTime.SpecifyKind(base.updatedAt, DateTimeKind.Local);
			}
			if (DateTime.TryParse(value.createdAt.ToString("yyyy-MM-dd HH:mm:ss.fff"), out base.createdAt))
			{
				base.createdAt = DateTime.SpecifyKind(base.createdAt, DateTimeKind.Local);
			}
			return true;
		}

		public void Save()
		{
			byte[] buffer = Serialize();
			// OpenWrite does not truncate, so SetLength(0) removes old contents and a shorter
			// payload leaves no stale trailing bytes; the directory must already exist.
			FileStream fileStream = new FileInfo(MakerAssets.PATH_USER_CHALLENGES + base.userId + "_" + base.challengeId + "_" + base.designUID + ".uchl").OpenWrite();
			fileStream.SetLength(0L);
			fileStream.Flush();
			fileStream.Write(buffer, 0, buffer.Length);
			fileStream.Close();
		}
	}
}
