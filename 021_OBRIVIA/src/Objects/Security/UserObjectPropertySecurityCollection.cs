/*
 * Stores property security entries in the keyed ClassCollection base under an object-property key,
 * so object "Order" with property "Total" is filed as "Order-Total". Add and the entry-based
 * Remove take the key from the entry's CombinedKey, while the name-based Remove, Contains and
 * GetProperty rebuild the same hyphen-joined string by hand, so both forms must build identical
 * text. Each method turns exceptions into false or null instead of throwing.
 */
using System;
using System.Linq;
using OBRIVIA.Utilities.General;

namespace OBRIVIA.Objects.Security
{
    [Serializable]
    public class UserObjectPropertySecurityCollection : ClassCollection<UserObjectPropertySecurity>
    {
        /// <summary>
        /// Any exception from the keyed Add, such as for a key already present, is reported as
        /// false.
        /// </summary>
        public bool Add(UserObjectPropertySecurity UserObjectPropertySecurity)
        {
            try
            {
                this.Add(UserObjectPropertySecurity.CombinedKey, UserObjectPropertySecurity);
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public bool Remove(UserObjectPropertySecurity UserObjectPropertySecurity)
        {
            try
            {
                this.Remove(UserObjectPropertySecurity.CombinedKey);
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public bool Remove(string ObjectName, string PropertyName)
        {
            try
            {
                this.Remove(ObjectName + "-" + PropertyName);
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public bool Contains(string ObjectName, string PropertyName)
        {
            try
            {
                return this.Keys.Contains(ObjectName + "-" + PropertyName);
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public UserObjectPropertySecurity GetProperty(string ObjectName, string PropertyName)
        {
            try
            {
                return this[ObjectName + "-" + PropertyName];
            }
            catch (System.Exception)
            {
                return null;
            }
        }
    }
}
