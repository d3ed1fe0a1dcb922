/*
 * Describes mailbox request shapes. Three of them start PageSize at 50, and GetMails and
 * GetMailHeaders also start Folder at "inbox", so an initializer that omits these keeps those
 * values.
 */
namespace OBRIVIA.Backend.Models.ui
{
    public class MailControllerModel
    {
        public class GetMailConfig
        {
            public string ModuleName { get; set; }
            public string PageName { get; set; }
            public string ObjectName { get; set; }
            public string ObjectWhere { get; set; }
        }

        public class GetMails
        {
            public int PageSize { get; set; } = 50;
            public string Folder { get; set; } = "inbox";
            /// <summary>
            /// Uid is a long; GetMails differs from GetMailHeaders by selecting with it instead of
            /// an int Page.
            /// </summary>
            public long Uid { get; set; }
            public bool Seen { get; set; }
            public string MailAddress { get; set; }
            public string Subject { get; set; }
            public string Body { get; set; }
            /// <summary>
            /// The date bounds are typed object, so they hold whatever value is assigned, with no
            /// date conversion in this class.
            /// </summary>
            public object MailDateMin { get; set; }
            public object MailDateMax { get; set; }
        }

        public class DownloadMails
        {
            public int PageSize { get; set; } = 50;
            /// <summary>
            /// Unlike the other folder properties, this one has no default and stays null when
            /// omitted.
            /// </summary>
            public string? Folder { get; set; }
        }

        public class GetMailHeaders
        {
            public int PageSize { get; set; } = 50;
            public string Folder { get; set; } = "inbox";
            public int Page { get; set; }
            public bool Seen { get; set; }
            public string MailAddress { get; set; }
            public string Subject { get; set; }
            public string Body { get; set; }
            public object MailDateMin { get; set; }
            public object MailDateMax { get; set; }
        }

        public class GetMail
        {
            public string MessageId { get; set; }
            public string Mode { get; set; }
        }
    }
}
