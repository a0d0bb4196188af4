/*
 * Wraps a ghost run (a challenge id plus recorded frames) for protobuf serialization through the
 * DataModelSerializer type model. Save writes the bytes to a per-challenge folder, in a file named
 * after the challenge and the current user, and GetPoints turns the frames into positions.
 */
using System.Collections.Generic;
using CyneRa.Extensions;
using System.IO;
using DataModel;
using ProtoBuf.Meta;
using UnityEngine;

namespace CyneRa.Legacy
{
	public class GhostRun : DataModelGhostRun
	{
		public GhostRun()
		{
		}

		public GhostRun(List<DataModelGhostFrame> ghostFrames, int challengeId)
		{
			this.ghostFrames = ghostFrames;
			this.challengeId = challengeId;
		}

		public byte[] Serialize()
		{
			// The data is copied into a plain base-type instance, so the serializer writes a
			// DataModelGhostRun rather than this subclass.
			DataModelGhostRun objectToSerialize = new DataModelGhostRun();
			objectToSerialize.challengeId = this.challengeId;
			objectToSerialize.ghostFrames = this.ghostFrames;

			TypeModel model = new DataModelSerializer();

			MemoryStream memoryStream = new MemoryStream();
			model.Serialize(memoryStream, objectToSerialize);
			var result = memoryStream.ToArray();
			memoryStream.Close();

			return result;
		}

		/// <summary>
		/// Returns false and logs on a decode failure, leaving this run's fields unchanged; they
		/// are replaced only on success.
		/// </summary>
		public bool Deserialize(byte[] data)
		{
			DataModelGhostRun serializable = new DataModelGhostRun();
			TypeModel model = new DataModelSerializer();
			MemoryStream memoryStream = new MemoryStream(data, 0, data.Length);

			try
			{
				model.Deserialize(memoryStream, serializable, typeof(DataModelGhostRun));
			}
			catch (System.Exception ex)
			{
				Debug.LogError("Deserialize error Code: " + ex);
				memoryStream.Close();
				return false;
			}

			memoryStream.Close();
			this.challengeId = serializable.challengeId;
			this.ghostFrames = serializable.ghostFrames;
			return true;
		}

		public void Save()
		{
			byte[] output = Serialize();

			DirectoryInfo ghostDir = new DirectoryInfo(MakerAssets.PATH_GHOSTS + challengeId.ToString() + "/");
			if(!ghostDir.Exists){
				// Creates the per-challenge folder on first save.
				ghostDir.Create();
			}

			FileStream fileStream = new FileInfo(MakerAssets.PATH_GHOSTS + challengeId.ToString() + "/" + challengeId.ToString() + "_" + SocialManager.Instance.m_nUserID.ToString() + ".grun").OpenWrite();
			// OpenWrite does not shorten an existing file, so it is cut to zero length first;
			// otherwise a shorter run would leave stale bytes at the end.
			fileStream.SetLength(0);
			fileStream.Flush();
			fileStream.Write(output, 0, output.Length);
			fileStream.Close();
		}

		public List<Vector3> GetPoints()
		{
			var points = new List<Vector3>();
			// One point per frame, kept in recording order.
			for (int i = 0; i < ghostFrames.Count; i++)
			{
				points.Add(ghostFrames[i].points.ToVector());
			}
			return points;
		}
	}
}
