using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.StaticFiles;
using Newtonsoft.Json;
using OBRIVIA.Models.ui;
using OBRIVIA.Utilities.Cryptography;

namespace OBRIVIA.Backend.Controllers.ui
{
    /// <summary>
    /// Serves the links that Utilities.Download.GetLink makes: the id is the DownloadModel (path,
    /// name, expiry, delete flag), encrypted. The file is sent under its Name (or inline when it
    /// has none), and removed once sent when DeleteAfterDownload is set.
    /// </summary>
    [ApiController]
    [Route("api/ui/[controller]")]
    public class DownloadController : ObriviaController
    {
        [HttpGet]
        public IActionResult Download([FromQuery] DownloadControllerModel.DownloadParams parameters)
        {
            DownloadControllerModel.DownloadModel download;
            try
            {
                download = JsonConvert.DeserializeObject<DownloadControllerModel.DownloadModel>(new Encryption().DeCryptHTML(parameters.id));
            }
            catch (Exception)
            {
                return BadRequest();
            }
            if (download == null || string.IsNullOrEmpty(download.Path) || !System.IO.File.Exists(download.Path))
                return NotFound();
            if (download.ExpiredDate.HasValue && download.ExpiredDate.Value < DateTime.Now)
                return StatusCode(StatusCodes.Status410Gone);

            string contentType;
            if (!new FileExtensionContentTypeProvider().TryGetContentType(string.IsNullOrEmpty(download.Name) ? download.Path : download.Name, out contentType))
                contentType = "application/octet-stream";

            if (download.DeleteAfterDownload)
            {
                FileStream stream = new FileStream(download.Path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete, 4096, FileOptions.DeleteOnClose);
                return string.IsNullOrEmpty(download.Name) ? File(stream, contentType) : File(stream, contentType, download.Name);
            }
            string path = Path.GetFullPath(download.Path);
            return string.IsNullOrEmpty(download.Name) ? PhysicalFile(path, contentType) : PhysicalFile(path, contentType, download.Name);
        }
    }
}
