using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.UI;

namespace OBRIVIA.Backend.Controllers.ui
{
    [ApiController]
    [Route("api/ui/[controller]/[action]")]
    public class NotifyController : ObriviaController
    {
        [HttpPost]
        public JsonResult GetNotice(NotifyControllerModel.GetNotice parameters) =>
            Answer(() => Notify.GetNotice(parameters.NoticeId));

        [HttpPost]
        public JsonResult SetNoticeIsRead(NotifyControllerModel.SetNoticeIsRead parameters) =>
            Answer(() => Notify.SetNoticeIsRead(parameters.NoticeId));

        /// <summary>
        /// This action takes no parameters, so any request body is ignored.
        /// </summary>
        [HttpPost]
        public JsonResult GetBadgeValue() =>
            Answer(() => Notify.GetBadgeValue());
    }
}
