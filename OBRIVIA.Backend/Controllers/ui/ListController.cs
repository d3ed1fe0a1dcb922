using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.UI;

namespace OBRIVIA.Backend.Controllers.ui
{
    [ApiController]
    [Route("api/ui/[controller]/[action]")]
    public class ListController : ObriviaController
    {
        /// <summary>
        /// The full list request. Paging, order, filters, groups, views, presets and Defaults all
        /// travel in one call.
        /// </summary>
        [HttpPost]
        public JsonResult GetList(ListControllerModel.GetList parameters) =>
            Answer(() => List.GetList(parameters.ObjectName, parameters.ObjectWhere, parameters.ModuleName, parameters.PageName, parameters.Page, parameters.OrderInfo, parameters.AdditionalWhere, parameters.Mode, parameters.SearchId, parameters.FilterValues, parameters.TemplateId, parameters.ViewId, parameters.PageSize, parameters.PresetId, parameters.GroupsInfo, parameters.Defaults));

        /// <summary>
        /// Like GetList, but without the template, view, page size, preset, group and Defaults
        /// arguments.
        /// </summary>
        [HttpPost]
        public JsonResult GetSearch(ListControllerModel.GetSearch parameters) =>
            Answer(() => List.GetSearch(parameters.ObjectName, parameters.ObjectWhere, parameters.ModuleName, parameters.PageName, parameters.Page, parameters.OrderInfo, parameters.AdditionalWhere, parameters.Mode, parameters.SearchId, parameters.FilterValues));

        /// <summary>
        /// Pages are read from the encrypted CryptedSql plus Filters, not from ObjectWhere.
        /// RemoveKeys is passed through.
        /// </summary>
        [HttpPost]
        public JsonResult GetPageList(ListControllerModel.GetPageList parameters) =>
            Answer(() => List.GetPageList(parameters.ObjectName, parameters.CryptedSql, parameters.Page, parameters.PageSize, parameters.RemoveKeys, parameters.Filters, parameters.ModuleName, parameters.PageName));

        /// <summary>
        /// Counts the rows for the same CryptedSql and Filters used by GetPageList.
        /// </summary>
        [HttpPost]
        public JsonResult GetCount(ListControllerModel.GetCount parameters) =>
            Answer(() => List.GetCount(parameters.ObjectName, parameters.CryptedSql, parameters.Filters, parameters.ModuleName, parameters.PageName));

        [HttpPost]
        public JsonResult GetBagPage(ListControllerModel.GetBagPage parameters) =>
            Answer(() => List.GetBagPage(parameters.ObjectName, parameters.ObjectWhere, parameters.AdditionalWhere));

        /// <summary>
        /// Loads the filters stored under CollectionName.
        /// </summary>
        [HttpPost]
        public JsonResult LoadFilters(ListControllerModel.LoadFilters parameters) =>
            Answer(() => List.LoadFilters(parameters.CollectionName));
    }
}
