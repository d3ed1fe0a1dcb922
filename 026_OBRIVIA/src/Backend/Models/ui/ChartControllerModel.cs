/*
 * Two nested holders: one with object name, where clauses, module and page, one with a chart
 * setting name; all strings stay null until set.
 */
using OBRIVIA.Utilities.General;
using OBRIVIA.Utilities.SQL;

namespace OBRIVIA.Backend.Models.ui
{
    public class ChartControllerModel
    {

        public ChartControllerModel() { }
        
        public class GetHTML
        {
            public string ObjectName { get; set; }
            public string ObjectWhere { get; set; }
            public string AdditionalWhere { get; set; }
            public string ModuleName { get; set; }
            public string PageName { get; set; }
        }

        public class GetSettings
        {
            public string ChartSettingName { get; set; }
        }



    }
}
