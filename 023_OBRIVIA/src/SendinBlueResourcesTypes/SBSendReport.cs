/*
 * Serializable holders for a report to send: a language string and an email made of recipient
 * addresses and a body.
 */
using System;
using System.Collections.Generic;

namespace OBRIVIA.SendinBlueResourcesTypes
{

    [Serializable]
    public class SBSendReport
    {
        public string language { get; set; }

        public SBSendReportEmail email { get; set; }
    }

    [Serializable]
    public class SBSendReportEmail
    {
        public List<string> to { get; set; }
        public string body { get; set; }
    }

}
