/*
 * Keeps blocked user ids in PlayerPrefs as one comma-joined string under a fixed key. The list
 * loads lazily on first use and is cached; adding or removing writes it back at once, and
 * InvalidateData drops the cache so the next call rereads PlayerPrefs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PixelStarships
{
    public class BlockedUsers
    {
        private const string Key = "BlockedUsers";
        private List<int> ids;

        public bool IsUserBlocked(int userId)
        {
            return Ids.Contains(userId);
        }

        public void AddBlockedUser(int userId)
        {
            if (!Ids.Contains(userId))
            {
                Ids.Add(userId);
                Save();
            }
        }

        public void RemoveBlockedUser(int userId)
        {
            if (Ids.Remove(userId))
                Save();
        }

        public void InvalidateData()
        {
            ids = null;
        }

        private List<int> Ids
        {
            get
            {
                if (ids == null)
                {
                    ids = new List<int>();
                    foreach (var part in PlayerPrefs.GetString(Key, string.Empty).Split(','))
                    {
                        int id;
                        if (int.TryParse(part, out id))
                            ids.Add(id);
                    }
                }
                return ids;
            }
        }

        private void Save()
        {
            // Uses the field directly; both callers reach it only after Ids has filled it.
            PlayerPrefs.SetString(Key, string.Join(",", ids));
        }
    }
}
