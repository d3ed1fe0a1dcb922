/*
 * Stores process security entries in the keyed ClassCollection base under object-process keys, so
 * object "Invoice" with process "Approve" is filed as "Invoice-Approve". Add and the entry-based
 * Remove read the key from CombinedKey, while the name-based Remove, Contains and GetProcess
 * rebuild it by hand, so both must produce identical strings. No method throws; failures come back
 * as false or null.
 */
using System;
using System.Linq;
using OBRIVIA.Utilities.General;

namespace OBRIVIA.Objects.Security
{
    [Serializable]
    public class UserProcessSecurityCollection : ClassCollection<UserProcessSecurity>
    {
        public bool Add(UserProcessSecurity UserProcessSecurity)
        {
            try
            {
                this.Add(UserProcessSecurity.CombinedKey, UserProcessSecurity);
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public bool Remove(UserProcessSecurity UserProcessSecurity)
        {
            try
            {
                this.Remove(UserProcessSecurity.CombinedKey);
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public bool Remove(string ObjectName, string ProcessName)
        {
            try
            {
                this.Remove(ObjectName + "-" + ProcessName);
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public bool Contains(string ObjectName, string ProcessName)
        {
            try
            {
                return this.Keys.Contains(ObjectName + "-" + ProcessName);
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public UserProcessSecurity GetProcess(string ObjectName, string ProcessName)
        {
            try
            {
                // A missing key, or any other failure in the lookup, yields null, so callers must
                // treat null as no entry.
                return this[ObjectName + "-" + ProcessName];
            }
            catch (System.Exception)
            {
                return null;
            }
        }
    }
}
