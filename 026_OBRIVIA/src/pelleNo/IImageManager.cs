/*
 * Contract for images linked to an object: fetch, download all, remove one or all, add and update
 * order or main flag. Members are static abstract, so they are called through a generic type
 * parameter constrained to this interface rather than on an instance.
 */
using norbeDor.Models.ui;

namespace OBRIVIA.pelleNo
{
	public interface IImageManager
	{
		static abstract ImageManagerControllerModel.ImageResult DownloadAllImages(string objectName, string objectNameERP, string objectId, string additionalWhere = null, string imageClassId = "");
		/// <summary>
		/// Takes objectId before objectName, reversed from DownloadAllImages and RemoveAllImages;
		/// both are strings, so a swap still compiles.
		/// </summary>
		static abstract ImageManagerControllerModel.ImageResult[] GetImages(string objectId, string objectName, string imageId = null, string additionalWhere = null, string imageClassId = "");
		static abstract ImageManagerControllerModel.ImageResult RemoveAllImages(string objectName, string objectNameERP, string objectId, string additionalWhere = null, string imageClassId = "");
		static abstract ImageManagerControllerModel.ImageResult RemoveImage(string imageId, string objectName, string lastProcessName = null, string lastAfterProcessName = null);
		static abstract ImageManagerControllerModel.ImageResult SetImage(string objectName, string objectNameERP, string objectId, string name, string base64, bool ignoreIfExists = false, object confToken = null, string imageClassId = "", string creationDate = "", string descrip = "", string lastProcessName = null, string lastAfterProcessName = null);
		/// <summary>
		/// Identifies the image by imageId and objectName only, setting its main flag and order
		/// number.
		/// </summary>
		static abstract ImageManagerControllerModel.ImageResult UpdateImage(string imageId, bool mainImage, int orderNumber, string objectName);
	}
}
