using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.UI;

namespace OBRIVIA.Backend.Controllers.ui
{
    [ApiController]
    [Route("api/ui/[controller]/[action]")]
    public class KanbanController : ObriviaController
    {
        /// <summary>
        /// searchId and filterValues go with the object selection.
        /// </summary>
        [HttpPost]
        public JsonResult GetKanban(KanbanControllerModel.GetKanban parameters) =>
            Answer(() => Kanban.GetKanban(parameters.ObjectName, parameters.ObjectWhere, parameters.ModuleName, parameters.AdditionalWhere, parameters.searchId, parameters.filterValues));

        /// <summary>
        /// Same inputs as GetKanban, with ColumnId added to load a single column.
        /// </summary>
        [HttpPost]
        public JsonResult GetKanbanColumn(KanbanControllerModel.GetKanbanColumn parameters) =>
            Answer(() => Kanban.GetKanbanColumn(parameters.ObjectName, parameters.ObjectWhere, parameters.ModuleName, parameters.AdditionalWhere, parameters.ColumnId, parameters.searchId, parameters.filterValues));
    }
}
