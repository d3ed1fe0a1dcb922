using System.Collections.Generic;
using System.Data;
using OBRIVIA.Utilities.SQL;

namespace OBRIVIA.Utilities.General
{
    /// <summary>
    /// Extension forms of the Util and SQLUtilities helpers; each hands on to the static method of
    /// the same name.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Can be called on a null receiver, which Util.IsBlank then judges.
        /// </summary>
        public static bool IsBlank(this object aValue)
        {
            return Util.IsBlank(aValue);
        }

        public static bool ConvertToBoolean(this object aValue)
        {
            return Util.ConvertToBoolean(aValue);
        }

        public static string ReplaceStr(this string str, string oldValue, string newValue)
        {
            return Util.ReplaceStr(str, oldValue, newValue);
        }

        public static string AddWhere(this string aSql, string aWhere, bool aAnd = true)
        {
            return SQLUtilities.AddWhere(aSql, aWhere, aAnd);
        }

        /// <summary>
        /// The lower-case name follows SQLUtilities.addOrderBy.
        /// </summary>
        public static string addOrderBy(this string aSql, string OrderBy)
        {
            return SQLUtilities.addOrderBy(aSql, OrderBy);
        }

        /// <summary>
        /// WithoutUTC keeps the default of the static method.
        /// </summary>
        public static List<BaseCollection> DataTableToList(this DataTable dt, object ConfToken, bool WithoutUTC = false)
        {
            return SQLUtilities.DataTableToList(dt, ConfToken, WithoutUTC);
        }
    }
}
