using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.UI;

namespace OBRIVIA.Backend.Controllers.ui
{
    [ApiController]
    [Route("api/ui/[controller]/[action]")]
    public class ChatterController : ObriviaController
    {
        [HttpPost]
        public JsonResult GetMessages(ChatterControllerModel.GetMessages parameters) =>
            Answer(() => Chatter.GetMessages(parameters.ObjectName, parameters.ObjectId?.ToString()));

        /// <summary>
        /// The destination object and an optional parent message go with the content, attachments,
        /// mentions and link.
        /// </summary>
        [HttpPost]
        public JsonResult SetMessage(ChatterControllerModel.SetMessage parameters) =>
            Answer(() => Chatter.SetMessage(parameters.DestinationObjectName, parameters.DestinationObjectId?.ToString(), parameters.DestinationParentMessage, parameters.Content, parameters.Attachments, parameters.ContentMarked, parameters.Mentions, parameters.ChatterLink));

        /// <summary>
        /// The message is chosen by MessageId, and the destination object is sent along as well.
        /// </summary>
        [HttpPost]
        public JsonResult UpdateMessage(ChatterControllerModel.UpdateMessage parameters) =>
            Answer(() => Chatter.UpdateMessage(parameters.MessageId, parameters.Content, parameters.Attachments, parameters.ContentMarked, parameters.Mentions, parameters.DestinationObjectName, parameters.DestinationObjectId?.ToString(), parameters.ChatterLink));

        /// <summary>
        /// Delete also needs the destination object, not only MessageId.
        /// </summary>
        [HttpPost]
        public JsonResult DeleteMessage(ChatterControllerModel.DeleteMessage parameters) =>
            Answer(() => Chatter.DeleteMessage(parameters.MessageId, parameters.DestinationObjectName, parameters.DestinationObjectId?.ToString()));

        /// <summary>
        /// Takes only the object name.
        /// </summary>
        [HttpPost]
        public JsonResult SetMentions(ChatterControllerModel.SetMentions parameters) =>
            Answer(() => Chatter.SetMentions(parameters.ObjectName));
    }
}
