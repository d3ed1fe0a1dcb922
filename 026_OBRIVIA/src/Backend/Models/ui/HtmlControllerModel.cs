/*
 * One nested holder with object name, where clause, module and page strings plus a Defaults array
 * of key-value pairs, null when not sent.
 */
using OBRIVIA.Utilities.General;

namespace OBRIVIA.Backend.Models.ui
{
    public class HtmlControllerModel
    {

        public HtmlControllerModel() { }

        public class GetHTML
        {
            public string ObjectName { get; set; }
            public string ObjectWhere { get; set; }
            public string ModuleName { get; set; }
            public string PageName { get; set; }
            public KeyValuePairs[] Defaults { get; set; }
        }


    }
}
