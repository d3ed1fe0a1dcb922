/*
 * Nested holders for image listing, saving, removal, reordering and bulk actions, plus
 * ImageResult, the widest shape, with per-image names, paths, flags and code strings. ObjectId is
 * typed object throughout, so integer or string keys both fit, and several shapes add last process
 * names and frontend paths; nothing is initialized.
 */
namespace norbeDor.Models.ui {
    public class ImageManagerControllerModel {
        public ImageManagerControllerModel() {
        }

        /// <summary>
        /// ObjectId as object holds any key type, for example an int 42 or a string, but the reader
        /// must cast or convert it.
        /// </summary>
        public class GetImages {
            public object ObjectId { get; set; }
            public string ObjectName { get; set; }
            public string ImageId { get; set; }
            public string AdditionalWhere { get; set; }
            public string imageClassId { get; set; }
        }

        public class SetImage {
            public string ObjectName { get; set; }
            public object ObjectId { get; set; }
            public string Name { get; set; }
            public string Base64 { get; set; }
            /// <summary>
            /// IgnoreIfExists defaults to false; LastProcessName and LastAfterProcessName are plain
            /// strings.
            /// </summary>
            public bool IgnoreIfExists { get; set; }
            public string imageClassId { get; set; }
            public string LastProcessName { get; set; }
            public string LastAfterProcessName { get; set; }
            public string FrontendPath { get; set; }
        }

        /// <summary>
        /// Besides the id and object name it carries a path, JsCode and two error flags that
        /// default to false.
        /// </summary>
        public class RemoveImage {
            public string ImageId { get; set; }
            public string ObjectName { get; set; }
            public string LastProcessName { get; set; }
            public string LastAfterProcessName { get; set; }
            public string Path { get; set; }
            public string JsCode { get; set; }
            public bool imageError { get; set; }
            public bool permissionError { get; set; }
        }

        public class UpdateImage {
            public string ImageId { get; set; }
            public bool MainImage { get; set; }
            public int OrderNumber { get; set; }
            public string ObjectName { get; set; }
        }

        public class RemoveAllImages {
            public string ObjectName { get; set; }
            public object ObjectId { get; set; }
            public string AdditionalWhere { get; set; }
            public string imageClassId { get; set; }            
        }

        public class DownloadAllImages {
            public string ObjectName { get; set; }
            public object ObjectId { get; set; }
            public string AdditionalWhere { get; set; }
            public string imageClassId { get; set; }
        }

        /// <summary>
        /// Member names start lowercase except DownloadDbName and DbName, so case-sensitive
        /// mappings see them exactly as written.
        /// </summary>
        public class ImageResult {
            public string imageId { get; set; }
            public string objectName { get; set; }
            public string objectNameERP { get; set; }
            public object objectId { get; set; }
            public string name { get; set; }
            public string descrip { get; set; }
            public string classDescrip { get; set; }
            public string classId { get; set; }
            public bool mainImage { get; set; }
            public int orderNumber { get; set; }
            public string path { get; set; }
            public bool imageError { get; set; }
            public bool permissionError { get; set; }
            /// <summary>
            /// javacode and jsCode are separate properties; setting one leaves the other null.
            /// </summary>
            public string javacode { get; set; }
            public string lastProcessName { get; set; }
            public string lastAfterProcessName { get; set; }
            public string jsCode { get; set; }

            public string extension { get; set; }
            /// <summary>
            /// DownloadDbName defaults to false and DbName to null.
            /// </summary>
            public bool DownloadDbName { get; set; }
            public string DbName { get; set; }
            public string originalPath { get; set; }
            }

    }

}
