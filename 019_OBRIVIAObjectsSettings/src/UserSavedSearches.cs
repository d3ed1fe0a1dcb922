/*
 * Serializable saved-search record (ids, name, stored values, Generic flag) and a collection type
 * for holding several of them.
 */
using System;

using OBRIVIA.Utilities.General;
namespace OBRIVIA.Objects.Settings
{
    [Serializable]
    public class UserSavedSearches
    {
        public string Id;
        public string SearchId;
        public string Name;
        public string Values;
        public bool Generic;
    }
    [Serializable]
    public class UserSavedSearchesCollection : ClassCollection<UserSavedSearches> { }
}
