/*
 * Holds whether a process may run on one object, with a condition string; _CanRun starts false,
 * and the key joins both names with a hyphen.
 */
using System;

namespace OBRIVIA.Objects.Security
{
    [Serializable]
    public class UserProcessSecurity
    {
        internal string _ObjectName;
        internal string _ProcessName;
        internal bool _CanRun;
        internal string _Condition;

        internal string CombinedKey
        {
            get
            {
                return this._ObjectName + "-" + this._ProcessName;
            }
        }

        public UserProcessSecurity()
        {
        }
    }
}
