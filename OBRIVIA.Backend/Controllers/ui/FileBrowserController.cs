using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.UI;

namespace OBRIVIA.Backend.Controllers.ui
{
    [ApiController]
    [Route("api/ui/[controller]/[action]")]
    public class FileBrowserController : ObriviaController
    {
        /// <summary>
        /// One call serves every ActionType. SelectedEntries, NewFolderName and Path are always
        /// sent through.
        /// </summary>
        [HttpPost]
        public JsonResult GetData(FileBrowserControllerModel.GetData parameters) =>
            Answer(() => FileBrowser.GetData(parameters.ObjectName, parameters.ObjectWhere, parameters.ModuleName, parameters.ActionType, parameters.SelectedEntries, parameters.NewFolderName, parameters.Path));

        /// <summary>
        /// Files are addressed by ObjectWhere and CurrentPath, not by an ObjectId as in
        /// DocumentManager.
        /// </summary>
        [HttpPost]
        public JsonResult SetDocument(FileBrowserControllerModel.SetDocument parameters) =>
            Answer(() => FileBrowser.SetDocument(parameters.ObjectName, parameters.ObjectWhere, parameters.ModuleName, parameters.DocumentName, parameters.DocumentType, parameters.Base64, parameters.DocAction, parameters.PartialUpload, parameters.CurrentPath));

        /// <summary>
        /// The Base64 piece is appended to DocumentName under CurrentPath. LastAppend is passed
        /// through.
        /// </summary>
        [HttpPost]
        public JsonResult AppendToDocument(FileBrowserControllerModel.AppendToDocument parameters) =>
            Answer(() => FileBrowser.AppendToDocument(parameters.ObjectName, parameters.ObjectWhere, parameters.ModuleName, parameters.DocumentName, parameters.CurrentPath, parameters.Base64, parameters.LastAppend));

        [HttpPost]
        public JsonResult RemoveDocument(FileBrowserControllerModel.RemoveDocument parameters) =>
            Answer(() => FileBrowser.RemoveDocument(parameters.ObjectName, parameters.ObjectWhere, parameters.ModuleName));
    }
}
