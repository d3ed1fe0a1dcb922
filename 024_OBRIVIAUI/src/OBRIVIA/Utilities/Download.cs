using System;
using OBRIVIA.Caching;
using OBRIVIA.Models.ui;
using OBRIVIA.Utilities.Cryptography;

namespace OBRIVIA.Utilities
{
    /// <summary>
    /// A file handed to the browser by link. The link carries the download (path, name, expiry,
    /// delete flag) encrypted, as the DownloadController's DownloadModel, so the path itself is
    /// never shown; the controller decrypts it with the same keys and serves the file.
    /// </summary>
    public class Download
    {
        public string Path { get; set; }
        public bool DeleteAfterDownload { get; set; }
        public DateTime? ExpiredDate { get; set; }
        public string Name { get; set; }

        public Download() { }

        /// <summary>
        /// Link to the download. withBaseAddress gives the application's full address instead of
        /// its path; size, when given, is passed on as the size asked for (an image "WxH").
        /// </summary>
        public string GetLink(bool withBaseAddress = false, object size = null)
        {
            DownloadControllerModel.DownloadModel model = new DownloadControllerModel.DownloadModel
            {
                Path = Path,
                DeleteAfterDownload = DeleteAfterDownload,
                ExpiredDate = ExpiredDate,
                Name = Name
            };
            string id = new Encryption().EncryptHTML(Newtonsoft.Json.JsonConvert.SerializeObject(model));
            string link = "/api/ui/Download?id=" + id;
            if (size != null && !General.Util.IsBlank(size.ToString()))
            {
                link += "&size=" + System.Net.WebUtility.UrlEncode(size.ToString());
            }

            ICurrent current = (ICurrent)ServiceProvider.GetService(typeof(ICurrent));
            string basePath = current == null ? "" : (withBaseAddress ? current.AppFullPath : current.AppPath);
            return (basePath ?? "").TrimEnd('/') + link;
        }
    }
}
