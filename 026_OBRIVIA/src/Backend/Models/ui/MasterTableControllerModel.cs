/*
 * Shapes for master-table operations, each keyed by TableName. Update carries separate keys and
 * values arrays, Delete carries only keys and Insert only values, all as KeyValuePairs.
 */
using OBRIVIA.Utilities.General;

namespace OBRIVIA.Backend.Models.ui
{
    public class MasterTableControllerModel
    {

        public class GetSettings
        {
            public string TableName { get; set; }
        }
        public class GetTableData
        {
            public string TableName { get; set; }
        }

        public class Insert
        {
            public string TableName { get; set; }
            public KeyValuePairs[] values { get; set; }
        }
        public class Update
        {
            public string TableName { get; set; }
            /// <summary>
            /// keys and values are independent arrays; nothing here ties their lengths or contents
            /// together.
            /// </summary>
            public KeyValuePairs[] keys { get; set; }
            public KeyValuePairs[] values { get; set; }
        }
        public class Delete
        {
            public string TableName { get; set; }
            public KeyValuePairs[] keys { get; set; }
        }
    }
}
