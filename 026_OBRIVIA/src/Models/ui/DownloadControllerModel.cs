/*
 * Holds download request parameters, all as nullable strings, and a [Serializable] description of
 * a file to download. That description has a path, a name, an optional expiry and a flag to delete
 * the file afterwards.
 */
using System;

namespace OBRIVIA.Models.ui
{
    public class DownloadControllerModel
    {
        public class DownloadParams
        {
            public string? id { get; set; }
            public string? mode { get; set; }
            public string? onZoom { get; set; }
            public string? size { get; set; }
        }

        [Serializable]
        public class DownloadModel
        {
            public string? Path { get; set; }
            public bool DeleteAfterDownload { get; set; }
            /// <summary>
            /// Nullable, so a model can carry no expiry at all.
            /// </summary>
            public DateTime? ExpiredDate { get; set; }
            public string? Name { get; set; }
        }
    }
}
