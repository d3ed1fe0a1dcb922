/*
 * GetHTML carries object name, where string, module and page for a SQL feed request, with no
 * defaults.
 */
namespace OBRIVIA.Backend.Models.ui
{
    public class SQLFeedControllerModel
    {
        public class GetHTML
        {
            public string ObjectName { get; set; }
            public string ObjectWhere { get; set; }
            public string ModuleName { get; set; }
            public string PageName { get; set; }
        }
    }
}
