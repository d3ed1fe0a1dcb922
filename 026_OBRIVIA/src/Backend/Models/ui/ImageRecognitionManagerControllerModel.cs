/*
 * Nested holders for listing, adding, removing, reordering and bulk handling of images tied to an
 * object; ObjectId and ImageId are strings here, and no member has a default besides false and 0.
 */
namespace OBRIVIA.Backend.Models.ui
{
    public class ImageRecognitionManagerControllerModel
    {
        public ImageRecognitionManagerControllerModel() { }

        public class GetImages
        {
            public string ObjectId { get; set; }
            public string ObjectName { get; set; }
            public string ImageId { get; set; }
            public string AdditionalWhere { get; set; }
            public string imageClassId { get; set; }
        }

        public class SetImage
        {
            public string ObjectName { get; set; }
            public string ObjectId { get; set; }
            public string Name { get; set; }
            public string Base64 { get; set; }
            /// <summary>
            /// IgnoreIfExists defaults to false when omitted.
            /// </summary>
            public bool IgnoreIfExists { get; set; }
            public string imageClassId { get; set; }
        }

        public class RemoveImage
        {
            public string ImageId { get; set; }
            public string ObjectName { get; set; }
        }

        /// <summary>
        /// MainImage and OrderNumber are non-nullable, so a request that sends only one still
        /// carries false or 0 for the other.
        /// </summary>
        public class UpdateImage
        {
            public string ImageId { get; set; }
            public bool MainImage { get; set; }
            public int OrderNumber { get; set; }
            public string ObjectName { get; set; }
        }

        public class RemoveAllImages
        {
            public string ObjectName { get; set; }
            public string ObjectId { get; set; }
            public string AdditionalWhere { get; set; }
            public string imageClassId { get; set; }            
        }

        /// <summary>
        /// Same four members as RemoveAllImages; only the class name tells the two apart.
        /// </summary>
        public class DownloadAllImages
        {
            public string ObjectName { get; set; }
            public string ObjectId { get; set; }
            public string AdditionalWhere { get; set; }
            public string imageClassId { get; set; }
        }

    }
}
