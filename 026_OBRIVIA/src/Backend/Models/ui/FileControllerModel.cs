/*
 * One nested holder with mode, object and property names, a Base64 string, a name and form
 * key-value pairs, all null until set.
 */
using OBRIVIA.Utilities.General;

namespace OBRIVIA.Backend.Models.ui
{
    public class FileControllerModel
    {
        public FileControllerModel() { }

        public class SaveFile
        {
            public string Mode { get; set; }
            public string ObjectName { get; set; }
            public string PropertyName { get; set; }
            public string Base64 { get; set; }
            public string Name { get; set; }
            public KeyValuePairs[] FormValues { get; set; }
        }

      

    }
}
