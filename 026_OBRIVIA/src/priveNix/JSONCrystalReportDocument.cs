/*
 * Carries what a Crystal report generation needs: report path, connection string, output mode,
 * parameters as key value pairs, table name, SQL filter, selection formula, a replacing flag, key
 * collection, TLS 1.2 flag and description.
 */
using OBRIVIA.Utilities.General;
using System.Collections;
using System.Collections.Generic;

namespace OBRIVIA.priveNix
{
    public class JSONCrystalReportDocument
    {
        #region Properties

        public string ReportPath { get; set; }
        public string ConnString { get; set; }
        public ReportMode.eReportModes ReportMode { get; set; }
        public List<KeyValuePairs> ReportParams { get; set; }
        public string ObjectTableName { get; set; }
        public string ObjSQLFilter { get; set; }
        public string ReportSelectionFormula { get; set; }
        public bool FilterReportReplacingSentence { get; set; }
        /// <summary>
        /// ArrayList is untyped, so entries come back as object and need casting.
        /// </summary>
        public ArrayList KeyCollection { get; set; }
        public bool UseTLS1_2 { get; set; }
        public string ReportDescrip { get; set; }

        #endregion
    }
}
