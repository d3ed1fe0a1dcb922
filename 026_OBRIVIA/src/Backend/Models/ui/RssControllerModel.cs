/*
 * GetVersionInfo and GetHTML declare the same four properties (object name, where string, module
 * and page) but are separate types, so one cannot be passed where the other is expected.
 */
namespace OBRIVIA.Backend.Models.ui
{
    public class RssControllerModel
    {
        public class GetVersionInfo
        {
            public string ObjectName { get; set; }
            public string ObjectWhere { get; set; }
            public string ModuleName { get; set; }
            public string PageName { get; set; }
        }
        public class GetHTML
        {
            public string ObjectName { get; set; }
            public string ObjectWhere { get; set; }
            public string ModuleName { get; set; }
            public string PageName { get; set; }
        }
    }
}
