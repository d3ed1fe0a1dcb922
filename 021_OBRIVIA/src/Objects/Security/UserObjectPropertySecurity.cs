/*
 * Holds edit and view flags, both starting true, for one property of one object, plus the
 * hyphen-joined key its collection files it under.
 */
using System;

namespace OBRIVIA.Objects.Security
{
    [Serializable]
    public class UserObjectPropertySecurity
    {
        internal string _ObjectName;
        internal string _PropertyName;
        internal string CombinedKey
        {
            get
            {
                return this._ObjectName + "-" + this._PropertyName;
            }
        }
        internal bool _CanEdit = true;
        internal bool _CanView = true;

        public UserObjectPropertySecurity()
        {
        }
    }
}
