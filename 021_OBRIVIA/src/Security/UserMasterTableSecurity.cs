/*
 * Holds view, insert, update, delete and print rights for one master table. The fields are
 * internal, so only this assembly sets them, and the public getters expose them read-only
 * elsewhere. Each right starts false, so an entry grants nothing until filled in.
 */
using System;

namespace OBRIVIA.Security
{
    [Serializable]
    public class UserMasterTableSecurity
    {
        internal string _TableName;
        internal bool _CanView;
        internal bool _CanInsert;
        internal bool _CanUpdate;
        internal bool _CanDelete;
        internal bool _CanPrint;

        public bool CanView
        {
            get
            {
                return _CanView;
            }
        }
        public bool CanInsert
        {
            get
            {
                return _CanInsert;
            }
        }
        public bool CanUpdate
        {
            get
            {
                return _CanUpdate;
            }
        }
        public bool CanDelete
        {
            get
            {
                return _CanDelete;
            }
        }
        public bool CanPrint
        {
            get
            {
                return _CanPrint;
            }
        }

        public UserMasterTableSecurity()
        {
        }
    }
}
