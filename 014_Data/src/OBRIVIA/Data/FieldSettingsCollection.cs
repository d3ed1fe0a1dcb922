/*
 * Keys FieldSettings entries by their FieldName on top of ClassCollection. Exceptions from the
 * underlying add, remove, key lookup and key-by-position calls are turned into false or null
 * results instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBRIVIA.Utilities.General;

namespace OBRIVIA.Data
{
    [Serializable()]
    public class FieldSettingsCollection : ClassCollection<FieldSettings>
    {

        /// <summary>
        /// Any exception from the keyed Add is swallowed and reported as false.
        /// </summary>
        public bool Add(FieldSettings aField)
        {
            try
            {
                this.Add(aField.FieldName, aField);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public bool Remove(FieldSettings aField)
        {
            try
            {
                this.Remove(aField.FieldName);
                return true;
            }
            catch (Exception)
            {
                return false;
            }

        }
        public bool Contains(string FieldName)
        {
            try
            {
                return (this.Keys.Contains(FieldName));
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Returns the key, not the FieldSettings; an index out of range makes ElementAt throw, and
        /// that is returned as null.
        /// </summary>
        public string ElementAt(int index)
        {
            try
            {
                return (this.Keys.ElementAt(index));
            }
            catch (Exception)
            {

                return null;
            }
        }
    }
}
