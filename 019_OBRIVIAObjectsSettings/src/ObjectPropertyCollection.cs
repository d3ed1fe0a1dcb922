/*
 * Keeps object properties in a collection keyed by Name, and defines the record that says how one
 * property depends on another. The collection turns any failure of its base collection into a
 * false result instead of an exception. ObjectDependantProperty is a struct made only of strings.
 * It holds the SQL sentences and value lists that drive a dependant property's combo, enabled,
 * visible, required, class, label and value state. The report loader fills one per dependency row,
 * plus a copy with the names swapped made through CloneFrom.
 */
using System;
using System.Collections.Generic;
using OBRIVIA.Utilities.General;

namespace OBRIVIA.Objects.Settings
{
    [Serializable()]
    public class ObjectPropertyCollection : ClassCollection<ObjectProperty>
    {
        /// <summary>
        /// When an entry with the same Name already exists, nothing is added, the existing entry
        /// stays and the method still returns true. Only an exception from the lookup or the base
        /// Add gives false.
        /// </summary>
        public bool Add(ObjectProperty aObjectProperty)
        {
            try
            {
                if (!this.Contains(aObjectProperty.Name))
                {
                    base.Add(aObjectProperty.Name, aObjectProperty);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Removes by the property's Name, so whatever entry is stored under that name goes, even
        /// if it is a different instance.
        /// </summary>
        public bool Remove(ObjectProperty aObjectProperty)
        {
            try
            {
                base.Remove(aObjectProperty.Name);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Compares only against the keys, which Add takes from each property's Name. Any exception
        /// during the check is reported as false.
        /// </summary>
        public bool Contains(string PropertyName)
        {
            try
            {
                return this.Keys.Contains(PropertyName);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    [Serializable()]
    public struct ObjectDependantProperty
    {
        /// <summary>
        /// In the report loader, PropertyName is the parameter that holds this entry and
        /// DependantPropertyName is the parameter at the other end of the dependency.
        /// </summary>
        public string ObjectName;
        public string PropertyName;
        public string DependantPropertyName;

        public string ConnStringId;

        public string SQLComboSentence;
        public string SQLComboFilter;

        public string SQLEnabled;
        public string EnabledValues;
        public string DisabledValues;

        public string SQLVisible;
        public string VisibleValues;
        public string HiddenValues;

        public string SQLValue;

        public string SQLRequired;
        public string RequiredValues;
        public string NotRequiredValues;

        public string SQLClass;

        public string PropertyValue;
        public string CusPropName;

        public string SQLCustomProperty;
        public string SQLLabel;

        /// <summary>
        /// Copies every field.
        /// </summary>
        public void CloneFrom(ObjectDependantProperty aProperty)
        {
            // Because this is a struct, the fields of the value CloneFrom is called on are
            // overwritten. The caller can then change the name fields without touching the source.
            this.ObjectName = aProperty.ObjectName;
            this.PropertyName = aProperty.PropertyName;
            this.DependantPropertyName = aProperty.DependantPropertyName;

            this.ConnStringId = aProperty.ConnStringId;

            this.SQLComboSentence = aProperty.SQLComboSentence;
            this.SQLComboFilter = aProperty.SQLComboFilter;

            this.SQLEnabled = aProperty.SQLEnabled;

            this.SQLVisible = aProperty.SQLVisible;

            this.SQLValue = aProperty.SQLValue;

            this.SQLRequired = aProperty.SQLRequired;

            this.SQLClass = aProperty.SQLClass;

            this.SQLCustomProperty = aProperty.SQLCustomProperty;
            this.SQLLabel = aProperty.SQLLabel;

            this.EnabledValues = aProperty.EnabledValues;
            this.DisabledValues = aProperty.DisabledValues;

            this.VisibleValues = aProperty.VisibleValues;
            this.HiddenValues = aProperty.HiddenValues;

            this.RequiredValues = aProperty.RequiredValues;
            this.NotRequiredValues = aProperty.NotRequiredValues;

            this.PropertyValue = aProperty.PropertyValue;
            this.CusPropName = aProperty.CusPropName;
        }
    }
}
