/*
 * Holds whether one page may be viewed, readable outside the assembly only through CanView, which
 * starts false.
 */
using System;

namespace OBRIVIA.Security
{
    [Serializable]
    public class UserPageSecurity
    {
        internal string _PageName;
        internal bool _CanView;

        public bool CanView
        {
            get
            {
                return _CanView;
            }
        }
    }
}
