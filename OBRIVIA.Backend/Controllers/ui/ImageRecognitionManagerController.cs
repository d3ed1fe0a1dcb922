using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.UI;

namespace OBRIVIA.Backend.Controllers.ui
{
    [ApiController]
    [Route("api/ui/[controller]/[action]")]
    public class ImageRecognitionManagerController : ObriviaController
    {
        /// <summary>
        /// Unlike ImageManager, ObjectId is passed on unconverted in every action here.
        /// </summary>
        [HttpPost]
        public JsonResult GetImages(ImageRecognitionManagerControllerModel.GetImages parameters) =>
            Answer(() => ImageRecognitionManager.GetImages(parameters.ObjectId, parameters.ObjectName, parameters.ImageId, parameters.AdditionalWhere, parameters.imageClassId));

        /// <summary>
        /// Takes no LastProcessName or LastAfterProcessName. imageClassId is a named argument.
        /// </summary>
        [HttpPost]
        public JsonResult SetImage(ImageRecognitionManagerControllerModel.SetImage parameters) =>
            Answer(() => ImageRecognitionManager.SetImage(parameters.ObjectName, parameters.ObjectId, parameters.Name, parameters.Base64, parameters.IgnoreIfExists, imageClassId: parameters.imageClassId));

        /// <summary>
        /// Removes an image by ImageId and ObjectName only.
        /// </summary>
        [HttpPost]
        public JsonResult RemoveImage(ImageRecognitionManagerControllerModel.RemoveImage parameters) =>
            Answer(() => ImageRecognitionManager.RemoveImage(parameters.ImageId, parameters.ObjectName));

        /// <summary>
        /// Sets MainImage and OrderNumber on a single image.
        /// </summary>
        [HttpPost]
        public JsonResult UpdateImage(ImageRecognitionManagerControllerModel.UpdateImage parameters) =>
            Answer(() => ImageRecognitionManager.UpdateImage(parameters.ImageId, parameters.MainImage, parameters.OrderNumber, parameters.ObjectName));

        /// <summary>
        /// Selects images the same way as DownloadAllImages, by object, AdditionalWhere and
        /// imageClassId.
        /// </summary>
        [HttpPost]
        public JsonResult RemoveAllImages(ImageRecognitionManagerControllerModel.RemoveAllImages parameters) =>
            Answer(() => ImageRecognitionManager.RemoveAllImages(parameters.ObjectName, parameters.ObjectId, parameters.AdditionalWhere, parameters.imageClassId));

        [HttpPost]
        public JsonResult DownloadAllImages(ImageRecognitionManagerControllerModel.DownloadAllImages parameters) =>
            Answer(() => ImageRecognitionManager.DownloadAllImages(parameters.ObjectName, parameters.ObjectId, parameters.AdditionalWhere, parameters.imageClassId));
    }
}
