/*
 * Keeps master table security entries keyed by table name; Add, Remove and Contains report failure
 * as false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBRIVIA.Utilities.General;

namespace OBRIVIA.Security
{
    [Serializable]
    public class UserMasterTableSecurityCollection : ClassCollection<UserMasterTableSecurity>
    {
        public bool Add(UserMasterTableSecurity UserMasterTableSecurity)
        {
            try
            {
                // Any exception from the keyed Add, such as for a table name already present or
                // null, gives false.
                this.Add(UserMasterTableSecurity._TableName, UserMasterTableSecurity);
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public bool Remove(UserMasterTableSecurity UserMasterTableSecurity)
        {
            try
            {
                ((Dictionary<string, UserMasterTableSecurity>)this).Remove(UserMasterTableSecurity._TableName);
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public bool Remove(string TableName)
        {
            // The cast reaches the base Dictionary's Remove(string); a plain call would bind back
            // to this overload and recurse. An absent name still returns true.
            try
            {
                ((Dictionary<string, UserMasterTableSecurity>)this).Remove(TableName);
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public bool Contains(string TableName)
        {
            try
            {
                return this.Keys.Contains(TableName);
            }
            catch (System.Exception)
            {
                return false;
            }
        }
    }
}
