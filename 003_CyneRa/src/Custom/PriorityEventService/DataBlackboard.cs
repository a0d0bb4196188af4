using System.Collections.Generic;
using UnityEngine;

namespace Custom.PriorityEventService
{
    /// <summary>
    /// Named runtime data shared by the states of a machine. Adding under a known key overwrites it.
    /// </summary>
    [CreateAssetMenu(menuName = "Custom/Data Blackboard")]
    public class DataBlackboard : ScriptableObject
    {
        private Dictionary<string, object> _datas = new Dictionary<string, object>();

        public int GetTotalDataCount { get { return _datas.Count; } }

        public bool TryGetData(string key, out object data)
        {
            return _datas.TryGetValue(key, out data);
        }

        public bool TryAddData(string key, object data)
        {
            _datas[key] = data;
            return true;
        }

        public bool TryRemoveData(string key)
        {
            return _datas.Remove(key);
        }

        public void RemoveAll()
        {
            _datas.Clear();
        }
    }
}
