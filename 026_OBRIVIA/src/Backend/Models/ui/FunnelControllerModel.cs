/*
 * One nested holder with object name, where and additional where clauses, module and page, all
 * strings that stay null until set.
 */
namespace OBRIVIA.Backend.Models.ui
{
    public class FunnelControllerModel
    {

        public FunnelControllerModel() { }
        
        public class GetHTML
        {
            public string ObjectName { get; set; }
            public string ObjectWhere { get; set; }
            public string AdditionalWhere { get; set; }
            public string ModuleName { get; set; }
            public string PageName { get; set; }
        }


    }
}
