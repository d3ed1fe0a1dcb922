using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.UI;

namespace OBRIVIA.Backend.Controllers.ui
{
    [ApiController]
    [Route("api/ui/[controller]/[action]")]
    public class TimelineController : ObriviaController
    {
        /// <summary>
        /// Unlike most actions here, PageName and ModuleName go first, then ObjectName and
        /// ObjectWhere.
        /// </summary>
        [HttpPost]
        public JsonResult GetTimeline(TimelineControllerModel.GetTimeline parameters) =>
            Answer(() => Timeline.GetTimeline(parameters.PageName, parameters.ModuleName, parameters.ObjectName, parameters.ObjectWhere, parameters.SearchId, parameters.FilterValues));
    }
}
