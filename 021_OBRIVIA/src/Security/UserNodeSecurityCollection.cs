/*
 * Keeps node security entries keyed by node id; Add, Remove and Contains turn exceptions into
 * false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBRIVIA.Utilities.General;

namespace OBRIVIA.Security
{
    [Serializable]
    public class UserNodeSecurityCollection : ClassCollection<UserNodeSecurity>
    {
        public bool Add(UserNodeSecurity UserNodeSecurity)
        {
            try
            {
                // A node id already present or null makes the keyed Add throw, reported here as
                // false.
                this.Add(UserNodeSecurity._NodeId, UserNodeSecurity);
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public bool Remove(UserNodeSecurity UserNodeSecurity)
        {
            try
            {
                ((Dictionary<string, UserNodeSecurity>)this).Remove(UserNodeSecurity._NodeId);
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public bool Remove(string NodeId)
        {
            // The cast targets the base Dictionary's Remove(string), since a plain call would
            // re-enter this overload endlessly; true is returned even when no entry existed.
            try
            {
                ((Dictionary<string, UserNodeSecurity>)this).Remove(NodeId);
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public bool Contains(string NodeId)
        {
            try
            {
                return this.Keys.Contains(NodeId);
            }
            catch (System.Exception)
            {
                return false;
            }
        }
    }
}
