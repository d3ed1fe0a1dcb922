// Stand-in for MailChimp.Net (namespaces MailChimp.Net, MailChimp.Net.Interfaces and
// MailChimp.Net.Models), which no registry serves here. There is no MailChimp server behind it:
// whatever API key it is given, every call answers as an empty account, with no lists, members,
// campaigns, reports or recipients. The models therefore carry only the members code reads
// through their static types (Member.ListId, Member.EmailAddress); none is ever handed out.
using MailChimp.Net.Interfaces;
using MailChimp.Net.Models;

namespace MailChimp.Net.Models
{
    public class List
    {
    }

    public class Member
    {
        public string ListId { get; set; }
        public string EmailAddress { get; set; }
    }

    public class Campaign
    {
    }

    public class Report
    {
    }

    public class SentTo
    {
    }
}

namespace MailChimp.Net.Interfaces
{
    public interface IListLogic
    {
        Task<IEnumerable<List>> GetAllAsync();
    }

    public interface IMemberLogic
    {
        Task<IEnumerable<Member>> GetAllAsync(string listId);
    }

    public interface ICampaignLogic
    {
        Task<IEnumerable<Campaign>> GetAllAsync();
    }

    public interface IReportLogic
    {
        Task<IEnumerable<Report>> GetAllReportsAsync();
        Task<IEnumerable<SentTo>> GetSentToRecipientsAsync(string campaignId);
    }

    public interface IMailChimpManager
    {
        IListLogic Lists { get; }
        IMemberLogic Members { get; }
        ICampaignLogic Campaigns { get; }
        IReportLogic Reports { get; }
    }
}

namespace MailChimp.Net
{
    public class MailChimpManager : IMailChimpManager
    {
        private static readonly EmptyAccount account = new EmptyAccount();

        public MailChimpManager(string apiKey)
        {
        }

        public IListLogic Lists => account;
        public IMemberLogic Members => account;
        public ICampaignLogic Campaigns => account;
        public IReportLogic Reports => account;

        private class EmptyAccount : IListLogic, IMemberLogic, ICampaignLogic, IReportLogic
        {
            Task<IEnumerable<List>> IListLogic.GetAllAsync() => Task.FromResult(Enumerable.Empty<List>());
            Task<IEnumerable<Member>> IMemberLogic.GetAllAsync(string listId) => Task.FromResult(Enumerable.Empty<Member>());
            Task<IEnumerable<Campaign>> ICampaignLogic.GetAllAsync() => Task.FromResult(Enumerable.Empty<Campaign>());
            Task<IEnumerable<Report>> IReportLogic.GetAllReportsAsync() => Task.FromResult(Enumerable.Empty<Report>());
            Task<IEnumerable<SentTo>> IReportLogic.GetSentToRecipientsAsync(string campaignId) => Task.FromResult(Enumerable.Empty<SentTo>());
        }
    }
}
