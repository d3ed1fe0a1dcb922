using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.UI;

namespace OBRIVIA.Backend.Controllers.ui
{
    [ApiController]
    [Route("api/ui/[controller]/[action]")]
    public class SchedulerViewController : ObriviaController
    {
        /// <summary>
        /// The route api/ui/SchedulerView/GetSchedulerConfig keeps this apart from
        /// SchedulerController's action of the same name, which takes the Scheduler value.
        /// </summary>
        [HttpPost]
        public JsonResult GetSchedulerConfig(SchedulerViewControllerModel.GetSchedulerConfig parameters) =>
            Answer(() => SchedulerView.GetSchedulerConfig(parameters.ModuleName));

        [HttpPost]
        public JsonResult GetSchedulerViewConfig(SchedulerViewControllerModel.GetSchedulerViewConfig parameters) =>
            Answer(() => SchedulerView.GetSchedulerViewConfig(parameters.ObjName, parameters.ObjectWhere, parameters.ModuleName, parameters.Start, parameters.End, parameters.AdditionalWhere, parameters.SchedulerConfig));
    }
}
