/*
 * Holds whether one template may be viewed, readable outside the assembly only through CanView,
 * which starts false.
 */
using System;

namespace OBRIVIA.Security
{
    [Serializable]
    public class UserTemplateSecurity
    {
        internal string _TemplateId;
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
