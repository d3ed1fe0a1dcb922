using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.UI;

namespace OBRIVIA.Backend.Controllers.ui
{
    [ApiController]
    [Route("api/ui/[controller]/[action]")]
    public class SQLFeedController : ObriviaController
    {
        /// <summary>
        /// The route api/ui/SQLFeed/GetHTML keeps this apart from the GetHTML actions of other
        /// controllers.
        /// </summary>
        [HttpPost]
        public JsonResult GetHTML(SQLFeedControllerModel.GetHTML parameters) =>
            Answer(() => SQLFeed.GetHTML(parameters.ObjectName, parameters.ObjectWhere, parameters.ModuleName, parameters.PageName));
    }
}
