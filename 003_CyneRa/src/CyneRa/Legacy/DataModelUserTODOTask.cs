/*
 * Does the same byte round trip for one user's progress on one task (task id, user id, progress,
 * done, sync flag, update time) and saves it under MakerAssets.PATH_USER_TODO_TASKS.
 */
namespace CyneRa.Legacy
{
	using System;
	using System.IO;

	using UnityEngine;
	using CyneRa.Legacy;

	public class DataModelUserTODOTask : DataModel.DataModelUserTask
	{
		public byte[] Serialize()
		{
			DataModel.DataModelUserTask dataModelUserTask = new DataModel.DataModelUserTask ();
			dataModelUserTask.taskId = taskId;
            dataModelUserTask.userId = userId;
			dataModelUserTask.progress = progress;
			dataModelUserTask.done = done;
            dataModelUserTask.isSynced = isSynced;
			dataModelUserTask.updatedAt = updatedAt;
			DataModelSerializer dmSer = new DataModelSerializer();
			MemoryStream ms = new MemoryStream();
			dmSer.Serialize(ms, dataModelUserTask);
			byte[] data = ms.ToArray();
			ms.Close();
			return data;
		}

		public bool Deserialize(byte[] data)
		{
            DataModel.DataModelUserTask dataModelUserTask = new DataModel.DataModelUserTask();
			DataModelSerializer dmSer = new DataModelSerializer();
			MemoryStream ms = new MemoryStream(data, 0, data.Length);

			try
			{
				dmSer.Deserialize(ms, dataModelUserTask, typeof(DataModel.DataModelUserTask));
			}
			catch(Exception e){
				Debug.LogError("Deserialize error Code: " + e);
				ms.Close();
				return false;
			}
			ms.Close();

			// As with tasks, fields are copied back only when the read succeeds; a failure logs,
			// returns false and leaves this object unchanged.
			taskId = dataModelUserTask.taskId;
		    userId = dataModelUserTask.userId;
			progress = dataModelUserTask.progress;
			done = dataModelUserTask.done;
            isSynced = dataModelUserTask.isSynced;
			updatedAt = dataModelUserTask.updatedAt;
			return true;
		}

		public void Save()
		{
			byte[] data = Serialize();
            // One file per user and task: user 12 and task 7 give 12_7.utask. The finally block
            // closes the stream even when a write throws.
            FileInfo fi = new FileInfo(MakerAssets.PATH_USER_TODO_TASKS + userId.ToString() + "_" + taskId.ToString()+".utask");
			FileStream fs = fi.OpenWrite();
			try
			{
				// Truncating first keeps a shorter payload from leaving old bytes behind.
				fs.SetLength(0);
				fs.Flush();
				fs.Write(data, 0, data.Length);
			}
			finally
			{
				fs.Close();
			}
		}
	}
}
