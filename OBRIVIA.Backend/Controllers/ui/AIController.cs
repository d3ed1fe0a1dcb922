using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Backend.Models.ui;

namespace OBRIVIA.Backend.Controllers.ui
{
    /// <summary>
    /// The AI assistant (OBRIVIA.AI). GetSavedTabled has no handler in the code base, so it has no
    /// action.
    /// </summary>
    [ApiController]
    [Route("api/ui/[controller]/[action]")]
    public class AIController : ObriviaController
    {
        [HttpPost]
        public JsonResult RequestChatGPT(AIControllerModel.RequestChatGPT parameters) =>
            Answer(() => AI.RequestChatGPT(parameters.Chat, parameters.Messages));

        [HttpPost]
        public JsonResult GetChatGPTSetting(AIControllerModel.GetChatGPTSetting parameters) =>
            Answer(() => AI.GetChatGPTSetting(parameters.SettingId));
    }
}
