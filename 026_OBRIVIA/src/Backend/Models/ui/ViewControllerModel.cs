/*
 * GetViewTemplate names the object, where string, module, page and template, with an optional
 * KeyValuePairs array of defaults.
 */
using OBRIVIA.Utilities.General;

namespace OBRIVIA.Backend.Models.ui
{
    public class ViewControllerModel
    {
        public class GetViewTemplate
        {
            public string ObjectName { get; set; }
            public string ObjectWhere { get; set; }
            public string ModuleName { get; set; }
            public string PageName { get; set; }
            public string TemplateId { get; set; }
            public KeyValuePairs[]? Defaults { get; set; }
        }
    }
}
