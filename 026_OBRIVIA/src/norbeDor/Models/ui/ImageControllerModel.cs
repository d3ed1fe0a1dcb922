/*
 * Two nested holders: SaveFile carries mode, object and property names, a file name, a Base64
 * string, the current value, form key-value pairs, a name and a frontend path, and ImageRetHelper
 * pairs a Value with display Text.
 */
using OBRIVIA.Utilities.General;
using static OBRIVIA.Backend.Models.ui.FileBrowserControllerModel;

namespace norbeDor.Models.ui {
    public class ImageControllerModel {
        public ImageControllerModel() {
        }

        public class SaveFile {
            public string Mode { get; set; }
            public string ObjectName { get; set; }
            public string PropertyName { get; set; }
            public string FileName { get; set; }
            public string Base64 { get; set; }
            public string CurrentValue { get; set; }
            public KeyValuePairs[] FormValues { get; set; }
            public string Name { get; set; }
            public string FrontendPath { get; set; }
        }

        public class ImageRetHelper {
            public string Value { get; set; }
            public string Text { get; set; }
        }

    }

}
