using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Backend.Models.Entities;
using OBRIVIA.UI;

namespace OBRIVIA.Backend.Controllers.Entities
{
    /// <summary>
    /// [controller] and [action] make paths such as api/entities/Entity/GetView, so renaming the
    /// class or an action changes the URL clients call. With ApiController, each model is bound
    /// from the request body.
    /// </summary>
    [ApiController]
    [Route("api/entities/[controller]/[action]")]
    public class EntityController : ObriviaController
    {
        /// <summary>
        /// Every action runs its call inside Answer from ObriviaController, which turns the result
        /// into the JsonResult.
        /// </summary>
        [HttpPost]
        public JsonResult Read(EntityControllerModel.Read parameters) =>
            Answer(() => Entity.ReadEntity(parameters.ObjectName, parameters.ObjectWhere));

        [HttpPost]
        public JsonResult Insert(EntityControllerModel.Insert parameters) =>
            Answer(() => Entity.InsertEntity(parameters.ObjectName, parameters.Properties, parameters.LastProcessName, parameters.LastAfterProcessName));

        [HttpPost]
        public JsonResult Update(EntityControllerModel.Update parameters) =>
            Answer(() => Entity.UpdateEntity(parameters.ObjectName, parameters.ObjectWhere, parameters.Properties, parameters.LastProcessName, parameters.LastAfterProcessName));

        [HttpPost]
        public JsonResult Delete(EntityControllerModel.Delete parameters) =>
            Answer(() => Entity.Delete(parameters.ObjectName, parameters.ObjectWhere, parameters.LastProcessName, parameters.LastAfterProcessName));

        [HttpPost]
        public JsonResult GetDeleteConfirm(EntityControllerModel.GetDeleteConfirm parameters) =>
            Answer(() => Entity.GetDeleteConfirm(parameters.ObjectName, parameters.ObjectWhere));

        [HttpPost]
        public JsonResult GetProcesses(EntityControllerModel.GetProcesses parameters) =>
            Answer(() => Entity.GetProcesses(parameters.ObjectName, parameters.ObjectWhere, parameters.Options, parameters.Defaults));

        /// <summary>
        /// PageSize is passed on as text, with null staying null. GetTemplateByType and
        /// GetTemplateById take it unconverted.
        /// </summary>
        [HttpPost]
        public JsonResult GetView(EntityControllerModel.GetView parameters) =>
            Answer(() => Entity.GetView(parameters.ObjectName, parameters.ObjectWhere, parameters.ViewName, parameters.Page, parameters.PageSize?.ToString(), parameters.Filter, parameters.OrderBy, parameters.WithDescrips));

        [HttpPost]
        public JsonResult GetViewCount(EntityControllerModel.GetViewCount parameters) =>
            Answer(() => Entity.GetViewCount(parameters.ObjectName, parameters.ObjectWhere, parameters.ViewName, parameters.Filter));

        [HttpPost]
        public JsonResult GetViewColumnsNames(EntityControllerModel.GetViewColumnsNames parameters) =>
            Answer(() => Entity.GetViewColumnsNames(parameters.ObjectName, parameters.ViewName));

        [HttpPost]
        public JsonResult GetTemplateByType(EntityControllerModel.GetTemplateByType parameters) =>
            Answer(() => Entity.GetTemplateByType(parameters.ObjectName, parameters.ObjectWhere, parameters.TemplateType, parameters.Page, parameters.PageSize, parameters.Filter, parameters.OrderBy));

        [HttpPost]
        public JsonResult GetTemplateById(EntityControllerModel.GetTemplateById parameters) =>
            Answer(() => Entity.GetTemplateById(parameters.ObjectName, parameters.ObjectWhere, parameters.TemplateId, parameters.Page, parameters.PageSize, parameters.Filter, parameters.OrderBy));

        /// <summary>
        /// The lower-case action name is part of the URL: api/entities/Entity/getConfig.
        /// </summary>
        [HttpPost]
        public JsonResult getConfig(EntityControllerModel.getConfig parameters) =>
            Answer(() => Entity.getConfig(parameters.ObjectName));
    }
}
