using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obrivia
{
    /// <summary>
    /// Wraps one chat-completion endpoint; each SendRequest replaces the stored response, so the
    /// getters always read the latest exchange.
    /// </summary>
    public class GPTResponse
    {
        private RestClient client;
        private string bearerToken;
        private IRestResponse response;
        private JObject json;
        private string settingId;
        private string userId;
        private string conversationId;
        private int? messageOrder;
        private OBRIVIA.Data.DataManager dm;
        private string conversationType;

        public GPTResponse
        (
            string ApiUrl,
            string BearerToken,
            string SettingId,
            string UserId,
            string ConversationId,
            int MessageOrder,
            string ConversationType
        )
        {
            if (string.IsNullOrEmpty(ApiUrl))
            {
                throw new ArgumentException("Api Url");
            }
            if (string.IsNullOrEmpty(BearerToken))
            {
                throw new ArgumentException("Bearer Token");
            }

            //************** Generate client
            this.client = new RestClient(ApiUrl + "/chat/completions");
            // The token is kept and sent as a Bearer header on every request rather than stored on
            // the client.
            this.bearerToken = BearerToken;
            // A timeout of -1 makes requests wait without limit.
            this.client.Timeout = -1;

            //************* Generate Data Manager
            this.dm = new OBRIVIA.Data.DataManager();

            //************* Sets informational variables
            this.settingId = SettingId;
            this.userId = UserId;
            this.conversationId = ConversationId;
            this.messageOrder = MessageOrder;
            this.conversationType = ConversationType;
        }

        /// <summary>
        /// Sends the request to the api
        /// </summary>
        /// <param name="body">The body of the request</param>
        /// <returns>The response of the request</returns>
        public IRestResponse SendRequest(dynamic body)
        {
            var request = new RestRequest(Method.POST)
                    .AddHeader("Authorization", "Bearer " + this.bearerToken)
                    .AddHeader("Content-Type", "application/json");
            request.AddParameter("application/json", body.ToString(), ParameterType.RequestBody);
            this.response = client.Execute(request);
            // Every response body must be a JSON object; an error page or empty body makes
            // JObject.Parse throw before anything is logged.
            this.json = JObject.Parse(response.Content);
            // Logging runs after json is set because LogResponse reads the completion id, message
            // and usage from the parsed response.
            LogResponse(body);
            return this.response;
        }

        /// <summary>
        /// Gets the response of the request
        /// </summary>
        /// <returns>The response</returns>
        public IRestResponse GetResponse()
        {
            return this.response;
        }

        /// <summary>
        /// Generates a body for the http request 
        /// </summary>
        /// <param name="model">Model to use</param>
        /// <param name="messages">Conversation messages</param>
        /// <param name="tools">Availabel tools to use</param>
        /// <param name="systemPrompt">System prompt to use</param>
        /// <param name="toolChoice">Tool to call</param>
        /// <returns>The request body</returns>
        public object GenerateBody
        (
            string model,
            string messages,
            JArray tools,
            string systemPrompt,
            string toolChoice = "auto"
        )
        {
            dynamic body = new JObject();
            body.model = model;
            body.messages = JArray.Parse(messages);
            // tools must not be null; tool settings are only sent when at least one tool exists.
            if (tools.Count > 0)
            {
                body.tools = tools;
                body.tool_choice = toolChoice;
                // Parallel calls are turned off, so callers can expect one tool call per response.
                body.parallel_tool_calls = false;
            }
            body.temperature = 0.7;
            // The system prompt goes first in the messages sent and is never added to the caller's
            // messages string.
            if (!OBRIVIA.Utilities.General.Util.IsBlank(systemPrompt))
            {
                JObject prompt = new JObject();
                prompt["role"] = "system";
                prompt["content"] = systemPrompt;
                body.messages.Insert(0, prompt);
            }
            return body;
        }

        /// <summary>
        /// Gets the completion id
        /// </summary>
        /// <returns>The completion id</returns>
        public string GetCompletionId()
        {
            // Returns null when the response has no id, and the log entry then has no completion
            // id.
            return json.SelectToken("id")?.ToString();
        }

        /// <summary>
        /// Gets the response tools
        /// </summary>
        /// <returns>The tool calls of the response</returns>
        public IEnumerable<JToken> GetTools()
        {
            // Yields nothing when the response has no tool calls, so callers may iterate without
            // checking.
            return this.json.SelectTokens("choices[0].message.tool_calls").Children();
        }

        /// <summary>
        /// Gets the response tool that matches the name
        /// </summary>
        /// <param name="functionName">The name of the function to obtain</param>
        /// <returns>The matching tool calls</returns>
        public JArray GetTools(string functionName)
        {
            IEnumerable<JToken> tools = GetTools();
            JArray matchTools = new JArray();
            foreach (JToken j in tools)
            {
                // Each call is parsed into a new object, so the returned array holds copies
                // detached from the response.
                JObject obj = JObject.Parse(j.ToString());
                // Throws if a tool call has no function entry.
                if (obj.GetValue("function")["name"].ToString() == functionName)
                {
                    matchTools.Add(obj);
                }
            }
            return matchTools;
        }

        /// <summary>
        /// Get the value of the argument matching the name
        /// </summary>
        /// <param name="argumentName">Name of the argument to search for</param>
        /// <returns>The argument values</returns>
        public string GetArguments(string argumentName)
        {
            string res = "";
            try
            {
                // Values from every tool call that carries the argument are joined with newlines,
                // e.g. two calls with city "A" and "B" give "A\nB".
                foreach (JObject j in JArray.Parse(this.json.SelectToken("choices[0].message.tool_calls").ToString()))
                {
                    JObject argsObj = JObject.Parse(j.SelectToken("function.arguments").ToString());
                    if (argsObj.SelectToken(argumentName) != null)
                    {
                        // res is a string and argsObj a JObject, so this comparison never holds
                        // and the loop always continues.
                        if (res.Equals(argsObj)) break;
                        if (!res.Equals("")) res += "\n";
                        res += argsObj.SelectToken(argumentName).ToString();
                    }
                }
                // An empty string means no tool call had the argument; null means the response had
                // no tool calls or their arguments were not valid JSON.
                return res;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the id of the tool from the response
        /// </summary>
        /// <returns>Id of the tool</returns>
        public string GetToolId()
        {
            // Throws when the response has no tool calls, so call HasTools first.
            return this.json.SelectToken("choices[0].message.tool_calls[0].id").ToString();
        }

        /// <summary>
        /// Gets the AI message from the response
        /// </summary>
        /// <returns>The content of the response</returns>
        public JObject GetMessage()
        {
            return JObject.Parse(this.json.SelectToken("choices[0].message").ToString());
        }

        /// <summary>
        /// Checks if the response contains a tool call
        /// </summary>
        /// <returns>True if a tool call exists</returns>
        public bool HasTools()
        {
            return this.json.SelectToken("choices[0].message.tool_calls") != null;
        }

        /// <summary>
        /// Checks if the response contains a tool call for a specific tool
        /// </summary>
        /// <param name="functionName">The tool to check for</param>
        /// <returns>true if the tool call exists</returns>
        public bool HasTools(string functionName)
        {
            // Only the first tool call is checked, so a matching call in a later position returns
            // false.
            return this.json.SelectToken("choices[0].message.tool_calls[0].function.name")?.ToString() == functionName;
        }

        /// <summary>
        /// Logs the response in the GPT conversation
        /// </summary>
        /// <param name="body">Body used for the request</param>
        public void LogResponse(dynamic body)
        {
            var id = GetCompletionId();
            string bodyModel = body.model?.ToString();
            // Messages are re-read as dynamic JSON so each entry's role and content can be read by
            // member name.
            var bodyMessages = JsonConvert.DeserializeObject(body.messages?.ToString());
            string systemContent = null,
                userContent = null,
                toolContent = null;

            // When several messages share a role, the last one wins, so only the latest system,
            // user and tool content is logged.
            foreach (var message in bodyMessages)
            {
                if (message.role.ToString() == "system")
                {
                    systemContent = message.content.ToString();
                }
                else if (message.role.ToString() == "user")
                {
                    userContent = message.content.ToString();
                }
                else if (message.role.ToString() == "function" || message.role.ToString() == "tool")
                {
                    toolContent = message.content.ToString();
                }
            }

            string respContent = this.json.SelectToken("choices[0].message.content")?.ToString();
            bool hasTools = this.json.SelectToken("choices[0].message.tool_calls") != null;
            string toolName = this.json.SelectToken("choices[0].message.tool_calls[0].function.name")?.ToString();
            string toolArguments = this.json.SelectToken("choices[0].message.tool_calls[0].function.arguments")?.ToString();
            // A response without usage.prompt_tokens is logged with no prompt token count.
            int? prompt_tokens = this.json.SelectToken("usage.prompt_tokens")?.ToObject<int?>();
            string tools = body.tools?.ToString();

            // Each exchange is written with Success false and no error code.
            this.dm.ExecuteStored("sp_fenriTroChat_CreateConversationDetail", new OBRIVIA.Utilities.General.BaseCollection() {
                { "Completion_Id", id },
                { "Conversation_Id", this.conversationId },
                { "Message_Order", this.messageOrder },
                { "Conversation_Type", this.conversationType },
                { "User_Id", this.userId },
                { "Setting_Id", this.settingId },
                { "Body_Model", bodyModel },
                { "System_Prompt", systemContent },
                { "User_Message", userContent },
                { "Tool_Message", toolContent },
                { "Resp_Json_SelectTokens_choices_SelectToken_message_content", respContent },
                { "Has_Tools", hasTools },
                { "Resp_Json_SelectToken_content", toolName },
                { "Resp_Json_SelectToken_contentObject", toolArguments },
                { "Tools", tools },
                { "Resp_Json_SelectToken_usage_prompt_tokens", prompt_tokens },
                { "Success", false },
                { "Error_Code", null }
            });
        }
    }
}
