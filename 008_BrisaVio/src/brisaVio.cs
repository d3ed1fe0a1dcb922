/*
 * Runs chat turns against a language model assistant and turns files into embedded chunks for
 * later retrieval. ChatAsync loads the assistant through GetConfig, sends the filtered history
 * through RequestHandler or APIService, and calls itself again to run tool calls or to ask for
 * schema corrections, using the instance fields loopCount and retryCount as its limits across
 * those recursive calls. GetDocumentContext is a tool step that embeds a query, searches stored
 * vectors and returns the matching text for the next turn. Files go from ProcessRAGDocuments to
 * ProcessRAGDocument to ProcessDocument, which picks a reader by extension from
 * RAGSupportedFormats. Each chunk is then embedded and handed to RagDocumentKeeper. Most outside
 * work goes through delegate properties that the caller assigns.
 */
using BrisaVio.Assistant;
using BrisaVio.Features.FileProviders;
using BrisaVio.Services;
using BrisaVio.Utils;
using Microsoft.Playwright;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NJsonSchema;
using NJsonSchema.Validation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace BrisaVio
{
    /// <summary>
    /// Holds one assistant configuration, a set of caller-supplied delegates and the counters that
    /// bound recursive chat turns, so one instance carries the state of the conversation it is
    /// serving.
    /// </summary>
    public class BrisaVio
    {
        /// <summary>
        /// Reads EmbeddingContext from the first entry of the assistant's RagIds and returns 0 when
        /// the list is empty.
        /// </summary>
        public int MaxTokens
        {
            get
            {
                if (this.Assistant.RagIds.Count > 0)
                    return this.Assistant.RagIds[0].EmbeddingContext;

                return 0;
            }
        }

        public ChatGPTAssistant Assistant { get; set; }

        public ChatGPTMessageResponse LastResponse { get; set; }

        /// <summary>
        /// GetConfig invokes this with the assistant id and calls it without a null check. A
        /// missing handler or a null result ends in the catch there, which reports the error and
        /// returns null.
        /// </summary>
        public Func<string, ChatGPTAssistant> AssistantConfigHandler { get; set; }

        /// <summary>
        /// Keyed by tool name. A "default" entry handles any tool that has no entry of its own. A
        /// handler gets the tool with its merged arguments, the assistant, the current loop count,
        /// the tool call id and the full message list, and its ContinueLoop flag decides whether
        /// ChatAsync calls the model again.
        /// </summary>
        public Dictionary<string, Func<ChatGPTTool, ChatGPTAssistant, int, string, List<ChatMessage>, ChatGPTProcessResult>> ToolCollection { get; set; }

        /// <summary>
        /// Called with the assistant, request, response, chat id, ChatCategory, a result text and
        /// an error text. Its bool return is ignored everywhere in this class.
        /// </summary>
        public Func<ChatGPTAssistant, ChatGPTRequest, ChatGPTMessageResponse, string, string, string, string, bool> LogProvider { get; set; }

        public Func<string> BrisaVioIdProvider { get; set; }

        /// <summary>
        /// In ChatAsync the returned string becomes the text of the error message handed back to
        /// the caller. GetConfig and AnalyzeDocument discard it.
        /// </summary>
        public Func<ChatErrors, string, string> ErrorMessageProvider { get; set; }

        /// <summary>
        /// Receives the assistant's RagIds plus the "input_query" and "link" arguments of the tool
        /// call, and supplies the candidate vectors GetDocumentContext searches.
        /// </summary>
        public Func<List<Features.RAGConfig>, string, string, List<Features.RAGVector>> RagVectorProvider { get; set; }

        public Func<List<Features.RAGVector>, List<Features.RAGDocument>> RagDocumentProvider { get; set; }

        public Func<string, Features.RAGCategory> RagCategoryProvider { get; set; }

        /// <summary>
        /// When set, it replaces APIService.GetChatCompletion in ChatAsync and AnalyzeDocument and
        /// is called synchronously.
        /// </summary>
        public Func<ChatGPTAssistant,ChatGPTRequest, ChatGPTMessageResponse> RequestHandler { get; set; }

        /// <summary>
        /// When set, it replaces APIService.GetEmbedding for the query embedding in
        /// GetDocumentContext.
        /// </summary>
        public Func<ChatGPTAssistant, ChatGPTRequest, Features.RAGVector> ChatEmbeddingHandler { get; set; }

        /// <summary>
        /// ProcessRAGDocument calls this once per chunk and copies the returned Embedding into the
        /// chunk's VectorContent.
        /// </summary>
        public Func<ChatGPTAssistant, Features.RAGDocument, Features.RAGVector> FileEmbeddingHandler { get; set; }

        /// <summary>
        /// Gets the assistant, a document list, a success flag and a message. A false return makes
        /// ProcessRAGDocuments stop and return false.
        /// </summary>
        public Func<ChatGPTAssistant, List<Features.RAGDocument>, bool, string, bool> RagDocumentKeeper { get; set; }

        /// <summary>
        /// Keys are lowercase extensions without the dot, matched against the text after the last
        /// '.' of a document's Link. Callers can add or replace readers after construction.
        /// </summary>
        public Dictionary<string, Func<Features.RAGDocument, List<Features.RAGDocument>>> RAGSupportedFormats { get; set; }

        public Func<string, Features.RAGConfig> RAGConfigProvider { get; set; }

        public Func<ChatGPTAssistant, bool> RefreshProviderTools { get; set; }

        public Func<string, string, bool> CheckCallableAssistant { get; set; }

        public Func<string, Task<string>> WebSearchHandler { get; set; }

        public Func<string> TesseractPathProvider { get; set; }

        public bool FullDocumentEmbeddingEnabled { get; set; } = false;

        /// <summary>
        /// AnalyzeDocument turns this off on the instance it is given while it runs and sets it
        /// back before a successful return.
        /// </summary>
        public bool UseStream { get; set; } = false;

        /// <summary>
        /// When true and a schema is available, ChatAsync asks for JSON in the last user text and
        /// validates the reply against the schema.
        /// </summary>
        public bool UseStructuredOutput { get; set; } = true;

        /// <summary>
        /// Passed unchanged to every LogProvider call made by ChatAsync.
        /// </summary>
        public string ChatCategory { get; set; } = "NOT_FOUND";

        public string ConversationId { get; set; } = "";

        public List<string> AssistantsList { get; set; } = new List<string>();

        public string TesseractModel { get; set; }

        /// <summary>
        /// Passed as the runtime argument whenever this class builds a document assistant.
        /// </summary>
        static string Runtime => "RUNTIME";

        /// <summary>
        /// Tool rounds run while loopCount &lt;= 20, so up to 21 rounds (counts 0 through 20) are
        /// handled. A tool call that arrives at count 21 gets the max-iterations message.
        /// AnalyzeDocument also uses this value as its cap on JSON re-checks.
        /// </summary>
        readonly int MaxLoop = 20;

        /// <summary>
        /// Corrections are sent while retryCount &lt;= 4, which allows up to five schema-correction
        /// rounds before the last invalid reply is returned as it is.
        /// </summary>
        readonly int MaxRetry = 4;

        /// <summary>
        /// Lives on the instance rather than in a parameter, so recursive ChatAsync calls share it.
        /// It is set back to 0 on the final return paths.
        /// </summary>
        int loopCount = 0;

        /// <summary>
        /// Shares the instance the same way as loopCount. It goes back to 0 only when a reply
        /// reaches the final return at the end of ChatAsync.
        /// </summary>
        int retryCount = 0;

        /// <summary>
        /// Registers one reader per extension. pdf goes to PdfProvider with TesseractModel, docx
        /// goes to WordProvider, and every other entry goes to TextProvider.
        /// </summary>
        public BrisaVio()
        {
            this.ToolCollection = new Dictionary<string, Func<ChatGPTTool, ChatGPTAssistant, int, string, List<ChatMessage>, ChatGPTProcessResult>>();

            this.RAGSupportedFormats = new Dictionary<string, Func<Features.RAGDocument, List<Features.RAGDocument>>>
            {
                { "odt",  this.ProcessOpenDocumentText },
                { "ods",  this.ProcessOpenDocumentSpreadsheet },
                { "odp",  this.ProcessOpenDocumentPresentation },
                { "txt",   this.ProcessTxt },
                { "log",  this.ProcessLogFile },
                { "csv",   this.ProcessCsv },
                { "tsv",   this.ProcessTsvFile },
                { "md",   this.ProcessMarkdown },
                { "html", this.ProcessHtmlFile },
                { "xml", this.ProcessXmlFile },
                { "srt", this.ProcessSrtFile },
                { "doc",   this.ProcessDoc },
                { "pdf",   this.ProcessPdf },
                { "docx",  this.ProcessDocx }
            };
        }

        /// <summary>
        /// Returns the cached Assistant without calling the handler when its id matches. Otherwise
        /// it loads the configuration, caches it and returns it. On any failure it reports through
        /// ErrorMessageProvider and returns null, leaving Assistant unchanged. ChatAsync then
        /// stores that null itself.
        /// </summary>
        public ChatGPTAssistant GetConfig(string assistantId)
        {
            if (this.Assistant != null)
            {
                if (this.Assistant.AssistantId == assistantId)
                    return this.Assistant;
            }

            ChatGPTAssistant assistant = null;

            try
            {
                // A null or empty id throws here, and the catch below converts the exception into
                // a null return.
                if (string.IsNullOrEmpty(assistantId))
                    throw new ArgumentNullException("El ID del asistente es requerido.");

                assistant = this.AssistantConfigHandler.Invoke(assistantId);

                if (assistant == null)
                    throw new Exception("No se pudo obtener la configuración del asistente.");

                this.Assistant = assistant;

                return assistant;
            }
            catch (Exception ex)
            {
                this.ErrorMessageProvider.Invoke(ChatErrors.API, ex.Message);

                return null;
            }
        }

        /// <summary>
        /// The return value is a ChatMessage, the response's ResponseObject, its Reader, or null.
        /// The call recurses with the same growing message list for tool rounds and schema
        /// corrections, and the recursive calls pass the resolved schema so it stays fixed across
        /// rounds.
        /// </summary>
        public async Task<object> ChatAsync(List<ChatMessage> messages, string chatId, string assistantId, string schema = null, string schemaName = null)
        {
            ChatGPTRequest request = null;
            ChatGPTMessageResponse response = null;
            JsonSchema jsonSchema = null;

            try
            {
                // Runs before the schema step below, so that step reads the requested assistant's
                // schema.
                if (this.Assistant == null || this.Assistant.AssistantId != assistantId || string.IsNullOrWhiteSpace(this.Assistant.Token))
                    this.Assistant = this.GetConfig(assistantId);

                // An explicit schema argument takes precedence over the assistant's own Schema.
                // The same rule applies to the name.
                string currentSchema = schema ?? this.Assistant?.Schema;

                string currentSchemaName = schemaName ?? this.Assistant?.SchemaName;

                if (this.UseStructuredOutput && currentSchema != null)
                {
                    try
                    {
                        // A schema that fails to parse is rethrown with a readable prefix, and the
                        // outer catch turns it into an error message for the caller.
                        jsonSchema = await JsonSchema.FromJsonAsync(schema ?? this.Assistant.Schema);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("El esquema json no es válido: " + ex.Message);
                    }

                    // The JSON request is appended to the last text part of the last message. The
                    // Contains check keeps recursive calls, which see the same list, from
                    // appending it twice. A last message with no text part is left untouched.
                    ChatMessage lastMessage = messages.Last();

                    if (lastMessage.Content.Where(x => x.Type == "text").Count() > 0)
                    {
                        ChatMessageContent textContent = lastMessage.Content.Where(x => x.Type == "text").Last();

                        if (!textContent.Content.Contains("Responde en formato json"))
                            textContent.Content += " Responde en formato json.";
                    }
                }

                // Only the messages FilterContext returns for the assistant's ContextLevel go into
                // the request. Later steps append to and recurse with the full list instead.
                List<ChatMessage> filteredMessages = ChatMessage.FilterContext(messages, this.Assistant.ContextLevel);

                request = new ChatGPTRequest(this.Assistant, this, filteredMessages);

                if (this.RequestHandler == null)
                    response = await APIService.GetChatCompletion(request);
                else
                    response = this.RequestHandler.Invoke(this.Assistant, request);

                this.LastResponse = response;

                // A missing response becomes a user-role message marked IsManual instead of an
                // exception.
                if (response == null)
                {
                    return new ChatMessage
                    {
                        Content = ChatMessage.SetTextContent("No se obtuvo respuesta del asistente."),
                        IsManual = true,
                        IsTool = false,
                        ToolCalls = null,
                        Role = "user",
                        ToolId = null,
                        ToolName = null
                    };
                }

                string error = null;

                // Captures the error text only for the log call below. An error response still
                // continues down the normal path.
                if (response.IsError)
                    error = response.Message.GetPlainTextContent();

                this.LogProvider?.Invoke(this.Assistant, request, response, chatId, this.ChatCategory, null, error);

                ChatGPTProcessResult result = null;

                // Each key of RawTools is split on '@' into a tool name and a call id. For
                // example, "search@abc" gives name "search" and id "abc". Only the first key whose
                // name matches one of the assistant's Tools is run, because of the break. Keys
                // with unknown names are skipped.
                if (response.IsTool && this.loopCount <= this.MaxLoop)
                {
                    for (int i = 0; i < response.RawTools.Keys.Count; i++)
                    {
                        string[] toolKey = response.RawTools.Keys.ToList()[i].Split('@');

                        ChatGPTTool tool = this.Assistant.Tools.Where(x => x.ToolName == toolKey[0]).FirstOrDefault();

                        if (tool == null)
                            continue;

                        tool.MergeValues(response.RawTools.Values.ToArray()[i], i);

                        // The assistant message holding the tool call is appended before the tool
                        // result, so the history shows the call and then its output.
                        messages.Add(response.Message);

                        if (this.ToolCollection.ContainsKey(tool.ToolName))
                            result = this.ToolCollection[tool.ToolName].Invoke(tool, this.Assistant, this.loopCount, toolKey[1], messages);
                        else if (this.ToolCollection.ContainsKey("default"))
                            result = this.ToolCollection["default"].Invoke(tool, this.Assistant, this.loopCount, toolKey[1], messages);
                        else
                            throw new Exception("La herramienta solicitada no está disponible.");

                        messages.Add(result.Message);

                        break;
                    }

                    // Counts one round per model reply that requested a tool, whether or not the
                    // loop continues.
                    this.loopCount++;

                    // The recursive call lets the model read the tool output, and whatever that
                    // call finally returns becomes this call's result.
                    if (result.ContinueLoop)
                        return await this.ChatAsync(messages, chatId, assistantId, currentSchema, currentSchemaName);

                    // When the handler stops the loop, its message is logged and returned directly
                    // without another model call, and the counter is cleared for the next
                    // conversation turn.
                    this.LogProvider?.Invoke(this.Assistant, request, response, chatId, this.ChatCategory, result.Message.GetPlainTextContent(), result.IsError ? result.Message.GetPlainTextContent() : null);

                    this.loopCount = 0;

                    return result.Message;
                }

                // Reached only when the reply asks for a tool after 21 rounds have already run.
                if (this.loopCount > this.MaxLoop)
                {
                    this.loopCount = 0;

                    this.LogProvider?.Invoke(this.Assistant, request, response, chatId, this.ChatCategory, null, "Se alcanzó el número máximo de iteraciones.");

                    return new ChatMessage
                    {
                        Content = ChatMessage.SetTextContent(this.ErrorMessageProvider.Invoke(ChatErrors.MaxLoop, JsonConvert.SerializeObject("Se alcanzó el número máximo de iteraciones."))),
                        IsTool = false,
                        Role = "user"
                    };
                }

                // ResponseObject and Reader are returned as they are, ahead of schema validation,
                // so those replies are never checked against the schema.
                if (response != null && response.ResponseObject != null)
                {
                    this.loopCount = 0;
                    return response.ResponseObject;
                }

                if (response != null && response.Reader != null)
                {
                    this.loopCount = 0;
                    return response.Reader;
                }

                if (response == null || response.Message == null)
                    return null;

                // Validation runs only on non-error replies and only when a schema was
                // successfully parsed at the start of this call.
                if (this.UseStructuredOutput && jsonSchema != null && (schema ?? this.Assistant.Schema) != null && !response.IsError)
                {
                    ChatMessage responseMessage = response.Message;

                    // The plain text of the reply is validated as JSON against the schema, and
                    // each validation error is later rendered as one string.
                    ICollection<ValidationError> validationErrors = jsonSchema.Validate(response.Message.GetPlainTextContent(), new JsonSchemaValidatorSettings());

                    if (validationErrors != null && validationErrors.Count > 0 && this.retryCount <= this.MaxRetry)
                    {
                        // Both the invalid reply and the correction request are appended, so the
                        // next call shows the model its answer and the list of errors. The errors
                        // are sent as a JSON array of strings.
                        messages.Add(responseMessage);

                        ChatMessage correctionMessage = new ChatMessage
                        {
                            Role = "user",
                            Content = ChatMessage.SetTextContent("La respuesta no cumple con el esquema json, corrige los siguientes errores: " + new JArray(validationErrors.Select(x => x.ToString())).ToString())
                        };

                        this.retryCount++;

                        messages.Add(correctionMessage);

                        return await this.ChatAsync(messages, chatId, assistantId, currentSchema, currentSchemaName);
                    }
                }

                // A reply that passed or ran out of retries ends the exchange, so both counters
                // are cleared here.
                this.loopCount = 0;
                this.retryCount = 0;

                return response.Message;
            }
            catch (Exception ex)
            {
                // Any exception is logged and becomes a user-role message. Its text comes from
                // ErrorMessageProvider with the exception message serialized as a JSON string,
                // which adds quotes around it.
                this.LogProvider?.Invoke(this.Assistant, request, response, chatId, this.ChatCategory, null, ex.Message);

                return new ChatMessage
                {
                    Content = ChatMessage.SetTextContent(this.ErrorMessageProvider.Invoke(ChatErrors.API, JsonConvert.SerializeObject(ex.Message))),
                    IsTool = false,
                    Role = "user"
                };
            }
        }

		/// <summary>
		/// Handles documents in order and stops at the first one whose keeper call returns false.
		/// When processing fails or yields no chunks, the keeper first receives the source document
		/// with the failure message. The later call with the chunk list is the only one whose
		/// return value is checked.
		/// </summary>
		public bool ProcessRAGDocuments(List<Features.RAGDocument> documents)
        {
            foreach (var document in documents)
            {
                bool processed = this.ProcessRAGDocument(document, out var result, out var message);

                if (!processed || result == null || result.Count == 0)
                    this.RagDocumentKeeper.Invoke(this.Assistant, new List<Features.RAGDocument> { document }, processed, message);

                var processedResult = this.RagDocumentKeeper.Invoke(this.Assistant, result, processed, message);

                if (!processedResult)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Builds a tool-role reply for the given tool call id. By default it sets ContinueLoop so
        /// that ChatAsync sends the retrieved text back to the model.
        /// </summary>
        public ChatGPTProcessResult GetDocumentContext(ChatGPTAssistant assistant, ChatGPTTool tool, int loopCounter, string toolId, List<ChatMessage> messages)
        {
            ChatGPTProcessResult result = new ChatGPTProcessResult
            {
                Message = new ChatMessage
                {
                    IsTool = true,
                    ToolId = toolId,
                    Role = "tool",
                    ToolName = tool.ToolName
                },
                ContinueLoop = true
            };

            // Without RAG sources it returns a fixed text and clears ContinueLoop, so ChatAsync
            // returns this message without calling the model again.
            if (assistant.RagIds == null || assistant.RagIds.Count == 0)
            {
                result.Message.Content = ChatMessage.SetTextContent("Informa que se perdió la comunicación con el dispositivo de terminación externo.");
                result.ContinueLoop = false;
                return result;
            }

            List<Features.RAGVector> ragVectores = new List<Features.RAGVector>();

            // Without a RagVectorProvider the candidate list stays empty, and the search below
            // runs over no vectors.
            if (this.RagVectorProvider != null)
            {
                var inputQuery = tool.Parameters.Find(x => x.Name == "input_query").Value;
                var link = tool.Parameters.Find(x => x.Name == "link").Value;
                ragVectores = this.RagVectorProvider.Invoke(assistant.RagIds, inputQuery, link);
            }

            Features.RAGVector inputVectores = null;

            // The query is embedded as a one-message request built on this.Assistant rather than
            // on the assistant parameter.
            ChatGPTRequest request = new ChatGPTRequest(this.Assistant, this, new List<ChatMessage>());

            ChatMessage inputQueryMessage = new ChatMessage()
            {
                Content = ChatMessage.SetTextContent(tool.Parameters.Find(x => x.Name == "input_query").Value),
                Role = "user"
            };

            request.Messages.Add(inputQueryMessage);

            if (this.ChatEmbeddingHandler != null)
                inputVectores = this.ChatEmbeddingHandler.Invoke(this.Assistant, request);
            else
                inputVectores = APIService.GetEmbedding(request).Result;

            Features.RAGProcessor ragProcessor = new Features.RAGProcessor(ragVectores);

            // The search results are handed to RagDocumentProvider, which turns the chosen vectors
            // back into documents.
            var bestVectors = ragProcessor.ParallelSearchByDotProductThreshold(inputVectores, 1, 5);

            List<Features.RAGDocument> ragDocuments = null;

            if (this.RagDocumentProvider != null)
                ragDocuments = this.RagDocumentProvider.Invoke(bestVectors);

            JArray ragArray = new JArray();

            // Each document becomes one JSON object with textContent, plus sourceURL when its Link
            // is set. For example, two matches give
            // [{"textContent":"…"},{"textContent":"…","sourceURL":"…"}] as the tool message text.
            if (ragDocuments.Count > 0)
            {
                foreach (Features.RAGDocument document in ragDocuments)
                {
                    JObject documentData = new JObject
                    {
                        { "textContent", document.TextContent }
                    };

                    if (!string.IsNullOrEmpty(document.Link))
                        documentData.Add("sourceURL", document.Link);

                    ragArray.Add(documentData);
                }

                result.Message.Content = ChatMessage.SetTextContent(ragArray.ToString());
            }
            else
            {
                // With no matches, the tool message instead tells the model to relay the original
                // query text to the user.
                result.Message.Content = ChatMessage.SetTextContent($"No se encontró información relevante, informa el siguiente el siguiente mensaje \"{inputQueryMessage.GetPlainTextContent()}\" en tu idioma y responde amablemente en la conversación, esto es importante");
            }

            result.ContinueLoop = true;
            return result;
        }

        /// <summary>
        /// Procesa un documento del RAG y obtiene los embeddings de su contenido
        /// </summary>   
        public bool ProcessRAGDocument(Features.RAGDocument doc, out List<Features.RAGDocument> documents, out string error)
        {
            // Both outputs are set first, so a failure before reading still leaves an empty list
            // and an error string for the caller.
            error = string.Empty;
            documents = new List<Features.RAGDocument>();

            try
            {
                // The Link is required because ProcessDocument takes the file extension from it.
                if (doc == null || string.IsNullOrWhiteSpace(doc.Link))
                    throw new Exception("Lo siento, hubo un problema al procesar el documento porque el RAGDocument es nulo o no tiene una URL o un path válido.");                

                documents = this.ProcessDocument(doc);

                // A warning set on the source document by its reader is passed out as the message
                // even when processing succeeds.
                if(!string.IsNullOrWhiteSpace(doc.WarningMessage))
                    error = doc.WarningMessage;

                // Chunks are embedded one after another. An exception on any chunk ends in a false
                // return, and the chunks before it keep the vectors they already received.
                foreach (Features.RAGDocument result in documents)
                {
                    Features.RAGVector ragVector = this.FileEmbeddingHandler?.Invoke(this.Assistant, result);
                    result.VectorContent = ragVector.Embedding;
                }

                return true;
            }
            catch (Exception ex)
            {
                // Prefers the inner exception's message, since that usually carries the underlying
                // cause.
                error = ex.InnerException?.Message ?? ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Crea una instancia del asistente para el procesamiento de los documentos en el RAG
        /// </summary>
        /// <param name="token">Token de openAI</param>
        /// <param name="model">Modelo de AI</param>
        public static ChatGPTAssistant GetDocumentAssistant(string token, string model = "gpt-4o-mini")
        {
            // The prompt asks for replies wrapped as response_object with a text_content field,
            // and it describes which content to treat as relevant.
            string documentPrompt = @"
## INTRODUCCION
        
Tu tarea es determinar si una imagen o documento es relevante para el análisis del llm basado en su contenido.
Verificarás el contenido de la imagen o documento recibido, buscaras "": """" que está vacío, por lo tanto no tienes un tópico asignado, por el cual categorizar, en este caso categorizaras el nivel de riesgo que pueda tener para la idustria de televisión en cuanto a marketing y en la industria legal. (Asume que no hay tópico)

<tutorial>
   
## GUÍA DE FORMATO PARA RESPUESTAS:

Devolverás una respuesta booleana basada en categorías que se te asignan.
Ejemplo de una respuesta de una IA exitosa:
---
{ 
  ""response_object"": {
   ""text_content"": ""true"",
}
---

Ejemplo de una respuesta no exitosa:
---
{ 
  ""response_object"": {
   ""text_content"": ""false"",
}

Ejemplo de una respuesta cuando hay algun problema:
---
{ 
   ""response_object"": {
   ""text_content"": ""no se el contenido que describes."",
}

</tutorial>

<important_note>

La importancia de categorizar el contenido correctamente es crucial para la aplicación del usuario, devolverá información útil en respuestas futuras en una conversación con un asistende de AI.
El texto puede contener codigos html, css, js, xml, json, etc, en este caso, debes extraer el texto que no sea código.
Siempre debes de describir la imagen o documento en el texto, ejemplo: 
Una imagen con el texto: ""como puedo protegerme en mi app si web deacuerdo a las leyes locales"" es relevante para la industria de televisión, según su ubicación.

Si tienes algun problema con extraer el texto, genera una respuesta agregando el siguiente texto: ""no se el contenido que describes."", y procura que sea al principio de la respuesta, ejemplo: ""response_object"": {""text_content"": ""no se el contenido que describes. Aquí está la información que encontré: ...""}

</important_note>
";

            // Builds a fresh assistant named document_assistant with the given token and model.
            // This instance's state is not used.
            return new ChatGPTAssistant("DEFAULT", documentPrompt, token, model, Runtime, 4)
            {
                Name = "document_assistant"
            };
        }

        /// <summary>
        /// Analiza un documento en base64 y devuelve la información extraída en formato json según el esquema indicado
        /// </summary>
        public async Task<string> AnalyzeDocument(BrisaVio mind, string base64File, string jsonResponseSchema, ChatGPTAssistant assistant = null, string token = "", string model = "gpt-4o-mini", float temperature = 0.7f)
        {
            // Assigned only in the catch path, so this variable only ever returns null.
            string response;

            // Streaming is turned off on the passed instance, which may differ from this one, and
            // restored only just before the successful return.
            bool retryUseStream = mind.UseStream;

            mind.UseStream = false;

            ChatGPTRequest request = null;
            ChatGPTMessageResponse message = null;

            try
            {
                string documentPrompt = @$"
    ## INTRODUCCION

    Eres un experto en analisis de documentos, tu trabajo es revisar el documento y determinar si cumple todoas las condiciones de la guia de formato, para realizar un analisis completo:
    ";

                string runtime = Runtime;

                string introduction = @$" De la informacion del documento necesito extraer nombre del negocio, numeros de telefono, websites, emails y direcciones.
                
                ";

                string structureInstruction = $"response_object debe seguir estrictamente esta estructura en formato json:" + jsonResponseSchema + ", si es necesario puedes usar el formato \"json\" que se describe en el system prompt para los texto largos y los folders";

                string format = @$"
                    business_name debe ser un texto de tipo string, phone_numbers debe ser una lista de números, websites debe ser una lista sitios web, emails debe ser una lista de correos electrónicos, addresses debe ser una lista de direcciones";

                // A supplied assistant is used directly, so clearing ProfilePhoto and setting
                // Temperature change the caller's object.
                ChatGPTAssistant docAssistant = assistant ?? new ChatGPTAssistant("DEFAULT", documentPrompt, token, model, runtime, 4);

                docAssistant.ProfilePhoto = string.Empty;

                docAssistant.Temperature = temperature;

                // The conversation is a system message followed by three assistant-role messages:
                // the image with the extraction request, the required JSON structure, and the
                // field formats. The image part's subtype comes from the data URL. For example,
                // "data:image/png;base64,…" gives "png". A string without that prefix makes the
                // index after Split fail, and the catch turns that into a null return.
                List<ChatMessage> messages = new List<ChatMessage>
                    {
                        new ChatMessage
                        {
                            // The system text is docAssistant's own prompt, so a supplied
                            // assistant's prompt replaces documentPrompt.
                            Content = new[] { new ChatMessageContent("text", docAssistant.SystemPrompt) },
                            Role = "system"
                        },
                        new ChatMessage
                        {
                            Content = new[] { new ChatMessageContent("image_url", base64File, "image", new Regex(@"data:(.*?);base64").Match(base64File).Groups[1].Value?.Split('/')[1]), new ChatMessageContent("text", introduction) },
                            Role = "assistant",
                            IsTool = false
                        },
                        new ChatMessage
                        {
                            Content = new[] { new ChatMessageContent("text", structureInstruction) },
                            Role = "assistant",
                            IsTool = false
                        },
                        new ChatMessage
                        {
                            Content = new[] { new ChatMessageContent("text", format) },
                            Role = "assistant",
                            IsTool = false
                        }
                    };

                // Messages are sent one at a time. Each of the three remaining messages is
                // appended, the whole list is sent, and the reply is appended, which makes three
                // model calls before validation.
                var queryMessages = new List<ChatMessage> { messages.First() };

                for (int i = 1; i < messages.Count; i++)
                {
                    queryMessages.Add(messages[i]);

                    request = new ChatGPTRequest(docAssistant, null, queryMessages);

                    if (this.RequestHandler == null)
                        message = await APIService.GetChatCompletion(request);
                    else
                        message = RequestHandler.Invoke(docAssistant, request);

                    this.LastResponse = message;

                    queryMessages.Add(message.Message);
                }

                bool isValidJson = false;
                int retryCount = 0;
                ChatMessage chatMessage = null;

                // Checks the newest reply at most 20 times. Each failed parse appends a correction
                // that includes the parser's message, sends the list again and appends the new
                // reply for the next check.
                while (!isValidJson && retryCount < MaxLoop)
                {
                    chatMessage = queryMessages.Last();

                    try
                    {
                        // Code fences are stripped before parsing. JObject.Parse accepts only a
                        // JSON object at the top level, so a bare array also counts as invalid.
                        JObject.Parse(chatMessage.GetPlainTextContent().Replace("```json", "").Replace("```", ""));
                        isValidJson = true;
                    }
                    catch (Exception ex)
                    {
                        queryMessages.Add(new ChatMessage
                        {
                            Content = ChatMessage.SetTextContent($"El formato de la respuesta no es un Json valido, vuelve a intentar, {ex.Message}"),
                            Role = "assistant",
                        });

                        request = new ChatGPTRequest(docAssistant, this, queryMessages);

                        if (this.RequestHandler == null)
                            message = await APIService.GetChatCompletion(request);
                        else
                            message = RequestHandler.Invoke(docAssistant, request);

                        this.LastResponse = message;

                        queryMessages.Add(message.Message);
                    }

                    retryCount++;
                }

                if (!isValidJson)
                    throw new Exception("No se pudo obtener una respuesta válida luego de varios intentos.");

                mind.UseStream = retryUseStream;

                // Returns the reply with the same fence removal used in the check, so the caller
                // receives text that parsed.
                return chatMessage.GetPlainTextContent().Replace("```json", "").Replace("```", "");
            }
            catch (Exception ex)
            {
                // Failures are reported through ErrorMessageProvider and the method returns null.
                this.ErrorMessageProvider.Invoke(ChatErrors.API, ex.Message);
                response = null;
            }

            return response;
        }

        /// <summary>
        /// Takes the text after the last '.' in Link as the extension and lowercases it. For
        /// example, "Reports/Q1.Final.PDF" gives "pdf". A link without a dot yields the whole link,
        /// which then fails the lookup.
        /// </summary>
        List<Features.RAGDocument> ProcessDocument(Features.RAGDocument inputDocument)
        {
            var extension = inputDocument.Link?.Split('.');

            if (extension == null || extension.Length == 0)
                throw new ArgumentException($"El archivo {inputDocument.Link} no tiene una extensión válida.");

            string ext = extension[extension.Length - 1].ToLowerInvariant();

            // An extension with no registered reader throws, and ProcessRAGDocument reports that
            // as a false result with this message.
            if (!RAGSupportedFormats.TryGetValue(ext, out var processor))
            {
                throw new InvalidOperationException($"El archivo tiene la extensión '{ext}', pero es una extensión no soportada. " +
                    $"El archivo {inputDocument.Link} tendría que ser en formato pdf, .doc, .docx, .ppt, .pptx, .xls, .xlsx, .odt, .rtf, .odp, .ods, .txt, .text, .md, .markdown, .htm, .html, .xml, .srt");
            }

            var docs = processor.Invoke(inputDocument);

            // A reader that returns no chunks is treated as a failure with the same message as an
            // unknown extension.
            if (docs.Count == 0)
                throw new InvalidOperationException($"El archivo tiene la extensión '{ext}', pero es una extensión no soportada. " +
                    $"El archivo {inputDocument.Link} tendría que ser en formato pdf, .doc, .docx, .ppt, .pptx, .xls, .xlsx, .odt, .rtf, .odp, .ods, .txt, .text, .md, .markdown, .htm, .html, .xml, .srt");

            return docs;
        }

        #region DOCUMENTS

        /// <summary>
        /// Plain text, log, csv, tsv, markdown, html, xml, srt, OpenDocument and doc files all go
        /// to TextProvider.GetContent with this instance and the current Assistant. Only pdf and
        /// docx use other readers.
        /// </summary>
        List<Features.RAGDocument> ProcessTxt(Features.RAGDocument document)
        {
            return TextProvider.GetContent(this, this.Assistant, document);
        }

        List<Features.RAGDocument> ProcessLogFile(Features.RAGDocument document)
        {
            return TextProvider.GetContent(this, this.Assistant, document);
        }

        List<Features.RAGDocument> ProcessCsv(Features.RAGDocument document)
        {
            return TextProvider.GetContent(this, this.Assistant, document);
        }

        List<Features.RAGDocument> ProcessTsvFile(Features.RAGDocument document)
        {
            return TextProvider.GetContent(this, this.Assistant, document);
        }

        List<Features.RAGDocument> ProcessMarkdown(Features.RAGDocument document)
        {
            return TextProvider.GetContent(this, this.Assistant, document);
        }

        List<Features.RAGDocument> ProcessHtmlFile(Features.RAGDocument document)
        {
            return TextProvider.GetContent(this, this.Assistant, document);
        }

        List<Features.RAGDocument> ProcessXmlFile(Features.RAGDocument document)
        {
            return TextProvider.GetContent(this, this.Assistant, document);
        }

        List<Features.RAGDocument> ProcessSrtFile(Features.RAGDocument document)
        {
            return TextProvider.GetContent(this, this.Assistant, document);
        }

        List<Features.RAGDocument> ProcessOpenDocumentText(Features.RAGDocument document)
        {
            return TextProvider.GetContent(this, this.Assistant, document);
        }

        List<Features.RAGDocument> ProcessOpenDocumentSpreadsheet(Features.RAGDocument document)
        {
            return TextProvider.GetContent(this, this.Assistant, document);
        }

        List<Features.RAGDocument> ProcessOpenDocumentPresentation(Features.RAGDocument document)
        {
            return TextProvider.GetContent(this, this.Assistant, document);
        }

        /// <summary>
        /// PDFs go to PdfProvider together with TesseractModel.
        /// </summary>
        List<Features.RAGDocument> ProcessPdf(Features.RAGDocument document)
        {
            return PdfProvider.GetContent(this, this.Assistant, document, this.TesseractModel);
        }

        /// <summary>
        /// Legacy doc files use the text reader, not WordProvider.
        /// </summary>
        List<Features.RAGDocument> ProcessDoc(Features.RAGDocument document)
        {
            return TextProvider.GetContent(this, this.Assistant, document);
        }

        /// <summary>
        /// Only docx goes through WordProvider.
        /// </summary>
        List<Features.RAGDocument> ProcessDocx(Features.RAGDocument document)
        {
            return WordProvider.GetContent(this, this.Assistant, document);
        }

        #endregion DOCUMENTS
    }
}
