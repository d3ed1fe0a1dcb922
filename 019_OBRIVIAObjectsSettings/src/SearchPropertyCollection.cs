/*
 * Serializable descriptions of searchable properties, a collection of them, and filter
 * dependencies between properties. SearchProperty.Clone copies a property: scalar fields by value
 * and Config as a fresh ObjectProperty, while the two dependency lists stay shared with the
 * source. ObjectDependantFilterProperty is a struct whose CloneFrom overwrites every field from
 * another value.
 */
using System;
using System.Collections.Generic;

using OBRIVIA.Utilities.General;

namespace OBRIVIA.Objects.Settings
{
    [Serializable]
    public class SearchProperty
    {
        public string ObjectName;
        public string PropertyName;
        public string Label;
        public string OriginalLabel;
        public string ObjectPath;
        public int Order;
        public string Type;
        public string WebComponent;
        public int Size;
        public ObjectProperty Config;
        public List<ObjectDependantFilterProperty> DependingFilterProperties;
        public List<ObjectDependantFilterProperty> DependingFilterFrom;

        /// <summary>
        /// The copy is independent of this instance only for its scalar fields and Config, so
        /// editing Config on the clone leaves the original untouched.
        /// </summary>
        internal SearchProperty Clone()
        {
            SearchProperty lResult = new SearchProperty();

            lResult.ObjectName = ObjectName;
            lResult.PropertyName = PropertyName;
            lResult.Label = Label;
            lResult.OriginalLabel = OriginalLabel;
            lResult.ObjectPath = ObjectPath;
            lResult.Order = Order;
            lResult.Type = Type;
            lResult.WebComponent = WebComponent;
            lResult.Size = Size;

            // A blank Config is assigned as is instead of cloned, and Util.IsBlank decides what
            // counts as blank.
            if (!Util.IsBlank(Config))
            {
                ObjectProperty lPropertyConfig = new ObjectProperty();
                lPropertyConfig.CloneFrom(Config); 
                lResult.Config = lPropertyConfig;
            }
            else   
                lResult.Config = Config;

            // Only the list references are copied, so adding or removing entries through either
            // instance changes the lists both of them see.
            lResult.DependingFilterProperties = DependingFilterProperties;
            lResult.DependingFilterFrom = DependingFilterFrom;

            return lResult;
        }
    }

    /// <summary>
    /// Typed collection of SearchProperty items, with all behaviour inherited from ClassCollection.
    /// </summary>
    [Serializable]
    public class SearchPropertyCollection : ClassCollection<SearchProperty> { }    

    [Serializable]
    public struct ObjectDependantFilterProperty
    {
        public string ObjectName;
        public string PropertyName;
        public string DependantPropertyName;
        public string DependantObjectName;
        public string SQLComboSentence;
        public string SQLComboFilter;
        public string ConnStringId;

        /// <summary>
        /// Copies all seven fields one by one; because the struct holds only strings, the result
        /// matches assigning the whole value.
        /// </summary>
        public void CloneFrom(ObjectDependantFilterProperty aProperty)
        {
            ObjectName = aProperty.ObjectName;
            PropertyName = aProperty.PropertyName;
            DependantPropertyName = aProperty.DependantPropertyName;
            DependantObjectName = aProperty.DependantObjectName;
            SQLComboSentence = aProperty.SQLComboSentence;
            SQLComboFilter = aProperty.SQLComboFilter;
            ConnStringId = aProperty.ConnStringId;
        }
    }
}
