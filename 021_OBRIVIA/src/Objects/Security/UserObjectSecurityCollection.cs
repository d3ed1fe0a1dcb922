/*
 * Keeps object security entries keyed by object name alone, so there is at most one entry per
 * object. Add and Remove read the key from the entry, Contains looks it up by name, and each
 * reports failure as false.
 */
using System;
using System.Linq;
using OBRIVIA.Utilities.General;

namespace OBRIVIA.Objects.Security
{
    [Serializable]
    public class UserObjectSecurityCollection : ClassCollection<UserObjectSecurity>
    {
        /// <summary>
        /// Any exception from the keyed Add, such as for an object name already present, is
        /// returned as false.
        /// </summary>
        public bool Add(UserObjectSecurity UserObjectSecurity)
        {
            try
            {
                this.Add(UserObjectSecurity._ObjectName, UserObjectSecurity);
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public bool Remove(UserObjectSecurity UserObjectSecurity)
        {
            try
            {
                this.Remove(UserObjectSecurity._ObjectName);
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public bool Contains(string ObjectName)
        {
            try
            {
                return this.Keys.Contains(ObjectName);
            }
            catch (System.Exception)
            {
                return false;
            }
        }
    }
}
