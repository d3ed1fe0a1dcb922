using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.UI;

namespace OBRIVIA.Backend.Controllers.ui
{
    [ApiController]
    [Route("api/ui/[controller]/[action]")]
    public class SchedulerYearController : ObriviaController
    {
        /// <summary>
        /// Init and End are passed on as received; nothing here checks that Init comes before End.
        /// </summary>
        [HttpPost]
        public JsonResult GetSchedulerHolidays(SchedulerYearControllerModel.GetSchedulerHolidays parameters) =>
            Answer(() => SchedulerYear.GetSchedulerHolidays(parameters.ModuleName, parameters.Init, parameters.End));

        [HttpPost]
        public JsonResult GetSchedulerYearConfig(SchedulerYearControllerModel.GetSchedulerYearConfig parameters) =>
            Answer(() => SchedulerYear.GetSchedulerYearConfig(parameters.ObjName, parameters.ObjectWhere, parameters.ModuleName, parameters.Start, parameters.End, parameters.AdditionalWhere, parameters.Filter));

        [HttpPost]
        public JsonResult GetSchedulerCombo(SchedulerYearControllerModel.GetSchedulerCombo parameters) =>
            Answer(() => SchedulerYear.GetSchedulerCombo(parameters.ModuleName));
    }
}
