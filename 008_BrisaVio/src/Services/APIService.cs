/*
 * Wraps HTTP calls to a chat-completion endpoint and an embedding endpoint, each through its own
 * HttpClient created per call. GetChatCompletion sends the request and hands the response to
 * ParseResponse, which sorts it into three cases: a streamed reply returned as an open reader, a
 * streamed tool call whose argument fragments are stitched into one JSON object, or a full JSON
 * body read for tool calls, content or an error. GetEmbedding turns the first vector in the
 * response into a float array. Both request methods return null instead of throwing when something
 * fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BrisaVio.Utils;
using BrisaVio.Assistant;
using BrisaVio.Features;

namespace BrisaVio.Services
{
    public static class APIService
    {
        /// <summary>
        /// Reader is set only for a streamed reply without a tool call; RawTools is keyed by tool
        /// id, a separator and the tool name.
        /// </summary>
        public class StreamingChatGPTRequestParserResponse {
            public ChatMessage Message { get; set; }
            public Boolean IsStream { get; set; } = false;
            public Boolean IsTool { get; set; } = false;
            public Dictionary<string, JObject> RawTools { get; set; } = new Dictionary<string, JObject>();
            public StreamReader Reader { get; set; }
        }
        /// <summary>
        /// Returns the body of the URL as a string; exceptions are not caught here and reach the
        /// caller.
        /// </summary>
        public static async Task<string> GetWebSearch(string url) {
            using (var httpClient = new HttpClient()) {
                return await httpClient.GetStringAsync(url);
            }
        }
        public static async Task<ChatGPTMessageResponse> GetChatCompletion(ChatGPTRequest request)
        {
            // On any exception the method returns res as it stood, which is null unless the
            // failure came after it was built.
            ChatGPTMessageResponse res = null;

            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(request.Assistant.ApiUrl);
                    // Ten minutes, well above HttpClient's default of 100 seconds.
                    httpClient.Timeout = TimeSpan.FromMinutes(10);
                    HttpResponseMessage response = await httpClient.SendAsync(request.GetHttpMessage(Secr.SECRET10));

                    StreamingChatGPTRequestParserResponse message = await ParseResponse(response);
                    res = new ChatGPTMessageResponse
                    {
                        Message = message.Message,
                        Reader = message.Reader,
                        RawTools = message.RawTools,
                        RawResponseObject = null,
                        IsTool = message.IsTool,
                        StatusCode = (int)response.StatusCode
                    };
                    // Only a non-streamed reply has text to keep here; a streamed one has not been
                    // read yet, so it stays null.
                    res.RawResponseObject = res.Reader == null ? res.Message.GetPlainTextContent() : null;
                }

                return res;
            }
            catch (Exception e)
            {
                return res;
            }
        }

        public static async Task<StreamingChatGPTRequestParserResponse> ParseResponse(HttpResponseMessage message)
        {

            StreamingChatGPTRequestParserResponse res = new StreamingChatGPTRequestParserResponse();
            res.Message = new ChatMessage() { Role = Secr.SECRET11 };
            res.Reader = null;

            // The status is only consulted in the final non-streamed, non-tool branch.
            bool isError = !message.IsSuccessStatusCode;
            // Analyze response
            if (message.Content.Headers.ContentType.ToString().Contains(Secr.SECRET12)) {
                res.IsStream = true;

                var raw = new StreamReader(await message.Content.ReadAsStreamAsync());
                var line = String.Empty;

                // If not a call to a tool the same reader from the raw response is returned
                if (!(line = raw.ReadLine()).Contains(Secr.SECRET6)) {
                    res.Reader = raw;
                    return res;
                }

                // TOOL calling
                JObject inTool = JObject.Parse(line.Substring(6));

                // Chunks are read until the stream ends or a line carries the end marker.
                while (!raw.EndOfStream)
                {
                    var l = raw.ReadLine();

                    if (l.Contains(Secr.SECRET14))
                    {
                        break;
                    }
                    if (!String.IsNullOrEmpty(l) )
                    {
                        if (l.Length != 1 || !l.Contains('\n')) {
                            JToken par = JObject.Parse(l.Substring(6))[Secr.SECRET17][0][Secr.SECRET18];

                            // An empty or childless delta part also ends the merge.
                            if (String.IsNullOrEmpty(par.ToString()) || !par.HasValues) {
                                break;
                            }

                            JValue argPart = (JValue)par[Secr.SECRET6][0][Secr.SECRET19][Secr.SECRET20];
                            JToken argRoll = inTool[Secr.SECRET17][0][Secr.SECRET18][Secr.SECRET6][0][Secr.SECRET19];
                            // Each chunk's argument fragment is appended to the accumulated
                            // argument string, so "ab" followed by "cd" becomes "abcd".
                            inTool[Secr.SECRET17][0][Secr.SECRET18][Secr.SECRET6][0][Secr.SECRET19][Secr.SECRET20] = (argRoll[Secr.SECRET20].ToString() + argPart.ToString());
                            
                        }
                    }
                    
                }

                // The merged part is nested under the same key the non-streamed branch reads, so
                // both paths share one lookup shape.
                var call = new JObject {
                    { Secr.SECRET37, JObject.Parse(inTool[Secr.SECRET17][0][Secr.SECRET18].ToString()) }
                };

                string id = (call.SelectToken(Secr.SECRET21)).ToString();
                string toolName = (call.SelectToken(Secr.SECRET22)).ToString();

                // Only the first tool call of a streamed response is collected, stored under id,
                // separator and name.
                res.RawTools.Add(String.Concat(id, Secr.SECRET23, toolName), call);

                res.Message = new ChatMessage() { 
                    Role = Secr.SECRET11, Content = null,
                    ToolCalls = call[Secr.SECRET37][Secr.SECRET6].ToString().Replace(Secr.SECRET24, Secr.SECRET13)
                };
                res.IsTool = true;

                return res;
            }

            var responseText = await message.Content.ReadAsStringAsync();
            res.Message.Content = ChatMessage.SetTextContent(responseText);
            // A body that is not JSON throws here, which GetChatCompletion turns into a null
            // result.
            JObject parsed = JObject.Parse(responseText);

            // Tool calls are detected by a substring search on the raw text, not by the parsed
            // structure.
            if (responseText.Contains(Secr.SECRET6)) {
                res.Message.IsTool = true;

                foreach (JObject toolCall in (JArray)parsed[Secr.SECRET17][0][Secr.SECRET37][Secr.SECRET6]) {
                    string toolId = toolCall.SelectToken(Secr.SECRET38).ToString();
                    string toolName = toolCall.SelectToken(Secr.SECRET39).ToString();

                    // Every call gets its own entry whose value is the whole first choice object;
                    // a repeated id and name pair makes Add throw.
                    res.RawTools.Add(toolId + Secr.SECRET23 + toolName, (JObject)parsed[Secr.SECRET17][0]);
                }

                res.Message.ToolCalls = parsed[Secr.SECRET17][0][Secr.SECRET37][Secr.SECRET6].ToString();
                res.Message.Content = null;
                return res;
            }

            var content = Secr.SECRET13;
            // Success reads the first choice's message text; an error prefers the message inside
            // the error object, and any other body is kept as serialized JSON.
            if (!isError) {
                // Save full message to bot responding pile
                content = parsed[Secr.SECRET17][0][Secr.SECRET37][Secr.SECRET16].ToString();
                res.Message.Content = ChatMessage.SetTextContent(content);
            } else if (parsed.ContainsKey(Secr.SECRET25))
            {
                content = parsed[Secr.SECRET25][Secr.SECRET37].ToString();
                res.Message.Content = ChatMessage.SetTextContent(content);
            } else {
                res.Message.Content = ChatMessage.SetTextContent(parsed.ToString());
            }

            
            return res;
        }
        public static async Task<RAGVector> GetEmbedding(ChatGPTRequest request) {
            try {
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(request.Assistant.ApiUrl);
                    HttpResponseMessage response = await httpClient.SendAsync(request.GetHttpMessage(Secr.SECRET26));
                    var responseContent = await response.Content.ReadAsStringAsync();

                    // Takes the first element of the outer array and reads its inner number array.
                    var parser =  JObject.Parse(responseContent).Value<JArray>(Secr.SECRET27).First().Value<JArray>(Secr.SECRET28);
                    return new RAGVector{
                        DocumentId = null,
                        RagId = null,
                        Embedding = parser.Select(t => float.Parse(((JValue)t).Value.ToString())).ToArray()
                    };
                }
            }catch (Exception e) {
                // Any failure, network or parsing, yields null.
                return null;
            }
        }
    }
}
