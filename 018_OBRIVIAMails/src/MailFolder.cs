/*
 * Holds one mail folder's display and IMAP names, its child folders, role flags and sync status as
 * plain properties, with no logic.
 */
using System.Collections.Generic;


namespace OBRIVIA.Mails
{
    public class MailFolder
    {
        public string Name { get; set; }
        public string ImapName { get; set; }
        public List<MailFolder> Folders { get; set; }

        public bool IsSent { get; set; }
        public bool IsOutbox { get; set; }
        public bool IsInbox { get; set; }
        public bool CanSelect { get; set; }

        /// <summary>
        /// Parent is a plain string and is not linked in code to any Folders list.
        /// </summary>
        public string Parent { get; set; }

        public bool Sync { get; set; }
        public bool SyncError { get; set; }
    }

}
