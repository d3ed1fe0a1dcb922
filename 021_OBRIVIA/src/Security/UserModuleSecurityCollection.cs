/*
 * Keeps module security entries keyed by module name; each method returns false rather than
 * throwing when the underlying call fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBRIVIA.Utilities.General;

namespace OBRIVIA.Security
{
    [Serializable]
    public class UserModuleSecurityCollection : ClassCollection<UserModuleSecurity>
    {
        public bool Add(UserModuleSecurity UserModuleSecurity)
        {
            try
            {
                // A module name already present or null makes the keyed Add throw, which is
                // reported as false.
                this.Add(UserModuleSecurity._ModuleName, UserModuleSecurity);
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public bool Remove(UserModuleSecurity UserModuleSecurity)
        {
            try
            {
                ((Dictionary<string, UserModuleSecurity>)this).Remove(UserModuleSecurity._ModuleName);
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public bool Remove(string ModuleName)
        {
            // Casting to Dictionary calls the base Remove(string); without it the call would
            // resolve to this overload again and never return. Absent names still give true.
            try
            {
                ((Dictionary<string, UserModuleSecurity>)this).Remove(ModuleName);
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public bool Contains(string ModuleName)
        {
            try
            {
                return this.Keys.Contains(ModuleName);
            }
            catch (System.Exception)
            {
                return false;
            }
        }
    }
}
