/*
 * Holds whether one module may be viewed, with a view filter string, both exposed read-only
 * through public getters; CanView starts false.
 */
using System;

namespace OBRIVIA.Security
{
    [Serializable]
    public class UserModuleSecurity
    {
        internal string _ModuleName;
        internal bool _CanView;
        internal string _viewFilter;

        public bool CanView
        {
            get
            {
                return _CanView;
            }
        }

        public string ViewFilter
        {
            get
            {
                return _viewFilter;
            }
        }
    }
}
