/*
 * Answers a tool call by sending the tool's "web_query" value, together with the assistant's
 * search key and engine, as JSON to a search service, and returns a tool-role ChatMessage wrapped
 * in a ChatGPTProcessResult. When the response has a "knowledge_graph", each entry's link is
 * opened in headless Chrome through Playwright and the page's visible text is gathered; otherwise
 * a fixed no-results message is returned. ContinueLoop is set to false on a missing key or a
 * service error, so the caller's loop stops. It stays true for results and for the empty-response
 * error. One browser is launched per search and shared by every link, and all Playwright calls are
 * blocked on synchronously.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrisaVio.Assistant;
using Microsoft.Playwright;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BrisaVio.Services;
using BrisaVio.Utils;

namespace BrisaVio.Features
{
    /// <summary>
    /// Performs web searches for a ChatGPT assistant.
    /// </summary>
    public class WebSearch
    {
        /// <summary>
        /// Only pages that yield real text count toward this limit, and the loop breaks once the
        /// count exceeds it, so with 3 it stops after the fourth such page.
        /// </summary>
        private const int maxWebResults = 3;
        /// <summary>
        /// Sentinel that ExtractWebInfo returns when a page fails; it is compared against so that
        /// failed pages are not counted.
        /// </summary>
        private const string BLOCKED_CONTENT = "Blocked content";

        /// <summary>
        /// Performs web searches using the specified ChatGPT assistant and tool.
        /// </summary>
        /// <param name="mind">The BrisaVio object.</param>
        /// <param name="assistant">The ChatGPT assistant.</param>
        /// <param name="tool">The ChatGPT tool.</param>
        /// <param name="loopCounter">The loop counter.</param>
        /// <param name="toolId">The tool ID.</param>
        /// <param name="messages">The list of chat messages.</param>
        /// <returns>The ChatGPTProcessResult.</returns>
        public static async Task<ChatGPTProcessResult> SearchInWeb(
            BrisaVio mind,
            ChatGPTAssistant assistant,
            ChatGPTTool tool,
            int loopCounter,
            string toolId,
            List<ChatMessage> messages)
        {
            // The search text is read from the tool parameter named web_query.
            var queryData = tool.Parameters.FirstOrDefault(p => p.Name == "web_query").Value;
            // The result starts as a tool reply carrying the call's id and tool name, and it
            // continues the loop unless a branch below changes that.
            ChatGPTProcessResult result = new()
            {
                Message = new ChatMessage { IsTool = true, ToolId = toolId, Role = "tool", ToolName = tool.ToolName },
                ContinueLoop = true
            };

            // A blank or whitespace-only key returns a manual error before any network call is
            // made.
            if (string.IsNullOrEmpty(assistant.WebSearchKey.Trim()) || string.IsNullOrEmpty(assistant.WebSearchKey.Trim()))
            {
                result.ContinueLoop = false;
                result.IsError = true;
                result.Message.Content = ChatMessage.SetTextContent("Insufficient WebSearch configuration, validate assistant configuration or inform the user.");
                result.Message.IsManual = true;
                return result;
            }

            // The request is serialized without indentation and contains api_key, engine and the
            // query under "q".
            string jsonData = new JObject
            {
                ["api_key"] = assistant.WebSearchKey,
                ["engine"] = assistant.WebSearchEngine,
                ["q"] = queryData
            }.ToString(Formatting.None);

            // A handler supplied by the host replaces the default APIService call and receives the
            // same JSON string.
            string aditionalData = mind.WebSearchHandler != null ? await mind.WebSearchHandler(jsonData) : await APIService.GetWebSearch(jsonData);

            var data = JObject.Parse(aditionalData);

            // One known quota message is replaced by a friendlier text, and any other error
            // message is passed through unchanged.
            if (data.ContainsKey("error"))
            {
                result.IsError = true;
                string error = data["error"]["message"].ToString();
                if (error == "This account's usage in this billing cycle has exceeded the soft cap which is 100% of the hard cap.")
                {
                    result.Message.Content = ChatMessage.SetTextContent("The query could not be processed because the user has exceeded the maximum web search capacity.");
                }
                else
                {
                    result.Message.Content = ChatMessage.SetTextContent(error);
                }
                result.ContinueLoop = false;
            }
            else if (!string.IsNullOrWhiteSpace(aditionalData))
            {
                // The fixed prefix is followed by the extracted page text or by the no-results
                // message.
                result.Message.Content = ChatMessage.SetTextContent("Query results 3 pages max: " + ExtractWebKnowledge(data));
            }
            else
            {
                result.IsError = true;
                result.Message.Content = ChatMessage.SetTextContent("Unable to connect with the request, try again later.");
            }

            return result;
        }

        private static string ExtractWebKnowledge(JObject json)
        {
            string textTotal = "";
            int maxRecursos = 0;

            if (json.ContainsKey("knowledge_graph"))
            {
                IBrowser browser = null;
                IPlaywright playwright = null;
                try
                {
                    // CreateAsync is waited on with .Result because this method is synchronous.
                    playwright = Playwright.CreateAsync().Result;

                    BrowserTypeLaunchOptions options = new()
                    {
                        Headless = true,
                        Channel = "chrome"
                    };

                    try
                    {
                        // A launch failure returns install instructions as the text, and the
                        // finally block still disposes Playwright.
                        browser = playwright.Chromium.LaunchAsync(options).Result;
                    }
                    catch (Exception)
                    {
                        return "Browser is not installed, run this command: playwright install chromium";
                    }

                    // Blocked and empty results are still appended with their separators; they are
                    // only left out of the count.
                    foreach (var resource in json["knowledge_graph"])
                    {
                        var text = ExtractWebInfo(browser, resource);
                        textTotal += "\r\n"+ text+"\r\n-----\r\n"; ;
                        if(text != String.Empty && text != BLOCKED_CONTENT)
                        {
                            maxRecursos++;
                        }
                        if(maxRecursos > maxWebResults)
                        {
                            break;
                        }
                    }
                    return textTotal;
                }
                catch (Exception exc)
                {
                    // Errors are returned as text that includes the full exception, so the caller
                    // receives them as search content rather than as a thrown exception.
                    return "Knowledge Query error " + exc;
                }
                finally
                {
                    // The finally block runs on every return inside the try, so the browser is
                    // closed and Playwright disposed once they have been created.
                    browser?.CloseAsync().GetAwaiter().GetResult();
                    playwright?.Dispose();
                }
            }
            // This message is returned when the response has no knowledge_graph.
            return ChatGPTAssistant.NoResultsFromWebMsg;
        }

        private static string ExtractWebInfo(IBrowser browser, JToken resource)
        {
            // An entry without a "link" gives null here and is treated as empty.
            string link = resource["link"]?.ToString();

            // Links ending in ".pdf" are skipped and return an empty string, which the caller does
            // not count.
            if (!string.IsNullOrWhiteSpace(link) && !link.EndsWith(".pdf"))
            {                
                var page = browser.NewPageAsync().Result;
                try
                {
                    // Only DOMContentLoaded is awaited, so text added later by scripts may be
                    // missing.
                    page.GotoAsync(link, new() { WaitUntil = WaitUntilState.DOMContentLoaded }).GetAwaiter().GetResult();
                    string visibleText = page.EvaluateAsync<string>(@"() => document.body.innerText").Result;

                    if (!string.IsNullOrEmpty(visibleText))
                    {
                        return "Source URL: " + link + "\r\nContent: \r\n" + visibleText;
                    }
                    // Empty visible text is returned as it is, and the caller does not count it.
                    return visibleText;
                }
                catch
                {
                    // Any navigation or evaluation failure is reported as BLOCKED_CONTENT.
                    return BLOCKED_CONTENT;
                }
            }
            else
                return string.Empty;


        }

    }
}
