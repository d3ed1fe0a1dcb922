/*
 * Sends one uploaded file through Azure Form Recognizer by way of Azure Blob Storage, and also
 * wraps other calls to both services. HelpDemo calls CreateAndReadDocument, which reads the
 * settings and hands them to GetJsonDocument. That method decodes the file, uploads it with
 * CreateFileInAzureStorage, builds a read URL with GetSASToken, has ReadDocument or
 * ReadDocumentWithModelId analyse it and poll for the result, and then deletes the blob. Every
 * HTTP call goes through APIActions, and every storage call signs its request with GetSharedKey
 * over the text that GetSignFormat lays out. The HttpResponseMessage passed by ref is overwritten
 * step by step, so the caller ends up holding the last analysis poll.
 */
using OBRIVIA.Exceptions;
using OBRIVIA.Interfaces.SignalR.Events;
using OBRIVIA.Utilities.General;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using JsonSerializer = System.Text.Json.JsonSerializer;
namespace OBRIVIA
{
    /// <summary>
    /// Has only static members and no fields. Each call builds its own headers, bodies and
    /// timestamps, so calls share nothing beyond their ref arguments.
    /// </summary>
    public class FormRecognizer
    {
        /// <summary>
        /// One request header for APIActions, which adds each one with HttpRequestHeaders.Add, so a
        /// name or value the header rules reject throws there.
        /// </summary>
        public class HeaderApi
        {
            public string Name { get; set; }
            public string Value { get; set; }
        }
        /// <summary>
        /// Name/value pair for the body built by APIActions. ValueBytes is used only when Name is
        /// "application/pdf".
        /// </summary>
        public class ParamApi
        {
            public string Name { get; set; }
            public string Value { get; set; }
            public byte[] ValueBytes { get; set; }
        }
        /// <summary>
        /// Reads the Form Recognizer and storage settings from Config.AppSettings, runs
        /// GetJsonDocument with them, and copies its answer into Ret.Success, which it also
        /// returns.
        /// </summary>
        public static bool CreateAndReadDocument(OBRIVIA.Objects.EntityObject Entity, ref OBRIVIA.Processing.ProcessManager.ProcessHelper Ret, object Files, object ModelId, ref HttpResponseMessage Response)
        {
            string Endpoint = Config.AppSettings["Azure_FormRecognizer_EndPoint"].Value;
            string SubscriptionKey = Config.AppSettings["Azure_FormRecognizer_SubscriptionKey"].Value;
            string storageName = Config.AppSettings["Azure_StorageName"].Value;
            string storageKey = Config.AppSettings["Azure_StorageKey"].Value;
            string containerName = Config.AppSettings["Azure_ContainerName"].Value;
            string apiVersion;
            // Only an absent setting defaults to v2.1. The read methods treat a blank value or
            // "v2.1" as the 2.1 API and any other value as the 2022-08-31 API.
            if (!Config.AppSettings.Contains("Azure_FormRecognizer_APIVersion"))
            {
                apiVersion = "v2.1";
            }
            else
            {
                apiVersion = Config.AppSettings["Azure_FormRecognizer_APIVersion"].Value;
            }
            try
            {
                // GetJsonDocument answers false on a failure; an error it caught is in Ret.LastException.
                Ret.Success = GetJsonDocument(Files, ModelId, ref Response, Endpoint, SubscriptionKey, storageName, storageKey, containerName, apiVersion, ref Ret);
            }
            catch (System.Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
            }
            return Ret.Success;
        }
        /// <summary>
        /// Every setting must be non-blank, or the method stops with a configuration error before
        /// it reads Files. Files must be the JSON text of an array whose entries carry name,
        /// extension and base64 fields. The method returns true once the first file has been
        /// uploaded, analysed and deleted, and also when the array holds no non-blank entry at all,
        /// because the loop then does nothing.
        /// </summary>
        public static bool GetJsonDocument(object Files, object ModelId, ref HttpResponseMessage Response, string Endpoint, string SubscriptionKey, string storageName, string storageKey, string containerName, string apiVersion, ref OBRIVIA.Processing.ProcessManager.ProcessHelper Ret)
        {
            string SasUrl = "";
            try
            {
                if (!OBRIVIA.Utilities.General.Util.IsBlank(Endpoint) && !OBRIVIA.Utilities.General.Util.IsBlank(SubscriptionKey) && !OBRIVIA.Utilities.General.Util.IsBlank(storageName) && !OBRIVIA.Utilities.General.Util.IsBlank(storageKey) && !OBRIVIA.Utilities.General.Util.IsBlank(containerName))
                {
                    // A blank Files value ends in the "Error getting files" exception, which the
                    // catch below turns into false.
                    if (!OBRIVIA.Utilities.General.Util.IsBlank(Files))
                    {
                        JsonSerializerSettings serializerSettings = new JsonSerializerSettings();
                        // Text that is not JSON throws while parsing, and JSON that is not an
                        // array fails this cast; either way the catch stores the error and returns
                        // false.
                        JArray filesList = (JArray)JsonConvert.DeserializeObject(Files.ToString(), serializerSettings);

                        string nameFileComplete = "";
                        string contentLength;
                        var numFile = 0;
                        // Matches a data URL prefix such as "data:application/pdf;base64,". Only
                        // letters and hyphens are allowed in the type, so a prefix holding a plus
                        // sign or a digit is not removed, and the decode below then throws
                        // FormatException on its colon.
                        Regex removeParts = new Regex(@"^data:[a-zA-Z\-]+\/[a-zA-Z\-]+;base64,");
                        foreach (JToken fileObj in filesList)
                        {
                            // Blank entries are skipped. Once the first file is taken numFile is
                            // 1, so every later entry is passed over.
                            if (!OBRIVIA.Utilities.General.Util.IsBlank(fileObj) && numFile == 0)
                            {
                                numFile = numFile + 1;
                                nameFileComplete = fileObj["name"].ToString() + fileObj["extension"].ToString();
                                // The name's bytes are read back in the same encoding, UTF-8, so
                                // every letter is kept; it is escaped where it goes into a URL.
                                byte[] tempBytes = Encoding.UTF8.GetBytes(nameFileComplete);
                                nameFileComplete = Encoding.UTF8.GetString(tempBytes);
                                // Backslashes become slashes first, so GetFileName drops any
                                // folder part whatever the platform's separator. For example
                                // ..\in\scan.pdf becomes ../in/scan.pdf and then scan.pdf. Only
                                // that final name reaches the blob URL and the events.
                                nameFileComplete = Path.GetFileName(nameFileComplete.Replace('\\', '/'));
                                // A name ending in a separator comes out empty, and "." or ".."
                                // would name a folder, so all three stop here with an error.
                                if (OBRIVIA.Utilities.General.Util.IsBlank(nameFileComplete) || nameFileComplete.Trim() == "." || nameFileComplete.Trim() == "..")
                                {
                                    throw new OBRIVIA.Exceptions.LocalizedException("Error getting files");
                                }
                                // The decoded length, not the base64 length, is what the upload
                                // signs as Content-Length. For example, 8 base64 characters
                                // without padding decode to 6 bytes and sign "6".
                                byte[] fileBytes = Convert.FromBase64String(removeParts.Replace((string)fileObj["base64"], String.Empty));
                                contentLength = fileBytes.Length.ToString();
                                // Pushes a notify event to the user named in Ret.ConfToken before
                                // the upload starts. A second event with the same masterIdentity
                                // and messageStatus "readingFile" follows just before analysis.
                                var changedFileEvent = new OBRIVIA.Interfaces.SignalR.Events.EventHelper(eEventClass.Push, eEventType.Notify);
                                changedFileEvent.sender = new Dictionary<string, Object>
                                {
                                    { "fileName", nameFileComplete },
                                    { "messageStatus", "creatingFile" }
                                };
                                changedFileEvent.masterIdentity = "changedFileStatus";
                                OBRIVIA.SignalR.Events.FireGenericUserEvent(changedFileEvent, Ret.ConfToken.UserSecurity.UserName);
                                // CreateFileInAzureStorage throws when the service does not answer
                                // 201 Created, and the catch below turns that into false with the
                                // error kept.
                                if (CreateFileInAzureStorage(fileBytes, contentLength, nameFileComplete, storageName, storageKey, containerName, ref Response))
                                {
                                    var urlPattern = "https://{0}.blob.core.windows.net/{1}/{2}{3}";
                                    // The name is escaped with Uri.EscapeDataString, as
                                    // CreateFileInAzureStorage escapes it, so the URL points at
                                    // the blob just written. GetSASToken supplies a query string
                                    // that starts with "?".
                                    SasUrl = string.Format(urlPattern, storageName, containerName, Uri.EscapeDataString(nameFileComplete), GetSASToken(storageKey, storageName, containerName, nameFileComplete));
                                    // The delete's reply goes into this separate message, so
                                    // Response keeps the analysis result for the caller.
                                    HttpResponseMessage Response2 = new HttpResponseMessage();
                                    // A ModelId selects a custom model; without one, the prebuilt
                                    // layout analysis runs.
                                    if (!OBRIVIA.Utilities.General.Util.IsBlank(ModelId))
                                    {
                                        var readFileEvent = new OBRIVIA.Interfaces.SignalR.Events.EventHelper(eEventClass.Push, eEventType.Notify);
                                        readFileEvent.sender = new Dictionary<string, Object>
                                        {
                                            { "fileName", nameFileComplete },
                                            { "messageStatus", "readingFile" }
                                        };
                                        readFileEvent.masterIdentity = "changedFileStatus";
                                        OBRIVIA.SignalR.Events.FireGenericUserEvent(readFileEvent, Ret.ConfToken.UserSecurity.UserName);
                                        // The blob is deleted only after a successful analysis.
                                        // When analysis ends without "succeeded", the method
                                        // returns false and the blob stays in the container. A
                                        // failed delete throws and also ends as false.
                                        if (ReadDocumentWithModelId(Endpoint, SubscriptionKey, SasUrl, ModelId.ToString(), ref Response, apiVersion))
                                        {
                                            DeleteFileInAzureStorage(storageName, storageKey, containerName, nameFileComplete, ref Response2);
                                        }
                                        else
                                        {
                                            return false;
                                        }

                                    }
                                    else
                                    {
                                        if (ReadDocument(Endpoint, SubscriptionKey, SasUrl, ref Response, apiVersion))
                                        {
                                            DeleteFileInAzureStorage(storageName, storageKey, containerName, nameFileComplete, ref Response2);
                                        }
                                        else
                                        {
                                            return false;
                                        }
                                    }
                                }
                                else
                                {
                                    return false;
                                }
                            }
                        }
                        return true;
                    }
                    else
                    {
                        throw new OBRIVIA.Exceptions.LocalizedException("Error getting files");
                    }
                }
                else
                {
                    throw new OBRIVIA.Exceptions.LocalizedException("Error getting azure configuration");
                }
            }
            catch (System.Exception ex)
            {
                // Every failure above, whether thrown here or by a helper, ends as false with
                // LastException set; Ret.Success is left for the caller to set.
                Ret.LastException = ex;
                return false;
            }

        }
        /// <summary>
        /// Runs the whole upload-and-analyse flow, layout by default because ModelId defaults to
        /// null. On success it writes script into Ret.JSCode that shows the analysis JSON on the
        /// page. On failure Ret.Success is false and LastException holds the helper's error.
        /// </summary>
        public static bool HelpDemo(OBRIVIA.Objects.EntityObject Entity, ref OBRIVIA.Processing.ProcessManager.ProcessHelper Ret, object Files, object ModelId = null)
        {
            HttpResponseMessage Response = new HttpResponseMessage();
            try
            {
                // Response ends holding the last status poll of the analysis, because the delete's
                // reply went elsewhere.
                if (CreateAndReadDocument(Entity, ref Ret, Files, ModelId, ref Response))
                {
                    if (!OBRIVIA.Utilities.General.Util.IsBlank(Response))
                    {
                        // The response body, serialized as a string, is embedded as a JavaScript
                        // argument for the element with id "formRecognizer-response".
                        Ret.JSCode = "$('#formRecognizer-response').text(" + JsonSerializer.Serialize(Response.Content.ReadAsStringAsync().Result) + ");";
                    }
                }
                else
                {
                    Ret.Success = false;
                    Ret.LastException = Ret.LastException;
                    return false;
                }
                Ret.Success = true;
                return true;
            }
            catch (System.Exception ex)
            {
                Ret.LastException = ex;
                Ret.LastException = ex;
                return false;
            }
        }

        /// <summary>
        /// Sends one synchronous request with a client from the registered IHttpClientFactory and
        /// returns the raw response without checking its status, so callers read StatusCode and
        /// headers themselves. MethodType is matched exactly: any value other than POST, PUT, HEAD
        /// or DELETE, lowercase forms included, sends a GET.
        /// </summary>
        public static HttpResponseMessage APIActions(string API_URL, List<HeaderApi> Headers, List<ParamApi> Params, string MethodType = "GET")
        {
            // A client named "GenericClient" is created from the factory on every call, with
            // whatever settings that name was registered with.
            HttpClient httpClient = ((System.Net.Http.IHttpClientFactory)ServiceProvider.GetService(typeof(System.Net.Http.IHttpClientFactory))).CreateClient("GenericClient");
            HttpRequestMessage oReq = new System.Net.Http.HttpRequestMessage();
            oReq.RequestUri = new Uri(API_URL);
            if (MethodType == "POST")
            {
                oReq.Method = HttpMethod.Post;
                oReq.Headers.TryAddWithoutValidation("Content-Type", "application/json");
            }
            else if (MethodType == "PUT")
            {
                oReq.Method = HttpMethod.Put;
                oReq.Headers.TryAddWithoutValidation("Content-Type", "application/pdf");
            }
            else if (MethodType == "HEAD")
            {
                oReq.Method = HttpMethod.Head;
                oReq.Headers.TryAddWithoutValidation("Content-Type", "application/json");
            }
            else if (MethodType == "DELETE")
            {
                oReq.Method = HttpMethod.Delete;
                oReq.Headers.TryAddWithoutValidation("Content-Type", "application/json");
            }
            else
            {
                oReq.Method = HttpMethod.Get;
                oReq.Headers.TryAddWithoutValidation("Content-Type", "application/json");
            }
            // An "application/json" or "application/pdf" param is the request body itself, sent as
            // is under that content type. Any other param becomes a property of a JSON object
            // body. With an empty list, as in GET, HEAD and DELETE calls, the body is empty and
            // typed application/json, the length and type those calls sign.
            Dictionary<string, Object> headerToCreate = new Dictionary<string, Object>();
            byte[] body = null;
            string bodyType = "application/json";
            foreach (HeaderApi head in Headers)
            {
                // Headers are added in list order. For storage calls this list carries the x-ms
                // headers and the SharedKey Authorization value computed beforehand.
                oReq.Headers.Add(head.Name, head.Value);
            }
            if (Params.ToString() != "0")
            {
                // When several params name the same body type, the last one wins. A plain param
                // whose name repeats makes Dictionary.Add throw ArgumentException.
                foreach (ParamApi param in Params)
                {
                    if (param.Name == "application/json")
                    {
                        body = Encoding.UTF8.GetBytes(param.Value);
                    }
                    else if (param.Name == "application/pdf")
                    {
                        body = param.ValueBytes;
                        bodyType = param.Name;
                    }
                    else
                    {
                        headerToCreate.Add(param.Name, param.Value);
                    }
                }
            }
            // For example, a single param named "source" with value "x" and no body param gives
            // the UTF-8 JSON {"source":"x"}.
            oReq.Content = new ByteArrayContent(body ?? (headerToCreate.Count == 0 ? new byte[0] : JsonSerializer.SerializeToUtf8Bytes(headerToCreate)));
            // The type that is sent is set here from bodyType. It is application/pdf only when a
            // pdf param was given and application/json otherwise, which is what the storage calls
            // sign.
            oReq.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(bodyType);
            // HttpClient.Send blocks the calling thread until the response has arrived and its
            // content is buffered.
            return httpClient.Send(oReq);
        }

        /// <summary>
        /// Starts a layout analysis of the file at SasUrl and polls the Operation-Location URL
        /// until the status is "succeeded". The 2.1 path takes a "source" body and the 2022-08-31
        /// path takes "urlSource". The method returns false when polling gives up, and throws when
        /// no Operation-Location header comes back; GetJsonDocument catches that.
        /// </summary>
        public static bool ReadDocument(string EndPoint, string SubscriptionKey, string SasUrl, ref HttpResponseMessage Response, string apiVersion)
        {
            string urlHeaders = string.Empty;
            List<HeaderApi> headers = new List<HeaderApi>();
            HeaderApi headerItem;
            List<ParamApi> apiParams = new List<ParamApi>();
            ParamApi ParamItem;
            List<ParamApi> emptyList = new List<ParamApi>();
            // Counts the extra polls that the loop below caps at 10.
            var i = 0;
            headerItem = new HeaderApi { Name = "Ocp-Apim-Subscription-Key", Value = SubscriptionKey };
            headers.Add(headerItem);
            if (OBRIVIA.Utilities.General.Util.IsBlank(apiVersion) || apiVersion == "v2.1")
            {
                // Only literal spaces in SasUrl become %20. The rest of the URL goes into the JSON
                // string as given, so it has to hold no quote or backslash.
                ParamItem = new ParamApi { Name = "application/json", Value = "{\"source\": \"" + Regex.Replace(SasUrl, " ", "%20") + "\"}" };
                apiParams.Add(ParamItem);
                Response = APIActions(EndPoint + "formrecognizer/v2.1/layout/analyze", headers, apiParams, MethodType: "POST");
            }
            else
            {
                ParamItem = new ParamApi { Name = "application/json", Value = "{\"urlSource\": \"" + Regex.Replace(SasUrl, " ", "%20") + "\"}" };
                apiParams.Add(ParamItem);
                Response = APIActions(EndPoint + "formrecognizer/documentModels/prebuilt-layout:analyze?api-version=2022-08-31", headers, apiParams, MethodType: "POST");

            }
            // Each response header is checked and the last Operation-Location found wins. Its
            // values are joined with commas, so a single value comes out as just that URL.
            int lastHeaderIndex = Response.Headers.Count() - 1;
            for (int y = 0; y <= lastHeaderIndex; y++)
            {
                if (Response.Headers.ElementAt(y).Key == "Operation-Location")
                {
                    urlHeaders = string.Join(",", Response.Headers.ElementAt(y).Value);
                }
            }

            if (!OBRIVIA.Utilities.General.Util.IsBlank(urlHeaders))
            {
                // The polling GET reuses the subscription-key header and sends an empty body typed
                // application/json.
                Response = APIActions(urlHeaders, headers, emptyList);
                // The body goes through System.Text.Json and then Newtonsoft. A body without a
                // "status" field counts as not succeeded.
                JObject objJson = JObject.Parse(JsonSerializer.Deserialize<Object>(Response.Content.ReadAsStringAsync().Result).ToString());
                // Polls at most 10 more times, 3 seconds apart, so it waits about 30 seconds plus
                // request time. The method returns true only if the last status is succeeded;
                // Response holds that last poll.
                while (objJson.GetValue("status")?.ToString() != "succeeded" && i < 10)
                {
                    i = i + 1;
                    System.Threading.Thread.Sleep(3000);
                    Response = APIActions(urlHeaders, headers, emptyList);
                    objJson = JObject.Parse(JsonSerializer.Deserialize<Object>(Response.Content.ReadAsStringAsync().Result).ToString());
                }
                return objJson.GetValue("status")?.ToString() == "succeeded";
            }
            else
            {

                // Reached when the answer carries no Operation-Location header, for example an
                // error status from the service.
                throw new OBRIVIA.Exceptions.LocalizedException("Error getting Operation-Location header : " + (Response.Content != null ? Response.Content.ToString() : ""));

            }
        }

        /// <summary>
        /// Same flow as ReadDocument against the prebuilt invoice model. It records the outcome in
        /// Ret and turns any exception, including a non-JSON poll body, into false instead of
        /// throwing.
        /// </summary>
        public static bool ReadDocumentTypeInvoice(OBRIVIA.Objects.EntityObject Entity, ref OBRIVIA.Processing.ProcessManager.ProcessHelper Ret, string EndPoint, string SubscriptionKey, string SasUrl, ref HttpResponseMessage Response, string apiVersion)
        {
            string urlHeaders = string.Empty;
            List<HeaderApi> headers = new List<HeaderApi>();
            HeaderApi headerItem;
            List<ParamApi> apiParams = new List<ParamApi>();
            ParamApi ParamItem;
            List<ParamApi> emptyList = new List<ParamApi>();
            var i = 0;
            try
            {
                headerItem = new HeaderApi { Name = "Ocp-Apim-Subscription-Key", Value = SubscriptionKey };
                headers.Add(headerItem);
                if (OBRIVIA.Utilities.General.Util.IsBlank(apiVersion) || apiVersion == "v2.1")
                {
                    ParamItem = new ParamApi { Name = "application/json", Value = "{\"source\": \"" + Regex.Replace(SasUrl, " ", "%20") + "\"}" };
                    apiParams.Add(ParamItem);
                    Response = APIActions(EndPoint + "formrecognizer/v2.1/prebuilt/invoice/analyze", headers, apiParams, MethodType: "POST");

                }
                else
                {
                    ParamItem = new ParamApi { Name = "application/json", Value = "{\"urlSource\": \"" + Regex.Replace(SasUrl, " ", "%20") + "\"}" };
                    apiParams.Add(ParamItem);
                    Response = APIActions(EndPoint + "formrecognizer/documentModels/prebuilt-invoice:analyze?api-version=2022-08-31", headers, apiParams, MethodType: "POST");
                }
                int lastHeaderIndex = Response.Headers.Count() - 1;
                for (int y = 0; y <= lastHeaderIndex; y++)
                {
                    if (Response.Headers.ElementAt(y).Key == "Operation-Location")
                    {
                        urlHeaders = string.Join(",", Response.Headers.ElementAt(y).Value);
                    }
                }
                if (!OBRIVIA.Utilities.General.Util.IsBlank(urlHeaders))
                {
                    Response = APIActions(urlHeaders, headers, emptyList);
                    JObject objJson = JObject.Parse(JsonSerializer.Deserialize<Object>(Response.Content.ReadAsStringAsync().Result).ToString());
                    // Same limit as ReadDocument: at most 10 extra polls, 3 seconds apart.
                    while (objJson.GetValue("status")?.ToString() != "succeeded" && i < 10)
                    {
                        i = i + 1;
                        System.Threading.Thread.Sleep(3000);
                        Response = APIActions(urlHeaders, headers, emptyList);
                        objJson = JObject.Parse(JsonSerializer.Deserialize<Object>(Response.Content.ReadAsStringAsync().Result).ToString());
                    }
                    Ret.Success = objJson.GetValue("status")?.ToString() == "succeeded";
                    return Ret.Success;
                }
                else
                {
                    // A missing Operation-Location leaves its error in Ret.LastException while
                    // Ret.Success ends true, so a caller that checks only the return value carries
                    // on.
                    Ret.LastException = new OBRIVIA.Exceptions.LocalizedException("Error getting Operation-Location header : " + (Response.Content != null ? Response.Content.ToString() : ""));
                    Ret.Success = false;
                    // skip error
                    Ret.Success = true;
                    return true;
                }
            }
            catch (System.Exception ex)
            {
                Ret.LastException = ex;
                return false;
            }
        }

        /// <summary>
        /// Same flow as ReadDocument, except the analysis runs the model whose id is placed in the
        /// URL path as given. GetJsonDocument calls it when a ModelId was passed and catches its
        /// missing-header exception.
        /// </summary>
        public static bool ReadDocumentWithModelId(string EndPoint, string SubscriptionKey, string SasUrl, string ModelId, ref HttpResponseMessage Response, string apiVersion)
        {
            string urlHeaders = string.Empty;
            List<HeaderApi> headers = new List<HeaderApi>();
            HeaderApi headerItem;
            List<ParamApi> apiParams = new List<ParamApi>();
            ParamApi ParamItem;
            List<ParamApi> emptyList = new List<ParamApi>();
            var i = 0;
            headerItem = new HeaderApi { Name = "Ocp-Apim-Subscription-Key", Value = SubscriptionKey };
            headers.Add(headerItem);
            if (OBRIVIA.Utilities.General.Util.IsBlank(apiVersion) || apiVersion == "v2.1")
            {
                ParamItem = new ParamApi { Name = "application/json", Value = "{\"source\": \"" + Regex.Replace(SasUrl, " ", "%20") + "\"}" };
                apiParams.Add(ParamItem);
                Response = APIActions(EndPoint + string.Format("formrecognizer/v2.1/custom/models/{0}/analyze", ModelId), headers, apiParams, MethodType: "POST");
            }
            else
            {
                ParamItem = new ParamApi { Name = "application/json", Value = "{\"urlSource\": \"" + Regex.Replace(SasUrl, " ", "%20") + "\"}" };
                apiParams.Add(ParamItem);
                Response = APIActions(EndPoint + string.Format("formrecognizer/documentModels/{0}:analyze?api-version=2022-08-31", ModelId), headers, apiParams, MethodType: "POST");
            }
            int lastHeaderIndex = Response.Headers.Count() - 1;
            for (int y = 0; y <= lastHeaderIndex; y++)
            {
                if (Response.Headers.ElementAt(y).Key == "Operation-Location")
                {
                    urlHeaders = string.Join(",", Response.Headers.ElementAt(y).Value);
                }
            }
            if (!OBRIVIA.Utilities.General.Util.IsBlank(urlHeaders))
            {
                Response = APIActions(urlHeaders, headers, emptyList);
                JObject objJson = JObject.Parse(JsonSerializer.Deserialize<Object>(Response.Content.ReadAsStringAsync().Result).ToString());
                while (objJson.GetValue("status")?.ToString() != "succeeded" && i < 10)
                {
                    i = i + 1;
                    System.Threading.Thread.Sleep(3000);
                    Response = APIActions(urlHeaders, headers, emptyList);
                    objJson = JObject.Parse(JsonSerializer.Deserialize<Object>(Response.Content.ReadAsStringAsync().Result).ToString());
                }
                return objJson.GetValue("status")?.ToString() == "succeeded";
            }
            else
            {
                throw new OBRIVIA.Exceptions.LocalizedException("Error getting Operation-Location header : " + (Response.Content != null ? Response.Content.ToString() : ""));
            }
        }

        /// <summary>
        /// Starts training a custom model from the documents at SasUrl, passed as "source" on 2.1
        /// and as "containerUrl" on 2022-08-31, then waits on the Location URL the service returns.
        /// UseLabelFile adds "useLabelFile": true only to the 2.1 body. Any exception ends as false
        /// with Ret.LastException set.
        /// </summary>
        public static bool TrainModel(OBRIVIA.Objects.EntityObject Entity, ref OBRIVIA.Processing.ProcessManager.ProcessHelper Ret, string EndPoint, string SubscriptionKey, string SasUrl, ref HttpResponseMessage Response, string apiVersion, bool UseLabelFile = false)
        {
            string urlHeaders = string.Empty;
            List<HeaderApi> headers = new List<HeaderApi>();
            HeaderApi headerItem;
            List<ParamApi> apiParams = new List<ParamApi>();
            ParamApi ParamItem;
            List<ParamApi> emptyList = new List<ParamApi>();
            var i = 0;
            try
            {
                headerItem = new HeaderApi { Name = "Ocp-Apim-Subscription-Key", Value = SubscriptionKey };
                headers.Add(headerItem);
                if (OBRIVIA.Utilities.General.Util.IsBlank(apiVersion) || apiVersion == "v2.1")
                {
                    if (UseLabelFile)
                    {
                        ParamItem = new ParamApi { Name = "application/json", Value = "{\"source\": \"" + Regex.Replace(SasUrl, " ", "%20") + "\", \"useLabelFile\": true}" };
                    }
                    else
                    {
                        ParamItem = new ParamApi { Name = "application/json", Value = "{\"source\": \"" + Regex.Replace(SasUrl, " ", "%20") + "\"}" };
                    }
                    apiParams.Add(ParamItem);
                    Response = APIActions(EndPoint + "formrecognizer/v2.1/custom/models", headers, apiParams, MethodType: "POST");

                }
                else
                {
                    ParamItem = new ParamApi { Name = "application/json", Value = "{\"containerUrl\": \"" + Regex.Replace(SasUrl, " ", "%20") + "\"}" };
                    apiParams.Add(ParamItem);
                    Response = APIActions(EndPoint + "formrecognizer/documentModels:build?api-version=2022-08-31", headers, apiParams, MethodType: "POST");

                }
                int lastHeaderIndex = Response.Headers.Count() - 1;
                for (int y = 0; y <= lastHeaderIndex; y++)
                {
                    // Training is tracked through Location rather than Operation-Location, and as
                    // in ReadDocument the last match wins.
                    if (Response.Headers.ElementAt(y).Key == "Location")
                    {
                        urlHeaders = string.Join(",", Response.Headers.ElementAt(y).Value);
                    }
                }
                if (!OBRIVIA.Utilities.General.Util.IsBlank(urlHeaders))
                {
                    Response = APIActions(urlHeaders, headers, emptyList);
                    // A reply body that is not JSON makes this throw, and the catch below then
                    // returns false.
                    var serialized = JsonSerializer.Deserialize<Object>(Response.Content.ReadAsStringAsync().Result);
                    // Training completion is judged by an HTTP 200 on the Location URL, not by a
                    // status field. Unlike analysis, the method returns true after at most 10
                    // retries even if 200 never came.
                    while ((Convert.ToInt32(Response.StatusCode) != (int)System.Net.HttpStatusCode.OK) && (i < 10))
                    {
                        i = i + 1;
                        System.Threading.Thread.Sleep(3000);
                        Response = APIActions(urlHeaders, headers, emptyList);
                        serialized = JsonSerializer.Deserialize<Object>(Response.Content.ReadAsStringAsync().Result);
                    }
                    Ret.Success = true;
                    return true;
                }
                else
                {
                    // Without a Location header there is nothing to wait on, so this path reports
                    // failure.
                    Ret.LastException = new OBRIVIA.Exceptions.LocalizedException("Error getting Location header : " + (Response.Content != null ? Response.Content.ToString() : ""));
                    Ret.Success = false;
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                Ret.LastException = ex;
                return false;
            }
        }

        /// <summary>
        /// Lists the resource's custom models with one GET; the 2.1 path asks for the full list
        /// with op=full. Only HTTP 200 counts as success, and the list stays in Response's body for
        /// the caller to read.
        /// </summary>
        public static bool GetListOfModels(OBRIVIA.Objects.EntityObject Entity, ref OBRIVIA.Processing.ProcessManager.ProcessHelper Ret, string EndPoint, string SubscriptionKey, ref HttpResponseMessage Response, string apiVersion)
        {
            List<HeaderApi> headers = new List<HeaderApi>();
            List<ParamApi> apiParams = new List<ParamApi>();
            HeaderApi headerItem;
            List<ParamApi> emptyList = new List<ParamApi>();
            try
            {
                headerItem = new HeaderApi { Name = "Ocp-Apim-Subscription-Key", Value = SubscriptionKey };
                headers.Add(headerItem);
                if (OBRIVIA.Utilities.General.Util.IsBlank(apiVersion) || apiVersion == "v2.1")
                {
                    Response = APIActions(EndPoint + "formrecognizer/v2.1/custom/models?op=full", headers, emptyList, MethodType: "GET");
                }
                else
                {
                    Response = APIActions(EndPoint + "formrecognizer/documentModels?api-version=2022-08-31", headers, emptyList, MethodType: "GET");
                }
                if (Convert.ToInt32(Response.StatusCode) == (int)System.Net.HttpStatusCode.OK)
                {
                    Ret.Success = true;
                    return true;
                }
                else
                {
                    Ret.LastException = new OBRIVIA.Exceptions.LocalizedException("Error getting models");
                    Ret.Success = false;
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                Ret.LastException = ex;
                return false;
            }
        }
        /// <summary>
        /// Uploads FileContents as a block blob with Put Blob, signed with the account key under
        /// the Shared Key scheme. The signed Content-Length and Content-Type must equal what
        /// APIActions sends: FileContentsLength is the byte count of FileContents, and
        /// application/pdf comes from the pdf param. Returns true on 201 Created and throws on any
        /// other status.
        /// </summary>
        public static bool CreateFileInAzureStorage(byte[] FileContents, string FileContentsLength, string FileName, string StorageName, string StorageKey, string ContainerName, ref HttpResponseMessage Response)
        {

            System.DateTime DateToExpire = System.DateTime.UtcNow;
            List<HeaderApi> headers = new List<HeaderApi>();
            HeaderApi headerItem;
            List<ParamApi> ApiParams = new List<ParamApi>();
            ParamApi oParam;
            // For example, "my scan.pdf" becomes "my%20scan.pdf" and "#" becomes "%23". After
            // escaping no spaces remain, so the Regex.Replace below leaves this name unchanged.
            string fileNameWeb = Uri.EscapeDataString(FileName);
            var blobType = "BlockBlob";
            // This value is computed once because the same string has to go both into the
            // x-ms-date header and into the signed header block. It is the current UTC time in
            // RFC 1123 form, which the service checks against its own clock.
            var xmsdate = DateToExpire.ToString("R");
            // x-ms-version picks the storage REST version; the same value is sent and signed.
            var versionUrl = "2020-02-10";
            // The name is escaped once into fileNameWeb, and both the signed resource and the
            // request URL below take that same escaped name.
            string UrlResource = $"/{StorageName}/{ContainerName}/{Regex.Replace(fileNameWeb, " ", "%20")}";
            // Canonical headers hold every x-ms- header sent, with lower-case names in
            // alphabetical order and one name:value per line. Adding or renaming an x-ms header
            // means changing this text and the headers list together, or the signature no longer
            // matches.
            string HeaderResource = $"x-ms-blob-type:{blobType}" + System.Environment.NewLine + $"x-ms-date:{xmsdate}" + System.Environment.NewLine + $"x-ms-version:{versionUrl}";
            headerItem = new HeaderApi { Name = "x-ms-blob-type", Value = blobType };
            headers.Add(headerItem);
            headerItem = new HeaderApi { Name = "x-ms-date", Value = xmsdate };
            headers.Add(headerItem);
            headerItem = new HeaderApi { Name = "x-ms-version", Value = versionUrl };
            headers.Add(headerItem);
            headerItem = new HeaderApi { Name = "ContentType", Value = "application/pdf" };
            headers.Add(headerItem);
            // The signature covers the PUT verb, the byte count, the content type, the canonical
            // headers above and the resource path, in the layout GetSignFormat gives.
            headerItem = new HeaderApi { Name = "Authorization", Value = $"SharedKey {StorageName}:{GetSharedKey(StorageKey, "PUT", FileContentsLength, "application/pdf", HeaderResource, UrlResource)}" };
            headers.Add(headerItem);
            oParam = new ParamApi { Name = "application/pdf", ValueBytes = FileContents };
            ApiParams.Add(oParam);
            Response = APIActions($"https://{StorageName}.blob.core.windows.net/{ContainerName}/{fileNameWeb}", headers, ApiParams, MethodType: "PUT");
            // Any status other than 201 falls through to the throw below, with Response still
            // holding the reply.
            if (Convert.ToInt32(Response.StatusCode) == (int)System.Net.HttpStatusCode.Created)
            {
                if (Response.StatusCode.ToString() == "Created")
                {
                    return true;
                }
            }
            throw new OBRIVIA.Exceptions.LocalizedException("Error creating file" + fileNameWeb);
        }
        /// <summary>
        /// Deletes the blob and its snapshots, signed like the upload but with an empty
        /// Content-Length. The service answers a delete with 202 Accepted, which is the only status
        /// taken as success; anything else throws.
        /// </summary>
        public static bool DeleteFileInAzureStorage(string StorageName, string StorageKey, string ContainerName, string FileName, ref HttpResponseMessage Response)
        {
            System.DateTime DateToExpire = System.DateTime.UtcNow;
            List<HeaderApi> headers = new List<HeaderApi>();
            HeaderApi headerItem;
            List<ParamApi> ApiParams = new List<ParamApi>();
            string fileNameWeb = Uri.EscapeDataString(FileName);
            var xmsdate = DateToExpire.ToString("R");
            var versionUrl = "2020-02-10";
            string UrlResource = $"/{StorageName}/{ContainerName}/{Regex.Replace(fileNameWeb, " ", "%20")}";
            // x-ms-delete-snapshots sorts between x-ms-date and x-ms-version, which is why it sits
            // in the middle of the signed headers.
            string HeaderResource = $"x-ms-date:{xmsdate}" + System.Environment.NewLine + $"x-ms-delete-snapshots:{"include"}" + System.Environment.NewLine + $"x-ms-version:{versionUrl}";
            headerItem = new HeaderApi { Name = "x-ms-date", Value = xmsdate };
            headers.Add(headerItem);
            headerItem = new HeaderApi { Name = "x-ms-version", Value = versionUrl };
            headers.Add(headerItem);
            headerItem = new HeaderApi { Name = "x-ms-delete-snapshots", Value = "include" };
            headers.Add(headerItem);
            headerItem = new HeaderApi { Name = "Authorization", Value = $"SharedKey {StorageName}:{GetSharedKey(StorageKey, "DELETE", "", "application/json", HeaderResource, UrlResource)}" };
            headers.Add(headerItem);
            Response = APIActions($"https://{StorageName}.blob.core.windows.net/{ContainerName}/{fileNameWeb}", headers, ApiParams, MethodType: "DELETE");
            if (Convert.ToInt32(Response.StatusCode) == (int)System.Net.HttpStatusCode.Accepted)
            {
                if (Response.StatusCode.ToString() == "Accepted")
                {
                    return true;
                }
            }
            throw new OBRIVIA.Exceptions.LocalizedException("Error deleting file" + fileNameWeb);
        }


        /// <summary>
        /// Lists the blobs in one container with a signed GET. HTTP 200 is success, and the listing
        /// comes back in Response's body, which this method does not read.
        /// </summary>
        public static bool GetFilesOfAzureStorage(OBRIVIA.Objects.EntityObject Entity, ref OBRIVIA.Processing.ProcessManager.ProcessHelper Ret, string StorageName, string StorageKey, string ContainerName, ref HttpResponseMessage Response)
        {
            System.DateTime DateToExpire = System.DateTime.UtcNow;
            List<HeaderApi> headers = new List<HeaderApi>();
            HeaderApi headerItem;
            List<ParamApi> ApiParams = new List<ParamApi>();
            try
            {
                var xmsdate = DateToExpire.ToString("R");
                var versionUrl = "2020-02-10";
                // Query parameters go into the signed resource one per line as name:value, sorted
                // by name, so comp comes before restype. For account "acct" and container "docs"
                // the text is /acct/docs, then comp:list, then restype:container.
                string UrlResource = "/" + StorageName + "/" + ContainerName + System.Environment.NewLine + "comp:list" + System.Environment.NewLine + "restype:container";
                string HeaderResource = $"x-ms-date:{xmsdate}" + System.Environment.NewLine + $"x-ms-version:{versionUrl}";
                headerItem = new HeaderApi { Name = "x-ms-date", Value = xmsdate };
                headers.Add(headerItem);
                headerItem = new HeaderApi { Name = "x-ms-version", Value = versionUrl };
                headers.Add(headerItem);
                headerItem = new HeaderApi { Name = "Authorization", Value = $"SharedKey {StorageName}:{GetSharedKey(StorageKey, "GET", "", "application/json", HeaderResource, UrlResource)}" };
                headers.Add(headerItem);
                Response = APIActions($"https://{StorageName}.blob.core.windows.net/{ContainerName}?restype=container&comp=list", headers, ApiParams, MethodType: "GET");
                if (Convert.ToInt32(Response.StatusCode) == (int)System.Net.HttpStatusCode.OK)
                {
                    Ret.Success = true;
                    return true;

                }
                else
                {
                    Ret.LastException = new OBRIVIA.Exceptions.LocalizedException("Error getting files");
                    Ret.Success = false;
                    return false;

                }
            }
            catch (System.Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }
        /// <summary>
        /// Lists the account's containers with a signed GET and reports HTTP 200 as success; the
        /// listing stays in Response's body.
        /// </summary>
        public static bool GetContainersOfAzureStorage(OBRIVIA.Objects.EntityObject Entity, ref OBRIVIA.Processing.ProcessManager.ProcessHelper Ret, string StorageName, string StorageKey, ref HttpResponseMessage Response)
        {
            System.DateTime DateToExpire = System.DateTime.UtcNow;
            List<HeaderApi> headers = new List<HeaderApi>();
            HeaderApi headerItem;
            List<ParamApi> ApiParams = new List<ParamApi>();
            try
            {
                var xmsdate = DateToExpire.ToString("R");
                var versionUrl = "2020-02-10";
                // The account root keeps its trailing slash in the signed resource, and comp:list
                // follows on its own line to match the ?comp=list URL.
                string UrlResource = "/" + StorageName + "/" + System.Environment.NewLine + "comp:list";
                string HeaderResource = $"x-ms-date:{xmsdate}" + System.Environment.NewLine + $"x-ms-version:{versionUrl}";
                headerItem = new HeaderApi { Name = "x-ms-date", Value = xmsdate };
                headers.Add(headerItem);
                headerItem = new HeaderApi { Name = "x-ms-version", Value = versionUrl };
                headers.Add(headerItem);
                headerItem = new HeaderApi { Name = "Authorization", Value = $"SharedKey {StorageName}:{GetSharedKey(StorageKey, "GET", "", "application/json", HeaderResource, UrlResource)}" };
                headers.Add(headerItem);
                Response = APIActions($"https://{StorageName}.blob.core.windows.net/?comp=list", headers, ApiParams, MethodType: "GET");
                if (Convert.ToInt32(Response.StatusCode) == (int)System.Net.HttpStatusCode.OK)
                {
                    Ret.Success = true;
                    return true;

                }
                else
                {
                    Ret.LastException = new OBRIVIA.Exceptions.LocalizedException("Error getting containers");
                    Ret.Success = false;
                    return false;

                }
            }
            catch (System.Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }

        /// <summary>
        /// Reads one blob with a signed request: HEAD for its properties only, or GET for its
        /// content when BlobData is true. HTTP 200 is success, and the reply's headers or body stay
        /// in Response.
        /// </summary>
        public static bool GetFileOfAzureStorage(OBRIVIA.Objects.EntityObject Entity, ref OBRIVIA.Processing.ProcessManager.ProcessHelper Ret, string StorageName, string StorageKey, string ContainerName, string BlobName, ref HttpResponseMessage Response, bool BlobData = false)
        {
            System.DateTime DateToExpire = System.DateTime.UtcNow;
            List<HeaderApi> headers = new List<HeaderApi>();
            HeaderApi headerItem;
            List<ParamApi> ApiParams = new List<ParamApi>();
            var apiMethod = BlobData ? "GET" : "HEAD";
            try
            {
                var blobType = "BlockBlob";
                var xmsdate = DateToExpire.ToString("R");
                var versionUrl = "2020-02-10";
                // BlobName goes into the URL as given, and here only its spaces become %20, the
                // form in which a space in a URL path is sent.
                string UrlResource = $"/{StorageName}/{ContainerName}/{Regex.Replace(BlobName, " ", "%20")}";
                string HeaderResource = $"x-ms-blob-type:{blobType}" + System.Environment.NewLine + $"x-ms-date:{xmsdate}" + System.Environment.NewLine + $"x-ms-version:{versionUrl}";
                headerItem = new HeaderApi { Name = "x-ms-blob-type", Value = blobType };
                headers.Add(headerItem);
                headerItem = new HeaderApi { Name = "x-ms-date", Value = xmsdate };
                headers.Add(headerItem);
                headerItem = new HeaderApi { Name = "x-ms-version", Value = versionUrl };
                headers.Add(headerItem);
                // apiMethod is both signed and sent, so the HEAD and GET forms each carry a
                // matching signature.
                headerItem = new HeaderApi { Name = "Authorization", Value = $"SharedKey {StorageName}:{GetSharedKey(StorageKey, apiMethod, "", "application/json", HeaderResource, UrlResource)}" };
                headers.Add(headerItem);
                Response = APIActions($"https://{StorageName}.blob.core.windows.net/{ContainerName}/{BlobName}", headers, ApiParams, MethodType: apiMethod);
                if (Convert.ToInt32(Response.StatusCode) == (int)System.Net.HttpStatusCode.OK)
                {
                    Ret.Success = true;
                    return true;

                }
                else
                {
                    Ret.LastException = new OBRIVIA.Exceptions.LocalizedException("Error getting file info");
                    Ret.Success = false;
                    return false;

                }
            }
            catch (System.Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }

        /// <summary>
        /// Signs the text from GetSignFormat with HMAC-SHA256, keyed by the base64-decoded account
        /// key, and returns the base64 digest used in "SharedKey account:signature". A key that is
        /// not valid base64 throws FormatException at the decode.
        /// </summary>
        public static string GetSharedKey(string StorageKey, string Method, string ContentLength, string ContentType, string HeaderResource, string UrlResource)
        {
            var signFormat = GetSignFormat(Method, ContentLength, ContentType, HeaderResource, UrlResource);
            using (var hmac = new HMACSHA256())
            {
                hmac.Key = Convert.FromBase64String(StorageKey);
                var hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(signFormat));
                return Convert.ToBase64String(hash);
            }
        }

        public static string GetSignFormat(string Method, object ContentLength, object ContentType, string HeaderResource, string UrlResource)
        {
            // Verb, then one line each for Content-Encoding, Content-Language, Content-Length,
            // Content-MD5, Content-Type, Date, If-Modified-Since, If-Match, If-None-Match,
            // If-Unmodified-Since and Range, then the canonical headers and the resource. Only
            // length and type are filled in, and Date stays empty because x-ms-date is sent. A
            // blank length or type leaves its line empty.
            return Method + System.Environment.NewLine + System.Environment.NewLine + System.Environment.NewLine + (OBRIVIA.Utilities.General.Util.IsBlank(ContentLength) ? "" : ContentLength.ToString()) + System.Environment.NewLine + System.Environment.NewLine + (OBRIVIA.Utilities.General.Util.IsBlank(ContentType) ? "" : ContentType.ToString()) + System.Environment.NewLine + System.Environment.NewLine + System.Environment.NewLine + System.Environment.NewLine + System.Environment.NewLine + System.Environment.NewLine + System.Environment.NewLine + (OBRIVIA.Utilities.General.Util.IsBlank(HeaderResource) ? "" : HeaderResource.ToString()) + System.Environment.NewLine + UrlResource;
        }
        /// <summary>
        /// Returns a query string beginning with "?" that GetJsonDocument appends to the escaped
        /// blob URL. In it sp=r asks for read access, sr=b names a single blob, spr=https allows
        /// HTTPS only, and sv is the service version. st and se come from the local clock, with se
        /// one day after st.
        /// </summary>
        public static string GetSASToken(string StorageKey, string StorageAccount, string ContainerName, string BlobName)
        {
            DateTime currentDate = DateTime.Now;
            DateTime oneDayInFuture = DateTime.Now.AddDays(1);
            String versionUrlString = "2020-02-10";
            return String.Format("?sp=r&st={0}&se={1}&spr=https&sv={2}&sr=b", currentDate.ToString("yyy-MM-dd"), oneDayInFuture.ToString("yyy-MM-dd"), versionUrlString);
        }
    }
}
