using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.UI;

namespace OBRIVIA.Backend.Controllers.ui
{
    [ApiController]
    [Route("api/ui/[controller]/[action]")]
    public class PlannerController : ObriviaController
    {
        /// <summary>
        /// Thirteen values go on by position to GetPlannerConfig, so a swap of two values of the
        /// same type would still compile.
        /// </summary>
        [HttpPost]
        public JsonResult GetPlanner(PlannerControllerModel.GetPlanner parameters) =>
            Answer(() => Planner.GetPlannerConfig(parameters.ObjectName, parameters.ObjectWhere, parameters.ModuleName, parameters.PageName, parameters.AdditionalWhere, parameters.GroupsFilter, parameters.DraggableFilter, parameters.PlannerInitDate, parameters.PlannerInitMode, parameters.FilterValues, parameters.SearchId, parameters.TimeMode, parameters.Defaults));

        /// <summary>
        /// Routes follow the action names, which differ from the methods called here
        /// (GetCellListCards, GetCardModeDraggableCards).
        /// </summary>
        [HttpPost]
        public JsonResult GetCellCards(PlannerControllerModel.GetCellCards parameters) =>
            Answer(() => Planner.GetCellListCards(parameters.PlannerModeId, parameters.CellDay, parameters.CellRowId));

        [HttpPost]
        public JsonResult GetDraggableCards(PlannerControllerModel.GetDraggableCards parameters) =>
            Answer(() => Planner.GetCardModeDraggableCards(parameters.ModeCardId, parameters.GroupFilter, parameters.Defaults));
    }
}
