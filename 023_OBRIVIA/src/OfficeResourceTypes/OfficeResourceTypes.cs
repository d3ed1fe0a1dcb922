/*
 * Serializable shapes for batch request bodies. Each batch holds a list of sub-requests, and each
 * sub-request carries an id, a url, a method string, headers, and either a Contact or an
 * OfficeEvent as its body.
 */
namespace OBRIVIA.OfficeResourceTypes
{
    [System.Serializable]
    public class requestBatchContactBody
    {
        public System.Collections.Generic.List<OfficeRequestContact> requests;
    }

    [System.Serializable]
    public class OfficeRequestContact
    {
        public string id { get; set; }
        public string url { get; set; }
        public string method { get; set; }
        public Contact body { get; set; }
        public OfficeHeader headers { get; set; }
    }

    [System.Serializable]
    public class requestBatchEventBody
    {
        public System.Collections.Generic.List<OfficeRequestEvent> requests;
    }

    [System.Serializable]
    public class OfficeRequestEvent
    {
        public string id { get; set; }
        public string url { get; set; }
        public string method { get; set; }
        public OfficeEvent body { get; set; }
        public OfficeHeader headers { get; set; }
    }

    [System.Serializable]
    public class OfficeHeader
    {
        /// <summary>
        /// Holds only a content type, the one header value a sub-request carries here.
        /// </summary>
        public string ContentType { get; set; }
    }
}
