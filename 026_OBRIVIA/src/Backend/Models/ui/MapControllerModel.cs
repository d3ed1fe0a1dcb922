/*
 * A single property-only shape naming the object, its where string, the module and the page.
 */
namespace OBRIVIA.Backend.Models.ui
{
    public class MapControllerModel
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
