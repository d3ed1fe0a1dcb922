using MailChimp.Net;
using MailChimp.Net.Interfaces;
using MailChimp.Net.Models;
using System;
using System.Collections.Generic;

namespace OBRIVIA
{
    public partial class VelreTraChimp
    {
        //-----------------------------------------------------------------------------------------------
        public static IEnumerable<List> GetLists(String ApiKey)
        {
            // Each call builds its own manager from the key, so nothing is shared between calls.
            // Result blocks until the request completes, and a failed request surfaces as an
            // AggregateException.
            IMailChimpManager manager = new MailChimpManager(ApiKey);
            return manager.Lists.GetAllAsync().Result;
        }

        //-----------------------------------------------------------------------------------------------
        public static IEnumerable<Member> GetListMembers(String ApiKey, String ListId)
        {
            IMailChimpManager manager = new MailChimpManager(ApiKey);
            return manager.Members.GetAllAsync(ListId).Result;
        }

        //-----------------------------------------------------------------------------------------------
        public static IEnumerable<Campaign> GetCampaigns(String ApiKey)
        {
            IMailChimpManager manager = new MailChimpManager(ApiKey);
            return manager.Campaigns.GetAllAsync().Result;
        }

        //-----------------------------------------------------------------------------------------------
        public static IEnumerable<SentTo> GetCampaignsRecipients(String ApiKey, String CampaignId)
        {
            IMailChimpManager manager = new MailChimpManager(ApiKey);
            // Only the recipients of the one campaign given by CampaignId are returned.
            return manager.Reports.GetSentToRecipientsAsync(CampaignId).Result;
        }

        //-----------------------------------------------------------------------------------------------
        public static IEnumerable<Report> GetCampaignsInfo(String ApiKey)
        {
            IMailChimpManager manager = new MailChimpManager(ApiKey);
            // Reports are fetched for all campaigns of the account, blocking in the same way.
            return manager.Reports.GetAllReportsAsync().Result;
        }
    }
}
