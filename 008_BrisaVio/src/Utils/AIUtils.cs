/*
 * Converts chat payloads between JSON and in-app message objects, packs float vectors to and from
 * bytes, builds repeated WHERE clause fragments, and translates OpenAI Chat Completions requests
 * and responses to and from the Responses API shape. The request path goes through
 * CompletionRequestToResponsesRequest, which uses CopyIfExists for scalar settings, ExtractText
 * for every message body and ParseTools for tool definitions. The response path goes through
 * ResponsesResponseToCompletionResponse, which turns each output item into a message with
 * ConvertMessage or ConvertFunctionCall and folds them into one choice with MergeChoice. AIUtils
 * has no fields, so its helpers share no state between calls.
 */
using BrisaVio.Assistant;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NJsonSchema;

namespace BrisaVio.Utils
{
    public static class AIUtils
    {
        /// <summary>
        /// Wraps the text under a single "content" key, the same key chat messages use.
        /// </summary>
        public static JObject GetErrorMessage(string message)
        {
            return new JObject()
            {
                { "content", message }
            };
        }

        /// <summary>
        /// Each array element must be a JSON object whose "content" is a string. A string that
        /// parses as a JSON array becomes typed content parts. Any other string becomes plain text.
        /// If an unexpected exception occurs, the method returns a one-element list holding the
        /// error text and sets success to false.
        /// </summary>
        public static List<ChatMessage> ParseMessagesFromJSON(string messagesJson, out bool success)
        {
            success = true;
            JArray jArray = JArray.Parse(messagesJson);
            List<ChatMessage> result = new List<ChatMessage>();
            foreach (JObject jToken in jArray)
            {
                ChatMessage chatMessage = null;
                if (jToken.HasValues)
                {
                    chatMessage = new ChatMessage();
                    chatMessage.Content = null;
                    chatMessage.Role = jToken["role"].ToString();
                    // A message counts as a tool result only when it carries "tool_call_id". The
                    // same check sets both ToolId and IsTool.
                    chatMessage.ToolId = (jToken.ContainsKey("tool_call_id")) ? jToken["tool_call_id"].ToString() : null;
                    chatMessage.IsTool = jToken.ContainsKey("tool_call_id");
                }
                try
                {
                    // Content is stored as a JSON string. Plain prose is not a JSON array, so
                    // parsing fails with JsonReaderException and falls through to the text branch
                    // below.
                    JArray conversation = JArray.Parse(jToken["content"].ToString());
                    List<ChatMessageContent> content = new List<ChatMessageContent>();
                    foreach(JToken c in conversation)
                    {
                        if (c["type"].ToString() == "text")
                        {
                            // The value is read under the key named by the type, which here is
                            // "text". Empty text parts are dropped rather than stored.
                            if (!string.IsNullOrEmpty(c[(c["type"].ToString())].ToString()))
                            {
                                content.Add(new ChatMessageContent("text", c[(c["type"].ToString())].ToString(), c["href"]?.ToString(), c["file_id"]?.ToString()));
                            }
                        } else if(c["type"].ToString() == "image_url")
                        {
                            // The "image_url" value is turned back into text and parsed as an
                            // object, so it must be an object holding "url". Parts of any type
                            // other than text, image or video are skipped.
                            content.Add(new ChatMessageContent("image_url", JObject.Parse(c[(c["type"].ToString())].ToString())["url"].ToString(), c["href"]?.ToString(), c["file_id"]?.ToString()));
                        } else if (c["type"].ToString() == "video_url")
                        {
                            // The part's own "href" wins. Only when it is empty does the href
                            // nested inside the "video_url" object get used.
                            var videoUrl = string.IsNullOrEmpty(c["href"]?.ToString()) ? JObject.Parse(c[(c["type"].ToString())].ToString())["href"]?.ToString() : c["href"]?.ToString();
                            content.Add(new ChatMessageContent("video_url", JObject.Parse(c[(c["type"].ToString())].ToString())["url"].ToString(), videoUrl, c["file_id"]?.ToString()));
                        }
                    }
                    // Only the plain-text branch below copies "tool_calls". Messages whose content
                    // parses as a part array keep no tool calls.
                    chatMessage.Content = content.ToArray();
                    result.Add(chatMessage);
                }
                catch (JsonReaderException)
                {
                    // Non-array content is kept whole as the message's text through
                    // ChatMessage.SetTextContent.
                    chatMessage.Content = ChatMessage.SetTextContent(jToken["content"].ToString());
                    if(jToken.ContainsKey("tool_calls"))
                    {
                        chatMessage.ToolCalls = jToken["tool_calls"].ToString();
                    }
                    result.Add(chatMessage);
                }
                catch (Exception ex)
                {
                    // The results gathered so far are discarded. The caller gets only this error
                    // message, with the exception text as its content.
                    chatMessage.Content = ChatMessage.SetTextContent(ex.Message);
                    success = false;
                    return new List<ChatMessage>() { chatMessage };
                }
            }
            return result;
        }

        public static byte[] GetBinaryArrayFromFloats(float[] floatValues)
        {
            // Each float becomes four bytes in the machine's byte order, and the groups are
            // concatenated. For example, two floats give an eight-byte array that
            // GetFloatsFromBinaryArray reads back on the same platform.
            return floatValues.Select(f => BitConverter.GetBytes(f).ToList()).Aggregate((x,y)=> { x.AddRange(y); return x; }).ToArray();
        }

        public static float[] GetFloatsFromBinaryArray(byte[] binArray)
        {
            var floatsValues = new List<float>();
            // Reads one float per four bytes starting at offset 0, the inverse of
            // GetBinaryArrayFromFloats. For example, twelve bytes yield three floats.
            for(int index = 0; index < binArray.Length; index+=4)
            {
                floatsValues.Add(BitConverter.ToSingle(binArray, index));
            }
            return floatsValues.ToArray();
        }

        public static string ComposeWhereClause<T>(List<T> objects, string pName, string op, string clauseStatment, Func<T, object> valueFunc, Func<string, DbType, int, DbParameter> getParameter, out List<DbParameter> queryTable)
        {
            queryTable = new List<DbParameter>();
            var whereClause = string.Empty;
            for (int index = 0; index < objects.Count; index++)
            {
                whereClause += clauseStatment;

                // Appending the index keeps each parameter name unique within one clause. Any
                // prefix the database needs must already be part of pName.
                var pNameData = string.Format("{0}{1}", pName, index);
                whereClause += pNameData;

                // Every parameter is declared as a string of size 128, whatever valueFunc returns.
                // The factory callback supplies the provider-specific DbParameter.
                var param = getParameter.Invoke(pNameData, DbType.String, 128);
                param.Value = valueFunc.Invoke(objects[index]);
                queryTable.Add(param);

                // The operator goes only between terms, so the clause never ends with a dangling
                // operator.
                if (index + 1 != objects.Count)
                {
                    whereClause += " " + op + " ";
                }
            }

            return whereClause;
        }

        /// <summary>
        /// Same chain as the overload above, but each value's text is written straight into the
        /// SQL. For values 5 and 7 with "Id = " and "OR", the result is "Id = 5 OR Id = 7".
        /// </summary>
        public static string ComposeWhereClause<T>(List<T> objects, string op, string clauseStatment, Func<T, object> valueFunc)
        {
            var whereClause = string.Empty;
            for (int index = 0; index < objects.Count; index++)
            {
                whereClause += clauseStatment;

                // A null value appends nothing, which leaves the bare clauseStatment in that
                // position.
                whereClause += valueFunc.Invoke(objects[index])?.ToString();

                if (index + 1 != objects.Count)
                {
                    whereClause += " " + op + " ";
                }
            }

            return whereClause;
        }

        public static JObject CompletionRequestToResponsesRequest(JObject chatRequest)
        {
            if (chatRequest == null) throw new ArgumentNullException("chatRequest");

            var responsesRequest = new JObject();

            // model passed-through
            responsesRequest["model"] = chatRequest.Value<string>("model");

            // copy optional parameters
            CopyIfExists(chatRequest, responsesRequest, "temperature");
            // When both max_tokens and max_output_tokens are present, the second copy runs last,
            // so max_output_tokens wins.
            CopyIfExists(chatRequest, responsesRequest, "max_tokens", "max_output_tokens");
            CopyIfExists(chatRequest, responsesRequest, "max_output_tokens", "max_output_tokens");
            CopyIfExists(chatRequest, responsesRequest, "stream");

            // transform messages => input array
            var input = new JArray();

            // Chat Completions sends "messages" while Responses API consumes "input"
            var messages = chatRequest["messages"] as JArray;
            if (messages != null)
            {
                foreach (var msg in messages)
                {
                    var role = msg.Value<string>("role");
                    // System messages become top-level instructions. If there are several, each
                    // one overwrites the previous, so only the last survives.
                    if (role == "system")
                    {
                        responsesRequest["instructions"] = ExtractText(msg["content"]);
                    } else
                    {
                        if (role == "assistant")
                        {
                            var tool_calls = msg["tool_calls"] as JArray;
                            if (tool_calls != null)
                            {
                                var ExtractedContent = ExtractText(msg["content"]);
                                // The assistant's text is forwarded beside its tool calls unless
                                // it is an empty or whitespace-only string. Array content is
                                // always forwarded.
                                if (ExtractedContent.Type != JTokenType.String || !string.IsNullOrWhiteSpace(ExtractedContent.ToString()))
                                {
                                    input.Add(new JObject(){ ["role"] = "assistant", ["content"] = ExtractedContent });
                                }
                                foreach(var tool_call in tool_calls)
                                {
                                    // Each chat tool call becomes its own function_call item,
                                    // keyed by the call id. Missing arguments default to "{}".
                                    input.Add(new JObject() {["type"] = "function_call", ["call_id"] = tool_call.Value<string>("id"), ["name"] = tool_call["function"]?["name"], ["arguments"] = tool_call["function"]?["arguments"]?.ToString()??"{}" });
                                }
                                // Skips the generic role/content item below, so an assistant turn
                                // with tool calls is not added twice.
                                continue;
                            }
                        }
                        if(role == "tool")
                        {
                            // A tool reply is linked to its originating call through call_id,
                            // taken from the message's tool_call_id.
                            input.Add(new JObject() { ["type"] = "function_call_output", ["call_id"] = msg.Value<string>("tool_call_id"), ["output"] = ExtractText(msg["content"]) });
                        } else
                        {
                            input.Add(new JObject() { ["role"] = role, ["content"] = ExtractText(msg["content"]) });
                        }
                    }
                }
            }
            // Input is always set, even as an empty array when no messages were given.
            responsesRequest["input"] = input;

            // tools
            var tools = chatRequest["tools"] as JArray;
            if (tools != null)
            {
                responsesRequest["tools"] = ParseTools(tools);
            }

            // tool_choice
            if (chatRequest["tool_choice"] != null)
            {
                // tool_choice is passed through unchanged, with no conversion between the two
                // APIs' formats.
                responsesRequest["tool_choice"] = chatRequest["tool_choice"];
            }

            // reasoning_effort → reasoning.effort
            if (chatRequest["reasoning_effort"] != null)
            {
                responsesRequest["reasoning"] = new JObject()
                { ["effort"] = chatRequest.Value<string>("reasoning_effort") };
            }

            // verbosity → text.verbosity
            if (chatRequest["verbosity"] != null)
            {
                // Verbosity and response_format share one "text" object. Whichever runs first
                // creates it, and the other adds to it.
                if (responsesRequest["text"] == null)
                {
                    responsesRequest["text"] = new JObject();
                }
                responsesRequest["text"]["verbosity"] = chatRequest["verbosity"];
            }

            // response_format → text.format
            if (chatRequest["response_format"] != null)
            {
                if (responsesRequest["text"] == null)
                {
                    responsesRequest["text"] = new JObject();
                }
                // The json_schema object becomes text.format, and the type is then written into
                // that same object. Without json_schema, an empty object carries only the type.
                responsesRequest["text"]["format"] = chatRequest["response_format"]["json_schema"] ?? new JObject();
                responsesRequest["text"]["format"]["type"] = chatRequest["response_format"]["type"];
            }

            return responsesRequest;
        }

        /// <summary>
        /// converts chat message content into the Responses API input format
        /// </summary>
        /// <param name="contentToken"></param>
        /// <returns></returns>
        static JToken ExtractText(JToken contentToken)
        {
            // Missing content becomes an empty string, so every input item still has a content
            // value.
            if (contentToken == null) return string.Empty;
           
            if (contentToken.Type == JTokenType.String)
                return contentToken.ToString();
            
            var contentAsArray = contentToken as JArray;
            if(contentAsArray != null)
            {
                // When every part is text, the parts are joined into one string, one per line. For
                // example, parts "a" and "b" give "a" and "b" on separate lines. Trim then removes
                // outer whitespace. An empty array gives an empty string.
                bool AllText = true;
                string RawString = string.Empty;
                foreach (var item in contentAsArray)
                {
                    var itemType = item.Value<string>("type");
                    if (itemType != "text")
                    {
                        AllText = false;
                        break;
                    }
                    RawString += item.Value<string>("text") + @"
";
                }
                if (AllText)
                    return RawString.Trim();

                // A single non-text part switches to converting every part one by one. In that
                // case text parts are kept separate rather than joined.
                var ConvertedArray = new JArray();
                foreach (var item in contentAsArray)
                {
                    var itemType = item.Value<string>("type");
                    if (itemType == ("text"))
                    {
                        ConvertedArray.Add(new JObject() { ["type"] = "input_text", ["text"] = item.Value<string>("text") });
                    }
                    else if (itemType == "image_url")
                    {
                        // Takes the nested "url" when image_url is an object. Otherwise the
                        // image_url value itself is used.
                        ConvertedArray.Add(new JObject() { ["type"] = "input_image", ["image_url"] = item["image_url"]?["url"] ?? item["image_url"] });
                    }
                    else if (itemType == "input_file" || itemType == "file")
                    {
                        // When no "file" property exists, the whole part is placed under "file".
                        ConvertedArray.Add(new JObject() { ["type"] = "input_file", ["file"] = item["file"] ?? item });
                    }
                    else if (itemType == "video_url")
                    {
                        ConvertedArray.Add(new JObject() { ["type"] = "input_video", ["href"] = item["video_url"]?["href"], ["url"] = item["video_url"]?["url"] });
                    } else
                    {
                        // Unknown part types are copied unchanged, with DeepClone so the request's
                        // token is not shared.
                        ConvertedArray.Add(item.DeepClone());
                    }
                }
                return ConvertedArray;
            }
            // Non-string, non-array content, such as an object, is sent as its JSON text.
            return contentToken.ToString();
        }

        /// <summary>
        /// Chat-style function tools nest their definition under "function", while the Responses
        /// form keeps it at the top level. Only name, parameters and strict are lifted out.
        /// </summary>
        static JArray ParseTools(JArray chatTools)
        {
            var updatedTools = new JArray();
            foreach(var tool in chatTools)
            {
                if (tool.Value<string>("type") == "function")
                {
                    var func = tool["function"];
                    updatedTools.Add(new JObject()
                    {
                        ["type"] = "function",
                        ["name"] = func?["name"],
                        ["parameters"] = func?["parameters"],
                        ["strict"] = func?["strict"]
                    });
                } else
                {
                    // Non-function tools, for example built-in tool types, are passed through as
                    // deep copies.
                    updatedTools.Add(tool.DeepClone());
                }
            }
            return updatedTools;
        }

        static void CopyIfExists(JObject src, JObject dst, string srcName, string dstName = null)
        {
            // Only a missing key is skipped. A key present with JSON null is still copied. dstName
            // renames the key, as with max_tokens.
            if (src[srcName] != null)
                dst[dstName ?? srcName] = src[srcName];
        }

        /// <summary>
        /// Maps a Responses result back to Chat Completions form. All non-reasoning output items
        /// are merged into a single choice, joining text and collecting every tool call.
        /// </summary>
        public static JObject ResponsesResponseToCompletionResponse(JObject response)
        {
            if (response == null) throw new ArgumentNullException("response");

            // A missing output array yields an empty choices list. The result still carries id,
            // model and usage, and each token count defaults to 0 when absent.
            var output = response["output"] as JArray ?? new JArray();
            var choices = new JArray();
            var choiceIndex = 0;

            foreach (var item in output)
            {
                var type = item["type"]?.ToString();
                // Reasoning items have no Chat Completions counterpart and are dropped.
                if (type == "reasoning")
                    continue;

                // Only the first non-reasoning item's choice is kept, so the returned choice
                // always has index 0.
                var choice = new JObject { ["index"] = choiceIndex++, ["finish_reason"] = "stop" };

                if (type == "message")
                {
                    choice["message"] = ConvertMessage(item);
                } else if (type == "function_call")
                {
                    choice["message"] = ConvertFunctionCall(item);
                    // A function_call item makes the merged choice finish with "tool_calls";
                    // without one it finishes with "stop".
                    choice["finish_reason"] = "tool_calls";
                } else
                {
                    // Unrecognised output item types are surfaced as assistant text holding the
                    // item's raw JSON.
                    choice["message"] = new JObject { ["role"] = "assistant", ["content"] = item.ToString() };
                }
                // Later items are folded into the first choice rather than appended, so at most
                // one choice is returned.
                if (choices.Count == 0) choices.Add(choice); else MergeChoice((JObject)choices[0], choice);
            }

            // build Chat-Completions style response
            return new JObject
            {
                ["id"] = response["id"],
                ["object"] = "chat.completion",
                ["created"] = response["created_at"] ?? response["created"],
                ["model"] = response["model"],
                ["choices"] = choices,
                ["usage"] = new JObject
                {
                    ["prompt_tokens"] = response["usage"]?["input_tokens"] ?? 0,
                    ["completion_tokens"] = response["usage"]?["output_tokens"] ?? 0,
                    ["total_tokens"] = response["usage"]?["total_tokens"] ?? 0
                }
            };
        }

        /// <summary>
        /// Concatenates the message's text parts and gathers refusal text and embedded function
        /// calls. For parts "Hel" and "lo", content becomes "Hello".
        /// </summary>
        static JObject ConvertMessage(JToken item)
        {
            // normalize role
            var msg = new JObject { ["role"] = item["role"]?.ToString() ?? "assistant" };

            var fulltext = "";
            string refusalText = null;
            var toolCalls = new JArray();
            var contents = item["content"] as JArray;
            if (contents != null)
            {
                foreach(JToken content in contents)
                {
                    var type = content["type"]?.ToString();
                    if (type == "output_text")
                    {
                        fulltext += content["text"]?.ToString();
                    } else if(type == "refusal")
                    {
                        // Each refusal part overwrites the previous one, so only the last refusal
                        // text is kept.
                        refusalText = content["text"]?.ToString();
                    } else if (type == "function_call")
                    {
                        // Embedded calls use "id" here, unlike ConvertFunctionCall, which reads
                        // "call_id". A missing id is replaced by a new GUID.
                        toolCalls.Add(new JObject
                        {
                            ["id"] = content["id"]?.ToString() ?? Guid.NewGuid().ToString(),
                            ["type"] = "function",
                            ["function"] = new JObject { ["name"] = content["name"]?.ToString(), ["arguments"] = content["arguments"]?.ToString() ?? "{}" }
                        });

                    } else
                    {
                        // Other part types contribute text only when they have a "text" field.
                        if (content["text"] != null)
                        {
                            fulltext += content["text"]?.ToString();
                        }
                    }
                }
            }
            // Empty or whitespace-only text becomes JSON null, the same as a message with no text.
            msg["content"] = string.IsNullOrWhiteSpace(fulltext) ? null : fulltext;
            if (toolCalls.Count > 0)
            {
                msg["tool_calls"] = toolCalls;
            }
            if (!string.IsNullOrWhiteSpace(refusalText))
            {
                msg["refusal"] = refusalText;
            }
            return msg;
        }

        private static void MergeChoice(JObject target, JObject source)
        {
            var tMsg = (JObject)target["message"];
            var sMsg = (JObject)source["message"];
            var tText = (string)tMsg["content"];
            var sText = (string)sMsg["content"];
            // Text is joined with no separator. A null on either side keeps the other side's
            // value.
            if (sText != null) tMsg["content"] = tText == null ? sText : tText + sText;
            var sCalls = sMsg["tool_calls"] as JArray;
            if (sCalls != null)
            {
                // Creates the target's tool_calls array on first use. Source calls are then
                // appended in order.
                if (!(tMsg["tool_calls"] is JArray)) tMsg["tool_calls"] = new JArray();
                var tCalls = (JArray)tMsg["tool_calls"];
                foreach (var call in sCalls) tCalls.Add(call.DeepClone());
            }
            // A later refusal replaces an earlier one.
            if (sMsg["refusal"] != null) tMsg["refusal"] = sMsg["refusal"];
            // Once any merged item finishes with tool_calls, the merged choice keeps that finish
            // reason. A later "stop" does not reset it.
            if (source.Value<string>("finish_reason") == "tool_calls") target["finish_reason"] = "tool_calls";
        }

        /// <summary>
        /// Wraps one standalone function_call output item as an assistant message with a single
        /// tool call. Content is null so that MergeChoice leaves existing text untouched.
        /// </summary>
        static JObject ConvertFunctionCall(JToken item)
        {
            var msg = new JObject { ["role"] = "assistant", ["content"]=null };
            var toolCalls = new JArray();
            toolCalls.Add(new JObject
            {
                ["id"] = item["call_id"]?.ToString() ?? Guid.NewGuid().ToString(),
                ["type"] = "function",
                ["function"] = new JObject { ["name"] = item["name"]?.ToString(), ["arguments"] = item["arguments"]?.ToString() ?? "{}" }
            });
            msg["tool_calls"] = toolCalls;
            return msg;
        }
    }

    /// <summary>
    /// Holds a message together with two flags, ContinueLoop and IsError, that callers set and
    /// read. It has no behaviour of its own.
    /// </summary>
    public class ChatGPTProcessResult
    {
        public ChatMessage Message { get; set; }
        public bool ContinueLoop { get; set; }
        public bool IsError { get; set; }
    }
}
