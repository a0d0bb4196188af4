/*
 * Stores users as three parallel lists matched by index, so a username's position picks its id and
 * hero URL. CheckDataIntegrity clears all three when their counts differ, which keeps the index
 * lookups in range.
 */
using System.Collections.Generic;
using IEnumerableExtension = Custom.Tool.IEnumerableExtension;
using System.Linq;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class UserList : ScriptableObject
    {
        public List<int> userIds = new List<int>();
        public List<string> usernames = new List<string>();
        public List<string> heroUrls = new List<string>();

        /// <summary>
        ///     Clears all lists if their lengths are not synchronized.
        /// </summary>
        public void CheckDataIntegrity()
        {
            if (userIds.Count != usernames.Count || usernames.Count != heroUrls.Count)
            {
                Debug.LogWarning("Missing data in userList! Clearing data...");
                userIds.Clear();
                usernames.Clear();
                heroUrls.Clear();
            }
        }

        public List<string> GetMatchingNames(string word, int max)
        {
            List<string>
                list = new List<string>();
            // An empty word matches every name, so the first max names come back unfiltered.
            if (word == string.Empty)
                return IEnumerableExtension.ToList(usernames.Take(max));
            foreach (string username in usernames)
            {
                if (username.StartsWith(word, System.StringComparison.OrdinalIgnoreCase))
                {
                    list.Add(username);
                    // With max zero or below this never holds, so every prefix match is returned.
                    if (list.Count == max)
                        break;
                }
            }

            return list;
        }

        public string GetHeroUrlForUsername(string username)
        {
            // IndexOf matches exactly and case-sensitively, unlike the prefix search, and the
            // first duplicate wins.
            int index = usernames.IndexOf(username);
            if (index != -1)
                return heroUrls[index];
            return "";
        }

        public int GetUserIdForUsername(string username)
        {
            int index = usernames.IndexOf(username);
            // A missing name returns the IndexOf result, -1.
            if (index == -1) return index;
            return userIds[index];
        }
    }
}
