/*
 * Wraps the Sendinblue v3 REST API in static methods that each return a bool and report through a
 * shared ProcessManager.ProcessHelper. The API covered is contacts, lists, contact attributes,
 * senders, templates, email campaigns and transactional email. Each API wrapper follows the same
 * path: CheckApiKey reads the integration switch and key from configuration, the wrapper builds
 * HeaderApi and ParamApi lists, and APIActions turns them into one blocking RestSharp request.
 * Request bodies come either from System.Text.Json serialization of the SB* objects with the
 * shared jsonSettings or from small Newtonsoft JObject literals, while JObject options become
 * query-string parameters. The HTTP response goes back through a ref argument, and Ret.Success
 * only records that the request was issued, so callers read the response themselves.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;


using OBRIVIA.Localization;
using OBRIVIA.Objects;
using OBRIVIA.Exceptions;
using OBRIVIA.Utilities.General;
using static OBRIVIA.Data.DataManager;
using OBRIVIA.UI;
using OBRIVIA.Security;
using OBRIVIA.Processing;
using OBRIVIA.Utilities;
using System.Data.SqlClient;
using System.Net.Mail;
using System.Transactions;
using RestSharp;
using Newtonsoft.Json.Linq;

using System.Threading.Channels;
using OBRIVIA.SendinBlueResourcesTypes;

namespace OBRIVIA
{
    /// <summary>
    /// Every member is static and the only shared field is the serializer options. Each wrapper
    /// keeps one contract: a disabled integration or missing key returns false with a
    /// LocalizedException in Ret.LastException; any exception returns false with that exception
    /// stored; otherwise it returns true once APIActions has returned, whatever status code the
    /// response carries.
    /// </summary>
    public class SendinBlue
    {
        /// <summary>
        /// A name/value pair that APIActions copies into a request header, in list order.
        /// </summary>
        public class HeaderApi
        {
            public string Name { get; set; }
            public string Value { get; set; }
        }
        /// <summary>
        /// Name doubles as a routing marker read by APIActions. "application/json" sends Value as
        /// the raw request body, and "application/pdf" sends ValueBytes as the body. Any other name
        /// becomes an ordinary parameter, which RestSharp puts in the query string of a GET
        /// request.
        /// </summary>
        public class ParamApi
        {
            public string Name { get; set; }
            public string Value { get; set; }
            public byte[] ValueBytes { get; set; }
        }

        /// <summary>
        /// Null-valued properties are left out of the JSON, so optional SB* fields that were never
        /// set are absent from the request instead of being sent as null. The one instance is
        /// shared by every serializer call in the class, and System.Text.Json locks an options
        /// instance after its first use, so changing it later at run time throws.
        /// </summary>
        private static JsonSerializerOptions jsonSettings = new JsonSerializerOptions
        {
            DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
        };
        #region "Helpers"
        /// <summary>
        /// Fetches email campaigns in descending sort order and, when a response comes back, stores
        /// a jQuery snippet in Ret.JSCode that writes the raw response text into the element with
        /// id sendinBlueCampaigns-response.
        /// </summary>
        public static bool HelpDemo(EntityObject Entity, ref ProcessManager.ProcessHelper Ret)
        {
            // Stays null unless GetEmailCampaigns reaches APIActions, which replaces it through
            // the ref argument.
            RestResponse response = null;

            try
            {
                // Each property of this object becomes one query parameter in GetEmailCampaigns,
                // so the request ends in ?sort=desc.
                JObject opt = new JObject
                {
                    { "sort", "desc" }
                };

                // GetEmailCampaigns already records its own failure in Ret, so this branch only
                // decides whether to build the snippet.
                if(GetEmailCampaigns(ref Ret, ref response, opt))
                {
                    if (!Util.IsBlank(response))
                        Ret.JSCode = @"$('#sendinBlueCampaigns-response').text("+JsonSerializer.Serialize(response.Content)+ @");";
                }
                else
                {
                    // GetEmailCampaigns has already placed either the localized key error or the
                    // caught exception in Ret.LastException, so the failure details are passed
                    // through as they are.
                    Ret.Success = false;
                    Ret.LastException = Ret.LastException;
                    return false;
                }
                // Reached even when the response was blank and no snippet was built, so success
                // here only means the campaign request was issued.
                Ret.Success = true;
                return true;
            }
            catch (Exception ex)

            {
                // Only the exception is recorded; Ret.Success keeps whatever value it held when
                // the exception was raised.
                Ret.LastException = ex;
                return false;
            }
        }
        #endregion
        #region "Contacts methods"

        /// <summary>
        /// Sends GET /v3/contacts with each property of options turned into a query parameter; for
        /// example {"limit":10,"offset":20} produces contacts?limit=10&amp;offset=20. Enumerating a
        /// null options object throws inside the try, which ends as a false return with the
        /// exception in Ret.
        /// </summary>
        public static bool GetContacts(ref ProcessManager.ProcessHelper Ret, ref RestResponse response, JObject options)
        {
            // Filled by CheckApiKey through ref: on success only sbApiKey gets a value, on failure
            // only errorMsg does.
            string sbApiKey = "";
            string errorMsg = "";
            List<HeaderApi> Headers = new List<HeaderApi>();
            HeaderApi HeaderData;
            List<ParamApi> Params = new List<ParamApi>();
            try
            {
                // Configuration is checked before any header is built, so a disabled integration
                // never reaches the network and is reported as a LocalizedException carrying
                // CheckApiKey's translated message.
                if (CheckApiKey(ref sbApiKey, ref errorMsg,ref Ret))
                {
                    HeaderData = new HeaderApi() { Name = "Accept", Value = "application/json" };
                    Headers.Add(HeaderData);
                    // The key travels in the api-key header of every request and is read again
                    // from configuration by CheckApiKey on each call.
                    HeaderData = new HeaderApi() { Name = "api-key", Value = sbApiKey };
                    Headers.Add(HeaderData);
                    ParamApi param;
                    foreach (var option in options)
                    {
                        // JToken.ToString on a primitive gives its bare text, so a string comes
                        // out without quotes and 10 comes out as "10". A nested object or array
                        // would come out as indented JSON text.
                        param = new ParamApi() { Name = option.Key, Value = option.Value.ToString() };
                        Params.Add(param);
                    }
                    // The assignment writes straight into the caller's variable; the status code
                    // is not examined before Ret.Success is set below, so an HTTP error status
                    // still yields true and callers must read response themselves.
                    response = APIActions("https://api.sendinblue.com/v3/contacts", Headers, Params, "GET");
                }
                else
                {
                    Ret.Success = false;
                    Ret.LastException = new LocalizedException(errorMsg);
                    return false;
                }
                // Success here means a response object was returned, not that the service accepted
                // the request.
                Ret.Success = true;
                return true;
            }
            catch (Exception ex)
            {
                // When an exception interrupts the call, response keeps whatever value the caller
                // passed in, because the assignment from APIActions never happens.
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }


        /// <summary>
        /// POSTs the SBContact, serialized with jsonSettings, as the raw JSON body to /v3/contacts.
        /// This method does not tell a create apart from an update; only the fields set on nContact
        /// go out, since nulls are dropped.
        /// </summary>
        public static bool CreateOrUpdateContact(ref ProcessManager.ProcessHelper Ret, ref RestResponse response, SBContact nContact)
        {
            string sbApiKey = "";
            string errorMsg = "";
            List<HeaderApi> Headers = new List<HeaderApi>();
            HeaderApi HeaderData;
            List<ParamApi> Params = new List<ParamApi>();
            try
            {
                if (CheckApiKey(ref sbApiKey, ref errorMsg, ref Ret))
                {
                    HeaderData = new HeaderApi() { Name = "Accept", Value = "application/json" };
                    Headers.Add(HeaderData);
                    // Only the wrappers that send a body add Content-Type; the GET and DELETE
                    // wrappers send just Accept and api-key.
                    HeaderData = new HeaderApi() { Name = "Content-Type", Value = "application/json" };
                    Headers.Add(HeaderData);
                    HeaderData = new HeaderApi() { Name = "api-key", Value = sbApiKey };
                    Headers.Add(HeaderData);
                    ParamApi param;
                    var serializedOption = JsonSerializer.Serialize(nContact, jsonSettings);
                    // "application/json" is not a parameter name on the wire: APIActions
                    // recognizes it and attaches Value as the request body.
                    param = new ParamApi() { Name = "application/json", Value = serializedOption };
                    Params.Add(param);
                    response = APIActions("https://api.sendinblue.com/v3/contacts", Headers, Params, "POST");
                }
                else
                {
                    Ret.Success = false;
                    Ret.LastException = new LocalizedException(errorMsg);
                    return false;
                }
                Ret.Success = true;
                return true;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }

        public static bool DeleteContact(ref ProcessManager.ProcessHelper Ret, ref RestResponse response, string contactEmail = null, string contactId = null)
        {
            string sbApiKey = "";
            string errorMsg = "";
            List<HeaderApi> Headers = new List<HeaderApi>();
            HeaderApi HeaderData;
            List<ParamApi> Params = new List<ParamApi>();
            try
            {
                if (CheckApiKey(ref sbApiKey, ref errorMsg, ref Ret))
                {
                    string contactIdOrEmail = "";
                    // When both are supplied the email wins and contactId is ignored.
                    if (Util.IsBlank(contactEmail))
                    {
                        contactIdOrEmail = contactId;
                    }
                    else
                    {
                        contactIdOrEmail = System.Web.HttpUtility.UrlEncode(contactEmail);
                    }
                                      
                    // This check runs only after the key check, so with the integration off the
                    // caller sees the configuration error instead. The ArgumentException thrown
                    // here is caught below and stored in Ret.LastException.
                    if(Util.IsBlank(contactIdOrEmail))
                        throw new ArgumentException("Id or Email contact is mandatory");

                    HeaderData = new HeaderApi() { Name = "Accept", Value = "application/json" };
                    Headers.Add(HeaderData);
                    HeaderData = new HeaderApi() { Name = "api-key", Value = sbApiKey };
                    Headers.Add(HeaderData);
                    // Params stays empty, so the DELETE carries neither query string nor body.
                    response = APIActions($"https://api.sendinblue.com/v3/contacts/{contactIdOrEmail}", Headers, Params, "DELETE");
                }
                else
                {
                    Ret.Success = false;
                    Ret.LastException = new LocalizedException(errorMsg);
                    return false;
                }
                Ret.Success = true;
                return true;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }
        #endregion
        #region "Templates methods"

        /// <summary>
        /// Sends GET /v3/smtp/templates with the properties of options as query parameters, handled
        /// exactly as in GetContacts, so options must not be null.
        /// </summary>
        public static bool GetTemplates(ref ProcessManager.ProcessHelper Ret, ref RestResponse response, JObject options)
        {
            string sbApiKey = "";
            string errorMsg = "";
            List<HeaderApi> Headers = new List<HeaderApi>();
            HeaderApi HeaderData;
            List<ParamApi> Params = new List<ParamApi>();
            try
            {
                if (CheckApiKey(ref sbApiKey, ref errorMsg, ref Ret))
                {
                    HeaderData = new HeaderApi() { Name = "Accept", Value = "application/json" };
                    Headers.Add(HeaderData);
                    HeaderData = new HeaderApi() { Name = "api-key", Value = sbApiKey };
                    Headers.Add(HeaderData);
                    ParamApi param;
                    foreach (var option in options)
                    {
                        param = new ParamApi() { Name = option.Key, Value = option.Value.ToString() };
                        Params.Add(param);
                    }
                    response = APIActions("https://api.sendinblue.com/v3/smtp/templates", Headers, Params, "GET");
                }
                else
                {
                    Ret.Success = false;
                    Ret.LastException = new LocalizedException(errorMsg);
                    return false;
                }
                Ret.Success = true;
                return true;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }
        #endregion
        #region "Lists methods"

        /// <summary>
        /// Chooses between two list endpoints: folderId 7 sends the request to
        /// contacts/folders/7/lists, and a blank folderId sends it to contacts/lists. The options
        /// become query parameters on either route.
        /// </summary>
        public static bool GetLists(ref ProcessManager.ProcessHelper Ret, ref RestResponse response, JObject options, int? folderId = null)
        {
         
            string sbApiKey = "";
            string errorMsg = "";
            List<HeaderApi> Headers = new List<HeaderApi>();
            HeaderApi HeaderData;
            List<ParamApi> Params = new List<ParamApi>();
            try
            {
                if (CheckApiKey(ref sbApiKey, ref errorMsg, ref Ret))
                {
                    HeaderData = new HeaderApi() { Name = "Accept", Value = "application/json" };
                    Headers.Add(HeaderData);
                    HeaderData = new HeaderApi() { Name = "api-key", Value = sbApiKey };
                    Headers.Add(HeaderData);
                    ParamApi param;
                    foreach (var option in options)
                    {
                        param = new ParamApi() { Name = option.Key, Value = option.Value.ToString() };
                        Params.Add(param);
                    }
                    string listsURL = "";
                    // The route is decided by Util.IsBlank: whatever it treats as blank takes the
                    // account-wide list route.
                    if (!Util.IsBlank(folderId))
                    {
                        listsURL = $"https://api.sendinblue.com/v3/contacts/folders/{folderId}/lists";
                    }
                    else
                    {
                        listsURL = "https://api.sendinblue.com/v3/contacts/lists";
                    }
                    response = APIActions(listsURL, Headers, Params, "GET");
                }
                else
                {
                    Ret.Success = false;
                    Ret.LastException = new LocalizedException(errorMsg);
                    return false;
                }
                Ret.Success = true;
                return true;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }

        /// <summary>
        /// POSTs a JObject body holding name and folderId; for "News" in folder 3 the body is
        /// {"name":"News","folderId":3}. Newtonsoft's ToString indents the JSON over several lines
        /// without changing its content, and a null listName is written as "name": null.
        /// </summary>
        public static bool CreateList(ref ProcessManager.ProcessHelper Ret, ref RestResponse response, string listName, int folderId)
        {
            string sbApiKey = "";
            string errorMsg = "";
            List<HeaderApi> Headers = new List<HeaderApi>();
            HeaderApi HeaderData;
            List<ParamApi> Params = new List<ParamApi>();
            try
            {
                if (CheckApiKey(ref sbApiKey, ref errorMsg, ref Ret))
                {
    
                    ParamApi param;
                    JObject requestParams = new JObject
                    {
                        {"name", listName },
                        {"folderId", folderId }
                    };

                    HeaderData = new HeaderApi() { Name = "Accept", Value = "application/json" };
                    Headers.Add(HeaderData);
                    HeaderData = new HeaderApi() { Name = "Content-Type", Value = "application/json" };
                    Headers.Add(HeaderData);
                    HeaderData = new HeaderApi() { Name = "api-key", Value = sbApiKey };
                    Headers.Add(HeaderData);
                    // The indented JSON text becomes the raw body through the "application/json"
                    // marker name.
                    param = new ParamApi() { Name = "application/json", Value = requestParams.ToString() };
                    Params.Add(param);
                    response = APIActions($"https://api.sendinblue.com/v3/contacts/lists", Headers, Params, "POST");
                }
                else
                {
                    Ret.Success = false;
                    Ret.LastException = new LocalizedException(errorMsg);
                    return false;
                }
                Ret.Success = true;
                return true;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }

        /// <summary>
        /// Sends PUT to contacts/lists/{listId} with both name and folderId always in the body. A
        /// caller that only wants to rename a list must still pass its current folder id, and one
        /// that only moves it must pass the current name.
        /// </summary>
        public static bool UpdateList(ref ProcessManager.ProcessHelper Ret, ref RestResponse response, int listId, string newListName, int newFolderId)
        {
           
            string sbApiKey = "";
            string errorMsg = "";
            List<HeaderApi> Headers = new List<HeaderApi>();
            HeaderApi HeaderData;
            List<ParamApi> Params = new List<ParamApi>();
            try
            {
                if (CheckApiKey(ref sbApiKey, ref errorMsg, ref Ret))
                {

                    ParamApi param;
                    JObject requestParams = new JObject
                    {
                        {"name", newListName },
                        {"folderId", newFolderId }
                    };

                    HeaderData = new HeaderApi() { Name = "Accept", Value = "application/json" };
                    Headers.Add(HeaderData);
                    HeaderData = new HeaderApi() { Name = "Content-Type", Value = "application/json" };
                    Headers.Add(HeaderData);
                    HeaderData = new HeaderApi() { Name = "api-key", Value = sbApiKey };
                    Headers.Add(HeaderData);
                    param = new ParamApi() { Name = "application/json", Value = requestParams.ToString() };
                    Params.Add(param);
                    response = APIActions($"https://api.sendinblue.com/v3/contacts/lists/{listId}", Headers, Params, "PUT");
                }
                else
                {
                    Ret.Success = false;
                    Ret.LastException = new LocalizedException(errorMsg);
                    return false;
                }
                Ret.Success = true;
                return true;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }

        /// <summary>
        /// Sends DELETE to contacts/lists/{listId} with no body and no query parameters.
        /// </summary>
        public static bool DeleteList(ref ProcessManager.ProcessHelper Ret, ref RestResponse response, int listId)
        {
            string sbApiKey = "";
            string errorMsg = "";
            List<HeaderApi> Headers = new List<HeaderApi>();
            HeaderApi HeaderData;
            List<ParamApi> Params = new List<ParamApi>();
            try
            {
                if (CheckApiKey(ref sbApiKey, ref errorMsg, ref Ret))
                {                
                    HeaderData = new HeaderApi() { Name = "Accept", Value = "application/json" };
                    Headers.Add(HeaderData);
                    HeaderData = new HeaderApi() { Name = "api-key", Value = sbApiKey };
                    Headers.Add(HeaderData);
                    response = APIActions($"https://api.sendinblue.com/v3/contacts/lists/{listId}", Headers, Params, "DELETE");
                }
                else
                {
                    Ret.Success = false;
                    Ret.LastException = new LocalizedException(errorMsg);
                    return false;
                }
                Ret.Success = true;
                return true;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }

        /// <summary>
        /// Sends either the SBContactIds or the SBContactEmails object as the body of a POST to
        /// lists/{listId}/contacts/add, never both. When IdsContacts is not blank it is used and
        /// emailsContacts is ignored. When both are blank an ArgumentException is thrown and
        /// caught, and the method returns false.
        /// </summary>
        public static bool AddContactsToList(ref ProcessManager.ProcessHelper Ret, ref RestResponse response, int listId, SBContactIds IdsContacts = null, SBContactEmails emailsContacts = null)
        {
            string sbApiKey = "";
            string errorMsg = "";
            List<HeaderApi> Headers = new List<HeaderApi>();
            HeaderApi HeaderData;
            List<ParamApi> Params = new List<ParamApi>();
            ParamApi param;
            string serializedContacts = "";
            try
            {
                if (CheckApiKey(ref sbApiKey, ref errorMsg, ref Ret))
                {
                    // Validated before any header is built, so no request is sent when neither set
                    // of contacts is supplied.
                    if (Util.IsBlank(IdsContacts) && Util.IsBlank(emailsContacts))
                        throw new ArgumentException("Id or Email contact is mandatory");

                    if (!Util.IsBlank(IdsContacts))
                    {
                        serializedContacts = JsonSerializer.Serialize(IdsContacts, jsonSettings);
                    } else
                    {
                        serializedContacts = JsonSerializer.Serialize(emailsContacts, jsonSettings);
                    }

                    HeaderData = new HeaderApi() { Name = "Accept", Value = "application/json" };
                    Headers.Add(HeaderData);
                    HeaderData = new HeaderApi() { Name = "Content-Type", Value = "application/json" };
                    Headers.Add(HeaderData);
                    HeaderData = new HeaderApi() { Name = "api-key", Value = sbApiKey };
                    Headers.Add(HeaderData);
                    // Only one serialized object is ever placed in the body, matching the
                    // precedence chosen above.
                    param = new ParamApi() { Name = "application/json", Value = serializedContacts };
                    Params.Add(param);
                    response = APIActions($"https://api.sendinblue.com/v3/contacts/lists/{listId}/contacts/add", Headers, Params, "POST");
                }
                else
                {
                    Ret.Success = false;
                    Ret.LastException = new LocalizedException(errorMsg);
                    return false;
                }
                Ret.Success = true;
                return true;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }

        /// <summary>
        /// With deleteAll true the body is {"all": true}, and IdsContacts and emailsContacts are
        /// neither read nor validated. Otherwise the same precedence as AddContactsToList applies:
        /// ids over emails, and an ArgumentException when both are blank. Removal from a list goes
        /// out as a POST to lists/{listId}/contacts/remove.
        /// </summary>
        public static bool DeleteContactsFromList(ref ProcessManager.ProcessHelper Ret, ref RestResponse response, int listId, SBContactIds IdsContacts = null, SBContactEmails emailsContacts = null, bool deleteAll = false)
        {
            string sbApiKey = "";
            string errorMsg = "";
            List<HeaderApi> Headers = new List<HeaderApi>();
            HeaderApi HeaderData;
            List<ParamApi> Params = new List<ParamApi>();
            ParamApi param;
            string serializedContacts = "";
            try
            {
                if (CheckApiKey(ref sbApiKey, ref errorMsg, ref Ret))
                {
                    if (deleteAll)
                    {
                        JObject requestParams = new JObject
                        {
                            {"all", true },
                        };
                        // JObject.ToString writes the flag as the JSON Boolean true, not the
                        // string "true".
                        serializedContacts = requestParams.ToString();
                    }
                    else
                    {

                        if (Util.IsBlank(IdsContacts) && Util.IsBlank(emailsContacts))
                            throw new ArgumentException("Id or Email contact is mandatory");

                        if (!Util.IsBlank(IdsContacts))
                        {
                            serializedContacts = JsonSerializer.Serialize(IdsContacts, jsonSettings);
                        }
                        else
                        {
                            serializedContacts = JsonSerializer.Serialize(emailsContacts, jsonSettings);
                        }
                    }
                    HeaderData = new HeaderApi() { Name = "Accept", Value = "application/json" };
                    Headers.Add(HeaderData);
                    HeaderData = new HeaderApi() { Name = "Content-Type", Value = "application/json" };
                    Headers.Add(HeaderData);
                    HeaderData = new HeaderApi() { Name = "api-key", Value = sbApiKey };
                    Headers.Add(HeaderData);
                    // Whichever branch ran, exactly one JSON text becomes the body.
                    param = new ParamApi() { Name = "application/json", Value = serializedContacts };
                    Params.Add(param);
                    response = APIActions($"https://api.sendinblue.com/v3/contacts/lists/{listId}/contacts/remove", Headers, Params, "POST");
                }
                else
                {
                    Ret.Success = false;
                    Ret.LastException = new LocalizedException(errorMsg);
                    return false;
                }
                Ret.Success = true;
                return true;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }

        #endregion
        #region "Contact attributes methods"

        /// <summary>
        /// Sends a plain GET to /v3/contacts/attributes with no parameters; the attribute list
        /// arrives in response.Content.
        /// </summary>
        public static bool GetContactAttributes(ref ProcessManager.ProcessHelper Ret, ref RestResponse response)
        {
            string sbApiKey = "";
            string errorMsg = "";
            List<HeaderApi> Headers = new List<HeaderApi>();
            HeaderApi HeaderData;
            List<ParamApi> Params = new List<ParamApi>();
            try
            {
                if (CheckApiKey(ref sbApiKey, ref errorMsg, ref Ret))
                {
                    HeaderData = new HeaderApi() { Name = "Accept", Value = "application/json" };
                    Headers.Add(HeaderData);
                    HeaderData = new HeaderApi() { Name = "api-key", Value = sbApiKey };
                    Headers.Add(HeaderData);
                    response = APIActions("https://api.sendinblue.com/v3/contacts/attributes", Headers, Params, "GET");
                }
                else
                {
                    Ret.Success = false;
                    Ret.LastException = new LocalizedException(errorMsg);
                    return false;
                }
                Ret.Success = true;
                return true;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }
        #endregion

        #region "Create Attribute request"
        /// <summary>
        /// Permite crear un atributo para guardarlo en los datos del contacto
        /// </summary>
        /// <param name="response">respuesta</param>
        /// <param name="attributeCategory">categoria</param>
        /// <param name="attributeName">Nombre del atributo</param>
        /// <param name="attributeOptions">Opciones del atributo que se almacenara en el contacto</param>
        public static bool CreateContactAttribute(ref ProcessManager.ProcessHelper Ret, ref RestResponse response, string attributeCategory, string attributeName, SBContactAttribute attributeOptions)
        {
            // attributeCategory and attributeName are interpolated into the path without URL
            // encoding, so they must already be path-safe; category "normal" with name "AGE" gives
            // contacts/attributes/normal/AGE. The SBContactAttribute definition goes as the JSON
            // body with its null fields dropped.
            string sbApiKey = "";
            string errorMsg = "";
            List<HeaderApi> Headers = new List<HeaderApi>();
            HeaderApi HeaderData;
            List<ParamApi> Params = new List<ParamApi>();
            try
            {
                if (CheckApiKey(ref sbApiKey, ref errorMsg, ref Ret))
                {
                    HeaderData = new HeaderApi() { Name = "Accept", Value = "application/json" };
                    Headers.Add(HeaderData);
                    HeaderData = new HeaderApi() { Name = "Content-Type", Value = "application/json" };
                    Headers.Add(HeaderData);
                    HeaderData = new HeaderApi() { Name = "api-key", Value = sbApiKey };
                    Headers.Add(HeaderData);
                    ParamApi param;
                    var serializedOption = JsonSerializer.Serialize(attributeOptions, jsonSettings);
                    param = new ParamApi() { Name = "application/json", Value = serializedOption };
                    Params.Add(param);
                    response = APIActions($"https://api.sendinblue.com/v3/contacts/attributes/{attributeCategory}/{attributeName}", Headers, Params, "POST");
                }
                else
                {
                    Ret.Success = false;
                    Ret.LastException = new LocalizedException(errorMsg);
                    return false;
                }
                Ret.Success = true;
                return true;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }

        #endregion

        #region "Senders methods"

        /// <summary>
        /// Sends GET /v3/senders with no query parameters or body.
        /// </summary>
        public static bool GetSenders(ref ProcessManager.ProcessHelper Ret, ref RestResponse response)
        {
            string sbApiKey = "";
            string errorMsg = "";
            List<HeaderApi> Headers = new List<HeaderApi>();
            HeaderApi HeaderData;
            List<ParamApi> Params = new List<ParamApi>();
            try
            {
                if (CheckApiKey(ref sbApiKey, ref errorMsg, ref Ret))
                {
                    HeaderData = new HeaderApi() { Name = "Accept", Value = "application/json" };
                    Headers.Add(HeaderData);
                    HeaderData = new HeaderApi() { Name = "api-key", Value = sbApiKey };
                    Headers.Add(HeaderData);
                    response = APIActions("https://api.sendinblue.com/v3/senders", Headers, Params, "GET");
                }
                else
                {
                    Ret.Success = false;
                    Ret.LastException = new LocalizedException(errorMsg);
                    return false;
                }
                Ret.Success = true;
                return true;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }
        #endregion

        #region "Email campaigns methods"

        /// <summary>
        /// Sends GET /v3/emailCampaigns with the properties of options as query parameters;
        /// HelpDemo's {"sort":"desc"} becomes ?sort=desc. A null options object throws inside the
        /// try, and the method returns false with the exception stored in Ret.
        /// </summary>
        public static bool GetEmailCampaigns(ref ProcessManager.ProcessHelper Ret, ref RestResponse response, JObject options)
        {
            string sbApiKey = "";
            string errorMsg = "";
            List<HeaderApi> Headers = new List<HeaderApi>();
            HeaderApi HeaderData;
            List<ParamApi> Params = new List<ParamApi>();
            try
            {
                if (CheckApiKey(ref sbApiKey, ref errorMsg, ref Ret))
                {
                    HeaderData = new HeaderApi() { Name = "Accept", Value = "application/json" };
                    Headers.Add(HeaderData);
                    HeaderData = new HeaderApi() { Name = "api-key", Value = sbApiKey };
                    Headers.Add(HeaderData);
                    ParamApi param;
                    foreach (var option in options)
                    {
                        param = new ParamApi() { Name = option.Key, Value = option.Value.ToString() };
                        Params.Add(param);
                    }
                    response = APIActions("https://api.sendinblue.com/v3/emailCampaigns", Headers, Params, "GET");
                }
                else
                {
                    Ret.Success = false;
                    Ret.LastException = new LocalizedException(errorMsg);
                    return false;
                }
                Ret.Success = true;
                return true;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }

        /// <summary>
        /// Fetches one campaign by id through GET emailCampaigns/{campaignId}. The report data is
        /// whatever that endpoint returns in response.Content; nothing here parses it.
        /// </summary>
        public static bool GetEmailCampaignsReport(ref ProcessManager.ProcessHelper Ret, ref RestResponse response, int campaignId)
        {
            string sbApiKey = "";
            string errorMsg = "";
            List<HeaderApi> Headers = new List<HeaderApi>();
            HeaderApi HeaderData;
            List<ParamApi> Params = new List<ParamApi>();
            try
            {
                if (CheckApiKey(ref sbApiKey, ref errorMsg, ref Ret))
                {
                    HeaderData = new HeaderApi() { Name = "Accept", Value = "application/json" };
                    Headers.Add(HeaderData);
                    HeaderData = new HeaderApi() { Name = "api-key", Value = sbApiKey };
                    Headers.Add(HeaderData);
                    response = APIActions($"https://api.sendinblue.com/v3/emailCampaigns/{campaignId}", Headers, Params, "GET");
                }
                else
                {
                    Ret.Success = false;
                    Ret.LastException = new LocalizedException(errorMsg);
                    return false;
                }
                Ret.Success = true;
                return true;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }


        /// <summary>
        /// POSTs the SBEmailCampaign, serialized with jsonSettings, to /v3/emailCampaigns; unset
        /// fields are omitted from the body.
        /// </summary>
        public static bool CreateEmailCampaign(ref ProcessManager.ProcessHelper Ret, ref RestResponse response, SBEmailCampaign nEmailCampaign)
        {
            string sbApiKey = "";
            string errorMsg = "";
            List<HeaderApi> Headers = new List<HeaderApi>();
            HeaderApi HeaderData;
            List<ParamApi> Params = new List<ParamApi>();
            try
            {
                if (CheckApiKey(ref sbApiKey, ref errorMsg, ref Ret))
                {
                    HeaderData = new HeaderApi() { Name = "Accept", Value = "application/json" };
                    Headers.Add(HeaderData);
                    HeaderData = new HeaderApi() { Name = "Content-Type", Value = "application/json" };
                    Headers.Add(HeaderData);
                    HeaderData = new HeaderApi() { Name = "api-key", Value = sbApiKey };
                    Headers.Add(HeaderData);
                    ParamApi param;
                    var serializedOption = JsonSerializer.Serialize(nEmailCampaign, jsonSettings);
                    param = new ParamApi() { Name = "application/json", Value = serializedOption };
                    Params.Add(param);
                    response = APIActions("https://api.sendinblue.com/v3/emailCampaigns", Headers, Params, "POST");
                }
                else
                {
                    Ret.Success = false;
                    Ret.LastException = new LocalizedException(errorMsg);
                    return false;
                }
                Ret.Success = true;
                return true;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }

        /// <summary>
        /// Serializes the same SBEmailCampaign type as CreateEmailCampaign and sends it to the
        /// campaign's own URL. Because jsonSettings drops nulls, only the fields set on
        /// nEmailCampaign appear in the body, so unset fields are simply not mentioned in the
        /// request.
        /// </summary>
        public static bool UpdateEmailCampaign(ref ProcessManager.ProcessHelper Ret, ref RestResponse response, int emailCampaignId, SBEmailCampaign nEmailCampaign)
        {
            string sbApiKey = "";
            string errorMsg = "";
            List<HeaderApi> Headers = new List<HeaderApi>();
            HeaderApi HeaderData;
            List<ParamApi> Params = new List<ParamApi>();
            try
            {
                if (CheckApiKey(ref sbApiKey, ref errorMsg, ref Ret))
                {
                    HeaderData = new HeaderApi() { Name = "Accept", Value = "application/json" };
                    Headers.Add(HeaderData);
                    HeaderData = new HeaderApi() { Name = "Content-Type", Value = "application/json" };
                    Headers.Add(HeaderData);
                    HeaderData = new HeaderApi() { Name = "api-key", Value = sbApiKey };
                    Headers.Add(HeaderData);
                    ParamApi param;
                    var serializedOption = JsonSerializer.Serialize(nEmailCampaign, jsonSettings);
                    param = new ParamApi() { Name = "application/json", Value = serializedOption };
                    Params.Add(param);
                    response = APIActions($"https://api.sendinblue.com/v3/emailCampaigns/{emailCampaignId}", Headers, Params, "POST");
                }
                else
                {
                    Ret.Success = false;
                    Ret.LastException = new LocalizedException(errorMsg);
                    return false;
                }
                Ret.Success = true;
                return true;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }

        /// <summary>
        /// Sends PUT to emailCampaigns/{id}/status with the body {"status": status}. The status
        /// text is passed through unchecked, so which values are accepted is decided by the
        /// service.
        /// </summary>
        public static bool UpdateEmailCampaignStatus(ref ProcessManager.ProcessHelper Ret, ref RestResponse response, int emailCampaignId, string status)
        {
            string sbApiKey = "";
            string errorMsg = "";
            List<HeaderApi> Headers = new List<HeaderApi>();
            HeaderApi HeaderData;
            List<ParamApi> Params = new List<ParamApi>();
            try
            {
                if (CheckApiKey(ref sbApiKey, ref errorMsg, ref Ret))
                {

                    ParamApi param;
                    JObject requestParams = new JObject
                    {
               
                        {"status", status }
                    };

                    HeaderData = new HeaderApi() { Name = "Accept", Value = "application/json" };
                    Headers.Add(HeaderData);
                    HeaderData = new HeaderApi() { Name = "Content-Type", Value = "application/json" };
                    Headers.Add(HeaderData);
                    HeaderData = new HeaderApi() { Name = "api-key", Value = sbApiKey };
                    Headers.Add(HeaderData);
                    param = new ParamApi() { Name = "application/json", Value = requestParams.ToString() };
                    Params.Add(param);
                    response = APIActions($"https://api.sendinblue.com/v3/emailCampaigns/{emailCampaignId}/status", Headers, Params, "PUT");
                }
                else
                {
                    Ret.Success = false;
                    Ret.LastException = new LocalizedException(errorMsg);
                    return false;
                }
                Ret.Success = true;
                return true;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }

        /// <summary>
        /// Sends a POST with empty Params and no Content-Type, so the request has no body and the
        /// campaign id in the path is its only input.
        /// </summary>
        public static bool EmailCampaignSendNow(ref ProcessManager.ProcessHelper Ret, ref RestResponse response, int emailCampaignId)
        {
            string sbApiKey = "";
            string errorMsg = "";
            List<HeaderApi> Headers = new List<HeaderApi>();
            HeaderApi HeaderData;
            List<ParamApi> Params = new List<ParamApi>();
            try
            {
                if (CheckApiKey(ref sbApiKey, ref errorMsg, ref Ret))
                {
                    HeaderData = new HeaderApi() { Name = "Accept", Value = "application/json" };
                    Headers.Add(HeaderData);
                    HeaderData = new HeaderApi() { Name = "api-key", Value = sbApiKey };
                    Headers.Add(HeaderData);
                    response = APIActions($"https://api.sendinblue.com/v3/emailCampaigns/{emailCampaignId}/sendNow", Headers, Params, "POST");
                }
                else
                {
                    Ret.Success = false;
                    Ret.LastException = new LocalizedException(errorMsg);
                    return false;
                }
                Ret.Success = true;
                return true;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }

        /// <summary>
        /// Sends DELETE to emailCampaigns/{emailCampaignId} with no body.
        /// </summary>
        public static bool DeleteEmailCampaign(ref ProcessManager.ProcessHelper Ret, ref RestResponse response, int emailCampaignId)
        {
            string sbApiKey = "";
            string errorMsg = "";
            List<HeaderApi> Headers = new List<HeaderApi>();
            HeaderApi HeaderData;
            List<ParamApi> Params = new List<ParamApi>();
            try
            {
                if (CheckApiKey(ref sbApiKey, ref errorMsg, ref Ret))
                {
                    HeaderData = new HeaderApi() { Name = "Accept", Value = "application/json" };
                    Headers.Add(HeaderData);
                    HeaderData = new HeaderApi() { Name = "api-key", Value = sbApiKey };
                    Headers.Add(HeaderData);
                    response = APIActions($"https://api.sendinblue.com/v3/emailCampaigns/{emailCampaignId}", Headers, Params, "DELETE");
                }
                else
                {
                    Ret.Success = false;
                    Ret.LastException = new LocalizedException(errorMsg);
                    return false;
                }
                Ret.Success = true;
                return true;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }


        /// <summary>
        /// POSTs the serialized SBSendReport to emailCampaigns/{campaignId}/sendReport; null fields
        /// of the report object are left out.
        /// </summary>
        public static bool SendEmailCampaignReport(ref ProcessManager.ProcessHelper Ret, ref RestResponse response, int campaignId, SBSendReport emails)
        {
            string sbApiKey = "";
            string errorMsg = "";
            List<HeaderApi> Headers = new List<HeaderApi>();
            HeaderApi HeaderData;
            List<ParamApi> Params = new List<ParamApi>();
            try
            {
                if (CheckApiKey(ref sbApiKey, ref errorMsg, ref Ret))
                {
                    HeaderData = new HeaderApi() { Name = "Accept", Value = "application/json" };
                    Headers.Add(HeaderData);
                    HeaderData = new HeaderApi() { Name = "Content-Type", Value = "application/json" };
                    Headers.Add(HeaderData);
                    HeaderData = new HeaderApi() { Name = "api-key", Value = sbApiKey };
                    Headers.Add(HeaderData);
                    ParamApi param;
                    var serializedOption = JsonSerializer.Serialize(emails, jsonSettings);
                    param = new ParamApi() { Name = "application/json", Value = serializedOption };
                    Params.Add(param);
                    response = APIActions($"https://api.sendinblue.com/v3/emailCampaigns/{campaignId}/sendReport", Headers, Params, "POST");
                }
                else
                {
                    Ret.Success = false;
                    Ret.LastException = new LocalizedException(errorMsg);
                    return false;
                }
                Ret.Success = true;
                return true;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }
        #endregion
        #region "Transactional Emails"
        /// <summary>
        /// POSTs the serialized SBTransactionalEmail to /v3/smtp/email after renaming two JSON keys
        /// by text replacement.
        /// </summary>
        public static bool SendTransactionalEmail(ref ProcessManager.ProcessHelper Ret, ref RestResponse response, SBTransactionalEmail nTransactionalEmail)
        {
            string sbApiKey = "";
            string errorMsg = "";
            List<HeaderApi> Headers = new List<HeaderApi>();
            HeaderApi HeaderData;
            List<ParamApi> Params = new List<ParamApi>();
            try
            {
                if (CheckApiKey(ref sbApiKey, ref errorMsg, ref Ret))
                {
                    HeaderData = new HeaderApi() { Name = "Accept", Value = "application/json" };
                    Headers.Add(HeaderData);
                    HeaderData = new HeaderApi() { Name = "Content-Type", Value = "application/json" };
                    Headers.Add(HeaderData);
                    HeaderData = new HeaderApi() { Name = "api-key", Value = sbApiKey };
                    Headers.Add(HeaderData);
                    ParamApi param;
                    // The JSON names "sender.ip" and "X-Mailin-custom" hold characters a C#
                    // property name cannot contain, so the underscore forms are renamed after
                    // serialization by plain replacement over the whole string. Any value text
                    // containing "sender_ip" or "X_Mailin_custom", for example in a subject, is
                    // rewritten the same way.
                    var serializedOption = JsonSerializer.Serialize(nTransactionalEmail, jsonSettings).Replace("sender_ip", "sender.ip").Replace("X_Mailin_custom", "X-Mailin-custom");
                    param = new ParamApi() { Name = "application/json", Value = serializedOption };
                    Params.Add(param);
                    response = APIActions($"https://api.sendinblue.com/v3/smtp/email", Headers, Params, "POST");
                }
                else
                {
                    Ret.Success = false;
                    Ret.LastException = new LocalizedException(errorMsg);
                    return false;
                }
                Ret.Success = true;
                return true;
            }
            catch (Exception ex)
            {
                Ret.Success = false;
                Ret.LastException = ex;
                return false;
            }
        }
        #endregion
        #region "RESTAPI"
        /// <summary>
        /// Reads two app settings on each call. SendinBlueIntegration must convert to true and
        /// SendinBlueApiKey must not be blank. On success only sbApiKey is written; on failure only
        /// errorMsg is written, with a translated message, and false is returned.
        /// </summary>
        public static bool CheckApiKey(ref string sbApiKey, ref string errorMsg, ref ProcessManager.ProcessHelper Ret)
        {
            Translator tr = new Translator();
            try
            {
                string integrationActive = Config.AppSettings["SendinBlueIntegration"].Value;
                string apiKey = Config.AppSettings["SendinBlueApiKey"].Value;
                // Convert.ToBoolean accepts "true" or "false" in any letter case, with surrounding
                // whitespace, and treats null as false. Other text such as "1" or "yes" throws
                // FormatException, which lands in the catch and yields the generic error message
                // rather than the inactive one.
                if (Convert.ToBoolean(integrationActive) && !Util.IsBlank(apiKey))
                {
                    sbApiKey = apiKey;
                }
                else
                {
                    // The same message covers a disabled integration and a blank key; the two
                    // cases are not told apart.
                    errorMsg = tr.Translate("Integration is not active or apikey not found", Localization.eTranslation_Areas.ui_Reports);
                    return false;
                }
                return true;
            }
            catch (Exception)
            {       
                // Any failure while reading the settings or converting the flag ends here. The
                // exception itself is dropped and only the translated text reaches the caller,
                // which wraps it in a LocalizedException.
                errorMsg = tr.Translate("Error checking integration", Localization.eTranslation_Areas.ui_Reports);
                return false;
            }
        }

        /// <summary>
        /// Builds and runs one RestSharp request synchronously. MethodType is compared exactly, so
        /// "POST", "PUT" and "DELETE" map to those verbs and anything else, including lowercase
        /// "post", becomes GET. Headers are added in list order. A failure raised by the awaited
        /// task arrives wrapped in AggregateException, which the calling wrappers store as-is.
        /// </summary>
        public static RestResponse APIActions(string API_URL, List<HeaderApi> headers, List<ParamApi> Params, string MethodType = "GET")

        {
            // A new client is created on every call with the full endpoint URL as its base, so the
            // request itself needs no resource path.
            var client = new RestClient(API_URL);
            var request = new RestRequest();
            if (MethodType == "POST")
            {
                request.Method = Method.POST;
            }
            else if (MethodType == "PUT")
            {
                request.Method = Method.PUT;
            }
            else if (MethodType == "DELETE")
            {
                request.Method = Method.DELETE;
            }
            else
            {
                request.Method = Method.GET;
            }
            foreach (HeaderApi header in headers)
            {
                request.AddHeader(header.Name, header.Value);
            }
            if (Params.ToString() != "0")
            {
                // Each parameter is routed by its Name. The wrappers in this class add at most one
                // body parameter per request, and query options only on GET calls.
                foreach (ParamApi Param in Params)
                {
                    // Body parameters are attached as RequestBody; the name given with them is
                    // only the content-type label, not a field name.
                    if (Param.Name == "application/json")
                        request.AddParameter(Param.Name, Param.Value, ParameterType.RequestBody);
                    else if (Param.Name == "application/pdf")
                        request.AddParameter(Param.Name, Param.ValueBytes, ParameterType.RequestBody);
                    else
                        request.AddParameter(Param.Name, Param.Value);
                }
            }
            // Waiting on .Result holds the calling thread until the exchange completes.
            RestResponse response = (RestResponse)client.ExecuteAsync(request).Result;
            return response;
        }
        #endregion
    }
}
