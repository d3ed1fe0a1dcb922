using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Models.ui;
using OBRIVIA.UI;

namespace OBRIVIA.Backend.Controllers.ui
{
    [ApiController]
    [Route("api/ui/[controller]/[action]")]
    public class DocumentManagerController : ObriviaController
    {
        /// <summary>
        /// Documents are addressed by ObjectName plus ObjectId as a string. A null ObjectId passes
        /// null, and DocGuid or CategoryId can narrow the result.
        /// </summary>
        [HttpPost]
        public JsonResult GetDocument(DocumentManagerControllerModel.GetDocument parameters) =>
            Answer(() => DocumentManager.GetDocument(parameters.ObjectId?.ToString(), parameters.ObjectName, parameters.DocGuid, parameters.AdditionalWhere, parameters.CategoryId));

        /// <summary>
        /// Each call carries one Base64 piece for the document DocumentId. LastAppend is passed
        /// through with it.
        /// </summary>
        [HttpPost]
        public JsonResult AppendToDocument(DocumentManagerControllerModel.AppendToDocument parameters) =>
            Answer(() => DocumentManager.AppendToDocument(parameters.ObjectName, parameters.ObjectId?.ToString(), parameters.DocumentId, parameters.Base64, parameters.LastAppend));

        /// <summary>
        /// CategoryId, LastProcessName and LastAfterProcessName are named arguments, so they bind
        /// to their parameters wherever those sit in the signature.
        /// </summary>
        [HttpPost]
        public JsonResult SetDocument(DocumentManagerControllerModel.SetDocument parameters) =>
            Answer(() => DocumentManager.SetDocument(parameters.ObjectName, parameters.ObjectId?.ToString(), parameters.DocumentName, parameters.DocumentType, parameters.Base64, parameters.CloudId, parameters.CloudLink, parameters.DownloadLink, parameters.DocAction, parameters.PartialUpload, parameters.IgnoreIfExists, CategoryId: parameters.CategoryId, LastProcessName: parameters.LastProcessName, LastAfterProcessName: parameters.LastAfterProcessName));

        /// <summary>
        /// LinkDocument returns nothing to send, so the lambda returns null to give Answer a value.
        /// </summary>
        [HttpPost]
        public JsonResult LinkDocument(DocumentManagerControllerModel.LinkDocument parameters) =>
            Answer(() => { DocumentManager.LinkDocument(parameters.DocGuid, parameters.ObjectName, parameters.ObjectId?.ToString()); return null; });

        /// <summary>
        /// The process names are passed through when a document is removed, as they are on update.
        /// </summary>
        [HttpPost]
        public JsonResult RemoveDocument(DocumentManagerControllerModel.RemoveDocument parameters) =>
            Answer(() => DocumentManager.RemoveDocument(parameters.DocGuid, parameters.ObjectName, parameters.ObjectId?.ToString(), parameters.LastProcessName, parameters.LastAfterProcessName));

        [HttpPost]
        public JsonResult UpdateDocument(DocumentManagerControllerModel.UpdateDocument parameters) =>
            Answer(() => DocumentManager.UpdateDocument(parameters.DocGuid, parameters.ObjectName, parameters.ObjectId?.ToString(), parameters.Name, parameters.Description, parameters.CategoryId, parameters.LastProcessName, parameters.LastAfterProcessName));

        [HttpPost]
        public JsonResult GetCategories(DocumentManagerControllerModel.GetCategories parameters) =>
            Answer(() => DocumentManager.GetCategories(parameters.Mode, parameters.ObjectName));

        [HttpPost]
        public JsonResult GetConfig(DocumentManagerControllerModel.GetConfig parameters) =>
            Answer(() => DocumentManager.GetConfig(parameters.ObjectName));

        /// <summary>
        /// Looks up the drive account from the Code given by the client.
        /// </summary>
        [HttpPost]
        public JsonResult GetDriveAccount(DocumentManagerControllerModel.GetDriveAccount parameters) =>
            Answer(() => DocumentManager.GetDriveAccount(parameters.Code));

        /// <summary>
        /// Uses the same object, AdditionalWhere and CategoryId selection as GetDocument.
        /// </summary>
        [HttpPost]
        public JsonResult DownloadAllDocuments(DocumentManagerControllerModel.DownloadAllDocuments parameters) =>
            Answer(() => DocumentManager.DownloadAllDocuments(parameters.ObjectName, parameters.ObjectId?.ToString(), parameters.AdditionalWhere, parameters.CategoryId));
    }
}
