/*
 * Stores cooldowns in a serialisable dictionary keyed by uniqueId inside an asset, so every
 * component referencing the same asset sees the same entries. The setter, remover and getter
 * answer null or empty input with false or null instead of throwing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Custom.CoolDownSystem
{
    [CreateAssetMenu(fileName = "CoolDownTable", menuName = "CustomCoolDown/CoolDownTable", order = 1)]
    public class CustomCoolDownTableScriptable : ScriptableObject
    {
        [Header("Runtime")]
        [SerializeField] private StringToCoolDownInfoSerializableDictionary _coolDownTable = new StringToCoolDownInfoSerializableDictionary();

        /// <summary>
        /// Inserts or replaces by uniqueId. The table holds the caller's object, so later changes
        /// to that object show in the table.
        /// </summary>
        public bool SetCoolDown(CoolDownInfo targetInfo)
        {
            if (_coolDownTable == null)
            {
                return false;
            }

            if (targetInfo == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(targetInfo.uniqueId))
            {
                return false;
            }

            if (_coolDownTable.ContainsKey(targetInfo.uniqueId))
            {
                _coolDownTable[targetInfo.uniqueId] = targetInfo;
            }
            else
            {
                _coolDownTable.Add(targetInfo.uniqueId, targetInfo);

            }
            return true;
        }

        /// <summary>
        /// Returns true only when an entry was removed; removing the same id a second time returns
        /// false.
        /// </summary>
        public bool RemoveCoolDown(string coolDownId)
        {

            if (_coolDownTable == null)
            {
                return false;
            }

            if (_coolDownTable.Count == 0)
            {
                return false;
            }

            if (string.IsNullOrEmpty(coolDownId))
            {
                return false;
            }

            if (!_coolDownTable.ContainsKey(coolDownId))
            {
                return false;
            }

            _coolDownTable.Remove(coolDownId);

            return true;
        }

        public CoolDownInfo GetCoolDownInfo(string coolDownId)
        {

            if (_coolDownTable == null)
            {
                return null;
            }

            if (_coolDownTable.Count == 0)
            {
                return null;
            }

            if (string.IsNullOrEmpty(coolDownId))
            {
                return null;
            }

            if (!_coolDownTable.ContainsKey(coolDownId))
            {
                return null;
            }

            return _coolDownTable[coolDownId];
        }
        public List<string> GetAllKeys()
        {
            //Return a copy to avoid being modified externally
            return new List<string>(_coolDownTable.Keys);
        }

    }

    /// <summary>
    /// Fixes the generic dictionary to string keys and CoolDownInfo values for the table field.
    /// </summary>
    [System.Serializable]
    public class StringToCoolDownInfoSerializableDictionary: Custom.SerializableDictionary.SerializableDictionaryGeneric<string,CoolDownInfo>{}
}
