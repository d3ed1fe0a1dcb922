// Stands in for Limilabs Mail.dll's address headers (namespace Limilabs.Mail.Headers), which no
// registry serves here; only what 018_OBRIVIAMails (Reception.cs, Sending.cs) calls. Addresses
// become MimeKit mailbox addresses when a message is built.
using MimeKit;

namespace Limilabs.Mail.Headers
{
    /// <summary>An address in To/Cc: a mailbox, or (in a parsed message) a group.</summary>
    public class MailAddress
    {
        public string Name { get; }

        internal MailAddress(string name)
        {
            Name = name;
        }

        // Reads the addresses of a parsed header; a group keeps its display name only.
        internal static List<MailAddress> From(InternetAddressList list)
        {
            List<MailAddress> addresses = new List<MailAddress>();
            foreach (InternetAddress address in list)
            {
                if (address is MailboxAddress mailbox)
                    addresses.Add(new MailBox(mailbox.Address, mailbox.Name));
                else
                    addresses.Add(new MailAddress(address.Name));
            }
            return addresses;
        }
    }

    public class MailBox : MailAddress
    {
        public string Address { get; }

        public MailBox(string address) : this(address, null)
        {
        }

        public MailBox(string address, string name) : base(string.IsNullOrEmpty(name) ? null : name)
        {
            Address = address == null ? null : address.Trim();
        }

        internal MailboxAddress ToMimeKit()
        {
            return new MailboxAddress(Name ?? "", Address);
        }
    }
}
