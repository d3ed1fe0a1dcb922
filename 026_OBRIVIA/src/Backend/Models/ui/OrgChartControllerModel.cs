/*
 * GetNodes carries object name, where string, module and page for an org-chart request, with no
 * defaults.
 */
namespace OBRIVIA.Backend.Models.ui
{
    public class OrgChartControllerModel
    {
        public class GetNodes
        {
            public string ObjectName { get; set; }
            public string ObjectWhere { get; set; }
            public string ModuleName { get; set; }
            public string PageName { get; set; }
        }
    }
}
