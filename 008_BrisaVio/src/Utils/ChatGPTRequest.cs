/*
 * Turns an assistant's settings and a list of chat messages into a JSON POST request for a chat
 * model endpoint. The constructor settles which schema to use and serializes the messages once
 * into a JSON array string. GetRequestBody builds the body from that string, adding optional
 * fields that depend on the assistant's settings and the mind's flags. GetHttpMessage wraps the
 * body with an authorisation header and a JSON content type.
 */
using BrisaVio.Assistant;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Text;
using System;

namespace BrisaVio.Utils
{

    public class ChatGPTRequest
    {
        public ChatGPTAssistant Assistant { get; set; }

        public BrisaVio Mind { get; set; }

        public List<ChatMessage> Messages { get; set; }

        public string ParsedMessages { get; set; }

        private string ResponsesSchema = string.Empty;

        private string ResponsesSchemaName = string.Empty;

        public ChatGPTRequest(ChatGPTAssistant assistant, BrisaVio mind, List<ChatMessage> messages, string schema = null, string schemaName = null)
        {
            Assistant = assistant;
            Messages = messages;
            Mind = mind;

            // Schema arguments that are not null take priority; null falls back to the assistant's
            // values. An empty string is kept as given, and the body builder then treats it as
            // having no schema.
            ResponsesSchema = schema ?? Assistant.Schema;
            ResponsesSchemaName = schemaName ?? Assistant.SchemaName;

            var objectMessages = messages.Select(b => b.ToJson());
            var messagesArray = new JArray();
            foreach (var c in objectMessages)
            {
                // Each message's JSON is turned into text and parsed again as an object, so a
                // message whose JSON is not an object throws here, inside the constructor.
                messagesArray.Add(JObject.Parse(c.ToString()));
            }
            ParsedMessages = messagesArray.ToString();
        }

        public HttpRequestMessage GetHttpMessage(string endpoint)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, endpoint);
            // The header value is the bearer prefix joined directly to the assistant's token.
            request.Headers.Add(Constants.Authorisation(), Constants.AuthorisationBearer() + Assistant.Token);

            // The stream flag in the body comes from the mind's UseStream setting, not from a
            // caller argument.
            request.Content = new StringContent(GetRequestBody(Mind.UseStream).ToString(), Encoding.UTF8);
            request.Content.Headers.ContentType = new MediaTypeHeaderValue(Constants.ApplicationJson());

            return request;
        }

        public JObject GetRequestBody(bool stream = false)
        {

            // The input array is parsed again from the stored string on every call, so the system
            // prompt inserted below lands in a fresh array and does not pile up across repeated
            // calls.
            JObject requestBody = new JObject
            {
                { Constants.Model(), Assistant.Model },
                // Set Input
                { Constants.Input(), JArray.Parse(ParsedMessages)}
            };

            // Temperature is sent only when no reasoning value is set, and it falls back to 0.7
            // when the assistant has none.
            if (string.IsNullOrWhiteSpace(Assistant.Reasoning))
            {
                requestBody.Add(Constants.Temperature(), Assistant.Temperature ?? 0.7f);
            }

            if (Assistant.Tools != null && Assistant.Tools.Count > 0)
            {
                var toolsArray = new JArray();
                toolsArray.Merge(Assistant.Tools.Select(b => b.ToJson()));

                //Set Tools
                requestBody.Add(Constants.Tools(), toolsArray);
                requestBody.Add(Constants.ToolChoice(), Constants.Auto());

                requestBody.Add(Constants.ParallelToolCalls(), false);
            }

            // The stream flag and its options are sent whether or not tools exist.
            requestBody.Add(Constants.Stream(), stream);

            if (stream)
            {
                // Stream options are added only for streaming requests.
                requestBody.Add(Constants.StreamOptions(), new JObject() { { Constants.IncludeObfuscation(), true } });
            }

            if (!string.IsNullOrWhiteSpace(Assistant.Reasoning))
            {
                requestBody.Add(Constants.Reasoning(), Assistant.Reasoning);
            }

            if (!string.IsNullOrEmpty(Assistant.Verbosity))
            {
                requestBody.Add(Constants.Verbosity(), Assistant.Verbosity);
            }

            // The check uses the schema resolved in the constructor and skips blank text; the
            // stored text must parse as a JSON object.
            if (!string.IsNullOrWhiteSpace(ResponsesSchema) && Mind.UseStructuredOutput)
            {
                var schema = new JObject()
                {
                    { Constants.Name(), ResponsesSchemaName },
                    { Constants.Schema(), JObject.Parse(ResponsesSchema) }
                };

                var schemaObject = new JObject()
                {
                    { Constants.Type(),  Constants.JsonSchema() },
                    { Constants.JsonSchema(), schema }
                };

                //Set schema 
                requestBody.Add(Constants.Reference(), schemaObject);
            }

            if (!string.IsNullOrEmpty(Assistant.SystemPrompt))
            {
                // add system prompt for assistant
                ((JArray)requestBody[Constants.Input()]).Insert(0, new ChatMessage{ Role = Constants.System(), Content = ChatMessage.SetTextContent(Assistant.SystemPrompt)}.ToJson());
            }

            return requestBody;
        }
    }
}
