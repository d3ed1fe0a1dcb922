using System;

using Newtonsoft.Json.Linq;

namespace OBRIVIA.SendinBlueResourcesTypes
{
    /// <summary>
    /// Campaign payload for the service. The content can come from htmlContent, htmlUrl or
    /// templateId.
    /// </summary>
    [Serializable]
    public class SBEmailCampaign
    {
        /// <summary>
        /// Campaign tag.
        /// </summary>
        public string tag { get; set; }
        /// <summary>
        /// Campaign sender.
        /// </summary>
        public SBSender sender { get; set; }
        /// <summary>
        /// Campaign name.
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// Campaign html content.
        /// </summary>
        public string htmlContent { get; set; }
        /// <summary>
        /// URL to the campaign html content.
        /// </summary>
        public string htmlUrl { get; set; }
        /// <summary>
        /// Template id.
        /// </summary>
        public int? templateId { get; set; }
        /// <summary>
        /// Campaign scheduled date.
        /// </summary>
        public string scheduledAt { get; set; }
        /// <summary>
        /// Campaign subject.
        /// </summary>
        public string subject { get; set; }
        /// <summary>
        /// Campaign reply to.
        /// </summary>
        public string replyTo { get; set; }
        /// <summary>
        /// To Field.
        /// </summary>
        public string toField { get; set; }
        /// <summary>
        /// Campaign recepients.
        /// </summary>
        public SBRecipients recipients { get; set; }
        /// <summary>
        /// URL to attachment.
        /// </summary>
        public string attachmentUrl { get; set; }
        /// <summary>
        /// Inline image activation flag.
        /// </summary>
        public bool inlineImageActivation { get; set; }
        /// <summary>
        /// Health monitoring activation flag.
        /// </summary>
        public bool mirrorActive { get; set; }
        /// <summary>
        /// Recurring flag.
        /// </summary>
        public bool recurring { get; set; }
        /// <summary>
        /// Campaign footer.
        /// </summary>
        public string footer { get; set; }
        /// <summary>
        /// Campaign header.
        /// </summary>
        public string header { get; set; }
        /// <summary>
        /// Campaign UTM code.
        /// </summary>
        public string utmCampaign { get; set; }
        /// <summary>
        /// Campaign params.
        /// </summary>
        public JObject @params { get; set; }
        /// <summary>
        /// Send to best time flag.
        /// </summary>
        public bool sendAtBestTime { get; set; }
        /// <summary>
        /// AB testing flag.
        /// </summary>
        public bool abTesting { get; set; }
        /// <summary>
        /// A/B Testing Subject A.
        /// </summary>
        public String subjectA { get; set; }
        /// <summary>
        /// A/B Testing Subject B.
        /// </summary>
        public String subjectB { get; set; }
        /// <summary>
        /// A/B Split Rule.
        /// </summary>
        public int splitRule { get; set; }
        /// <summary>
        /// A/B Winner Criteria.
        /// </summary>
        public String winnerCriteria { get; set; }
        /// <summary>
        /// A/B Winner Delay.
        /// </summary>
        public int winnerDelay { get; set; }
        /// <summary>
        /// IP Warmup flag.
        /// </summary>
        public bool ipWarmupEnable { get; set; }
        /// <summary>
        /// IP Warmup initial quota.
        /// </summary>
        public int initialQuota { get; set; }
        /// <summary>
        /// IP Warmup increase rate.
        /// </summary>
        public int increaseRate { get; set; }
    }
}
