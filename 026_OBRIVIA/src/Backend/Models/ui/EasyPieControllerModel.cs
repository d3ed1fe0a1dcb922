/*
 * Same shape as the line variant: object name, where clause, module and page, each a string left
 * null until assigned.
 */
namespace OBRIVIA.Backend.Models.ui
{
    public class EasyPieControllerModel
    {
        public EasyPieControllerModel() { }

        public class GetHTML
        {
            public string ObjectName { get; set; }
            public string ObjectWhere { get; set; }
            public string ModuleName { get; set; }
            public string PageName { get; set; }
        }
    }
}
