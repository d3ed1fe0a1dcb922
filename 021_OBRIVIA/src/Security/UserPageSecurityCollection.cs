/*
 * Keeps a serializable collection of UserPageSecurity entries keyed by their _PageName. Its add,
 * remove and lookup calls wrap the base collection's own, and any exception is turned into a false
 * result instead of being thrown.
 */
using System;
using System.Linq;

namespace OBRIVIA.Security
{
    [Serializable]
    public class UserPageSecurityCollection : OBRIVIA.Utilities.General.ClassCollection<UserPageSecurity>
    {
        public bool Add(UserPageSecurity UserPageSecurity)
        {
            try
            {
                // The entry's _PageName is the key, so Remove(UserPageSecurity) and
                // Contains(string) must use that same name to find it.
                base.Add(UserPageSecurity._PageName, UserPageSecurity);
                return true;
            }
            catch (Exception)
            {
                // Any exception from the base add comes back as false.
                return false;
            }
        }
        public bool Remove(UserPageSecurity UserPageSecurity)
        {
            try
            {
                base.Remove(UserPageSecurity._PageName);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public bool Remove(string PageName)
        {
            try
            {
                base.Remove(PageName);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public bool Contains(string PageName)
        {
            try
            {
                // A false result here can mean either that the name is missing or that reading
                // Keys threw.
                return this.Keys.Contains(PageName);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
