using Microsoft.AspNetCore.Mvc;
using norbeDor.Models.ui;
using OBRIVIA.UI;

namespace OBRIVIA.Backend.Controllers.ui
{
    [ApiController]
    [Route("api/ui/[controller]/[action]")]
    public class ImageManagerController : ObriviaController
    {
        /// <summary>
        /// A null ObjectId passes null through ?.ToString(). ImageId and imageClassId can narrow
        /// the result.
        /// </summary>
        [HttpPost]
        public JsonResult GetImages(ImageManagerControllerModel.GetImages parameters) =>
            Answer(() => ImageManager.GetImages(parameters.ObjectId?.ToString(), parameters.ObjectName, parameters.ImageId, parameters.AdditionalWhere, parameters.imageClassId));

        /// <summary>
        /// imageClassId and the process names are named arguments, so they bind whatever their
        /// place in the signature.
        /// </summary>
        [HttpPost]
        public JsonResult SetImage(ImageManagerControllerModel.SetImage parameters) =>
            Answer(() => ImageManager.SetImage(parameters.ObjectName, parameters.ObjectId?.ToString(), parameters.Name, parameters.Base64, parameters.IgnoreIfExists, imageClassId: parameters.imageClassId, LastProcessName: parameters.LastProcessName, LastAfterProcessName: parameters.LastAfterProcessName));

        /// <summary>
        /// An image is removed by ImageId and ObjectName alone, without an ObjectId.
        /// </summary>
        [HttpPost]
        public JsonResult RemoveImage(ImageManagerControllerModel.RemoveImage parameters) =>
            Answer(() => ImageManager.RemoveImage(parameters.ImageId, parameters.ObjectName, parameters.LastProcessName, parameters.LastAfterProcessName));

        /// <summary>
        /// Sets MainImage and OrderNumber on a single image.
        /// </summary>
        [HttpPost]
        public JsonResult UpdateImage(ImageManagerControllerModel.UpdateImage parameters) =>
            Answer(() => ImageManager.UpdateImage(parameters.ImageId, parameters.MainImage, parameters.OrderNumber, parameters.ObjectName));

        /// <summary>
        /// Selects images the same way as DownloadAllImages, by object, AdditionalWhere and
        /// imageClassId.
        /// </summary>
        [HttpPost]
        public JsonResult RemoveAllImages(ImageManagerControllerModel.RemoveAllImages parameters) =>
            Answer(() => ImageManager.RemoveAllImages(parameters.ObjectName, parameters.ObjectId?.ToString(), parameters.AdditionalWhere, parameters.imageClassId));

        [HttpPost]
        public JsonResult DownloadAllImages(ImageManagerControllerModel.DownloadAllImages parameters) =>
            Answer(() => ImageManager.DownloadAllImages(parameters.ObjectName, parameters.ObjectId?.ToString(), parameters.AdditionalWhere, parameters.imageClassId));
    }
}
