/*
 * Upload carries a Base64 string with a name, path and mode, plus optional object and property
 * names and form values; GetConfig identifies the object, module and page.
 */
using OBRIVIA.Utilities.General;

namespace OBRIVIA.Backend.Models.ui
{
    public class UploadControllerModel
    {
        public class Upload
        {
            public string Base64 { get; set; }
            public string Name { get; set; }
            public string Path { get; set; }
            public string Mode { get; set; }
            public string? ObjectName { get; set; }
            public string? PropertyName { get; set; }
            public KeyValuePairs[]? FormValues { get; set; }
        }
        public class GetConfig
        {
            public string ObjectName { get; set; }
            public string ObjectWhere { get; set; }
            public string ModuleName { get; set; }
            public string PageName { get; set; }
        }
    }
}
