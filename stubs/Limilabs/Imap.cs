// Stands in for Limilabs Mail.dll's IMAP client (namespace Limilabs.Client.IMAP), which no
// registry serves here; only what 018_OBRIVIAMails (Processes.cs, Reception.cs, Sending.cs)
// calls. Connection, login, folders, search, fetch and flags are handed on to MailKit's ImapClient.
using MailKit;
using MailKit.Net.Imap;
using MailKit.Search;

namespace Limilabs.Client.IMAP
{
    public class Imap : IDisposable
    {
        private readonly ImapClient _client = new ImapClient();
        private IMailFolder _folder;

        public void Connect(string host, int port, bool useSsl)
        {
            MailServiceSteps.Connect(_client, host, port, useSsl);
        }

        public void UseBestLogin(string user, string password)
        {
            MailServiceSteps.UseBestLogin(_client, user, password);
        }

        public void LoginOAUTH2(string user, string accessToken)
        {
            MailServiceSteps.LoginOAUTH2(_client, user, accessToken);
        }

        /// <summary>
        /// Every folder of the personal namespace, as a flat list; each folder also links its
        /// parent and its subfolders within the list.
        /// </summary>
        public List<FolderInfo> GetFolders()
        {
            IList<IMailFolder> folders = _client.GetFolders(_client.PersonalNamespaces[0]);
            Dictionary<string, FolderInfo> byName = new Dictionary<string, FolderInfo>();
            List<FolderInfo> list = new List<FolderInfo>();
            foreach (IMailFolder folder in folders)
            {
                FolderInfo info = new FolderInfo(folder);
                byName[folder.FullName] = info;
                list.Add(info);
            }
            foreach (FolderInfo info in list)
            {
                IMailFolder parent = info.Folder.ParentFolder;
                FolderInfo parentInfo;
                if (parent != null && !string.IsNullOrEmpty(parent.FullName) && byName.TryGetValue(parent.FullName, out parentInfo))
                {
                    info.Parent = parentInfo;
                    parentInfo.Children.Add(info);
                }
            }
            return list;
        }

        /// <summary>Opens a folder for reading and writing.</summary>
        public void Select(FolderInfo folder)
        {
            Open(folder.Folder, FolderAccess.ReadWrite);
        }

        public void SelectInbox()
        {
            Open(_client.Inbox, FolderAccess.ReadWrite);
        }

        /// <summary>Opens a folder read-only.</summary>
        public void Examine(FolderInfo folder)
        {
            Open(folder.Folder, FolderAccess.ReadOnly);
        }

        /// <summary>UIDs in the open folder that match the criterion, in ascending order.</summary>
        public List<long> Search(ICriterion criterion)
        {
            return Uids(OpenFolder.Search(((Criterion)criterion).Query));
        }

        public ImapSearch Search()
        {
            return new ImapSearch(this);
        }

        public List<long> GetAll()
        {
            return Uids(OpenFolder.Search(SearchQuery.All));
        }

        /// <summary>The raw (.eml) bytes of a message; reading it does not mark it seen.</summary>
        public byte[] GetMessageByUID(long uid)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                OpenFolder.GetMessage(ToUniqueId(uid)).WriteTo(stream);
                return stream.ToArray();
            }
        }

        public List<Flag> GetFlagsByUID(long uid)
        {
            List<Flag> flags = new List<Flag>();
            IList<IMessageSummary> summaries = OpenFolder.Fetch(new[] { ToUniqueId(uid) }, new FetchRequest(MessageSummaryItems.Flags));
            foreach (IMessageSummary summary in summaries)
            {
                MessageFlags set = summary.Flags ?? MessageFlags.None;
                foreach (MessageFlags one in Enum.GetValues<MessageFlags>())
                {
                    if (one != MessageFlags.None && one != MessageFlags.UserDefined && set.HasFlag(one))
                        flags.Add(new Flag("\\" + one));
                }
                foreach (string keyword in summary.Keywords)
                    flags.Add(new Flag(keyword));
            }
            return flags;
        }

        public void MarkMessageSeenByUID(long uid)
        {
            OpenFolder.AddFlags(ToUniqueId(uid), MessageFlags.Seen, true);
        }

        /// <summary>Flags the message deleted and expunges it (that message alone where the server allows).</summary>
        public void DeleteMessageByUID(long uid)
        {
            UniqueId id = ToUniqueId(uid);
            OpenFolder.AddFlags(id, MessageFlags.Deleted, true);
            if (_client.Capabilities.HasFlag(ImapCapabilities.UidPlus))
                OpenFolder.Expunge(new[] { id });
            else
                OpenFolder.Expunge();
        }

        /// <summary>Logs out and disconnects.</summary>
        public void Close()
        {
            _folder = null;
            MailServiceSteps.Close(_client);
        }

        public void Dispose()
        {
            Close();
            _client.Dispose();
        }

        private void Open(IMailFolder folder, FolderAccess access)
        {
            folder.Open(access);
            _folder = folder;
        }

        private IMailFolder OpenFolder
        {
            get
            {
                if (_folder == null || !_folder.IsOpen)
                    throw new InvalidOperationException("No folder is selected.");
                return _folder;
            }
        }

        private static UniqueId ToUniqueId(long uid)
        {
            return new UniqueId((uint)uid);
        }

        private static List<long> Uids(IList<UniqueId> ids)
        {
            return ids.Select(id => (long)id.Id).OrderBy(id => id).ToList();
        }
    }

    /// <summary>A search on the open folder, given its criterion through Where.</summary>
    public class ImapSearch
    {
        private readonly Imap _imap;

        internal ImapSearch(Imap imap)
        {
            _imap = imap;
        }

        public List<long> Where(ICriterion criterion)
        {
            return _imap.Search(criterion);
        }
    }

    public class FolderInfo
    {
        internal IMailFolder Folder { get; }
        internal List<FolderInfo> Children { get; } = new List<FolderInfo>();

        internal FolderInfo(IMailFolder folder)
        {
            Folder = folder;
            Flags = new List<FolderFlag>();
            if (folder.Attributes.HasFlag(FolderAttributes.All))
                Flags.Add(FolderFlag.All);
            if (folder.Attributes.HasFlag(FolderAttributes.Sent))
                Flags.Add(FolderFlag.Sent);
        }

        /// <summary>The full name, with the server's separator, e.g. "[Gmail]/Sent Mail".</summary>
        public string Name
        {
            get { return Folder.FullName; }
        }

        /// <summary>The last part of the name, e.g. "Sent Mail".</summary>
        public string ShortName
        {
            get { return Folder.Name; }
        }

        public bool IsInbox
        {
            get { return Folder.Attributes.HasFlag(FolderAttributes.Inbox) || string.Equals(Folder.FullName, "INBOX", StringComparison.OrdinalIgnoreCase); }
        }

        public bool CanSelect
        {
            get { return !Folder.Attributes.HasFlag(FolderAttributes.NoSelect) && !Folder.Attributes.HasFlag(FolderAttributes.NonExistent); }
        }

        public bool HasChildren
        {
            get { return Children.Count > 0; }
        }

        public List<FolderInfo> SubFolders
        {
            get { return Children; }
        }

        /// <summary>The parent folder, or null for a top-level folder.</summary>
        public FolderInfo Parent { get; internal set; }

        public List<FolderFlag> Flags { get; }
    }

    /// <summary>
    /// Special-use marks of a folder. MailKit reports Gmail's "all mail" folder as All, so
    /// XAllMail is never set.
    /// </summary>
    public enum FolderFlag
    {
        All,
        XAllMail,
        Sent
    }

    /// <summary>Finds the usual folders in a folder list.</summary>
    public class CommonFolders
    {
        private readonly List<FolderInfo> _folders;

        public CommonFolders(List<FolderInfo> folders)
        {
            _folders = folders;
        }

        public FolderInfo Inbox
        {
            get { return _folders.First(f => f.IsInbox); }
        }
    }

    /// <summary>A message flag, named as IMAP names it (e.g. "\Seen") or a keyword.</summary>
    public class Flag
    {
        public static readonly Flag Seen = new Flag("\\Seen");

        public string Name { get; }

        internal Flag(string name)
        {
            Name = name;
        }
    }

    /// <summary>A UID range for Expression.UID.</summary>
    public class Range
    {
        internal UniqueIdRange Uids { get; }

        private Range(UniqueIdRange uids)
        {
            Uids = uids;
        }

        public static Range One(long uid)
        {
            return new Range(new UniqueIdRange(new UniqueId((uint)uid), new UniqueId((uint)uid)));
        }

        /// <summary>From the given UID to the last message (IMAP "uid:*").</summary>
        public static Range From(long uid)
        {
            return new Range(new UniqueIdRange(new UniqueId((uint)uid), UniqueId.MaxValue));
        }
    }

    public interface ICriterion
    {
    }

    internal sealed class Criterion : ICriterion
    {
        internal SearchQuery Query { get; }

        internal Criterion(SearchQuery query)
        {
            Query = query;
        }
    }

    /// <summary>Search criteria, made into MailKit search queries.</summary>
    public static class Expression
    {
        public static ICriterion And(ICriterion left, ICriterion right)
        {
            return new Criterion(SearchQuery.And(Query(left), Query(right)));
        }

        public static ICriterion Or(ICriterion left, ICriterion right)
        {
            return new Criterion(SearchQuery.Or(Query(left), Query(right)));
        }

        public static ICriterion Not(ICriterion criterion)
        {
            return new Criterion(SearchQuery.Not(Query(criterion)));
        }

        public static ICriterion UID(Range range)
        {
            return new Criterion(SearchQuery.Uids(range.Uids));
        }

        public static ICriterion HasFlag(Flag flag)
        {
            MessageFlags system;
            if (flag.Name.StartsWith("\\") && Enum.TryParse(flag.Name.Substring(1), true, out system))
                return new Criterion(SearchQuery.HasFlags(system));
            return new Criterion(SearchQuery.HasKeyword(flag.Name));
        }

        public static ICriterion Header(string name, string value)
        {
            return new Criterion(SearchQuery.HeaderContains(name, value));
        }

        public static ICriterion Subject(string text)
        {
            return new Criterion(SearchQuery.SubjectContains(text));
        }

        public static ICriterion Body(string text)
        {
            return new Criterion(SearchQuery.BodyContains(text));
        }

        public static ICriterion SentSince(DateTime date)
        {
            return new Criterion(SearchQuery.SentSince(date));
        }

        public static ICriterion SentBefore(DateTime date)
        {
            return new Criterion(SearchQuery.SentBefore(date));
        }

        private static SearchQuery Query(ICriterion criterion)
        {
            return ((Criterion)criterion).Query;
        }
    }
}
