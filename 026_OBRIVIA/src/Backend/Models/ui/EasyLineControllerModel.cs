/*
 * One nested holder with object name, where clause, module and page strings, each null until set.
 */
namespace OBRIVIA.Backend.Models.ui
{
    public class EasyLineControllerModel
    {
        public EasyLineControllerModel() { }

        public class GetHTML
        {
            public string ObjectName { get; set; }
            public string ObjectWhere { get; set; }
            public string ModuleName { get; set; }
            public string PageName { get; set; }
        }
    }
}
