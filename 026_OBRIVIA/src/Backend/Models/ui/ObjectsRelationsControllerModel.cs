/*
 * GetHTML holds object name, where string, module, page and a Mode string, one more property than
 * the other GetHTML shapes carry.
 */
namespace OBRIVIA.Backend.Models.ui
{
    public class ObjectsRelationsControllerModel
    {
        public class GetHTML
        {
            public string ObjectName { get; set; }
            public string ObjectWhere { get; set; }
            public string ModuleName { get; set; }
            public string PageName { get; set; }
            public string Mode { get; set; }
        }
    }
}
