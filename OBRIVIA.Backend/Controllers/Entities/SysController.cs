using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Backend.Models.Entities;
using OBRIVIA.UI;

namespace OBRIVIA.Backend.Controllers.Entities
{
    [ApiController]
    [Route("api/entities/[controller]/[action]")]
    public class SysController : ObriviaController
    {
        /// <summary>
        /// Each action hands its model's fields to the matching Sys method. Answer turns the
        /// result, or the exception it throws, into JSON.
        /// </summary>
        [HttpPost]
        public JsonResult createObject(SysControllerModel.createObject parameters) =>
            Answer(() => Sys.CreateObject(parameters.StoredParams));

        [HttpPost]
        public JsonResult getSubqueriesColumns(SysControllerModel.getSubqueriesColumns parameters) =>
            Answer(() => Sys.GetSubqueriesColumns(parameters.subqueries, parameters.connStringId));

        [HttpPost]
        public JsonResult updateObject(SysControllerModel.updateObject parameters) =>
            Answer(() => Sys.UpdateObject(parameters.StoredParams));

        [HttpPost]
        public JsonResult GetDBSchema() =>
            Answer(() => Sys.GetDBSchema());

        /// <summary>
        /// Setting, saving and resetting the skin cache variables are three separate requests. Only
        /// set and save name a SkinId; reset takes none.
        /// </summary>
        [HttpPost]
        public JsonResult setSkinCacheVars(SysControllerModel.setSkinCacheVars parameters) =>
            Answer(() => Sys.SetSkinCacheVars(parameters.VarValues, parameters.SkinId));

        [HttpPost]
        public JsonResult saveSkinCacheVars(SysControllerModel.saveSkinCacheVars parameters) =>
            Answer(() => Sys.SaveSkinCacheVars(parameters.SkinId));

        [HttpPost]
        public JsonResult resetSkinCacheVars() =>
            Answer(() => Sys.ResetSkinCacheVars());

        [HttpPost]
        public JsonResult SearchObjects(SysControllerModel.SearchObjects parameters) =>
            Answer(() => Sys.SearchObjects(parameters.FindString, parameters.EnableCount, parameters.ObjectName));

        [HttpPost]
        public JsonResult getUserSearchSettings() =>
            Answer(() => Sys.GetUserSearchSettings());

        [HttpPost]
        public JsonResult saveUserSearchSettingsOrder(SysControllerModel.saveUserSearchSettingsOrder parameters) =>
            Answer(() => Sys.SaveUserSearchSettingsOrder(parameters.OrderedObjects));

        [HttpPost]
        public JsonResult saveUserSearchSettingsCheck(SysControllerModel.saveUserSearchSettingsCheck parameters) =>
            Answer(() => Sys.SaveUserSearchSettingsCheck(parameters.SearchId, parameters.Checked));

        [HttpPost]
        public JsonResult AreParents(SysControllerModel.AreParents parameters) =>
            Answer(() => Sys.AreParents(parameters.ObjectName1, parameters.ObjectName2));

        [HttpPost]
        public JsonResult getRelatedObjetsAndProps(SysControllerModel.getRelatedObjetsAndProps parameters) =>
            Answer(() => Sys.getRelatedObjetsAndProps(parameters.ObjectName));

        [HttpPost]
        public JsonResult getView(SysControllerModel.getView parameters) =>
            Answer(() => Sys.GetView(parameters.ObjectName, parameters.ViewName));

        [HttpPost]
        public JsonResult getFilters(SysControllerModel.getFilters parameters) =>
            Answer(() => Sys.GetFilters(parameters.ObjectName));

        [HttpPost]
        public JsonResult saveFilter(SysControllerModel.saveFilter parameters) =>
            Answer(() => Sys.saveFilter(parameters.SearchId, parameters.FilterName, parameters.ObjectName, parameters.Type, parameters.Generic, parameters.Properties));

        [HttpPost]
        public JsonResult saveView(SysControllerModel.saveView parameters) =>
            Answer(() => Sys.saveView(parameters.ObjectName, parameters.ViewName, parameters.Mode, parameters.Properties, parameters.SQL));

        /// <summary>
        /// validateView and testView take no view name, only the object and the SQL the request
        /// carries.
        /// </summary>
        [HttpPost]
        public JsonResult validateView(SysControllerModel.validateView parameters) =>
            Answer(() => Sys.validateView(parameters.ObjectName, parameters.SQL));

        [HttpPost]
        public JsonResult testView(SysControllerModel.testView parameters) =>
            Answer(() => Sys.testView(parameters.ObjectName, parameters.SQL));

        [HttpPost]
        public JsonResult updateChanges(SysControllerModel.updateChanges parameters) =>
            Answer(() => Sys.UpdateChanges(parameters.version, parameters.changes));

        /// <summary>
        /// The user is the one the request names in UserId, not one read from the request's
        /// sign-in.
        /// </summary>
        [HttpPost]
        public JsonResult IsObserverModule(SysControllerModel.IsObserverModule parameters) =>
            Answer(() => Sys.IsObserverModule(parameters.UserId, parameters.ModuleName, parameters.ObjectName, parameters.ObjectWhere));

        [HttpPost]
        public JsonResult IsConnectionAlive() =>
            Answer(() => Sys.IsConnectionAlive());

        [HttpPost]
        public JsonResult ApplicationStatus() =>
            Answer(() => Sys.ApplicationStatus());

        /// <summary>
        /// GetApplicationVersions is asynchronous but is waited on here, because Answer takes a
        /// synchronous Func&lt;object&gt;. GetResult rethrows the original exception, not an
        /// AggregateException, so Answer's catch sees it as thrown.
        /// </summary>
        [HttpPost]
        public JsonResult GetApplicationVersions() =>
            Answer(() => Sys.GetApplicationVersions().GetAwaiter().GetResult());
    }
}
