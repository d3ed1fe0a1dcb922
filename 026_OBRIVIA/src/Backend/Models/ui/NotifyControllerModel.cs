/*
 * Two notice shapes keyed by NoticeId, which is optional only in GetNotice.
 */
namespace OBRIVIA.Backend.Models.ui
{
    public class NotifyControllerModel
    {
        public class GetNotice
        {
            public string? NoticeId { get; set; }
        }
        public class SetNoticeIsRead
        {
            public string NoticeId { get; set; }
        }
    }
}
