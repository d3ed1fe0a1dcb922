using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.UI;

namespace OBRIVIA.Backend.Controllers.ui
{
    [ApiController]
    [Route("api/ui/[controller]/[action]")]
    public class SchedulerController : ObriviaController
    {
        [HttpPost]
        public JsonResult GetSchedulerTemplate(SchedulerControllerModel.GetSchedulerTemplate parameters) =>
            Answer(() => Scheduler.GetSchedulerTemplate(parameters.ModuleName));

        [HttpPost]
        public JsonResult GetSchedulerConfig(SchedulerControllerModel.GetSchedulerConfig parameters) =>
            Answer(() => Scheduler.GetSchedulerConfig(parameters.Scheduler));

        /// <summary>
        /// Eighteen values go on by position, with pairs such as Start/End and StartTime/EndTime
        /// side by side, so a swap of two values of the same type would still compile.
        /// </summary>
        [HttpPost]
        public JsonResult GetSchedulerResult(SchedulerControllerModel.GetSchedulerResult parameters) =>
            Answer(() => Scheduler.GetSchedulerResult(parameters.ObjectName, parameters.ViewName, parameters.Start, parameters.End, parameters.StartDate, parameters.EndDate, parameters.StartTime, parameters.EndTime, parameters.Duration, parameters.DescripTemplate, parameters.Keys, parameters.Color, parameters.UserIdField, parameters.Filter, parameters.TextColor, parameters.AdditionalWhere, parameters.TokenDefault, parameters.AllDayField));
    }
}
