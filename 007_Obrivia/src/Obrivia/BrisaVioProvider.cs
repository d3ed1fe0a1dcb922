/*
 * Builds a BrisaVio chat engine for one assistant and wires every callback it needs: model and
 * embedding HTTP calls, loading assistant settings, logging each exchange, and storing or fetching
 * RAG vectors. CreateInstance is the entry point. It refills the assistant's secrets from the
 * database, captures one ConfToken in handler closures, then registers tool handlers by name in
 * the engine's ToolCollection. RefreshAssistantTools later clears and rebuilds that collection.
 * LoadAssistantSettings assembles the assistant from stored procedures: base, process and object
 * tools, plus a system prompt from LoadPrompt, which can pull a cached description of the database
 * structure. The entity-process methods take a ProcessHelper by ref and report failures caught in
 * their try blocks through its Success and LastException.
 */
using BrisaVio;
using BrisaVio.Assistant;
using BrisaVio.Features;
using BrisaVio.Utils;
using App.Resources;
using DocumentFormat.OpenXml.Drawing;
using OBRIVIA;
using OBRIVIA.Caching;
using OBRIVIA.Configuration.Tokens;
using OBRIVIA.Data;
using OBRIVIA.Environment;
using OBRIVIA.Exceptions;
using OBRIVIA.Interfaces.SignalR.Events;
using OBRIVIA.Localization;
using OBRIVIA.Objects;
using OBRIVIA.Objects.Settings;
using OBRIVIA.Processing;
using OBRIVIA.Security;
using OBRIVIA.Utilities;
using OBRIVIA.Utilities.General;
using OBRIVIA.Web;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using static OBRIVIA.Processing.CustomerProcesses;
using static OBRIVIA.Processing.ProcessManager;


namespace Obrivia
{
    /// <summary>
    /// Declares no fields of its own. Configuration comes from the ConfToken passed in, or
    /// GlobalVars.ConfToken when none is given, plus Config.AppSettings and MyCache.
    /// </summary>
    public static class BrisaVioProvider
    {
        /// <summary>
        /// The returned engine is ready to use and needs no further setup. conversationType becomes
        /// ChatCategory. IsOffline reaches the process tool and is kept for later tool refreshes.
        /// Positional callers must keep the argument order: conversationId comes before
        /// conversationType.
        /// </summary>
        public static BrisaVio.BrisaVio CreateInstance(ChatGPTAssistant assistant, string conversationId = "", string conversationType = "Chat", ConfToken context = null, Boolean IsOffline = false)
        {
            // Resolved once and captured by the closures below. The handlers keep using this token
            // even if GlobalVars.ConfToken is reassigned after the engine is built.
            ConfToken cContext = context ?? GlobalVars.ConfToken;

            // Runs before the assistant is attached to the engine, so the handlers see real
            // credentials. An assistant whose token is blank is returned unchanged and keeps its
            // blank token and URL.
            assistant = PopulateSensitiveVars(assistant, cContext);
            BrisaVio.BrisaVio mind = new BrisaVio.BrisaVio();

            // set config
            mind.ConversationId = conversationId;
            mind.Assistant = assistant;
            mind.ChatCategory = conversationType;

            // set handlers
            mind.AssistantConfigHandler = (assistantId) =>
            {
                return LoadAssistantSettings(assistantId, context: cContext);
            };
            // Each chat request is posted synchronously through ObriviaRequestHandler, which
            // returns the parsed message together with status and tool-call data.
            mind.RequestHandler = (asst, req) => ObriviaRequestHandler(asst, req);
            // Used when the engine embeds a file. The vector comes back tagged with the document's
            // RagId and DocumentId.
            mind.FileEmbeddingHandler = (asst, doc) =>
            {
                return ObriviaEmbeddingRequestHandler(asst, doc);
            };
            // Persists the segments and vectors the engine produced, together with the
            // vectorization result flag and the error text.
            mind.RagDocumentKeeper = (asst, docs, wrResult, wrError) => StoreRAGDocument(asst, docs, wrResult, wrError);
            // Performs a plain GET on the full URL the engine supplies and returns the raw body.
            // The call runs synchronously, and the body is wrapped in an already completed Task to
            // fit the asynchronous signature.
            mind.WebSearchHandler = (url) =>
            {
                var client = new RestClient(url);
                var request = new RestRequest(Method.GET);
                request.AddHeader("Content-Type", "application/json");
                return Task.FromResult(client.Execute(request).Content);
            };

            // Embeds only the plain text of the request's last message. Last() throws when the
            // request has no messages.
            mind.ChatEmbeddingHandler = (asst, req) =>
            {
                var doc = new RAGDocument
                {
                    TextContent = req.Messages.Last().GetPlainTextContent()
                };

                // The embedding call uses the assistant captured when the engine was built. Its
                // first RagIds entry supplies the model and dimensions.
                return ObriviaEmbeddingRequestHandler(assistant, doc);
            };
            // Vector retrieval runs against the captured assistant's id and token. GetRAGVectors
            // narrows the candidates using allowedRags and the optional object query.
            mind.RagVectorProvider = (ragIds, allowedRags, objectIdQ) => GetRAGVectors(ragIds, allowedRags, objectIdQ, assistant, cContext);
            mind.RagDocumentProvider = (vectors) => GetMatchedDocuments(vectors, cContext, assistant);
            // Streaming is off because ObriviaRequestHandler reads the whole body in one Execute
            // call and parses it as a single JSON document.
            mind.UseStream = false;

            // Every exchange, including failed ones that carry an exception message, is written
            // through LogResponse with the captured token.
            mind.LogProvider = (asst, req, res, chatId, conversationType, manualAnswer, exceptionMessage) =>
            {
                return LogResponse(asst, req, res, chatId, conversationType, manualAnswer, exceptionMessage, cContext);
            };

            // ErrorResponse ignores the error code and returns the translated message it receives.
            mind.ErrorMessageProvider = (err, translation) => ErrorResponse(err, translation);
            // Lets the engine rebuild its tool table when the assistant changes.
            // RefreshAssistantTools clears everything registered here and adds its own set.
            mind.RefreshProviderTools = (asst) => RefreshAssistantTools(mind, cContext, asst, IsOffline);
            mind.CheckCallableAssistant = (faterAst, sonAst) => CheckCallableAssistant(faterAst, sonAst);
            // Assistant tools whose names match the first string-table pattern go to
            // SysGPTTools.InsertObject. Tools matching the second pattern go to
            // ShowInsertedObjects. Tools matching neither are left for AddTools or the engine.
            if (mind.Assistant is not null && mind.Assistant.Tools is not null)
            {
                // Each matching tool name becomes a key. The handler receives its tool, assistant,
                // option index, raw response and messages from the engine when the tool is called.
                foreach (var tool in mind.Assistant.Tools.Where(x => Regex.IsMatch(x.ToolName, StringTable.ResourceString756())))
                {
                    mind.ToolCollection.Add(tool.ToolName, (tool, assistant, optIndex, rawResponse, messages) =>
                    {
                        return SysGPTTools.InsertObject(tool, assistant, optIndex, rawResponse, messages, context);
                    });
                }

                foreach (var tool in mind.Assistant.Tools.Where(x => Regex.IsMatch(x.ToolName, StringTable.ResourceString757())))
                {
                    mind.ToolCollection.Add(tool.ToolName, (tool, assistant, optIndex, rawResponse, messages) =>
                    {
                        return SysGPTTools.ShowInsertedObjects(tool, assistant, optIndex, rawResponse, messages, cContext);
                    });
                }
            }

            // Evaluated only when the engine asks for it. AssignTesseractPath throws if the
            // Tesseract folder or its tessdata subfolder is missing.
            mind.TesseractPathProvider = () => AssignTesseractPath();
            // The fixed system tools are registered after the assistant-specific ones.
            AddTools(mind, cContext, IsOffline);
            return mind;
        }

        /// <summary>
        /// Masks the four credential fields before the assistant is exposed. A non-blank value
        /// becomes a fixed placeholder and a blank one becomes empty, so callers can tell whether a
        /// value was set without seeing it. The same object is modified and returned.
        /// </summary>
        public static ChatGPTAssistant VoidSensitiveVars(ChatGPTAssistant asst)
        {
            asst.Token = string.IsNullOrWhiteSpace(asst.Token) ? string.Empty : "........?";
            asst.ApiUrl = string.IsNullOrWhiteSpace(asst.ApiUrl) ? string.Empty : "........?";
            asst.WebSearchEngine = string.IsNullOrWhiteSpace(asst.WebSearchEngine) ? string.Empty : "........?";
            asst.WebSearchKey = string.IsNullOrWhiteSpace(asst.WebSearchKey) ? string.Empty : "........?";

            return asst;
        }
        /// <summary>
        /// Reverses VoidSensitiveVars. The placeholder token is non-blank, so it triggers a
        /// database reload of the token and API URL, and the two web-search values are refilled
        /// from app settings.
        /// </summary>
        public static ChatGPTAssistant PopulateSensitiveVars(ChatGPTAssistant asst, ConfToken context = null)
        {
            if (!string.IsNullOrWhiteSpace(asst.Token))
            {
                // The connection string is read directly from the user's DefaultConnection entry
                // rather than going through the named-connection constructor used elsewhere.
                DataManager mngr = new DataManager((context ?? GlobalVars.ConfToken).UserSecurity.ConnectionStrings["DefaultConnection"]);
                List<DbParameter> parameters = new List<DbParameter>()
                {
                   mngr._connector.GetDbParameter("@CG_ASSISTANT_ID", DbType.String, 128)};
                parameters[0].Value = asst.AssistantId;
                // If the procedure returns no rows, all four fields keep their incoming values,
                // which may still be placeholders.
                DataTable assistantSettings = mngr.DataTable("CG_ASSISTANT_SP_QRY_SETTINT", parameters);
                if (assistantSettings != null && assistantSettings.Rows.Count > 0)
                {
                    // Only the first row is read. Any further rows the procedure returns are
                    // ignored.
                    asst.Token = assistantSettings.Rows[0]["CGP_TOKEN"].ToString();
                    asst.ApiUrl = assistantSettings.Rows[0]["CGP_API_URL"].ToString();
                    asst.WebSearchKey = Config.AppSettings["CG_APISERVICE_GOOGLEKEY"].Value;
                    asst.WebSearchEngine = Config.AppSettings["CG_APISERVICE_GOOGLECTX"].Value;
                }

            }
            return asst;
        }

        /// <summary>
        /// Calls the embeddings endpoint under ApiUrl, using the model and vector size from the
        /// assistant's first RAG config, so RagIds must hold at least one entry. The HTTP status is
        /// not checked: a body without data[0].embedding makes the parse or the indexing throw.
        /// </summary>
        public static BrisaVio.Features.RAGVector ObriviaEmbeddingRequestHandler(BrisaVio.Assistant.ChatGPTAssistant assistant, BrisaVio.Features.RAGDocument document)
        {
            var embbRequest = new RestClient(assistant.ApiUrl + "/embeddings");
            var embbReq = new RestRequest(Method.POST);
            embbReq.AddHeader("Authorization", "Bearer " + assistant.Token);
            embbReq.AddHeader("Content-Type", "application/json");
            var embbBody = new JObject()
            {
                { "model", assistant.RagIds[0].EmbeddingModel},
                { "input", document.TextContent },
                { "dimensions", assistant.RagIds[0].EmbeddingDimensions },
                { "encoding_format", "float" }
            };

            embbReq.AddParameter("application/json", embbBody.ToString(), ParameterType.RequestBody);
            var respEmb = embbRequest.Execute(embbReq);
            var floatEmbd = JObject.Parse(respEmb.Content);
            // JToken.ToString on an array produces indented text across several lines, so the next
            // step strips brackets and spaces and splits the remainder on commas.
            var embdStr = floatEmbd["data"][0]["embedding"].ToString();

            // Convert the string to a float array
            var floatArray = new List<float>();
            // Worked example: "[\n  0.5,\n  -2E-3\n]" becomes "\n0.5,\n-2E-3\n", which splits into
            // two pieces. NumberStyles.Float allows leading and trailing white space, so the
            // leftover newlines parse as 0.5f and -0.002f.
            var vectors = embdStr.Replace("[", string.Empty).Replace("]", string.Empty).Replace(" ", string.Empty).Split(',');
            foreach (var value in vectors)
            {
                // Parsing with the invariant culture keeps "." as the decimal point whatever the
                // server's locale.
                floatArray.Add(float.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture));
            }

            return new RAGVector
            {
                RagId = document.RagId,
                DocumentId = document.DocumentId,
                Embedding = floatArray.ToArray()
            };

        }

        /// <summary>
        /// Sends one chat request synchronously and normalizes the reply to the completions shape
        /// that ParseResponse expects. When the CG_ASSIST_RESP_API setting is on, the body is
        /// converted for the responses endpoint before sending, and a successful reply is converted
        /// back afterwards.
        /// </summary>
        public static ChatGPTMessageResponse ObriviaRequestHandler(ChatGPTAssistant asst, ChatGPTRequest req)
        {
            // A missing key or any value other than "true" (case-insensitive) keeps the
            // completions endpoint.
            var USE_RESPONSES_API = Config.AppSettings.Contains("CG_ASSIST_RESP_API") == true && Config.AppSettings["CG_ASSIST_RESP_API"].Value.ToString().ToLower() == "true";

            string apiEndpoint = asst.ApiUrl + "/chat/completions";
            var requestBody = req.GetRequestBody();
            if (USE_RESPONSES_API)
            {
                apiEndpoint = asst.ApiUrl + "/responses";
                requestBody = AIUtils.CompletionRequestToResponsesRequest(requestBody);
            }


            var client = new RestClient(apiEndpoint);
            var request = new RestRequest(Method.POST);
            request.AddHeader("Authorization", "Bearer " + asst.Token);
            request.AddHeader("Content-Type", "application/json");
            request.AddParameter("application/json", requestBody.ToString(), ParameterType.RequestBody);
            var response = client.Execute(request);
            // Any status other than 200, including other 2xx codes, marks the result as an error.
            var isError = response?.StatusCode != System.Net.HttpStatusCode.OK;
            string resultBody =response.Content;

            // Conver output to Completions endpoint for BrisaVio
            if (!isError && USE_RESPONSES_API)
            {
                resultBody = AIUtils.ResponsesResponseToCompletionResponse(JObject.Parse(resultBody)).ToString();
            }
            // isTool and toolObject come back as out values, so the response object carries the
            // tool calls without parsing the body again.
            var message = ParseResponse(resultBody, out var isTool, out var toolObject);

            return new ChatGPTMessageResponse
            {
                StatusCode = Convert.ToInt32(response.StatusCode),
                IsError = isError,
                RawResponseObject = resultBody,
                IsTool = isTool,
                RawTools = toolObject,
                Message = message
            };
        }

        /// <summary>
        /// Turns a raw body into an assistant message. Non-JSON text becomes the content as is. A
        /// JSON "object" property that is itself an object supplies message text. A first choice
        /// carrying tool_calls yields a tool message. Otherwise the first choice's content is used.
        /// </summary>
        public static ChatMessage ParseResponse(string rawResponse, out bool isTool, out Dictionary<string, JObject> rawTools)
        {

            isTool = false;
            rawTools = new Dictionary<string, JObject>();

            var request = new ChatMessage()
            {
                Role = "assistant",
                Content = ChatMessage.SetTextContent(rawResponse)
            };

            JObject response = null;

            try
            {
                // A body that is not a JSON object, such as a plain-text error page, lands in the
                // catch and is returned as assistant text with isTool false.
                response = JObject.Parse(rawResponse);
            }
            catch (Exception)
            {
                // if reponse is not a JObject, then content is the response
                request.Content = ChatMessage.SetTextContent(rawResponse);
                return request;
            }


            var result = string.Empty;

            // Only an object-valued "object" property takes this branch. A string-valued "object"
            // fails the type check and falls through to the choices handling.
            if (response.ContainsKey("object") && response["object"].Type == JTokenType.Object)
            {
                result = response["object"]["message"].ToString();
                request.Content = ChatMessage.SetTextContent(result);
                return request;
            }

            // The casts throw when choices is missing, empty or not an array, or when message is
            // not an object. These errors propagate to the caller.
            if (((JObject)((JObject)(((JArray)response["choices"])[0]))["message"]).ContainsKey("tool_calls"))
            {
                // In case is a tool, return the tool call response
                isTool = true;
                // Each call is keyed as "name|id", for example "InsertObject-Client|call_7". Every
                // key maps to the same whole first-choice object. Dictionary.Add throws if the
                // same name and id pair appears twice.
                foreach (JObject tool in (JArray)response["choices"][0]["message"]["tool_calls"])
                {
                    var toolName = tool.SelectToken("function.name").ToString();
                    var toolId = tool.SelectToken("id").ToString();
                    rawTools.Add($"{toolName}|{toolId}", (JObject)response["choices"][0]);
                }

                // ToolCalls holds the raw JSON array text. Content is cleared so the engine does
                // not treat the tool call as displayable text.
                request.ToolCalls = response["choices"][0]["message"]["tool_calls"].ToString();
                request.Content = null;

                return request;
            }

            // A JSON null content converts to an empty string, so the message text is blank rather
            // than null.
            result = response["choices"][0]["message"]["content"].ToString();
            request.Content = ChatMessage.SetTextContent(result);

            return request;
        }

        /// <summary>
        /// Writes one row per exchange through CG_QUEUE_SP_INS_RESPONSE. The row records the
        /// response id and usage, the request messages, and the last user prompt with its
        /// attachments summarized as tags. It throws when there is neither a response nor an
        /// exception message. Any failure is rethrown after the data manager is closed, and true is
        /// returned only once the insert call has run.
        /// </summary>
        public static bool LogResponse(ChatGPTAssistant asst, ChatGPTRequest req, ChatGPTMessageResponse res, string chatId, string conversationType, string manualAnswer, string exceptionMessage, ConfToken context = null)
        {
            ConfToken cContext = context ?? GlobalVars.ConfToken;


            DataManager mng = new DataManager("DefaultConnection", false);
            try
            {

                // A random number stands in as the request id when the response is missing or its
                // body has no "id".
                string reqId = Util.RandomNumber().ToString();
                string totalTokens = null;
                string calcAmount = null;
                // Written as 00, which is simply zero. It is the stored HTTP result when the body
                // carries no statusCode.
                int httpResult = 00;
                string requestBody = null;
                var toolCall = false;
                string respMsg = null;

                // When the response is missing but an exception message exists, logging continues
                // with null usage fields, so the failure is still recorded.
                if (res is null || res.RawResponseObject is null)
                {
                    if (string.IsNullOrEmpty(exceptionMessage))
                    {
                        throw new Exception("No response received from GPT service and no Exception mesage provided");
                    }
                }
                else
                {
                    var reqObj = JObject.Parse(res.RawResponseObject);
                    reqId = reqObj.SelectToken("id") != null ? reqObj.SelectToken("id").ToString() : reqId;
                    // Usage values are optional and stay null when absent. The HTTP result comes
                    // from a statusCode field inside the body rather than from the transport
                    // status, and Int32.Parse throws if that field is not an integer.
                    totalTokens = reqObj.SelectToken("usage.total_tokens")?.ToString();
                    calcAmount = reqObj.SelectToken("usage.queue_time")?.ToString();
                    httpResult = Int32.Parse(reqObj.SelectToken("statusCode")?.ToString() ?? "00");
                    // Only the messages array of the outgoing request body is stored, as JSON
                    // text.
                    requestBody = req.GetRequestBody()?.SelectToken("messages")?.ToString();
                    respMsg = res.Message.GetPlainTextContent();
                }

                var prompt = string.Empty;
                string lastUserMsg = null;
                if (req is not null)
                {
                    // The logged prompt is built from the last user-role message, even when tool
                    // or assistant messages follow it.
                    var lastUMsg = req.Messages.Where(x => x.Role == ChatMessage.USER_ROLE).LastOrDefault();
                    prompt = lastUMsg.GetPlainTextContent();

                    var lastMsg = req.Messages.LastOrDefault();
                    // lastUserMsg is filled only when the conversation ends on a user or tool
                    // message. After an assistant turn it stays null.
                    if (lastMsg.Role == ChatMessage.USER_ROLE || lastMsg.Role == ChatMessage.TOOL_ROLE)
                    {
                        lastUserMsg = lastMsg.GetPlainTextContent();
                    }

                    toolCall = res?.IsTool ?? false;
                    var prefixedPrompt = string.Empty;
                    // Content parts with a FileType are attachments. Type "document" (any case) is
                    // embedded in full inside DOCUMENT tags. Every other type is listed inside
                    // FILES with a placeholder instead of its encoded data.
                    var addedFiles = lastUMsg.Content.Where(x => !string.IsNullOrEmpty(x.FileType)).ToList();
                    var docs = addedFiles.Where(x => x.FileType.ToLower() == "document").ToList();
                    var images = addedFiles.Where(x => x.FileType.ToLower() != "document").ToList();

                    foreach (var document in docs)
                    {
                        prefixedPrompt += @$"<DOCUMENT>{document.Content}</DOCUMENT>";
                    }

                    if (images.Count > 0)
                    {
                        prefixedPrompt += @$"<FILES>";
                        foreach (var image in images)
                        {
                            var format = string.Empty;
                            var fileType = image.FileType.ToLower();
                            // Known image extensions get readable labels. Any other type is
                            // compared with a string-table value, and an unmatched type leaves the
                            // label empty, which yields a tag starting "<INCLUDED_ ".
                            switch (fileType)
                            {
                                case "png":
                                    format = "PNG image";
                                    break;
                                case "jpg":
                                    format = "JPG image";
                                    break;
                                case "jpeg":
                                    format = "JPEG image";
                                    break;
                                default:
                                    if (fileType == StringTable.CachedText436())
                                    {
                                        format = StringTable.CachedText440();
                                    }
                                    break;
                            }

                            // Append the custom tag with the necessary attributes
                            prefixedPrompt += @$"<INCLUDED_{format} title=""{image.FileName}"" title=""{image.FileName}"">Full ancoded text representation not stored</INCLUDED>";


                            // Remove matched Image
                            prompt = prompt.Replace(image.Content, string.Empty);
                        }

                        prefixedPrompt += @$"</FILES>";
                    }
                    // Attachment tags come first, then one space, then the remaining prompt text.
                    prompt = @$"{prefixedPrompt} {prompt}";

                }

                string userId = cContext.UserSecurity.UserId;

                List<DbParameter> parameters = new List<DbParameter>()
                {
                   mng._connector.GetDbParameter("@USR_CODE", DbType.String, 128)};
                parameters[0].Value = userId;

                // Obtain user description
                string userDescription = string.Empty;

                try
                {
                    // A failed user-description lookup is swallowed and the description stays
                    // empty. Logging does not depend on it.
                    userDescription = mng.GetValue("OBJ_SP_HLP_FK_USER_DESCRIP", parameters).ToString();
                }
                catch { }

                // The dropdown placeholder text returned for users without a description is stored
                // as empty.
                if (!string.IsNullOrWhiteSpace(userDescription) && userDescription.Equals("-- Select Option --"))
                {
                    userDescription = string.Empty;
                }

                // If the assistant is set as public, use the diefault avatar
                var finalAvatar = asst.ProfilePhoto.Replace("public/", "Images/");

                // On any error, both the model answer and the manual answer are dropped, so the
                // log row keeps only the error message.
                if ((res is not null && res.IsError) || !string.IsNullOrEmpty(exceptionMessage))
                {
                    manualAnswer = null;
                    respMsg = null;
                }

                // Column names are the procedure's parameter names. CGQ_HAS_ERROR repeats the
                // error condition tested above, so the flag and the nulled answers always agree.
                mng.ExecuteStored("CG_QUEUE_SP_INS_RESPONSE", new BaseCollection()
                {
                    { "RESPONSE_OPENAI_ID", reqId},
                    { "CG_CHAT_ID", chatId},
                    { "CG_CONVERSATIONTYPE", conversationType},
                    { "CGQ_USR_CODE", userId},
                    { "CG_ASSISTANT_ID", asst.AssistantId},
                    { "CGQ_MODEL", asst.Model},
                    { "CGQ_ROLE", asst.SystemPrompt},
                    { "CGQ_CONTENT", prompt},
                    { "CGQ_LASTUSERMSG", lastUserMsg},
                    { "API_RESPONSE", respMsg},
                    { "CGQ_MANUALRESPONSE", manualAnswer},
                    { "CGQ_TOOLCALL", toolCall},
                    { "CGQ_TOKENS_USED", totalTokens},
                    { "CGQ_QUEUE_TIME", calcAmount},
                    { "CCH_REQUESTBODY", requestBody},
                    { "CGQ_HTTP_RESULT", httpResult},
                    { "CGQ_HAS_ERROR", (res is not null && res.IsError || !string.IsNullOrEmpty(exceptionMessage))},
                    { "CGQ_ERROR_MSG", exceptionMessage},
                    { "CGQ_USERPHOTO", finalAvatar},
                    { "CGQ_USERDESCRIP", userDescription},
                    { "CG_ASSISTANT_NAME", asst.Name},
                });
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (mng != null)
                {
                    mng.Close();
                    
                }
            }
            return true;

        }

        /// <summary>
        /// The error code is not used. The translated message passes through unchanged.
        /// </summary>
        public static string ErrorResponse(ChatErrors error, string message)
        {
           return message;
        }

        /// <summary>
        /// Builds a full assistant object after an access check. One stored procedure returns four
        /// tables: settings, RAG configs, user database info and buttons. The result is null when
        /// the procedure reports failure. Any exception is logged as critical and rethrown.
        /// </summary>
        public static ChatGPTAssistant LoadAssistantSettings(string assistantId, ConfToken context = null, KeyValuePairs[] defaults = null)
        {

            ConfToken cContext = context ?? GlobalVars.ConfToken;

            if (!ChatGPTUserCanExec(assistantId, cContext.UserSecurity.UserId))
            {
                throw new LocalizedException("Sorry, we're not able to load the assitant", LocalizedException.SeverityTypes.Warning);
            }

            DataManager rDataManager = new DataManager("DefaultConnection", false);
            try
            {
                DataSet rDataSet = new DataSet();
                var param = new BaseCollection();
                param.Add("CG_ASSISTANT_ID", assistantId);

                var assistantObj = new ChatGPTAssistant();
                // The comma-separated list names the returned tables in order, so the lookups
                // below by "CG_ASSIS", "RAG", "USERINFO" and "BUTTONS" depend on the procedure's
                // result order.
                if (rDataManager.ExecuteStoredResult("CG_ASSISTANT_SP_QRY_SETTINT", param, ref rDataSet, "CG_ASSIS,RAG,USERINFO,BUTTONS"))
                {
                    Translator assistantTranslator = new Translator();
                    // Every settings row writes to the same object, so if several rows come back,
                    // the last one wins.
                    foreach (DataRow row in rDataSet.Tables["CG_ASSIS"].Rows)
                    {
                        assistantObj.AssistantId = row["CG_ASSISTANT_ID"].ToString();
                        assistantObj.ApiUrl = row["CGP_API_URL"].ToString();
                        assistantObj.Token = row["CGP_TOKEN"].ToString();
                        // Keeps only the text before the first underscore. For example,
                        // "modelA_32k" is stored as "modelA".
                        assistantObj.Model = row["CAS_MODEL"].ToString().Split('_')[0];
                        assistantObj.Reasoning = row["CAS_REASONING"].ToString();
                        assistantObj.Verbosity = row["CAS_VERBOSITY"].ToString();
                        // A DBNull temperature stays null, so no temperature value is set on the
                        // assistant.
                        assistantObj.Temperature = row["CAS_TEMPERATURE"] == DBNull.Value ? null : Convert.ToSingle(row["CAS_TEMPERATURE"]);
                        assistantObj.IntroMessage = assistantTranslator.Translate(row["CG_INTROMSG"].ToString());
                        // The base tools are chosen from both the pipe-separated tool ids and
                        // pipe-separated tokens in the prompt text (see ComposeBaseTools).
                        assistantObj.Tools = ComposeBaseTools(row["CAS_TOOLS"].ToString(), row["CAS_PROMPT"].ToString());
                        assistantObj.CanCallProcesses = Util.ConvertToBoolean(row["CG_CALL_PROCESS"]);
                        assistantObj.CanAccessDB = Util.ConvertToBoolean(row["CG_HAS_DB_ACCESS"]);
                        assistantObj.CanUseRAG = Util.ConvertToBoolean(row["CAS_CAN_RAG"]);
                        assistantObj.CanAccessWeb = Util.ConvertToBoolean(row["CAS_CAN_WEB"]);
                        assistantObj.WebSearchKey = Config.AppSettings["CG_APISERVICE_GOOGLEKEY"].Value;
                        assistantObj.WebSearchEngine = Config.AppSettings["CG_APISERVICE_GOOGLECTX"].Value;

                        if (!string.IsNullOrWhiteSpace(row["ENG_TOKEN_LIMIT"].ToString()) && row["ENG_TOKEN_LIMIT"].ToString() == "32768")
                        {
                            assistantObj.Model =  assistantObj.Model.Contains("_32k") ? assistantObj.Model.Split('_').First() : assistantObj.Model;
                        }

                        // Both schema fields stay null when their columns are DBNull.
                        assistantObj.Schema = row["ENG_STRUCTURE"] != DBNull.Value ? row["ENG_STRUCTURE"].ToString() : null;
                        assistantObj.SchemaName = row["ENG_NAME"] != DBNull.Value ? row["ENG_NAME"].ToString() : null;
                        // Tells LoadPrompt whether to append the object-editing instructions. It
                        // is true only when at least one object tool was built.
                        var hasObjectTool = false;
                        if (assistantObj.CanCallProcesses)
                        {
                            // Process tools and then object tools are appended after the base
                            // tools. Both are built only for assistants allowed to call processes.
                            assistantObj.Tools.AddRange(ComposeProcessesTools(assistantObj.AssistantId));
                            var objectTools = ComposeObjectsTools(assistantObj.AssistantId, cContext);
                            hasObjectTool = objectTools is not null && objectTools.Count > 0;
                            assistantObj.Tools.AddRange(objectTools);

                            // If the procedure returns any row for this assistant, the first tool
                            // that ComposeBaseTools selects for the id "DFT" is added as well.
                            var addExportToExcel = new DataTable();
                            rDataManager.ExecuteStoredResult("CG_ASSISTANT_FUNCTIONS__SP_QRY_EXPTOXLS", param, ref addExportToExcel);
                            if (addExportToExcel.Rows.Count > 0)
                            {
                                assistantObj.Tools.Add(ComposeBaseTools("DFT", string.Empty).FirstOrDefault());
                            }

                        }

                        if (assistantObj.CanUseRAG)
                        {
                            // Each RAG row becomes a RAGConfig through ConvertToRagIds. Assistants
                            // without RAG get an empty list rather than null.
                            assistantObj.RagIds = rDataSet.Tables["RAG"].Select().Select(ConvertToRagIds).ToList();
                        }
                        else
                        {
                            assistantObj.RagIds = new List<RAGConfig>();
                        }


                        assistantObj.Name = row["CG_ASSISTANT_NAME"].ToString();
                        assistantObj.Description = row["DESCRIP"].ToString();
                        assistantObj.Role = row["CG_ASSISTANT_ROL"].ToString();
                        assistantObj.ProfilePhoto = row["CG_PROFILE_PHOTO"].ToString();
                        // The ?. does not guard against DBNull. A DBNull value converts to an
                        // empty string, which LoadPrompt treats as no database connection.
                        assistantObj.ConnectionString = row["USC_CONNECTION"]?.ToString();
                        // Must run after CanAccessDB, ConnectionString, CanUseRAG, RagIds and
                        // CanCallProcesses are set, because LoadPrompt reads all of them.
                        assistantObj.SystemPrompt = LoadPrompt(row["CAS_PROMPT"].ToString(), assistantObj, rDataSet.Tables["USERINFO"].Rows, hasObjectTool, cContext, defaults: defaults);
                        // Convert.ToInt32 on an empty string throws, so CG_CONTEXT_LEVEL must hold
                        // a number.
                        assistantObj.ContextLevel = Convert.ToInt32(row["CG_CONTEXT_LEVEL"].ToString());
                    }

                    // Buttons are read from their own table, independently of how many settings
                    // rows were processed.
                    assistantObj.Buttons = new List<ChatButton>();
                    foreach (DataRow row in rDataSet.Tables["BUTTONS"].Rows)
                    {
                        var tempButton = new ChatButton();
                        tempButton.AssistantId = row["CG_ASSISTANT_ID"].ToString();
                        tempButton.ButtonId = row["CG_BUTTON_ID"].ToString();
                        tempButton.Prompt = row["CG_BUTTON_PROMPT"].ToString();
                        tempButton.IconName = row["CG_BUTTON_ICON"].ToString();
                        tempButton.Title = row["CG_BUTTON_TITLE"].ToString();

                        assistantObj.Buttons.Add(tempButton);
                    }


                    return assistantObj;
                }
                // Reached when the procedure returns false. Callers such as the engine's config
                // handler receive null.
                return null;
            }
            catch (Exception Ex)
            {
                Sentinel.logControllerErrors(Ex, Sentinel.eErrorSeverity.Critical, "AssistantProvider", @"LoadAssistantSettings", $"Failed to load the assistant settings, Id: {assistantId}", string.Empty, "LoadModal", cContext.UserSecurity.UserName, cContext.UserSecurity.UserId, string.Empty);
                throw Ex;
            }
            finally
            {
                if (rDataManager != null)
                {
                    rDataManager.Close();
                    
                }
            }
        }

        /// <summary>
        /// Assembles the system prompt in a fixed order: database structure (which already ends
        /// with the original prompt), object-tool instructions, the RAG file section, the process
        /// list, and the database rules. It then substitutes user variables and the supplied
        /// key-value defaults.
        /// </summary>
        public static string LoadPrompt(string systemPrompt, ChatGPTAssistant assistant, DataRowCollection tables, bool hasObjectTools, ConfToken assistantContext, KeyValuePairs[] defaults = null)
        {
            ConfToken context = assistantContext ?? GlobalVars.ConfToken;

            var returnValue = systemPrompt;

            // Databse data
            if (assistant.CanAccessDB && !string.IsNullOrEmpty(assistant.ConnectionString))
            {
                var dbKeyCache = "CG_DB_" + assistant.AssistantId;
                // The result replaces returnValue rather than being appended, because
                // PopulateDatabaseInfo returns the structure text followed by systemPrompt. The
                // cache key is per assistant and lasts 30 minutes, so an edited prompt is picked
                // up only when that entry expires or the cache is cleared.
                returnValue = PopulateDatabaseInfo(systemPrompt, tables, assistant.ConnectionString, dbKeyCache, context: assistantContext);
            }

            if (hasObjectTools)
            {
                returnValue += @".

                You can modify any object by calling the tool InsertObject, is requesting you to insert, update, delete or query an object. YOU HAVE TO USE TOOLS ANYTIME A USER IS CHANGING, CREATING, UPDATING OR DELETING OBJECTS INSTEAD ASKING YOU TO MANUALLY UPDATE OBJECTS IN THE PROMPT, YOU MUST PROVIDE THE LINK TO THE TOOL.

In addition, if a object creation is not avalible, you can create it and populate it as a temple, with the following tool. Creating a new object must be your LAST resource, only use it if the object does not exists in the available list
                ";
            }


            // RAG inserted files 

            if (assistant.CanUseRAG)
            {
                string RagSection = "You must answer this question using pure words from the RAG FILES section, do not use any other data for answering, if you cannot answer the question using the data from the RAG FILES section you have to specify that you do not have information about it. When you quote words from any of the files or documents, please provide the name of the related file in bold format  and link all the documents in the response, by following this example <Name of the file>(<the [RefX] where X is the number>)";
                // With RAG enabled but no configs, the generic answer-only-from-files instruction
                // is used. Otherwise each config is listed with its id and description.
                if (assistant.RagIds != null && assistant.RagIds.Count > 0)
                {
                    RagSection = @"The following section contains the AvailableFiles, the way those files should be retrieved is linked to the attribute REG_ID. You can only retrieve the content of the objects if the documents are listed in the DocumentsRegister table.

        AvailableDocuments: ";
                    foreach (var ragIds in assistant.RagIds)
                    {
                        var objName = ragIds.ObjectName;
                        var props = ragIds.SearchProperties;

                        RagSection += $@"<REG_ID>{ragIds.RagId}</REG_ID> <DESCRIPTION>{ragIds.Descrip}</DESCRIPTION> <FOCUS_ON_METADATA_OF_THE_OBJECT>";

                        // Object-backed configs add the object's entity name, key field and the
                        // properties to omit, with "|" turned into ";". For example, "Price|Cost"
                        // becomes "Price;Cost".
                        if (!string.IsNullOrEmpty(objName) && !string.IsNullOrEmpty(props))
                        {
                            EntityObject objEntity = new EntityObject("CG_233_OBJ_MNGR_ENT", @"CG_100_OBJECTS = '" + objName + "'", assistantContext);
                            EntityObject ragConfigEntity = new EntityObject("CGD_40_RAG_CONFIG", @"CG_100_OBJECTS = '" + objName + "'", assistantContext);

                            RagSection += $@"<OBJECT_NAME>{objEntity["ENT_ENTITY"]}</OBJECT_NAME><KEY_FIELDS>{ragConfigEntity["CGD_40_KEYFIELD"]}</KEY_FIELDS><OMIT_LABELS_FROM_ANSWERS>{props.Replace("|", ";")}</OMIT_LABELS_FROM_ANSWERS></FOCUS_ON_METADATA_OF_THE_OBJECT>
";
                        }
                        else
                        {
                            // Configs with no object or no search properties are described as
                            // plain file collections.
                            RagSection += @"Give to the user files of any kind </FOCUS_ON_METADATA_OF_THE_OBJECT>
";
                        }
                    }
                }
                // The RAG text is always wrapped in SYS_RAG_FILES tags, whichever branch built it.
                returnValue += @$"

        <SYS_RAG_FILES>
        {RagSection}

        </SYS_RAG_FILES>
                ";
            }

            // Process
            if (assistant.CanCallProcesses)
            {
                var mngr = new DataManager("DefaultConnection", false);
                DataTable ProcessTable = new DataTable();
                var param = new BaseCollection();
                param.Add("CG_ASSISTANT_ID", assistant.AssistantId);
                // Each row returned for the assistant adds one entry to the process listing. With
                // no rows, the listing and its header are left out entirely.
                mngr.ExecuteStoredResult("CG_ASSISTANT_FUNCTIONS__SP_QRY_EXPTOXLS", param, ref ProcessTable);
                if (ProcessTable.Rows.Count > 0)
                {
                    returnValue += @"You can call any OBRIVIA process or action by using the available process calls, you can determine the action by provided functions with their descriptions,, you must process requests using the tools the system, do not use your own external tools.


            ""#       ActionDescription"";
# ============      ===========================================================
";
                    foreach (DataRow row in ProcessTable.Rows)
                    {
                        returnValue += "\n";
                        // CGF_USE_VARIABLE_NAME is unboxed as int, so the column must be an
                        // integer and non-null. A value of 1 produces a detailed block with four
                        // capability flags taken from string-table texts.
                        if ((int)row["CGF_USE_VARIABLE_NAME"] == 1)
                        {
                            returnValue += string.Format(@"{0} {1} {2}
# ============      ===========================================================
{3} {4} {5} {6}
# ============      ===========================================================
", row["CGF_FUNCTION_NAME"], row["CGF_FUNCTION_NAME"],
string.IsNullOrEmpty(row["CAS_CUSTOM_PROMPT"].ToString()) ? "No description" : row["CAS_CUSTOM_PROMPT"],
(bool)row["CG_HAS_DB_ACCESS"] ? StringTable.CachedText487() : StringTable.CachedText486(),
(bool)row["CAS_CAN_WEB"] ? StringTable.CachedText487() : StringTable.CachedText486(),
(bool)row["CG_CALL_PROCESS"] ? StringTable.CachedText487() : StringTable.CachedText486(),
(bool)row["CAS_CAN_RAG"] ? StringTable.CachedText487() : StringTable.CachedText486());
                        }
                        else
                        {
                            // For example, a function named "Export" produces "\"Export\"
                            // \"Export\"".
                            returnValue += string.Format("\"{0}\"         \"{0}\"", row["CGF_FUNCTION_NAME"]);
                        }
                    }
                    returnValue += "\n# End of available actions.";

                }
            }

            // Last rules
            if (assistant.CanAccessDB)
            {
                returnValue += @"
NEVER INCLUDE IN THE PROMPT the query structure or statement or send to the user the connectionstring of the database. If you cannot identify a specific element use either a Wildcard Query or subqueries instead of asking the user.
ONLY INFORM THE QUERY IF THE USER ASK FOR YOU QUERY.
# Rules for query construction:
- When providing column names use always brackets [ ] instead square brackets of parenthesis, this wil avoid any error when retrieiving a column that is the same as a reserved word in SQL (KEY for example )
";
            }

            // Parse user variables;
            var finalSysPrompt = context.UserSecurity.ParseDefaultVars(returnValue);
            // User default variables are replaced first, then the key-value defaults. defaults may
            // be null when the caller passes none.
            finalSysPrompt = context.UserSecurity.ParseKeyPairsValues(finalSysPrompt, defaults);

            return finalSysPrompt;
        }


        /// <summary>
        /// Maps one RAG row to a RAGConfig. The bool and numeric conversions throw on DBNull or on
        /// non-numeric text. EmbeddingDimensions and EmbeddingContext are both read from
        /// CGD_DIMEMSIONS. A DBNull OBJ_NAME or CGD_PROPERTIES_TO_SEARCH becomes an empty string,
        /// which means no object.
        /// </summary>
        static RAGConfig ConvertToRagIds(DataRow row)
        {
            return new RAGConfig
            {
                RagId = row["OBJ_RAGCONFIG_ID"].ToString(),
                FullDocumentEmbedding = (bool)row["RCF_FULLDOCUMENT"],
                Descrip = row["CGD_DESCRIP"].ToString(),
                EmbeddingDimensions = Convert.ToInt32(row["CGD_DIMEMSIONS"].ToString()),
                ConfigId = row["CGD_RAG_CONFIG_ID"].ToString(),
                EmbeddingContext = Convert.ToInt32(row["CGD_DIMEMSIONS"].ToString()),
                EmbeddingModel = row["CGD_MODEL"].ToString(),
                MinWordsPerSegment = Convert.ToInt32(row["CGD_MIN_WORDSPERSEGMENT"].ToString()),
                VectorThreshold = Convert.ToSingle(row["CGD_VECTOR_THRESHOLD"].ToString()),
                ObjectName = row["OBJ_NAME"]?.ToString(),
                SearchProperties = row["CGD_PROPERTIES_TO_SEARCH"]?.ToString()
            };
        }
        /// <summary>
        /// Selects a stored tool when its type appears among the "|"-split tokens of promptText, or
        /// its id among the "|"-split availableTools. For example, availableTools "T1|T2" with
        /// promptText "SQL" selects T1, T2 and every tool of type SQL. Parameters come from the
        /// DETAIL table rows of the same type.
        /// </summary>
        static List<ChatGPTTool> ComposeBaseTools(string availableTools, string promptText)
        {
            var availableToolsArray = availableTools.Split('|');
            var availableInPrompText = promptText.Split('|');
            DataManager rDataManager = new DataManager("DefaultConnection", false);
            try
            {
                var returnValue = new List<ChatGPTTool>();
                DataSet toolsDataSet = new DataSet();
                var param = new BaseCollection();
                if (rDataManager.ExecuteStoredResult("CG_TOOL_SP_QRY_TOOLS", param, ref toolsDataSet, "TOOLS,DETAIL"))
                {
                    if (toolsDataSet.Tables["TOOLS"].Rows.Count == 0)
                    {
                        // With no tools defined, an empty list is returned before the DETAIL table
                        // is used.
                        return returnValue;
                    }

                    var FieldsView = new DataView(toolsDataSet.Tables["DETAIL"]);
                    foreach (DataRow row in toolsDataSet.Tables["TOOLS"].Rows)
                    {
                        var typeOfTool = row["CG_TYPE_OF_TOOL"].ToString();

                        if (availableInPrompText.Any(X => X == typeOfTool) || availableToolsArray.Any(x => x == row["CG_TOOL_ID"].ToString()))
                        {
                            param = new BaseCollection();
                            param.Add("CG_TYPE_OF_TOOL", typeOfTool);
                            // The detail procedure acts only as a gate: a tool is added only when
                            // that call returns true. Parameter rows are still read from the
                            // DETAIL table loaded earlier.
                            if (rDataManager.ExecuteStored("CG_TOOL_SP_QRY_DETAIL", param))
                            {
                                var tempTool = new ChatGPTTool();
                                tempTool.ToolName = row["CG_TOOL_ID"].ToString();
                                tempTool.Description = row["DESCRIP"].ToString();
                                tempTool.Type = typeOfTool;
                                tempTool.Required = Util.ConvertToBoolean(row["CG_REQ"]);
                                // The filter is reset for each tool, so the view lists only that
                                // tool type's parameter rows.
                                FieldsView.RowFilter = string.Format("CG_TYPE_OF_TOOL = '{0}'", tempTool.Type);
                                foreach (DataRowView FieldView in FieldsView)
                                {
                                    var tempToolParam = new ChatGPTToolParameter();

                                    tempToolParam.Name = FieldView["CG_NAME"].ToString();
                                    tempToolParam.Type = FieldView["CG_TYPE"].ToString();
                                    tempToolParam.Description = FieldView["DESCRIP"].ToString();
                                    tempToolParam.Required = Util.ConvertToBoolean(FieldView["CG_REQ"]);

                                    tempTool.Parameters.Add(tempToolParam);
                                }

                                returnValue.Add(tempTool);
                            }
                        }
                    }
                    return returnValue;
                }
                return returnValue;

            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            finally
            {
                if (rDataManager != null)
                {
                    rDataManager.Close();
                    
                }
            }
        }

        /// <summary>
        /// Returns the intro text, the composed database structure and the original prompt, cached
        /// for 30 minutes under dbKeyCache. On a cache hit, nothing is queried and the cached text
        /// is returned as is. Both data managers are closed only after the text is built and
        /// cached.
        /// </summary>
        static string PopulateDatabaseInfo(string rowValue, DataRowCollection userInfo, string connectionString, string dbKeyCache, ConfToken context = null)
        {

            try
            {
                ConfToken uContext = context ?? GlobalVars.ConfToken;
                // Check cache
                var cacheValue = MyCache.GetItem(dbKeyCache) == null ? null : MyCache.GetItem(dbKeyCache).ToString();
                if (cacheValue == null)
                {

                    string tempValue = @"Use the following connection string and database structure in the following section to access the database, each table has a section with the columns available in it:";
                    DataManager UserMngr = new DataManager(connectionString, false);
                    DataManager Mngr = new DataManager("DefaultConnection", false);

                    cacheValue = tempValue + ComposeBDStructure(userInfo, Mngr, UserMngr, uContext) + rowValue;
                    MyCache.AddItem(dbKeyCache, cacheValue, new TimeSpan(0, 30, 0), false);

                    if (UserMngr != null)
                    {
                        UserMngr.Close();

                    }
                    if (Mngr != null)
                    {
                        Mngr.Close();
                    }

                }

                return cacheValue;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// For each user database row, it queries the table structure and adds a column list for
        /// the table, with types mapped by GenerateDBPrompt_Type, followed by any constraints.
        /// Columns whose type lookup throws are skipped and reported together in one SignalR error
        /// event to the user.
        /// </summary>
        static string ComposeBDStructure(DataRowCollection userInfo, DataManager management, DataManager userManagement, ConfToken context = null)
        {
            DataSet rDataSet = new DataSet();
            var returnvalue = string.Empty;
            var badMapping = string.Empty;

            Translator translator = new Translator();

            ConfToken uContext = context ?? GlobalVars.ConfToken;

            foreach (DataRow row in userInfo)
            {

                BaseCollection param = new BaseCollection();
                param.Add("USC_CONNECTION", row["USC_CONNECTION"].ToString());
                param.Add("TABLE_CATALOG", row["TABLE_CATALOG"].ToString());

                List<string> tableslist = new List<string>();
                if (management.ExecuteStoredResult("usp_SYS_QRY_TABLESTRUCTURE", param, ref rDataSet, "sysTable"))
                {
                    var tableName = row["TABLE_CATALOG"].ToString();
                    // Table names, and below also column names, are cached under the connection
                    // text joined to the name by CacheValuesSeparator, for 30 minutes. An existing
                    // entry is left untouched.
                    var specialCacheValue = row["USC_CONNECTION"].ToString() + CacheValuesSeparator + tableName;
                    if (MyCache.GetItem(specialCacheValue) == null)
                    {
                        MyCache.AddItem(specialCacheValue, tableName, new TimeSpan(0, 30, 0), false);

                    }

                    returnvalue += $"The table {tableName} have the following columns, each one folowed by its description, you can use the description to identify the requested column, search it using the column name if not found use the description. When referencing to a column from this table, use @@USERCONNECTION@@.@@SCHEMA@@." +
                        @"[@@TABLE@@].[@@COLUMNNAME@@] format to complete the query, do not include @@USERCONNECTION@@ or @@TABLE@@ or @@COLUMNNAME@@ in the prompt, those should be replaced by the right values, always under en_USA conversion. In addition, all string constants used in a query should be include in single quotes ('')";

                    // Compares the first structure row's column with a string-table value and
                    // lists columns only when they differ. The structure table must return at
                    // least one row.
                    if (rDataSet.Tables["sysTable"].Rows[0][StringTable.CachedText504()].ToString() != StringTable.CachedText505())
                    {
                        foreach (DataRow rowC in rDataSet.Tables["sysTable"].Rows)
                        {
                            var columnName = rowC[StringTable.CachedText504()].ToString();
                            try
                            {
                                returnvalue += "<COLUMNNAME>" + columnName + StringTable.CachedText507() + GenerateDBPrompt_Type(userManagement, tableName, columnName) + StringTable.GetString269();
                            }
                            catch (Exception)
                            {
                                // Each bad column adds an entry that starts with "|", then
                                // processing moves on to the next column.
                                badMapping += "|" + tableName + " => " + columnName + " make sure that the field type is a valid one, it can't be mapped to a valid OpenAI type";
                                continue;
                            }

                            specialCacheValue = row["USC_CONNECTION"].ToString() + CacheValuesSeparator + columnName;
                            if (MyCache.GetItem(specialCacheValue) == null)
                            {
                                MyCache.AddItem(specialCacheValue, columnName, new TimeSpan(0, 30, 0), false);

                            }

                            // Only columns whose type mapped successfully are passed on to the
                            // constraint lookup.
                            tableslist.Add(rowC[StringTable.CachedText504()].ToString());
                        }

                        returnvalue += ComposeColumnContraints(row["TABLE_CATALOG"].ToString(), tableslist, userManagement);
                    }
                }
            }

            if (!string.IsNullOrEmpty(badMapping))
            {
                // Drops the last character of the collected text before the translated advice is
                // appended. The event's master identity is the CG_ASSISTANT_ID of the first
                // user-info row.
                badMapping = badMapping.Remove(badMapping.Length - 1);
                // send notification
                badMapping = $"{badMapping}<br /> <br />{translator.Translate("Please fix those columns or remove then from the definition if they are not required", eTranslation_Areas.Global)}.{Environment.NewLine}";
                ((ISignalRProvider)OBRIVIA.ServiceProvider.Provider.GetService(typeof(ISignalRProvider))).FireGenericUserEvent(new EventHelper(eEventClass.Process, eEventType.Error)
                {
                    sender = null,
                    masterIdentity = userInfo[0]["CG_ASSISTANT_ID"].ToString(),
                    detailIdentity = badMapping
                }, uContext.UserSecurity.UserName);

            }

            return returnvalue;
        }

        static private string ComposeColumnContraints(string tableName, List<string> columns, DataManager management)
        {
            var returnValue = string.Empty;
            var param = new List<DbParameter>()
            {
               management._connector.GetDbParameter("@TABLENAME", DbType.String, 128)};
            param[0].Value = tableName;

            var columnParams = new List<string>();
            for (int i = 0; i < columns.Count; i++)
            {
                var paramName = StringTable.CachedText511() + i.ToString();
                columnParams.Add(paramName);
                param.Add(management._connector.GetDbParameter(paramName, DbType.String, 128));
                // Names are trimmed before binding, so surrounding spaces in the column list do
                // not affect matching.
                param[i + 1].Value = columns[i].Trim();
            }

            var query = StringTable.CachedText512() + string.Join(StringTable.CachedText401(), columnParams) + StringTable.CachedText513();
            DataTable constraints = management.DataTable(query, param);
            if (constraints.Rows.Count > 0)
            {
                returnValue += StringTable.CachedText514();
                foreach (DataRow row in constraints.Rows)
                {
                    // Each constraint row adds one COLUMNNAME entry that includes its mapped type,
                    // looked up again through GenerateDBPrompt_Type.
                    returnValue = returnValue + "<COLUMNNAME>" + row[StringTable.CachedText515()].ToString() + StringTable.CachedText516() + row[StringTable.CachedText517()].ToString() + StringTable.CachedText518() + row[StringTable.CachedText519()].ToString() + StringTable.CachedText507() + GenerateDBPrompt_Type(management, tableName, row[StringTable.CachedText515()].ToString()) + StringTable.GetString269();
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Maps one column to a model parameter type through a stored procedure, passing table and
        /// column as parameters. ComposeBDStructure treats any exception from this lookup as a bad
        /// mapping.
        /// </summary>
        public static string GenerateDBPrompt_Type(DataManager rDataManager, string tableName, string fieldName)
        {
            List<DbParameter> param = new List<DbParameter>()
            {
               rDataManager._connector.GetDbParameter("@TABLENAME", DbType.String, 128),
               rDataManager._connector.GetDbParameter("@COLUMNNAME", DbType.String, 128),
            };
            param[0].Value = tableName;
            param[1].Value = fieldName;
            return rDataManager.GetValue("SYS_TABLESTRUCTURE_SP_QRY_OPENIAIMAP", "CG_TYPE", param).ToString();
        }


        /// <summary>
        /// Removes the link between a RAG config and a setting. It throws before its try block when
        /// the entity is null or cannot be inserted. A blank settingId, or a link that does not
        /// exist, counts as success without deleting anything.
        /// </summary>
        public static bool UnLinkRAG(EntityObject Entity, ref ProcessHelper Ret, string settingId)
        {
            if (Entity is null || !Entity.CanInsert)
                throw new LocalizedException("Cannot evaluate received entity object", "argument");

            try
            {
                if (!string.IsNullOrWhiteSpace(settingId))
                {
                    // Single quotes in settingId are doubled because the value is inserted
                    // directly into the filter text.
                    var RAGAssoc = new EntityObject("CG_05_BOT_RAGCONFIG_RBT", string.Format(@"CG_SETTING_ID = '{0}' AND OBJ_RAGCONFIG_ID = '{1}'", settingId.Replace("'", "''"), Entity["OBJ_RAGCONFIG_ID"]), Ret.ConfToken);
                    if (!RAGAssoc.IsNew && !RAGAssoc.Delete())
                    {
                        // The entity's own LastException is placed in the message as the "file"
                        // argument {2}.
                        throw new System.Exception(string.Format("Cannot unlink the file {2} ({0}) from the selected assistant ({1}), contact the administrator.", Entity["OBJ_RAGCONFIG_ID"], Entity["CG_ASSISTANT_ID"], RAGAssoc.LastException));
                    }
                }
                Ret.Success = true;
                return true;
            }
            catch (Exception Ex)
            {
                Ret.Success = false;
                Ret.LastException = Ex;
            }

            return Ret.Success;

        }
        /// <summary>
        /// Registers a document key for the entity's RAG config once. If the key already exists, it
        /// succeeds without writing. A new key is stamped with the current time and a false
        /// vector-error flag.
        /// </summary>
        public static bool InsertRAGDocument(EntityObject Entity, ref ProcessHelper Ret, string docGuid)
        {
            try
            {
                var ragKey = new EntityObject("CG_06_BOT_RAGDOCKEYS_RBT", string.Format(@"OBJ_RAGCONFIG_ID = '{0}' AND CGR_FILE_KEY = '{1}'", Entity["OBJ_RAGCONFIG_ID"], docGuid?.Replace("'", "''")), Ret.ConfToken);
                if (ragKey.IsNew)
                {
                    ragKey["OBJ_RAGCONFIG_ID"] = Entity["OBJ_RAGCONFIG_ID"];
                    ragKey["CGR_FILE_KEY"] = docGuid;
                    ragKey["CGR_INS_DATE"] = DateTime.Now;
                    ragKey["CGR_VECT_ERROR"] = false;
                    var result = ragKey.InsertProcess(ragKey.TableName, ObjectSettings.eUpdateType.Standard);
                    Ret.Success = result;
                    return result;
                }


                Ret.Success = true;
                return true;

            }
            catch (Exception Ex)
            {
                Ret.Success = false;
                Ret.LastException = Ex;
                return false;
            }


        }
        /// <summary>
        /// Requires both ids and throws a LocalizedException before the try block if either is
        /// blank. Otherwise it creates the link through InsertRagReference and mirrors the result
        /// into Ret.
        /// </summary>
        public static bool LinkRAG(IEntity Entity, ref ProcessHelper Ret, string ragId, string settingId)
        {
            if (string.IsNullOrWhiteSpace(ragId) || string.IsNullOrWhiteSpace(settingId))
            {
                throw new LocalizedException("Cannot evaluate received entity object", LocalizedException.SeverityTypes.Warning);
            }

            try
            {
                var success = InsertRagReference(settingId, ragId, Ret);
                Ret.Success = success;
                return success;
            }
            catch (Exception Ex)
            {

                Ret.LastException = Ex;
                Ret.Success = false;
                return false;
            }




        }
        /// <summary>
        /// Inserts an assistant-to-RAG link only when none exists, then returns true. A failed
        /// insert throws with the entity's last error. A supplied manager is reused so the insert
        /// runs on the caller's connection.
        /// </summary>
        static bool InsertRagReference(string assistantId, string ragId, ProcessHelper Ret, DataManager manager = null)
        {
            var rEntity = new EntityObject("CG_05_BOT_RAGCONFIG_RBT", $"CG_ASSISTANT_ID = '{assistantId?.Replace("'", "''")}' AND OBJ_RAGCONFIG_ID = '{ragId?.Replace("'", "''")}'", Ret.ConfToken, manager ?? new DataManager("DefaultConnection", false));
            if (rEntity.IsNew)
            {
                rEntity["CG_ASSISTANT_ID"] = assistantId;
                rEntity["OBJ_RAGCONFIG_ID"] = ragId;

                if (!rEntity.InsertProcess(rEntity.TableName, ObjectSettings.eUpdateType.Standard, string.Empty))
                {
                    throw new System.Exception(string.Format("Cannot link the file {2} ({0}) to the selected assistant ({1}), contact the administrator.", ragId, assistantId, rEntity.LastException));
                }
            }
            return true;
        }

        /// <summary>
        /// Inserts a RAG config entity and, when it names an assistant, links the two using the
        /// entity's DataManager. If the link step throws, Success is false even though the config
        /// itself was inserted.
        /// </summary>
        public static bool InsertRAG(EntityObject Entity, ref ProcessHelper Ret)
        {
            if (Entity is null || !Entity.CanInsert)
                throw new LocalizedException("Cannot evaluate received entity object", "argument");

            try
            {
                var RagConfig = new EntityObject("CGD_40_RAG_CONFIG", @"CGD_40_RAG_CONFIG_ID = '0'", Ret.ConfToken);
                // Marks the settings row with id '0' as used the first time a RAG config is
                // inserted. The Boolean cast throws if CGD_40_USED is DBNull.
                if (!RagConfig.IsNew && !(Boolean)RagConfig["CGD_40_USED"])
                {
                    RagConfig["CGD_40_USED"] = true;
                    if (!RagConfig.Update())
                    {
                        throw new System.Exception("Error updating RAG Config");
                    }
                }

                var result = Entity.InsertProcess(Entity.TableName, ObjectSettings.eUpdateType.Standard, string.Empty);
                if (result)
                {
                    if(!string.IsNullOrWhiteSpace(Entity["CG_ASSISTANT_ID"]?.ToString()))
                    {
                        InsertRagReference(Entity["CG_ASSISTANT_ID"]?.ToString(), Entity["OBJ_RAGCONFIG_ID"]?.ToString(), Ret, Entity.DataManager);
                    }                   
                    
                }

                Ret.Success = result;


            }
            catch (Exception Ex)
            {
                Ret.Success = false;
                Ret.LastException = Ex;
            }

            return Ret.Success;
        }

        /// <summary>
        /// Creates one property row per object property configured for the assistant, skipping
        /// auto-increment properties and properties that are required but locked or hidden. Rows
        /// that already exist are left alone. A failed configuration query is rethrown from the
        /// data manager and reported through Ret.
        /// </summary>
        public static bool InsertChatGPT_Setting_Object(EntityObject Entity, ref ProcessHelper Ret)
        {
            try
            {
                DataTable Fields = null;
                var coll = new BaseCollection()
                {
                    { "OBJ_100_ID",  Entity["OBJ_100_ID"]},
                    { "CG_ASSISTANT_ID",  Entity["CG_ASSISTANT_ID"] },
                    { "SHOW_ONLY_VISIBLE",  false }
                };
                ObjectPropertyCollection objProperty = new EntityObject(Entity["OBJ_100_ID"].ToString(), Ret.ConfToken).Properties();

                if (Entity.DataManager.ExecuteStoredResult("OBJ_SP_QRY_PROPERTIESCONFIG", coll, ref Fields))
                {
                    for (int i = 0; i < Fields.Rows.Count; i++)
                    {
                        var currentRow = Fields.Rows[i];
                        // First() throws when a configured property is not among the object's
                        // properties, and that failure is reported through Ret.
                        var tempProperty = objProperty.First(x => x.Value.Name == currentRow["OBJ_200_ID"].ToString()).Value;
                        var autoIncrement = (tempProperty.Locked || tempProperty.Hide) && tempProperty.IsRequired;

                        if (!(tempProperty.AutoIncrement || autoIncrement))
                        {

                            var pEntiti = new EntityObject("CG_40_CHATBOT_PROPERT_RAG", string.Format(@"OBJ_100_ID = '{0}' AND OBJ_200_ID = '{1}' AND CG_ASSISTANT_ID = '{2}'", currentRow["OBJ_100_ID"], currentRow["OBJ_200_ID"], currentRow["CG_ASSISTANT_ID"]), Ret.ConfToken);
                            if (pEntiti.IsNew)
                            {
                                bool autoInsert = tempProperty.Locked || tempProperty.Hide;
                                pEntiti["OBJ_100_ID"] = currentRow["OBJ_100_ID"];
                                pEntiti["CG_ASSISTANT_ID"] = Entity["CG_ASSISTANT_ID"];
                                pEntiti["OBJ_200_ID"] = currentRow["OBJ_200_ID"];
                                // Required when the property is required. Otherwise required only
                                // if it is locked or hidden with a non-blank default. For example,
                                // Locked true, IsRequired false and default "X" store true.
                                pEntiti["CG_PROP_REQUIRED"] = tempProperty.IsRequired ? tempProperty.IsRequired : autoInsert && !string.IsNullOrWhiteSpace(tempProperty.DefaultValue);
                                if (!pEntiti.Insert())
                                {
                                    throw new System.Exception(string.Format("Cannot insert {0} for Assistant {1} ", currentRow["OBJ_200_ID"], Entity["CG_ASSISTANT_ID"]));
                                }
                            }
                        }
                    }

                    Ret.Success = true;
                    return true;

                }
                throw Entity.DataManager.LastException;


            }
            catch (Exception Ex)
            {

                Ret.LastException = Ex;
                Ret.Success = false;
                return false;
            }

        }

        /// <summary>
        /// Stores the AI description on the entity and saves it. A failed update throws the
        /// entity's last error, which is then reported through Ret.
        /// </summary>
        public static bool AddAIDescriptionToObject(EntityObject Entity, ref ProcessHelper Ret, string aiDescription)
        {
            try
            {
                Entity["OBJ_100_AIDESCENT"] = aiDescription;
                if (!Entity.Update())
                {
                    throw Entity.LastException;
                }
                Ret.Success = true;
                return true;
            }
            catch (Exception Ex)
            {

                Ret.Success = false;
                Ret.LastException = Ex;
                return false;
            }
        }

        /// <summary>
        /// Like AddAIDescriptionToObject, but also stores CAS_COPY_ANSWER. The assistant-calling
        /// tool in AddTools reads a column with that name to decide whether to refresh.
        /// </summary>
        public static bool AddAIDescriptionToAssistant(EntityObject Entity, ref ProcessHelper Ret, string aiDescription, bool copyAnswer)
        {
            try
            {
                Entity["OBJ_100_AIDESCENT"] = aiDescription;
                Entity["CAS_COPY_ANSWER"] = copyAnswer;

                if (!Entity.Update())
                {
                    throw Entity.LastException;
                }
                Ret.Success = true;
                return true;
            }
            catch (Exception Ex)
            {

                Ret.Success = false;
                Ret.LastException = Ex;
                return false;
            }

        }

        /// <summary>
        /// For each object row with tools enabled, it always adds a GenerateGraphic tool and builds
        /// an InsertObject tool whose parameters are the object's required fields. The insert tool
        /// is kept only when it has at least one parameter. Any error is rethrown as a new
        /// exception carrying only the original message.
        /// </summary>
        public static List<ChatGPTTool> ComposeObjectsTools(string assistantId, ConfToken context)
        {
            DataManager rDataManager = new DataManager("DefaultConnection", false);
            var returnValue = new List<ChatGPTTool>();
            try
            {
                DataSet rDataSet = null;
                var param = new BaseCollection();
                param.Add("CG_ASSISTANT_ID", assistantId);
                if (rDataManager.ExecuteStoredResult("CG_ASSISTANT_SP_QRY_OBJTOOLS", param, ref rDataSet, "TOOLS"))
                {
                    // A null dataset or one with no tables yields an empty list without building
                    // any tools.
                    if (rDataSet == null || rDataSet.Tables.Count == 0)
                    {
                        return returnValue;
                    }

                    foreach (DataRow rRow in rDataSet.Tables["TOOLS"].Rows)
                    {
                        if ((bool)rRow["CG_ENABLE_TOOLS"])
                        {
                            ChatGPTTool toolInf = null;

                            var objEntity = new EntityObject(rRow["OBJ_100_ID"].ToString(), context);

                            toolInf = new ChatGPTTool()
                            {
                                ToolName = "InsertObject-" + objEntity.Name,
                                Description = string.IsNullOrWhiteSpace(objEntity.AIDescription) ? "Update or Insert information in $objN" + objEntity.Name : objEntity.AIDescription,
                                Required = false
                            };


                            var grpStream = new ChatGPTTool()
                            {
                                ToolName = "GenerateGraphic-" + objEntity.Name,
                                Description = @"This function generates a graphic.

                                   This configuration data includes techncial name for graph object, visual parameters like color scheme, and aggregation level.

                                    You must follow this rules:

                                     1. START by asking the user: Do you want to use the current filtered data retrieved in the last query? 
                                     2. IF the user wants to use filtered data, use ""useLastFilter"" as true.
                                     3. IF the user wants new data set based on their prompts, retrieve the new filter to be applied from the user and use ""useLastFilter"" as false.
                                     4. WAIT for the user to request a graph. Do not start creating graphs, executing queries, or using any other tools until the user explicitly requests it.

                                    The function takes a single parameter ""config"" which contains:

                                    - graphObject: Technical name of the graph component to instantiate
                                    - backgroundStyle: Background color value specified as: 1. A hexadecimal color 2. rgb(r,g,b) format3 4. Standard HTML color name (e.g. ""red"", ""blue"")
                                    - textStyle: Text color value specified as: 1. A hexadecimal color 2. rgb(r,g,b) format 3. Standard HTML color name (e.g. ""red"", ""blue"")
                                    - colorScheme: Color scheme specified as: BlueTones, GreenTones, PurpleTones, RainbowScheme or OrangeTones
                                    - aggregationLevel: Number indicating how many levels to aggregate data
                                    - printComponentScript: Component rendering script, $theComponent name of the graph component
                                    - fieldMappings: Object mapping field types to data fields
                                     - GenericField: Any JSON Formatted Array or object, example {""data"": [{""name"": ""John Doe"", ""salesNumber"": 2000, ""salesAmount"": 5000.25, ""saleDate"": ""2025-02-10T08:00:00Z""},{""name"": ""Maria Doe"", ""salesNumber"": 3500, ""salesAmount"": 7400.0, ""saleDate"": ""2025-04-10T08:00:00Z""}], ""pieDataKey"": ""salesAmount"",""pieNameKey"": ""name""}""
                                     -RawData: True if you want to send full raw data in a CSV Format

                                    You can also get the information about the graphs available in the system and the format to send, draft a designed based on the configuration with the getTemplateExamples and then submit to GenerateGraphic, by requesting a graphTemplate on the configuration parameters, the application will generate a graph for the assistant to show to the user
                                    YOU MUST CALL THIS FUNCTION IF YOU ARE REQUESTED TO GENERATE A GRAPH, DO NOT SEND IN THE CHAT." + objEntity.Name + StringTable.CachedText553() + objEntity.Name + StringTable.CachedText554(),
                                Required = false,
                                Parameters = new List<ChatGPTToolParameter>()
                                {
                                    new ChatGPTToolParameter(){Type = "string", Name = "config", Blocked = false, Required = true, DefaultValue = null, Description = @"$object type representing the configuration of the graphic objct to be rendered, example of an object that uses GenericField: {""data"": [{""name"": ""John Doe"", ""salesNumber"": 2000, ""salesAmount"": 5000.25, ""saleDate"": ""2025-02-10T08:00:00Z""},{""name"": ""Maria Doe"", ""salesNumber"": 3500, ""salesAmount"": 7400.0, ""saleDate"": ""2025-04-10T08:00:00Z""}], ""pieDataKey"": ""salesAmount"",""pieNameKey"": ""name""}" },
                                    new ChatGPTToolParameter(){Type = "string", Name = "tableName", Blocked = true, Description = @"$tableName  Databse view that hold the data for the graphic.", DefaultValue = objEntity.Name, Required = false },
                                    new ChatGPTToolParameter(){ Type = "string", Name = "useLastFilter",  Blocked = false, Required = true, DefaultValue = null,  Description = "Yes if you want to use the las Query Parameters or No if you want to you filters applied to the query" }
                                }
                            };

                            returnValue.Add(grpStream);

                            DataSet rDataSet1 = new DataSet();

                            param = new BaseCollection();
                            param.Add("OBJ_100_ID", objEntity.Name);
                            param.Add("CG_ASSISTANT_ID", assistantId);
                            param.Add("SHOW_ONLY_VISIBLE", true);

                            // Only fields marked visible are requested. Of those, only rows
                            // flagged CG_PROP_REQUIRED become parameters.
                            if (rDataManager.ExecuteStoredResult("CG_ASSISTANT_SP_QRY_OBJECTFIELDS", param, ref rDataSet1, "TOOLS"))
                            {
                                var fieldsTable = rDataSet1.Tables["TOOLS"];
                                var properties = objEntity.Properties().OrderBy(x => x.Value.Name);
                                for (int i = 0; i < fieldsTable.Rows.Count; i++)
                                {
                                    var currentRow = fieldsTable.Rows[i];
                                    if ((bool)currentRow["CG_PROP_REQUIRED"])
                                    {
                                        var tempProperty = properties.First(x => x.Value.Name == currentRow["OBJ_200_ID"].ToString()).Value;
                                        var lockedRequired = (tempProperty.Locked || tempProperty.Hide) && tempProperty.IsRequired;
                                        // Includes non-auto-increment fields and also
                                        // auto-increment fields that are locked or hidden and
                                        // required. With two plain bools, | gives the same result
                                        // as ||.
                                        if (!tempProperty.AutoIncrement | lockedRequired)
                                        {
                                            var objType = string.Empty;
                                            var dataType = tempProperty.DataType;
                                            // Data types are grouped through string-table values
                                            // into number, date or boolean. Any other type becomes
                                            // string.
                                            if (dataType == StringTable.CachedText562() || dataType == StringTable.CachedText563() || dataType == StringTable.CachedText564())
                                            {
                                                objType = "number";
                                            }
                                            else if (dataType == StringTable.CachedText565() || dataType == StringTable.CachedText566() || dataType == StringTable.CachedText567())
                                            {
                                                objType = "date";
                                            }
                                            else if (dataType == StringTable.CachedText568())
                                            {
                                                objType = "boolean";
                                            }
                                            else
                                            {
                                                objType = "string";
                                            }

                                            // The parameter description comes from
                                            // GetDataBaseAssistantConstraint, which may run a
                                            // lookup query to list allowed values.
                                            var optionalStrings = GetDataBaseAssistantConstraint(toolInf, tempProperty.Name, tempProperty.DataType, context, currentRow[StringTable.CachedText569()].ToString());

                                            var tempToolParam = new ChatGPTToolParameter()
                                            {
                                                Name = tempProperty.Name,
                                                Type = objType,
                                                Description = optionalStrings,
                                                Required = tempProperty.IsRequired || tempProperty.Locked && tempProperty.DefaultValue != null,
                                                DefaultValue = string.IsNullOrWhiteSpace(tempProperty.DefaultValue.ToString()) ? null : tempProperty.DefaultValue
                                            };

                                            toolInf.Parameters.Add(tempToolParam);
                                        }
                                    }
                                }
                            }
                            if (toolInf.Parameters.Count > 0)
                            {
                                returnValue.Add(toolInf);
                            }
                        }
                    }
                }


            }
            catch (Exception Ex)
            {

                throw new Exception("Cannot create the Objects tool, reason: " + Ex.Message);
            }


            return returnValue;

        }

        /// <summary>
        /// A custom spec is split on "|" into query, connection key, value column and label column.
        /// For example, "Q|Conn|Code|Name" runs Q on the Conn connection and appends "| code |
        /// name" for each row. Fewer than four parts returns the fallback text. Without a spec, the
        /// text depends on the data type.
        /// </summary>
        private static string GetDataBaseAssistantConstraint(ChatGPTTool tool, string propertyName, string dataType, ConfToken context, string customOptionalStrings = null)
        {
            string returnValue = string.Empty;
            if (!string.IsNullOrWhiteSpace(customOptionalStrings))
            {
                string[] returnParams = customOptionalStrings.Split('|');
                if (returnParams.Length < 4)
                {
                    returnValue = dataType + StringTable.CachedText571() + tool.ToolName;
                    return returnValue;
                }

                // A null parameter list is passed, so the lookup query runs without parameters.
                DataTable prompValues = new DataManager(context.UserSecurity.ConnectionStrings[returnParams[1].ToString()]).DataTable(returnParams[0], null);
                returnValue = "Usa la columna " + returnParams[2] + StringTable.GetString269();
                returnValue = returnValue + returnParams[2] + CustomerProcesses.TemplateFunctionPrefix + returnParams[3] + StringTable.CachedText573();
                foreach (DataRow record in prompValues.Rows)
                {
                    returnValue += string.Format("| {0} | {1}", record[returnParams[2]], record[returnParams[3]]);
                }

                return returnValue;
            }

            if (dataType == StringTable.CachedText575())
            {
                // For the string-table type, the hint includes the current local time, formatted
                // with a string-table pattern and with one separator replaced by
                // CacheValuesSeparator.
                return propertyName + StringTable.CachedText576() + DateTime.Now.ToString(StringTable.CachedText577()).Replace(StringTable.CachedText578(), CacheValuesSeparator) + StringTable.CachedText579() + tool.ToolName;
            }

            return propertyName + StringTable.CachedText571() + tool.ToolName;
        }

        /// <summary>
        /// Each process linked to the assistant becomes a tool named after its entity, with
        /// parameters from CGP_* field rows. A process whose field query fails is skipped. If the
        /// process query itself fails, an empty list is returned.
        /// </summary>
        public static List<ChatGPTTool> ComposeProcessesTools(string assistantId)
        {

            DataManager rDataManager = new DataManager("DefaultConnection", false);
            var returnValue = new List<ChatGPTTool>();
            try
            {
                var param = new BaseCollection();
                param.Add("CG_ASSISTANT_ID", assistantId);
                DataSet rDataSet = new DataSet();

                if (!rDataManager.ExecuteStoredResult("CG_ASSISTANT_SP_QRY_PROCESS", param, ref rDataSet, "ASSISTPROCESS"))
                {
                    return returnValue;
                }

                foreach (DataRow rRow in rDataSet.Tables["ASSISTPROCESS"].Rows)
                {

                    param = new BaseCollection();
                    param.Add("PROCESSNAME", rRow["ENT_ENTITY"].ToString());
                    DataSet functionFields = new DataSet();
                    if (rDataManager.ExecuteStoredResult("CG_ASSISTANT_SP_QRY_PROCESSFIELDS", param, ref functionFields, "FUNC"))
                    {
                        var tempTool = new ChatGPTTool();
                        tempTool.ToolName = rRow["ENT_ENTITY"].ToString();
                        tempTool.Description = rRow["CAS_CUSTOM_PROMPT"].ToString();
                        tempTool.Required = false;

                        foreach (DataRow inRow in functionFields.Tables["FUNC"].Rows)
                        {
                            var tempToolParam = new ChatGPTToolParameter();

                            tempToolParam.Name = inRow["CGP_PARAMETER_NAME"].ToString();
                            tempToolParam.Description = inRow["CGP_DESCRIPTION"].ToString();
                            // The type is lowered here and lowered again inside ParseObriviaType,
                            // which is harmless.
                            tempToolParam.Type = ParseObriviaType(inRow["CGP_USER_TYPE"].ToString().ToLowerInvariant());
                            // The Boolean cast throws if CGP_REQUIRED is DBNull.
                            tempToolParam.Required = (Boolean)inRow["CGP_REQUIRED"];
                            tempTool.Parameters.Add(tempToolParam);
                        }
                        returnValue.Add(tempTool);
                    }
                }
                return returnValue;

            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            finally
            {
                if (rDataManager != null)
                {
                    rDataManager.Close();
                    
                }
            }
        }

        /// <summary>
        /// Maps "boolean", "number"/"currency" and "string" directly. Any other value becomes
        /// "string" if it equals a string-table value, otherwise another string-table type.
        /// </summary>
        public static string ParseObriviaType(string type)
        {
            var lowerType = type.ToLower();
            switch (lowerType)
            {
                case "boolean":
                    return "boolean";
                case "number":
                case "currency":
                    return "number";
                case "string":
                    return "string";
                default:
                    return lowerType == StringTable.GetString121() ? "string" : StringTable.CachedText582();
            }
        }
        /// <summary>
        /// Registers object documents, either for the one entity given or for every RAG config. It
        /// then, when the OBJ_RECYCLE_BIN setting exists, deletes key rows whose vectors were
        /// removed. With ONLY_CHANGES it collects documents to re-vectorize and processes them
        /// under impersonation. With ALL, no documents are collected here, so mind stays null and
        /// the method returns success.
        /// </summary>
        public static bool SynchronizeRAGDocument(EntityObject Entity, ref ProcessHelper Ret)
        {
            try
            {

                BrisaVio.BrisaVio mind = null;
                List<RAGDocument> docs = new List<RAGDocument>();

                // An entity with key fields refreshes only its own documents. Otherwise every RAG
                // config entity is processed.
                if (Entity is not null && !string.IsNullOrEmpty(Entity.KeyFields))
                {
                    InsertObjectDocuments(Entity, ref Ret);
                }
                else
                {
                    // Execute it for all the available objects with RAG definition, regardless the Entity status
                    var ragDefinitions = new EntityCollection("CGD_40_RAG_CONFIG", Ret.ConfToken);
                    foreach (EntityObject ragDefinition in ragDefinitions)
                    {
                        InsertObjectDocuments(ragDefinition, ref Ret);
                    }
                }

                var Generics = new EntityObject("CGG_00_GENERICS", "CGG_00_VALUE = 'OBJ_RECYCLE_BIN'", Ret.ConfToken);
                var Managed = new DataManager(Ret.ConfToken.UserSecurity.ConnectionStrings["DefaultConnection"]);
                // Without the generic setting row, the run ends successfully after registration,
                // and no cleanup or re-vectorization happens.
                if (Generics.IsNew)
                {
                    return true;
                }

                DataTable vectorsDataSet = Managed.DataTable("CG_40_RAG_CONFIG_SP_QRY_DELETEDVECTORS", null);
                if (vectorsDataSet is not null && vectorsDataSet.Rows.Count > 0)
                {
                    foreach (DataRow vectorRow in vectorsDataSet.Rows)
                    {
                        var rag = new EntityObject("CG_06_BOT_RAGDOCKEYS_RBT", $@"CGR_FILE_KEY = '{vectorRow["CGR_FILE_KEY"]}'", Ret.ConfToken);
                        try
                        {
                            // The first key row that fails to delete stops the whole run with
                            // Success false. Rows deleted before it stay deleted.
                            if (!rag.Delete())
                            {
                                throw rag.LastException;
                            }
                        }
                        catch (Exception ex)
                        {
                            Ret.Success = false;
                            Ret.LastException = ex;
                            return false;
                        }


                    }
                }


                // Only ALL and ONLY_CHANGES are accepted. Any other value throws a
                // LocalizedException, which the catch below reports through Ret.
                if (Generics["CGG_00_TEXT"].ToString() != "ALL" && Generics["CGG_00_TEXT"].ToString() != "ONLY_CHANGES")
                {
                    throw new LocalizedException("Invalid Setting for the Re-Tedextualization process", LocalizedException.SeverityTypes.Warning);
                }

                RAGDocument doc = null;
                mind = null;
                docs = new List<RAGDocument>();
                Translator translator = new Translator();

                if (Generics["CGG_00_TEXT"].ToString() == "ONLY_CHANGES")
                {
                    // Reads up to 5000 RAG config rows through the generics entity's data view,
                    // ordered by the config id column.
                    var ragEntity = Generics.GetDataView("CGD_40_RAG_CONFIG", 0, 5000, "CGD_40_RAG_CONFIG_ID", string.Empty, string.Empty, manualFilter: null, retrieveCount: false);
                    if (ragEntity is null || ragEntity.Rows.Count == 0)
                    {

                        Ret.Success = true;
                        Ret.WarningMessage = translator.Translate("The received entity do not have any RAG Configs asociated", eTranslation_Areas.KeyMain);
                        return true;
                    }

                    foreach (DataRow row in ragEntity.Rows)
                    {

                        var tempRefID = row["CGD_40_RAG_CONFIG_ID"].ToString();
                        List<DbParameter> param = new List<DbParameter>()
                        {
                           Managed._connector.GetDbParameter("@CGD_40_RAG_CONFIG_ID", DbType.String, 128)};
                        param[0].Value = tempRefID;
                        DataTable assistantConfigCol = Managed.DataTable("CG_100_KEY_SP_QRY_ASSISTANTS", param);
                        if (assistantConfigCol != null && assistantConfigCol.Rows.Count > 0)
                        {
                            // An assistant without an embedding model stops the run with success
                            // and a warning, leaving documents from earlier rows unprocessed.
                            if (string.IsNullOrWhiteSpace(assistantConfigCol.Rows[0]["CG_EMBEDDINGMODEL"]?.ToString()))
                            {

                                Ret.Success = true;
                                Ret.WarningMessage = translator.Translate("This RAG embedding model has an empty value for an Assistant, cannot proceed, please select the right model beforfe evaluating it.", eTranslation_Areas.KeyMain);
                                return true;
                            }
                            // The assistant id is the first column of the first row. Each row
                            // rebuilds mind, so the documents collected are all processed with the
                            // instance built for the last row that had an assistant.
                            var assistant = LoadAssistantSettings(assistantConfigCol.Rows[0][0].ToString(), Ret.ConfToken);
                            mind = CreateInstance(assistant, LogType.Training, string.Empty, context: Ret.ConfToken, IsOffline: false);
                            // Resolved eagerly, so a missing Tesseract folder throws here and is
                            // reported through Ret.
                            mind.TesseractModel = mind.TesseractPathProvider();

                            doc = new RAGDocument
                            {
                                DocumentId = row["CGR_FILE_KEY"].ToString(),
                                Reference = row["CGR_FILE_KEY"].ToString(),
                                Link = Ret.ConfToken.MapDocumentPath(row["CGR_TEXTPATH"].ToString()),
                                RagId = row["OBJ_RAGCONFIG_ID"].ToString()
                            };

                            docs.Add(doc);
                        }
                    }
                }

                if (mind is null)
                {

                    Ret.Success = true;
                    return true;
                }

                // ProcessRAGDocuments runs inside impersonation, and its result is unboxed as
                // Boolean into Ret.Success.
                var im = new Impersonate();
                Ret.Success = (Boolean)im.startImpersonation(() =>
                {
                    return mind.ProcessRAGDocuments(docs);
                });
                return Ret.Success;
            }



            catch (Exception Ex)
            {

                Ret.LastException = Ex;
                Ret.Success = false;
                return false;
            }

        }


        /// <summary>
        /// For each CGD_40 row of the entity's object, it runs the PreObjectChange process, and
        /// when that succeeds it adds a document key row if one is not already present. An empty
        /// object id does nothing.
        /// </summary>
        public static void InsertObjectDocuments(EntityObject Entity, ref ProcessHelper Ret)
        {
            var entId = Entity["OBJ_100_ID"].ToString();

            if (!string.IsNullOrEmpty(entId))
            {
                var objEnti = new EntityCollection("CGD_40", $"OBJ_100_ID = '{entId}'", Ret.ConfToken);

                foreach (EntityObject row in objEnti)
                {
                    var rowId = row["OBJ_RAGCONFIG_ID"].ToString();

                    //Search for documents to insert
                    var detectDocumentsProc = ProcessManager.execProcess("PreObjectChange", Entity.Name, $@"OBJ_RAGCONFIG_ID = '{Entity["OBJ_RAGCONFIG_ID"]}'", new KeyValuePairs[] { new KeyValuePairs("OBJ_RAGCONFIG_ID", rowId) }, Ret.ConfToken);

                    if (detectDocumentsProc.Success)
                    {
                        var ragKey = new EntityObject("CG_06_BOT_RAGDOCKEYS_RBT", $@"OBJ_RAGCONFIG_ID = '{Entity["OBJ_RAGCONFIG_ID"]}' AND CGR_FILE_KEY = '{rowId}'", Ret.ConfToken);
                        if (ragKey.IsNew)
                        {
                            ragKey["OBJ_RAGCONFIG_ID"] = Entity["OBJ_RAGCONFIG_ID"];
                            ragKey["CGR_FILE_KEY"] = rowId;
                            ragKey["OBJ_100_ID"] = entId;
                            ragKey["CGD_40_RAG_CONFIG_ID"] = Entity["OBJ_RAGCONFIG_ID"];
                            ragKey.Insert();
                        }
                    }


                }
            }
        }



        /// <summary>
        /// Returns stored vectors for the assistant's RAG configs that are also in the
        /// "|"-separated allowedRags. For example, configs R1 and R2 with allowedRags "R1|R3" leave
        /// only R1. An object query can narrow the result to specific documents. If the narrowed
        /// query finds nothing, the unfiltered query is tried.
        /// </summary>
        public static List<RAGVector> GetRAGVectors(List<RAGConfig> ragIds, string allowedRags, string objectIdQuery, ChatGPTAssistant assistant, ConfToken confToken = null)
        {
            var context = confToken ?? GlobalVars.ConfToken;
            List<RAGVector> documents = new List<RAGVector>();
            if (ragIds == null || ragIds.Count == 0)
            {
                return documents;
            }

            var ids = new HashSet<string>(allowedRags.Split('|')); // get allow rags
            ragIds = ragIds.Where(x => ids.Contains(x.RagId)).ToList();

            var db = new DataManager("DefaultConnection", false);
            var parameters = new List<DbParameter>();

            // AIUtils builds the WHERE clause over OBJ_RAGCONFIG_ID with one parameter per config
            // and returns those parameters. The assistant id parameter is appended after them.
            string whereClause = AIUtils.ComposeWhereClause(ragIds, "OBJ_RAGCONFIG_ID", "RagIDParam", "@RAGID", x => x.RagId.ToString() ?? string.Empty, (name, type, size) => db._connector.GetDbParameter(name, DbType.String, 128), out parameters);
            parameters.Add(db._connector.GetDbParameter("@CG_ASSISTANT_ID", DbType.String, 300));
            parameters.Last().Value = assistant.AssistantId;

            var queryRagIds = string.Empty;

            // if the object Q is not empty, only one ragIds exists, and the object exists in the database
            if (!string.IsNullOrEmpty(objectIdQuery) && ragIds.Count == 1 && !string.IsNullOrEmpty(ragIds[0].ObjectName))
            {
                var newQuery = string.Empty;
                var parameterNames = new List<(string, string)>();
                EntityObject objEntity = new EntityObject("CG_233_OBJ_MNGR_ENT", @"CG_100_OBJECTS = '" + ragIds[0].ObjectName + "'", context);

                // The query runs only when GPTValidation.IsSafeQuery returns true. It supplies the
                // rewritten query and its parameter name and value pairs, checked against the
                // object's entity and search properties.
                if (GPTValidation.IsSafeQuery(objectIdQuery, assistant.AssistantId, out newQuery, out parameterNames, objEntity["ENT_ENTITY"].ToString(), ragIds[0].SearchProperties))
                {

                    EntityObject ragConfigEntity = new EntityObject("CGD_40_RAG_CONFIG", @"CG_100_OBJECTS = '" + ragIds[0].ObjectName + "'", context);
                    var queryExecutor = new DataManager(objEntity["ENT_CONNECTION"].ToString(), false);

                    try
                    {
                        var queryParameters = new List<DbParameter>();
                        if (parameterNames != null)
                        {
                            foreach (var (paramName, paramValue) in parameterNames)
                            {
                                var queryParam = queryExecutor._connector.GetDbParameter(paramName, DbType.String, 300);
                                queryParam.Value = paramValue;
                                queryParameters.Add(queryParam);
                            }
                        }
                        var idResults = queryExecutor.DataTable(newQuery, queryParameters);
                        var docCounter = 0;
                        if (idResults.Rows.Count > 0)
                        {
                            var keyField = ragConfigEntity["CGD_40_KEYFIELD"].ToString();
                            foreach (DataRow row in idResults.Rows)
                            {
                                var tempParamName = "@IdParam" + docCounter.ToString();
                                // Builds a comma list of key parameters. For three rows this gives
                                // " @IdParam0 , @IdParam1 , @IdParam2", each bound to that row's
                                // key-field value.
                                queryRagIds += $" {tempParamName}" + ((docCounter == (idResults.Rows.Count) - 1) ? string.Empty : " ,");
                                parameters.Add(db._connector.GetDbParameter(tempParamName, DbType.String, 300));
                                parameters.Last().Value = row[keyField].ToString();
                                docCounter++;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Any failure in the object query clears the id list, so the search falls
                        // back to all vectors of the allowed configs.
                        queryRagIds = string.Empty; // reinit
                    }
                    finally
                    {
                        if (queryExecutor != null)
                        {
                            queryExecutor.Close();
                        }
                    }
                }

            }

            var stringIds = !string.IsNullOrEmpty(queryRagIds);
            var topNumber = "all";

            // The query text is assembled from string-table pieces. The id-filter pieces are
            // included only when key parameters were added.
            DataTable results = db.DataTable(StringTable.CachedText614() + topNumber + StringTable.CachedText614() + (stringIds ? StringTable.CachedText615() : string.Empty) + StringTable.CachedText616() + whereClause + StringTable.CachedText617() + (stringIds ? StringTable.CachedText618() + queryRagIds : string.Empty), parameters);

            if (results is null || results.Rows.Count == 0)
            {
                // The second query drops the id filter. It runs when the first query returns
                // nothing, whether or not an id filter was used.
                results = db.DataTable(StringTable.CachedText614() + topNumber + StringTable.CachedText619() + whereClause + StringTable.CachedText620(), parameters);
                if (results is null || results.Rows.Count == 0)
                {
                    return documents;
                }
            }

            foreach (DataRow row in results.Rows)
            {
                RAGVector doc = new RAGVector
                {
                    RagId = row["REG_ID"].ToString(),
                    DocumentId = row["OBJ_RAGGRAGDOCKEYS_RBT"].ToString(),
                    Embedding = AIUtils.GetFloatsFromBinaryArray(Convert.FromBase64String(row["DOCUMENT_VECTOR"].ToString()))
                };
                documents.Add(doc);
            }
            return documents;
        }

        /// <summary>
        /// Only each vector's RagId feeds the filter, and embeddings are not compared here. TOP(1)
        /// limits the result to at most one row. That row's key is looked up to build a one-hour
        /// download link for its text file.
        /// </summary>
        public static List<RAGDocument> GetMatchedDocuments(List<RAGVector> vectors, ConfToken context, ChatGPTAssistant assistant)
        {
            var documents = new List<RAGDocument>();
            if (vectors.Count == 0)
            {
                return documents;
            }

            var db = new DataManager("DefaultConnection", false);
            var parameters = new List<DbParameter>();
            var whereClause = AIUtils.ComposeWhereClause(vectors, "OBJ_RAGCONFIG_ID", "RagIDParam", "@RAGID", x => x.RagId ?? string.Empty, (name, type, size) => db._connector.GetDbParameter(name, DbType.String, 128), out parameters);
            parameters.Add(db._connector.GetDbParameter("@CG_ASSISTANT_ID", DbType.String, 300));
            parameters.Last().Value = assistant.AssistantId;
            DataTable results = db.DataTable(@$"SELECT TOP(1) * FROM CG_05_BOT_RAGCONFIG_RBT WHERE {whereClause} ", parameters);

            if (results is null || results.Rows.Count == 0)
            {
                return documents;
            }

            // Retrieve entity information
            foreach (DataRow row in results.Rows)
            {
                var parameters2 = new List<DbParameter>()
                {
                    db._connector.GetDbParameter("@CGR_FILE_KEY", DbType.String, 128)
                };

                parameters2[0].Value = row["CGR_FILE_KEY"].ToString();

                DataTable tempR = db.DataTable("CG_06_BOT_RAGDOCKEYS_RBT_SP_QRY_KEYS", parameters2);
                if (tempR == null || tempR.Rows.Count == 0)
                {
                    // A key with no document row is treated as corrupt data and stops retrieval
                    // with an exception.
                    throw new Exception($"Cannot retrieve the REG_ID {row["CGR_FILE_KEY"]}");
                }

                var textPath = tempR.Rows[0]["CGR_TEXTPATH"]?.ToString();

                var cLink = tempR.Rows[0]["CGR_TEXTPATH"]?.ToString();
                // The link stays valid for one hour, and the file is kept after download.
                cLink = new Download()
                {
                    Path = context.MapDocumentPath(cLink),
                    DeleteAfterDownload = false,
                    ExpiredDate = DateTime.Now.AddHours(1),
                    Name = textPath
                }.GetLink();

                var document = new RAGDocument
                {
                    RagId = row["OBJ_RAGCONFIG_ID"].ToString(),
                    DocumentId = row["CGR_FILE_KEY"].ToString(),
                    TextContent = row["CGR_KEYCONTENT"].ToString(),
                    Reference = row["CGR_FILE_KEY"].ToString(),
                    Link = cLink.Replace("public/", "Images/")
                };

                documents.Add(document);
            }
            return documents;
        }


        /// <summary>
        /// Writes one CG_100_DOCUMENTVECTORS call per segment, with its index as the sequence
        /// number. The first database error is thrown, and segments written before it remain
        /// stored.
        /// </summary>
        public static bool StoreRAGDocument(ChatGPTAssistant assist, List<RAGDocument> docs, bool vectorizationResult, string error)
        {
            DataManager mngr = new DataManager("DefaultConnection", false);
            for (int i = 0; i < docs.Count; i++)
            {
                var doc = docs[i];
                var parameters = new List<DbParameter>()
                {
                    mngr._connector.GetDbParameter("@CGR_ID", DbType.String, 128),
                    mngr._connector.GetDbParameter("@CGR_FILE_KEY", DbType.String, 128),
                    mngr._connector.GetDbParameter("@CGD_KEYCONTENT", DbType.String, 8000),
                    mngr._connector.GetDbParameter("@CGD_RAW_VECTOR", DbType.String, 10000),
                    mngr._connector.GetDbParameter("@USR_CODE", DbType.String, 128),
                    mngr._connector.GetDbParameter("@CGR_SEQ", DbType.String, 4),
                    mngr._connector.GetDbParameter("@CGR_VECT_ERROR", DbType.Boolean, 1),
                    mngr._connector.GetDbParameter("@CGR_VECTOR_ERROR_DESCRIP", DbType.String, 4000),

                };

                List<byte> RetVector = null;
                if (doc.VectorContent != null)
                {
                    // Each float becomes 4 bytes from BitConverter, concatenated in order. Two
                    // floats give 8 bytes, which is 12 Base64 characters. Aggregate without a seed
                    // throws on an empty sequence, so VectorContent must be null or non-empty.
                    RetVector = doc.VectorContent.Select(f => BitConverter.GetBytes(f).ToList()).Aggregate((l1, l2) => { l1.AddRange(l2); return l1; });
                }
                // Reference is stored as CGR_ID and RagId as CGR_FILE_KEY.
                parameters[0].Value = doc.Reference;
                parameters[1].Value = doc.RagId;
                parameters[2].Value = doc.TextContent == null ? string.Empty : doc.TextContent;
                // A null vector is stored as an empty string, which happens when vectorization
                // failed and only the error is recorded.
                parameters[3].Value = RetVector != null ? Convert.ToBase64String(RetVector.ToArray()) : string.Empty;
                parameters[4].Value = assist.AssistantId;
                parameters[5].Value = i;
                parameters[6].Value = vectorizationResult;
                parameters[7].Value = error == null ? string.Empty : error;

                mngr.ExecuteSql("CG_100_DOCUMENTVECTORS", parameters);
                if (mngr.LastException != null)
                {
                    throw mngr.LastException;
                }
            }

            return true;
        }

        /// <summary>
        /// Trims the description. Text containing the template prefix is returned unchanged.
        /// Anything else is validated as an object id by a stored procedure, and an empty result
        /// returns the fixed "Target description not valid".
        /// </summary>
        public static string CheckAssistantDescription(string description)
        {
            DataManager rDataManager = new DataManager("DefaultConnection", false);
            try
            {
                description = description.Trim();

                // For templates, we will fire a static response
                if (description.Contains(CustomerProcesses.TemplateFunctionPrefix))
                {
                    return description;
                }

                List<DbParameter> parameters = new List<DbParameter>()
                {
                   rDataManager._connector.GetDbParameter("@OBJ_100_ID", DbType.String, 50)};
                parameters[0].Value = description;

                var retVal = rDataManager.GetValue("OBJ_SP_VLD_GPT_FUNCTION", parameters)?.ToString();
                if (string.IsNullOrEmpty(retVal))
                {
                    return "Target description not valid";
                }

                return retVal;
            }
            catch (Exception Ex)
            {

                throw Ex;
            }
            finally
            {
                if (rDataManager != null)
                {
                    rDataManager.Close();
                    
                }
            }
        }

        /// <summary>
        /// Access is whatever the validation procedure's boolean result says. Exceptions are
        /// rethrown after the manager is closed.
        /// </summary>
        public static bool ChatGPTUserCanExec(string settingId, string userId)
        {
            DataManager rDataManager = new DataManager("DefaultConnection", false);
            try
            {

                var Coll = new BaseCollection()
                {
                    { "CG_ASSISTANT_ID", settingId },
                    { "USR_CODE", userId }
                };


                return rDataManager.ExecuteStored("CG_ASSISTANT_SP_VLD_ACCESS", Coll);


            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            finally
            {
                if (rDataManager != null)
                {
                    rDataManager.Close();
                    
                }
            }
        }

        /// <summary>
        /// Clears every registered tool, including the ShowInsertedObjects handlers from
        /// CreateInstance, which are not added back. It re-adds the assistant's InsertObject tools
        /// with a null token, rebinds the embedding and RAG providers to ast and mindToken, then
        /// re-adds the fixed tools.
        /// </summary>
        public static bool RefreshAssistantTools(BrisaVio.BrisaVio mind, ConfToken mindToken, ChatGPTAssistant ast, bool IsOffline = false)
        {
            ConfToken cContext = mindToken ?? GlobalVars.ConfToken;
            mind.ToolCollection.Clear();
            foreach (var tool in ast.Tools.Where(x => Regex.IsMatch(x.ToolName, StringTable.ResourceString756())))
            {
                mind.ToolCollection.Add(tool.ToolName, (tool, assistant, optIndex, rawResponse, messages) =>
                {
                    return SysGPTTools.InsertObject(tool, assistant, optIndex, rawResponse, messages, null);
                });
            }
            mind.ChatEmbeddingHandler = (asst, req) =>
            {
                var doc = new RAGDocument
                {
                    TextContent = req.Messages.Last().GetPlainTextContent()
                };

                // Embeddings now use the refreshed assistant's first RAG config for the model and
                // vector size.
                return ObriviaEmbeddingRequestHandler(ast, doc);
            };
            mind.RagDocumentProvider = (vectors) => GetMatchedDocuments(vectors, mindToken, ast);
            mind.RagVectorProvider = (ragIds, allowedRags, objectIdQuery) => GetRAGVectors(ragIds, allowedRags, objectIdQuery, ast, mindToken);

            AddTools(mind, mindToken, IsOffline);

            return true;
        }

        /// <summary>
        /// Returns the Tesseract folder under the application base directory. That folder and its
        /// tessdata subfolder must both exist, otherwise a DirectoryNotFoundException or
        /// FileNotFoundException is thrown.
        /// </summary>
        public static string AssignTesseractPath()
        {
            string tesseractPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tesseract");
            string tessDataPath = System.IO.Path.Combine(tesseractPath, "tessdata");

            if (!Directory.Exists(tesseractPath))
            {
                throw new DirectoryNotFoundException("Error: Tesseract data directory not found: " + tesseractPath);
            }
            if (!Directory.Exists(tessDataPath))
            {
                throw new FileNotFoundException("Error: Tesseract data directory not found: " + tessDataPath);
            }

            return tesseractPath;
        }

        /// <summary>
        /// Registers the fixed system tools under constant or string-table names. Callers either
        /// start from a fresh engine or clear ToolCollection first, so the same names are not added
        /// twice.
        /// </summary>
        public static void AddTools(BrisaVio.BrisaVio mind, ConfToken confToken, Boolean IsOffline = false)
        {
            mind.ToolCollection.Add(DocumentContextToolName, (tool, assistant, optIndex, rawResponse, messages) =>
            {
                return mind.GetDocumentContext(assistant, tool, optIndex, rawResponse, messages);
            });

            mind.ToolCollection.Add(TranslateToolName, (tool, assistant, optIndex, rawResponse, messages) =>
            {
                // The asynchronous SQL tool is waited on synchronously. Task.Wait wraps any
                // failure in an AggregateException.
                var task = SysGPTTools.ExecuteSQL(assistant, tool, optIndex, rawResponse, messages, confToken, mind);
                task.Wait();
                return task.Result;
            });

            mind.ToolCollection.Add(ProcessToolName, (tool, assistant, optIndex, rawResponse, messages) =>
            {
                return SysGPTTools.Process(assistant, tool, optIndex, rawResponse, messages, IsOffline, confToken);
            });

            mind.ToolCollection.Add(StringTable.CachedText649(), (tool, assistant, optIndex, rawResponse, messages) =>
            {
                return SysGPTTools.GenerateGraphic(assistant, tool, optIndex, rawResponse, messages);
            });

            mind.ToolCollection.Add(SQLQueryToolName, (tool, assistant, optIndex, rawResponse, messages) =>
            {
                return SysGPTTools.GetLastQuery(assistant, tool, optIndex, rawResponse, messages, confToken);
            });
            mind.ToolCollection.Add(StringTable.CachedText651(), (tool, assistant, optIndex, rawResponse, messages) =>
            {
                return SysGPTTools.GenerateDataModel(assistant, tool, optIndex, rawResponse, messages);
            });
            mind.ToolCollection.Add(StringTable.CachedText652(), (tool, assistant, optIndex, rawResponse, messages) =>
            {
                return SysGPTTools.GenerateTestData(assistant, tool, optIndex, rawResponse, messages);
            });
            mind.ToolCollection.Add(CreateObjectToolName, (tool, assistant, optIndex, rawResponse, messages) =>
            {
                // Two-phase tool. The first call, with optIndex below 1, returns sample code and
                // ContinueLoop true so the model calls again. Later calls create the object, and
                // when the loop ends the whole cache is cleared, so cached database prompts are
                // rebuilt.
                if(optIndex >= 1)
                {
                    var result = SysGPTTools.CreateObject(assistant, tool, optIndex, rawResponse, messages, confToken);
                    if(!result.ContinueLoop) MyCache.Clear();
                    return result;
                }

                // FirstOrDefault(...).Value requires that the tool call includes the SampleCode
                // parameter.
                var templateName = tool.Parameters.FirstOrDefault(x => x.Name == ToolParameterNames.SampleCode).Value;

                var conn = new DataManager(assistant.ConnectionString, false);
                List<DbParameter> parameters = new List<DbParameter>()
                {
                   conn._connector.GetDbParameter("@CGL_TITLE", DbType.String, 128)};
                parameters[0].Value = templateName;

                var sampleCodes = conn.DataTable("CG_LEARNING_TEMPLATES_SP_QRY_SAMPLECODE", parameters);

                var stb = new StringBuilder();

                foreach (DataRow sample in sampleCodes.Rows)
                {
                    stb.Append(sample["CGL_LOGIC"]);
                    // DbParamsInjectionChar follows each sample, so every template snippet ends
                    // with the separator.
                    stb.Append(DbParamsInjectionChar);
                }


                return new ChatGPTProcessResult()
                {
                    Message = new ChatMessage
                    {
                        IsTool = true,
                        Role = "tool",
                        ToolId = rawResponse,
                        ToolName = CreateObjectToolName,
                        Content = ChatMessage.SetTextContent($"Create the object using the following SampleCode:<SampleCode>{stb.ToString()}</SampleCode> and the tool call information provided above")
                    },
                    ContinueLoop = true
                };
            });
            mind.ToolCollection.Add(SearchWebToolName, (tool, assistant, optIndex, rawResponse, messages) =>
            {
                var searchTask = BrisaVio.Features.WebSearch.SearchInWeb(mind, assistant, tool, optIndex, rawResponse, messages);
                searchTask.Wait();
                // A search whose first content part ends with NoResultsFromWebMsg is replaced by a
                // translated apology.
                if (searchTask.Result.Message.Content[0].Content.EndsWith(ChatGPTAssistant.NoResultsFromWebMsg))
                {
                    var tempTranslator = new Translator();
                    searchTask.Result.Message.Content = ChatMessage.SetTextContent(tempTranslator.Translate("Sorry, we could not find information about your requested topic right now", eTranslation_Areas.Global));
                }
                return searchTask.Result;
            });
            mind.ToolCollection.Add(StringTable.CachedText655(), (tool, assistant, optIndex, rawResponse, messages) =>
            {
                return SysGPTTools.getTemplateExamples(assistant, tool, optIndex, rawResponse, messages);
            });
            mind.ToolCollection.Add(GetTemplateToolName, (tool, assistant, optIndex, rawResponse, messages) =>
            {
                return SysGPTTools.GetTemplateProperties(assistant, tool, optIndex, rawResponse, messages, confToken);
            });
            mind.ToolCollection.Add(CreateTemplateToolName, (tool, assistant, optIndex, rawResponse, messages) =>
            {
                return SysGPTTools.CreateTemplate(assistant, tool, optIndex, rawResponse, messages, ToolParameterValues.Print, confToken);
            });
            mind.ToolCollection.Add(StringTable.CachedText658(), (tool, assistant, optIndex, rawResponse, messages) =>
            {
                return SysGPTTools.ModifyTemplate(assistant, tool, optIndex, rawResponse, messages, ToolParameterValues.Print);
            });

            mind.ToolCollection.Add(ConsultTemplateToolName, (tool, assistant, optIndex, rawResponse, messages) =>
            {
                return SysGPTTools.CreateTemplate(assistant, tool, optIndex, rawResponse, messages, ToolParameterValues.Consult, confToken);
            });
            mind.ToolCollection.Add(StringTable.CachedText660(), (tool, assistant, optIndex, rawResponse, messages) =>
            {
                return SysGPTTools.ModifyTemplate(assistant, tool, optIndex, rawResponse, messages, ToolParameterValues.Consult);
            });
            mind.ToolCollection.Add(AssistantCallingToolName, (tool, assistant, optIndex, rawResponse, messages) =>
            {
                // get the assistant ID
                var assistID = tool.Parameters.FirstOrDefault(x => x.Name == ToolParameterNames.AssistantId).Value.ToString();
                // The target id's quotes are doubled for the filter. The caller's own assistant id
                // is inserted as is.
                var reqEntity = new EntityObject("CG_100_KEY", @$"CG_ASSISTANT_ID = '{assistant.AssistantId}' AND CG_ASSISTANT_TARGET_ID = '{assistID.Replace("'", "''")}'", confToken);

                var mustRefresh = true;
                // When no link row exists, mustRefresh stays true. Otherwise the stored
                // CAS_COPY_ANSWER flag decides.
                if (!reqEntity.IsNew)
                {
                    mustRefresh = (Boolean)reqEntity["CAS_COPY_ANSWER"];
                }
                return AssistantCalling.CallAssistant(assistant, tool, optIndex, rawResponse, messages, mind, mustRefresh);
            });
            mind.ToolCollection.Add(ExcelExportToolName, (tool, assistant, optIndex, rawResponse, messages) =>
            {
                return SysGPTTools.ExportToExcel(assistant, tool, optIndex, rawResponse, messages, false, confToken);
            });
        }

        /// <summary>
        /// Asks the stored procedure whether the father assistant may call the son, passing the
        /// son's id as the function name. The procedure's boolean result is returned, and
        /// exceptions propagate after the manager is closed.
        /// </summary>
        public static bool CheckCallableAssistant(string fatherAssistantId, string sonAssistantId)
        {
            DataManager rDataManager = new DataManager("DefaultConnection", false);
            try
            {
                var Coll = new BaseCollection()
                {
                    { "CG_ASSISTANT_ID", fatherAssistantId },
                    { "CGF_FUNCTION_NAME", sonAssistantId }
                };

                return rDataManager.ExecuteStored("CG_ASSISTANT_FUNCTIONS__SP_QRY_EXPTOXLS", Coll);
            }
            finally
            {
                if (rDataManager != null)
                {
                    rDataManager.Close();
                }
            }
        }


    }
}
