using BrisaVio.Assistant;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.IO;

namespace BrisaVio.Utils
{

    /// <summary>
    /// Holds one reply from the chat service, whether complete, an error, a tool request or a
    /// stream.
    /// </summary>
    public class ChatGPTMessageResponse
    {

        /// <summary>
        /// Gets or sets the status code of the API response.
        /// </summary>
        public int StatusCode { get; set; }

        /// <summary>
        /// Gets or sets whether the API request resulted in an error.
        /// </summary>
        public bool IsError { get; set; }

        /// <summary>
        /// Gets or sets whether the API request requires a tool call response.
        /// </summary>
        public bool IsTool { get; set; }

        /// <summary>
        /// Gets or sets the ChatMessage response received from the API request.
        /// </summary>
        public ChatMessage Message { get; set; }

        /// <summary>
        /// Gets or sets the tools in JSON form.
        /// </summary>
        public Dictionary<string, JObject> RawTools { get; set; } = new Dictionary<string, JObject>();

        /// <summary>
        /// Gets or sets the the API response object as a string.
        /// </summary>
        public string RawResponseObject { get; set; }

        /// <summary>
        /// Gets or sets the the API response in serialized stream form.
        /// </summary>
        public StreamReader Reader { get; set; }

        /// <summary>
        /// Gets or sets the the API response object.
        /// </summary>
        public object ResponseObject { get; set; }
    }
}
