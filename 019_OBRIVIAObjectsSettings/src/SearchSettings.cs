/*
 * Describes saved searches for an object and makes copies of them. SearchSettings.Clone copies its
 * fields and clones each SearchProperty into a new collection under the same keys.
 * SearchSettingsCollection.Clone clones every setting into a new collection, also under the same
 * keys, so a copy gets its own collections at both levels.
 */
using OBRIVIA.Utilities.General;
using System;

namespace OBRIVIA.Objects.Settings
{
    [Serializable()]
    public class SearchSettings
    {
        public string SearchId;
        public string ObjectName;
        public string Name;
        public bool IsDefault;
        /// <summary>
        /// Properties may be null; Clone then gives an empty collection.
        /// </summary>
        public bool Generic;
        public string Type;
        public string SQLSentence;

        public SearchPropertyCollection Properties;

        /// <summary>
        /// Always gives the copy a new Properties collection. The copy never shares the original's
        /// collection, and its collection is never null even when the original's is.
        /// </summary>
        public SearchSettings Clone()
        {
            SearchSettings NewSetting = new SearchSettings();

            NewSetting.Generic = this.Generic;
            NewSetting.IsDefault = this.IsDefault;
            NewSetting.Name = this.Name;
            NewSetting.ObjectName = this.ObjectName;
            NewSetting.SQLSentence = this.SQLSentence;
            NewSetting.SearchId = this.SearchId;
            NewSetting.Type = this.Type;

            NewSetting.Properties = new SearchPropertyCollection();

            if (Properties != null)
            {
                foreach (System.Collections.Generic.KeyValuePair<string, SearchProperty> oProperty in Properties)
                {
                    NewSetting.Properties.Add(oProperty.Key, oProperty.Value.Clone());
                }
            }

            return NewSetting;
        }
    }

    [Serializable()]
    public class SearchSettingsCollection : ClassCollection<SearchSettings>
    {
        public SearchSettingsCollection Clone()
        {
            SearchSettingsCollection NewSettings = new SearchSettingsCollection();

            foreach (System.Collections.Generic.KeyValuePair<string, SearchSettings> oSetting in this)
            {
              // Assigning through the indexer keeps each original key, whatever name the setting
              // itself holds.
              NewSettings[oSetting.Key] = oSetting.Value.Clone();
            }

            return NewSettings;
        }
    }
}
