namespace CyneRa.Legacy
{
    using System;
    using System.IO;
    using UnityEngine;
    using SmartLocalization;
    using CyneRa.Legacy;

    public class DataModelTODOTask : DataModel.DataModelTask
    {
        public byte[] Serialize()
        {
            DataModel.DataModelTask dataModelTask = new DataModel.DataModelTask();
            dataModelTask.id = id;
            dataModelTask.objective = objective;
            dataModelTask.points = points;
            dataModelTask.onboarding = onboarding;
            dataModelTask.iValue = iValue;
            dataModelTask.sValue = sValue;
            dataModelTask.title = title;
            dataModelTask.parentId = parentId;
            dataModelTask.iconType = iconType;
            dataModelTask.cumulative = cumulative;
            DataModelSerializer dmSer = new DataModelSerializer();
            MemoryStream ms = new MemoryStream();
            dmSer.Serialize(ms, dataModelTask);
            byte[] data = ms.ToArray();
            ms.Close();
            return data;
        }

        public bool Deserialize(byte[] data)
        {
            DataModel.DataModelTask dataModelTask = new DataModel.DataModelTask();
            DataModelSerializer dmSer = new DataModelSerializer();
            // data must not be null, since its Length is read before the try block; only a
            // malformed payload is caught below.
            MemoryStream ms = new MemoryStream(data, 0, data.Length);

            try
            {
                dmSer.Deserialize(ms, dataModelTask, typeof(DataModel.DataModelTask));
            }
            catch (Exception e)
            {
                Debug.LogError("Deserialize error Code: " + e);
                ms.Close();
                return false;
            }
            ms.Close();

            // Fields are copied only after a successful read, so on failure this object keeps its
            // previous values and false is returned.
            id = dataModelTask.id;
            objective = dataModelTask.objective;
            points = dataModelTask.points;
            onboarding = dataModelTask.onboarding;
            iValue = dataModelTask.iValue;
            sValue = dataModelTask.sValue;
            title = dataModelTask.title;
            parentId = dataModelTask.parentId;
            iconType = dataModelTask.iconType;
            cumulative = dataModelTask.cumulative;
            return true;
        }

        public void Save()
        {
            byte[] data = Serialize();
            // The path is the folder constant, then the current language code and a separator,
            // then the id; with id 7 and code en it ends in en/7.task.bytes. Unlike SaveAs, no
            // folder is created here.
            FileInfo fi = new FileInfo(MakerAssets.PATH_TODO_TASKS + LanguageManager.Instance.CurrentlyLoadedCulture.languageCode + Path.DirectorySeparatorChar + id.ToString() + ".task.bytes");
            using (FileStream fs = fi.OpenWrite())
            {
                // OpenWrite does not truncate an existing file, so the length is cut to zero
                // first; otherwise a shorter payload would leave old bytes at the end.
                fs.SetLength(0);
                fs.Flush();
                fs.Write(data, 0, data.Length);
                fs.Close();
            }
        }

        public void SaveAs(string path)
        {
            byte[] data = Serialize();

            DirectoryInfo dir = new DirectoryInfo(path);
            if (!dir.Exists)
                dir.Create();

            // path is joined to the file name without a separator, so it must already end with
            // one.
            FileInfo fi = new FileInfo(path + id.ToString() + ".task.bytes");
            Debug.Log("Saving file: " + path + id.ToString() + ".task.bytes");
            using (FileStream fs = fi.OpenWrite())
            {
                fs.SetLength(0);
                fs.Flush();
                fs.Write(data, 0, data.Length);
                fs.Close();
            }
        }
    }
}
