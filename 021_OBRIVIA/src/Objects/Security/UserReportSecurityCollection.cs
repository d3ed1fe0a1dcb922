/*
 * Keeps report security entries keyed by report name, with add, remove, membership and lookup
 * calls that return false or null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBRIVIA.Utilities.General;

namespace OBRIVIA.Objects.Security
{
    [Serializable]
    public class UserReportSecurityCollection : ClassCollection<UserReportSecurity>
    {
        public bool Add(UserReportSecurity UserReportSecurity)
        {
            try
            {
                // ToString on a string returns the same text but throws on null, so an entry
                // without a name is rejected with false.
                this.Add(UserReportSecurity._ReportName.ToString(), UserReportSecurity);
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public bool Remove(UserReportSecurity UserReportSecurity)
        {
            try
            {
                ((Dictionary<string, UserReportSecurity>)this).Remove(UserReportSecurity._ReportName.ToString());
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public bool Remove(string ReportName)
        {
            // The cast is required: a plain Remove(ReportName) would bind to this same overload
            // and recurse without end.
            try
            {
                ((Dictionary<string, UserReportSecurity>)this).Remove(ReportName);
                // Dictionary.Remove of an absent name returns false, which is ignored, so true
                // only means nothing threw.
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public bool Contains(string ReportName)
        {
            try
            {
                return this.Keys.Contains(ReportName);
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public UserReportSecurity GetReport(string ReportName)
        {
            try
            {
                return this[ReportName];
            }
            catch (System.Exception)
            {
                return null;
            }
        }
    }
}
