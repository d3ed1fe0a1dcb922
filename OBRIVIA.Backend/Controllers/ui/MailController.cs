using Microsoft.AspNetCore.Mvc;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.Data;
using OBRIVIA.Mails;
using OBRIVIA.Web;

namespace OBRIVIA.Backend.Controllers.ui
{
    /// <summary>
    /// The mailbox of the current user's mail account (018 Reception). GetMailConfig has no
    /// handler in the code base, so it has no action.
    /// </summary>
    [ApiController]
    [Route("api/ui/[controller]/[action]")]
    public class MailController : ObriviaController
    {
        /// <summary>
        /// Every action reads the signed-in user's EmailAccountSettings from GlobalVars.ConfToken,
        /// never an account taken from the request.
        /// </summary>
        [HttpPost]
        public JsonResult GetMails(MailControllerModel.GetMails parameters) =>
            Answer(() => Reception.ListMails(GlobalVars.ConfToken.UserSecurity.EmailAccountSettings, parameters.Folder, parameters.Seen, parameters.MailAddress, parameters.Subject, parameters.Body, parameters.MailDateMin, parameters.MailDateMax, parameters.Uid, parameters.PageSize));

        /// <summary>
        /// Fetches mails from Folder for the account, capped by PageSize.
        /// </summary>
        [HttpPost]
        public JsonResult DownloadMails(MailControllerModel.DownloadMails parameters) =>
            Answer(() => Reception.DownloadMails(GlobalVars.ConfToken.UserSecurity.EmailAccountSettings, parameters.Folder, parameters.PageSize));

        /// <summary>
        /// ListEmails, unlike ListMails, also gets a fresh DataManager on ConfConnectionString, and
        /// pages by Page rather than Uid.
        /// </summary>
        [HttpPost]
        public JsonResult GetMailHeaders(MailControllerModel.GetMailHeaders parameters) =>
            Answer(() => Reception.ListEmails(GlobalVars.ConfToken.UserSecurity.EmailAccountSettings, new DataManager("ConfConnectionString"), parameters.Folder, parameters.Seen, parameters.MailAddress, parameters.Subject, parameters.Body, parameters.MailDateMin, parameters.MailDateMax, parameters.Page, parameters.PageSize));

        /// <summary>
        /// One message is read by MessageId in the given Mode, again through a DataManager created
        /// per call.
        /// </summary>
        [HttpPost]
        public JsonResult GetMail(MailControllerModel.GetMail parameters) =>
            Answer(() => Reception.GetEmail(GlobalVars.ConfToken.UserSecurity.EmailAccountSettings, parameters.MessageId, parameters.Mode, new DataManager("ConfConnectionString")));
    }
}
