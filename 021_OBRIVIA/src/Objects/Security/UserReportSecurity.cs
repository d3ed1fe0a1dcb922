/*
 * Holds whether one report may be printed; _CanPrint starts false.
 */
using System;

namespace OBRIVIA.Objects.Security
{
    [Serializable]
    public class UserReportSecurity
    {
        internal string _ReportName;
        internal bool _CanPrint;

        public UserReportSecurity()
        {
        }
    }
}
