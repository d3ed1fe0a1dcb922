/*
 * Calls the Google OAuth, People and Calendar REST endpoints for one application user, with access
 * tokens stored per user and token type in the AspNetUsers_Tokens table. The methods that reach
 * those endpoints first get a bearer token from ReadToken. ReadToken lets a caller read only their
 * own token unless their role is "admins", and it refreshes an expired token before returning it.
 * Each method then fills lists of HeaderApi and ParamApi, and APIActions turns those lists into
 * one HttpRequestMessage that it sends synchronously. Results come back through the ref
 * ProcessHelper (Success, LastException and, for some calls, browser JavaScript in JSCode) and
 * through ref response arguments. Calendar methods first resolve the user's owned calendar through
 * GetCalendarId, which caches that id in the token table, and event writes go out as one multipart
 * batch built by GetEventBody.
 */
using OBRIVIA.Utilities.General;
using OBRIVIA.Processing;
using OBRIVIA.Web;
using OBRIVIA.Data;
using OBRIVIA.Exceptions;
using Newtonsoft.Json.Linq;
using System.Net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Data;
using OBRIVIA.Configuration.Tokens;
using System.Data.Common;
using System.Data.SqlClient;
using OBRIVIA.Localization;
using OBRIVIA.Objects;
using OBRIVIA.GoogleResourceTypes;
using System.Text.Json;

namespace OBRIVIA
{
    // Fdoc - Class: Google
    public class Google
    {
        /// <summary>
        /// One HTTP header as a name and value; APIActions adds it to the request headers, or to
        /// the content headers when the request refuses it.
        /// </summary>
        public class HeaderApi
        {
            public string Name
            {
                get; set;
            }
            public string Value
            {
                get; set;
            }
        }
        /// <summary>
        /// One name and value for APIActions: it is appended to the query string, or becomes the
        /// whole request body when its name is one of three media-type strings.
        /// </summary>
        public class ParamApi
        {
            public string Name
            {
                get; set;
            }
            public string Value
            {
                get; set;
            }
        }
        /// <summary>
        /// Shared by every serialization that builds a request body here; WhenWritingNull omits
        /// null properties, so unset fields of a contact or event are left out of the JSON rather
        /// than sent as null.
        /// </summary>
        private static JsonSerializerOptions jsonSettings = new JsonSerializerOptions
        {
            DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
        };
        // Fdoc - Method: GetConsent
        public static bool GetConsent(OBRIVIA.Objects.EntityObject Entity, ref OBRIVIA.Processing.ProcessManager.ProcessHelper Ret, string Service)
        {
            // Starts the OAuth consent flow when no token is stored for "google-" plus Service. It
            // builds the authorization URL, checks that it answers 200, and returns JavaScript
            // that opens it in a 500 by 500 popup. When a token already exists, it returns true
            // and leaves JSCode unset.
            string clientId = Config.AppSettings["GoogleClient"].Value;
            string clientS = Config.AppSettings["GoogleSecret"].Value;
            // Google sends the authorization code back to this page after the user consents.
            string redirectUri = GlobalVars.GetPath() + "/Webhooks/GoogleToken.aspx";
            string token = "";

            try
            {
                List<HeaderApi> headers = new List<HeaderApi>();
                HeaderApi headerApi;
                List<ParamApi> param = new List<ParamApi>();
                string scope="";
                string errorMsg = "";
                // A null userId makes ReadToken use the current user. Its return value is ignored:
                // only whether token is still blank afterwards decides if consent is requested.
                ReadToken("google-" + Service, null, ref errorMsg, ref token, Ret.ConfToken);

                headerApi = new HeaderApi
                {
                    Name = "Content-Type",
                    Value = "application/x-www-form-urlencoded"
                };
                headers.Add(headerApi);

                // For example, Service "contacts" with no stored token gets scope
                // .../auth/contacts. Any Service other than "contacts" or "calendar" leaves scope
                // empty.
                if (Util.IsBlank(token))
                {
                    if (Service == "contacts")
                    {
                        scope = "https://www.googleapis.com/auth/contacts";

                    }
                    else if (Service == "calendar")
                    {
                        scope = "https://www.googleapis.com/auth/calendar";
                    }

                    // access_type=offline asks for a refresh token, and approval_prompt=force
                    // shows the consent screen every time, so a refresh token is issued on each
                    // consent. ReadToken needs that refresh token to renew an expired access
                    // token.
                    string url1 = string.Format("https://accounts.google.com/o/oauth2/v2/auth?client_id={0}&redirect_uri={1}&response_type={2}&scope={3}&access_type={4}&approval_prompt={5}",
                    clientId, redirectUri, "code", scope, "offline", "force");
                    // This GET only checks that the consent URL answers. The user opens the same
                    // url1 in the popup. The form Content-Type header ends up on the empty body.
                    HttpResponseMessage response = APIActions(url1, headers, param, "GET");

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        Ret.JSCode = "window.open('" + url1 + "', '', 'width=500,height=500')";
                    }
                    else
                    {
                        Ret.Success = false;
                        // A non-200 answer becomes the error, with the response body as its
                        // message.
                        Ret.LastException = new ArgumentException(response.Content.ReadAsStringAsync().Result);
                        return false;
                    }
                }

                // Reached both when a token already exists and when the popup script was set;
                // callers can tell the two apart by JSCode.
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

        //get single contact
        public static bool GetGoogleContact(ref OBRIVIA.Processing.ProcessManager.ProcessHelper Ret, string userId, ref HttpResponseMessage response, string resourceName, string readFields = null)
        {
            // Fetches one People API resource into the ref response. Success means only that the
            // request was sent; the HTTP status is not checked here.
            string token = "", errorMsg = "";
            List<HeaderApi> headers = new List<HeaderApi>();
            HeaderApi headerApi;
            List<ParamApi> param = new List<ParamApi>();
            
            try
            {
                // The blank userId is replaced before ReadToken, which accepts only the caller's
                // own id or any id for the "admins" role.
                if (Util.IsBlank(userId))
                {
                    userId = Ret.ConfToken.UserSecurity.UserId;
                }
                // On false, errorMsg holds ReadToken's translated reason, and it is reported as a
                // warning-level LocalizedException.
                if (ReadToken("google-contacts", userId, ref errorMsg, ref token, Ret.ConfToken))
                {
                    headerApi = new HeaderApi
                    {
                        Name = "Authorization",
                        Value = string.Format("Bearer {0}", token)
                    };
                    headers.Add(headerApi);
					ParamApi ApiDato;
                    var fieldsToRead="";
                    // A blank readFields uses this default field mask, which is sent as the
                    // personFields query parameter.
                    if (Util.IsBlank(readFields))
                    {                        
                        fieldsToRead="metadata,addresses,biographies,birthdays,emailAddresses,genders,names,nicknames,occupations,organizations,phoneNumbers";
                    }
                    else
                    {
                        fieldsToRead = readFields;
                    }
                    
                    ApiDato = new ParamApi
                    {
                        Name = "personFields",
                        Value = fieldsToRead
                    };
                    param.Add(ApiDato);

                    // resourceName becomes the path. For example, "people/c1" gives
                    // .../v1/people/c1?personFields=metadata%2Caddresses%2C..., because APIActions
                    // escapes each query value.
                    response = APIActions(string.Format("https://people.googleapis.com/v1/{0}", resourceName), headers, param, "GET");

                }
                else
                {
                    Ret.Success = false;
                    Ret.LastException = new LocalizedException(errorMsg,
                            LocalizedException.SeverityTypes.Warning);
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

        //get list contact
        // Fdoc - Method: GetGoogleContacts
        public static bool GetGoogleContacts(OBRIVIA.Objects.EntityObject Entity, ref OBRIVIA.Processing.ProcessManager.ProcessHelper Ret, HttpResponseMessage response = null, object userId = null, object readFields = null)
        {
            // userId and readFields are typed object, so blank checks go through Util.IsBlank and
            // the value is turned into a string only when it is used.
            string token = "", errorMsg = "";
            List<HeaderApi> headers = new List<HeaderApi>();
            HeaderApi headerApi;
            List<ParamApi> param = new List<ParamApi>();
            
            try
            {
                if (Util.IsBlank(userId))
                {
                    userId = Ret.ConfToken.UserSecurity.UserId;
                }
                // The token only selects which stored account to use. "me" in the URL below is the
                // Google account that owns that token.
                if (ReadToken("google-contacts", userId, ref errorMsg, ref token, Ret.ConfToken))
                {
                    headerApi = new HeaderApi
                    {
                        Name = "Authorization",
                        Value = string.Format("Bearer {0}", token)
                    };
                    headers.Add(headerApi);               
					
					
					ParamApi ApiDato;
                    var fieldsToRead="";
                    if (Util.IsBlank(readFields))
                    {                        
                        fieldsToRead="metadata,addresses,biographies,birthdays,emailAddresses,genders,names,nicknames,occupations,organizations,phoneNumbers";
                    }
                    else
                    {
                        fieldsToRead = readFields.ToString();
                    }
                    
                    ApiDato = new ParamApi
                    {
                        Name = "personFields",
                        Value = fieldsToRead
                    };
                    param.Add(ApiDato);
                    // Lists the connections (contacts) of the token's account, with the same
                    // default or caller-given personFields as GetGoogleContact.
                    response = APIActions("https://people.googleapis.com/v1/people/me/connections", headers, param, "GET");
                    // JsonSerializer.Serialize turns the raw body into a quoted JavaScript string
                    // literal with quotes and newlines escaped, and jQuery writes it as text into
                    // #googleContacts-response. Because response is not passed by ref, the page
                    // gets the list only through this JSCode.
                    Ret.JSCode = "$('#googleContacts-response').text(" + JsonSerializer.Serialize(response.Content.ReadAsStringAsync().Result) + ");";

                }
                else
                {
                    Ret.Success = false;
                    Ret.LastException = new LocalizedException(errorMsg,
                            LocalizedException.SeverityTypes.Warning);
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

        //create contact
        // Fdoc - Method: CreateContactsToGoogleApi
        public static bool CreateContactsToGoogleApi(GoogleContactCreateRequest ContactsRequest, ref OBRIVIA.Processing.ProcessManager.ProcessHelper Ret, string userId, ref HttpResponseMessage response)
        {
            // Sends a batch create of contacts. A null or blank request sends nothing and returns
            // true with response unchanged. An empty contacts list throws, and the catch below
            // reports it as a failure.
            string token = "", errorMsg = "";
            List<HeaderApi> headers = new List<HeaderApi>();
            HeaderApi headerApi;
            List<ParamApi> param = new List<ParamApi>();

            try
            {

                if (!Util.IsBlank(ContactsRequest))
                {
                    if (ContactsRequest.contacts.Count == 0)
                    {
                        throw new ArgumentException("Can't find any contact in current request");
                    }
                    // userId is passed as given, and ReadToken itself falls back to the current
                    // user when it is blank.
                    if (ReadToken("google-contacts", userId, ref errorMsg, ref token, Ret.ConfToken))
                    {
                        // APIActions moves this header onto the request content, because the
                        // request header collection refuses Content-Type.
                        headerApi = new HeaderApi
                        {
                            Name = "Content-Type",
                            Value = "application/json"
                        };
                        headers.Add(headerApi);

                        headerApi = new HeaderApi
                        {
                            Name = "Authorization",
                            Value = string.Format("Bearer {0}", token)
                        };
                        headers.Add(headerApi);

                        ParamApi ApiDato;
                        // The serialized request is handed over under the "application/json" name,
                        // which APIActions sends as the body itself.
                        string Request = JsonSerializer.Serialize(ContactsRequest, jsonSettings);
                        ApiDato = new ParamApi
                        {
                            Name = "application/json",
                            Value = Request
                        };
                        param.Add(ApiDato);
                        // Google's answer is passed back through response unread, and its status
                        // is not checked here.
                        response = APIActions("https://people.googleapis.com/v1/people:batchCreateContacts", headers, param, "POST");

                    }
                    else
                    {
                        Ret.Success = false;
                        Ret.LastException = new LocalizedException(errorMsg,
                                LocalizedException.SeverityTypes.Warning);
                        return false;
                    }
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


        //update contact
        // Fdoc - Method: UpdateContactsToGoogleApi
        public static bool UpdateContactsToGoogleApi(GoogleContactUpdateRequest ContactsRequest, ref OBRIVIA.Processing.ProcessManager.ProcessHelper Ret, string userId, ref HttpResponseMessage response)
        {
            // Follows the same path as CreateContactsToGoogleApi: blank request means nothing is
            // sent, an empty contacts list is an error, and the JSON body is posted to the batch
            // update endpoint.
            string token = "", errorMsg = "";
            List<HeaderApi> headers = new List<HeaderApi>();
            HeaderApi headerApi;
            List<ParamApi> param = new List<ParamApi>();

            try
            {
                if (!Util.IsBlank(ContactsRequest))
                {
                    if (ContactsRequest.contacts.Count == 0)
                    {
                        throw new ArgumentException("Can't find any contact in current request");
                    }
                    if (ReadToken("google-contacts", userId, ref errorMsg, ref token, Ret.ConfToken))
                    {
                        headerApi = new HeaderApi
                        {
                            Name = "Content-Type",
                            Value = "application/json"
                        };
                        headers.Add(headerApi);

                        headerApi = new HeaderApi
                        {
                            Name = "Authorization",
                            Value = string.Format("Bearer {0}", token)
                        };
                        headers.Add(headerApi);

                        ParamApi ApiDato;
                        // jsonSettings drops null properties, so only the fields set on each
                        // contact appear in the body.
                        string Request = JsonSerializer.Serialize(ContactsRequest, jsonSettings);
                        ApiDato = new ParamApi
                        {
                            Name = "application/json",
                            Value = Request
                        };
                        param.Add(ApiDato);
                        // The raw response is returned through the ref parameter unread.
                        response = APIActions("https://people.googleapis.com/v1/people:batchUpdateContacts", headers, param, "POST");

                    }
                    else
                    {
                        Ret.Success = false;
                        Ret.LastException = new LocalizedException(errorMsg,
                                LocalizedException.SeverityTypes.Warning);
                        return false;

                    }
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


        //delete contacts
        // Fdoc - Method: DeleteContactsToGoogleApi
        public static bool DeleteContactsToGoogleApi(ContactsResource ContactsToDelete, ref OBRIVIA.Processing.ProcessManager.ProcessHelper Ret, string userId, ref HttpResponseMessage response)
        {
            // Sends a batch delete of contacts. A blank ContactsToDelete sends nothing and returns
            // true. An empty resourceNames list throws and is reported as a failure.
            string token = "", errorMsg = "";
            List<HeaderApi> headers = new List<HeaderApi>();
            HeaderApi headerApi;
            List<ParamApi> param = new List<ParamApi>();

            try
            {
                if (!Util.IsBlank(ContactsToDelete))
                {
                    if (ContactsToDelete.resourceNames.Count == 0)
                    {
                        throw new ArgumentException("Can't find any contact in current request");
                    }
                    if (ReadToken("google-contacts", userId, ref errorMsg, ref token, Ret.ConfToken))
                    {
                        headerApi = new HeaderApi
                        {
                            Name = "Content-Type",
                            Value = "application/json"
                        };
                        headers.Add(headerApi);

                        headerApi = new HeaderApi
                        {
                            Name = "Authorization",
                            Value = string.Format("Bearer {0}", token)
                        };
                        headers.Add(headerApi);

                        ParamApi ApiDato;
                        // The serialized ContactsResource, with its resourceNames list, is the
                        // whole POST body for batchDeleteContacts.
                        string Request = JsonSerializer.Serialize(ContactsToDelete, jsonSettings);
                        ApiDato = new ParamApi
                        {
                            Name = "application/json",
                            Value = Request
                        };
                        param.Add(ApiDato);
                        response = APIActions("https://people.googleapis.com/v1/people:batchDeleteContacts", headers, param, "POST");

                    }
                    else
                    {
                        Ret.Success = false;
                        Ret.LastException = new LocalizedException(errorMsg,
                                LocalizedException.SeverityTypes.Warning);
                        return false;
                    }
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

        // Fdoc - Method: GetGoogleCalendar
        public static bool GetGoogleCalendar(OBRIVIA.Objects.EntityObject Entity, ref OBRIVIA.Processing.ProcessManager.ProcessHelper Ret, HttpResponseMessage response = null, object userId = null)
        {
            // Lists the events of the user's owned calendar and returns them to the page as
            // JavaScript in JSCode.
            string token = "", errorMsg = "";
            List<HeaderApi> headers = new List<HeaderApi>();
            HeaderApi headerApi;
            List<ParamApi> param = new List<ParamApi>();
            
            try
            {

                // ReadToken resolves a null userId by itself. The fallback below sets userId again
                // so that GetCalendarId gets a non-null string.
                if (ReadToken("google-calendar", userId, ref errorMsg, ref token, Ret.ConfToken))
                {

                    if (Util.IsBlank(userId))
                    {
                        userId = Ret.ConfToken.UserSecurity.UserId;
                    }
                    string calendarId = "";
                    // GetCalendarId writes Ret itself. Its return value is not checked, and
                    // Ret.Success is set again at the end of this method.
                    GetCalendarId(userId.ToString(), ref Ret, ref calendarId);

                    headerApi = new HeaderApi
                    {
                        Name = "Authorization",
                        Value = string.Format("Bearer {0}", token)
                    };
                    headers.Add(headerApi);
                    // The calendar id goes straight into the path, giving
                    // .../calendars/{calendarId}/events.
                    response = APIActions(string.Format("https://www.googleapis.com/calendar/v3/calendars/{0}/events", calendarId), headers, param, "GET");
                    // As with contacts, the raw body is written as a JavaScript string literal
                    // into #googleCalendar-response.
                    Ret.JSCode = "$('#googleCalendar-response').text(" + JsonSerializer.Serialize(response.Content.ReadAsStringAsync().Result) + ");";
                }
                else
                {
                    Ret.Success = false;
                    Ret.LastException = new LocalizedException(errorMsg,
                            LocalizedException.SeverityTypes.Warning);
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

        // Fdoc - Method: GetCalendarId
        public static bool GetCalendarId(string userId, ref OBRIVIA.Processing.ProcessManager.ProcessHelper Ret, ref string calendarId)
        {
            // Finds the calendar whose accessRole is "owner" for the user's Google account. The id
            // is cached in the CalendarId column of the google-calendar token row, so after the
            // first success it is read from the database without calling Google.
            DataManager DM, DMData;
            DM = new DataManager("ConfConnectionString");
            DMData = new DataManager("DataConnectionString");
            List<HeaderApi> headers = new List<HeaderApi>();
            HeaderApi headerApi;
            List<ParamApi> param = new List<ParamApi>();
			string token="";
            string errorMsg = "";
            try
            {
				
                // The token check both authorises the lookup and supplies the bearer token for the
                // calendar list request.
                if (ReadToken("google-calendar", userId, ref errorMsg, ref token, Ret.ConfToken))
                {
                    
					List<DbParameter> prm;
                    prm = new List<DbParameter>
                    {
                        new SqlParameter("@userId", System.Data.SqlDbType.NVarChar, 128)
                        {
                            Value=userId
                        }
                    };
                    // A non-blank cached CalendarId ends the lookup with no HTTP call.
                    object val=DM.GetValue("select CalendarId from AspNetUsers_Tokens where Id=@userId and TokenType='google-calendar'",prm);					
					if (!Util.IsBlank(val))
                    {
						calendarId = val.ToString();
					}
					else
					{
						headerApi = new HeaderApi
                    	{
                        	Name = "Authorization",
                        	Value = string.Format("Bearer {0}", token)
                    	};
                    	headers.Add(headerApi);
                    	// Lists the calendars visible to the token's account.
                    	HttpResponseMessage response = APIActions("https://www.googleapis.com/calendar/v3/users/me/calendarList/", headers, param, "GET");

                    	// The body goes through System.Text.Json and then into a JObject so it can
                    	// be indexed by name. The first item with accessRole "owner" wins. If no
                    	// item matches, calendarId keeps its incoming value (callers pass "") and
                    	// that value is still written below.
                    	foreach (var value in JObject.Parse(JsonSerializer.Deserialize<object>(response.Content.ReadAsStringAsync().Result).ToString())["items"])
                    	{
                        	if (value["accessRole"].ToString() == "owner")
                        	{
                            	calendarId= value["id"].ToString();
                            	break;
                        	}
                    	}
                    	prm = new List<DbParameter>
                    	{
                        	new SqlParameter("@calendarId", System.Data.SqlDbType.NVarChar, 255)
                        	{
                            	Value=calendarId
                        	},
                        	new SqlParameter("@userId", System.Data.SqlDbType.NVarChar, 128)
                        	{
                            	Value=userId
                        	}
                    	};
                    	// Stores the found id so later calls take the cached path above.
                    	DM.ExecuteSql("update AspNetUsers_Tokens set CalendarId =@calendarId where Id=@userId and TokenType='google-calendar'",prm);
					}
                }
                else
                {
                    Ret.Success = false;
                    Ret.LastException = new LocalizedException(errorMsg,
                            LocalizedException.SeverityTypes.Warning);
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

        // Fdoc - Method: SendEventsToGoogleApi
        public static bool SendEventsToGoogleApi(List<GoogleEvent> Events, ref OBRIVIA.Processing.ProcessManager.ProcessHelper Ret, string userId, ref object response, bool isdelete = false)
        {
            // Creates, updates or deletes a list of events in one Calendar batch request. response
            // receives the unread HttpContent of the multipart answer. A null Events list throws
            // inside the try block and is reported as a failure, like an empty one.
            string token = "", errorMsg = "";
            List<HeaderApi> headers = new List<HeaderApi>();
            HeaderApi headerApi;
            List<ParamApi> param = new List<ParamApi>();

            try
            {
                if (Events.Count == 0)
                {
                    throw new ArgumentException("Can't find any event in current request");
                }
                if (ReadToken("google-calendar", userId, ref errorMsg, ref token, Ret.ConfToken))
                {
                    ParamApi ApiDato;
                    string calendarId = "";
                    // The resolved calendarId is put into every part that GetEventBody writes.
                    GetCalendarId(userId, ref Ret, ref calendarId);
                    // The boundary in this header must match the "--batch_foobarbaz" lines
                    // GetEventBody writes. The same string is used as the ParamApi name below so
                    // that APIActions treats the value as the body.
                    headerApi = new HeaderApi
                    {
                        Name = "Content-Type",
                        Value = "multipart/mixed;boundary=batch_foobarbaz"
                    };
                    headers.Add(headerApi);

                    headerApi = new HeaderApi
                    {
                        Name = "Authorization",
                        Value = string.Format("Bearer {0}", token)
                    };
                    headers.Add(headerApi);

                    headerApi = new HeaderApi
                    {
                        Name = "Host",
                        Value = "www.googleapis.com"
                    };
                    headers.Add(headerApi);

                    ApiDato = new ParamApi
                    {
                        Name = "multipart/mixed;boundary=batch_foobarbaz",
                        Value = GetEventBody(Events, calendarId, isdelete)
                    };

                    param.Add(ApiDato);

                    // The batch endpoint carries every event call in one POST, and its answer is a
                    // multipart body with one part per request.
                    var responses = APIActions(string.Format("https://www.googleapis.com/batch/calendar/v3", calendarId), headers, param, "POST");
                    response = responses.Content;

                }
                else
                {
                    Ret.Success = false;
                    Ret.LastException = new LocalizedException(errorMsg,
                            LocalizedException.SeverityTypes.Warning);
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

        // Fdoc - Method: GetEventBody
        public static string GetEventBody(List<GoogleEvent> Events, string calendarId, bool deleteEvent = false)
        {
            // Builds the multipart/mixed body. Each event becomes one application/http part
            // holding a request line, and the body ends with "--batch_foobarbaz--". For example,
            // two events, the first with id "e1" and deleteEvent true and the second with no id,
            // give "DELETE .../events/e1" then "POST .../events" plus JSON.
            string body = "";
            int i = 1;

            foreach (var googleEvent in Events)
            {
                // With & both sides are always evaluated. A delete request for an event with a
                // blank id falls into the create branch and posts it as a new event.
                if (deleteEvent & !Util.IsBlank(googleEvent.id))
                {
                    body += string.Concat("--batch_foobarbaz", System.Environment.NewLine,
                    "Content-Type: application/http", System.Environment.NewLine,
                    string.Format("Content-ID: <item{0}:{1}/>", i, calendarId), System.Environment.NewLine,
                    System.Environment.NewLine,
                    string.Format("DELETE /calendar/v3/calendars/{0}/events/{1} ", calendarId, googleEvent.id),
                    System.Environment.NewLine, System.Environment.NewLine);
                }
                else
                {
                    if (!Util.IsBlank(googleEvent.start))
                    {
                        // Rewrites dateTime in place on the caller's event as local time with
                        // offset (yyyy-MM-ddTHH:mm:sszzz), after parsing it with the current
                        // culture. A start or end object with no dateTime makes DateTime.Parse
                        // throw.
                        googleEvent.start.dateTime = DateTime.Parse(googleEvent.start.dateTime).ToString("yyyy-MM-ddTHH:mm:sszzz");
                    }
                    if (!Util.IsBlank(googleEvent.end))
                    {
                        googleEvent.end.dateTime= DateTime.Parse(googleEvent.end.dateTime).ToString("yyyy-MM-ddTHH:mm:sszzz");
                    }
                    // The clone takes IdElvavel out of the sent JSON, because jsonSettings drops
                    // nulls. The caller's event keeps its value.
                    GoogleEvent googleEventSend= googleEvent.Clone();
                    googleEventSend.IdElvavel= null ;

                    string googleEventString = JsonSerializer.Serialize(googleEventSend, jsonSettings);
                    // An event with no id is created with POST. An event with an id is replaced in
                    // full with PUT on .../events/{id}.
                    if (Util.IsBlank(googleEvent.id))
                    {
                        body += string.Concat("--batch_foobarbaz", System.Environment.NewLine,
                        "Content-Type: application/http", System.Environment.NewLine,
                        string.Format("Content-ID: <item{0}:{1}/>", i, calendarId), System.Environment.NewLine,
                        System.Environment.NewLine,
                        "POST /calendar/v3/calendars/", calendarId, "/events",
                        System.Environment.NewLine, "Content-Type: application/ json",
                        System.Environment.NewLine, System.Environment.NewLine, googleEventString,
                        System.Environment.NewLine, System.Environment.NewLine);
                    }
                    else
                    {
                        body += string.Concat("--batch_foobarbaz", System.Environment.NewLine,
                         "Content-Type: application/http", System.Environment.NewLine,
                         string.Format("Content-ID: <item{0}:{1}/>", i, calendarId), System.Environment.NewLine,
                         System.Environment.NewLine,
                        "PUT /calendar/v3/calendars/", calendarId, "/events/", googleEvent.id,
                        System.Environment.NewLine, "Content-Type: application/json",
                        System.Environment.NewLine, System.Environment.NewLine, googleEventString,
                        System.Environment.NewLine, System.Environment.NewLine);
                    }

                }
                // i counts every event, delete parts included, so item1, item2, ... in Content-ID
                // follow the list positions.
                i++;
            }
            // The closing boundary with a trailing "--" ends the multipart body.
            body += "--batch_foobarbaz--";
            return body;

        }
        // Fdoc - Method: GetJsonResponseEvent
        public static object GetJsonResponseEvent(string str)
        {
            // Takes the span from the first '{' to the last '}' of str and deserialises it, which
            // pulls one JSON object out of surrounding text. For example, in "xx{"a":1}yy" (length
            // 11) index is 2, and indexend is 2 in the reversed array, so the substring starts at
            // 2 with length 11 - 2 - 2 = 7, which is {"a":1}.
            int index = 0, indexend = 0;
            char[] chars = str.ToArray();
            // Setting j to chars.Length ends the loop at the first match.
            for (int j = 0; j <= chars.Length; j++)
            {
                if (chars.ElementAt(j).ToString() == "{")
                {
                    index = j;
                    j = chars.Length;
                }
            }
            // The second search runs on the reversed array, so indexend counts characters from the
            // end of str back to its last '}'.
            chars = chars.Reverse().ToArray();
            for (int j = 0; j <= chars.Length; j++)
            {
                if (chars.ElementAt(j).ToString() == "}")
                {
                    indexend = j;
                    j = chars.Length;
                }
            }

            // When str holds several objects, the span runs from the first one's opening brace to
            // the last one's closing brace, with everything between them included.
            return JsonSerializer.Deserialize<object>(str.Substring(index, chars.Length - indexend - index));

        }
        // Fdoc - Method: GetFormatXML
        public static string GetFormatXML(string content)
        {
            // SecurityElement.Escape replaces <, >, &, " and ' with XML entities, so the value can
            // sit in element text or inside the single-quoted attributes built below.
            return System.Security.SecurityElement.Escape(content);
        }
        // Fdoc - Method: GetSectionContactXML
        public static string GetSectionContactXML(object contactSection, string section, List<string> properties, List<string> labels)
        {
            // Writes one gd: XML element for a contact section: each name in properties becomes an
            // attribute and each name in labels becomes a child element. For example, section
            // "structuredPostalAddress", properties ["rel"], labels ["city"] and {rel:"r",
            // city:"c"} give <gd:structuredPostalAddress
            // rel='r'><gd:city>c</gd:city></gd:structuredPostalAddress>. A blank contactSection
            // gives "".
            string aditional = "";
            string labelsstring = "";
            if (!Util.IsBlank(contactSection))
            {
                // Serializing and parsing again turns any object into a JObject that can be
                // indexed by property name. A listed name that is missing gives a null token, and
                // calling ToString on it throws.
                JObject jobj = JObject.Parse(JsonSerializer.Deserialize<object>(JsonSerializer.Serialize(contactSection)).ToString());
                foreach (var valor in properties)
                {
                    aditional = aditional + " " + valor + "='" + GetFormatXML(jobj[valor].ToString()) + "'";

                }

                foreach (var valor in labels)
                {
                    labelsstring = labelsstring + $"<gd:{valor}>{GetFormatXML(jobj[valor].ToString())}</gd:{valor}>";

                }
                // phoneNumber ignores labels and uses the "text" property as element text, with
                // the attributes still applied.
                if (section == "phoneNumber")
                {
                    return $"<gd:{section}{aditional}>{GetFormatXML(jobj["text"].ToString())}</gd:{section}>";
                }
                else
                {
                    return $"<gd:{section}{aditional}>{labelsstring}</gd:{section}>";
                }
            }
            return "";

        }

        // Fdoc - Method: APIActions
        public static HttpResponseMessage APIActions(string API_URL, List<HeaderApi> headers, List<ParamApi> @params, string MethodType = "GET")
        {
            // Builds and sends one request from the header and parameter lists, blocking until the
            // response arrives. A non-success status is returned, not thrown.
            HttpClient client = ((IHttpClientFactory)ServiceProvider.GetService(typeof(IHttpClientFactory))).CreateClient("GenericClient");
            HttpRequestMessage message = new HttpRequestMessage();//avoidinstancecheck
            // Any MethodType other than "POST" or "PUT", such as "DELETE", is sent as GET.
            message.RequestUri = new Uri(API_URL);
            if (MethodType == "POST")
            {
                message.Method = HttpMethod.Post;
            }
            else if (MethodType == "PUT")
            {
                message.Method = HttpMethod.Put;
            }
            else
            {
                message.Method = HttpMethod.Get;
            }

            string body = "";

            if (@params.ToString() != "0")
            {
                // When several body-named params are given, the last one becomes the body.
                foreach (var Param in @params)
                {
                    // A param named by one of these media types is the body itself. Any other
                    // name, such as personFields, goes on the query string.
                    if (Param.Name == "application/json" || Param.Name == "application/atom+xml" || Param.Name== "multipart/mixed;boundary=batch_foobarbaz")
                    {
                        body = Param.Value;
                    }
                    else
                    {
                        // Each query param is escaped and joined with ? for the first and & after.
                        // For example, .../connections with personFields "names,emailAddresses"
                        // becomes .../connections?personFields=names%2CemailAddresses.
                        message.RequestUri = new Uri(message.RequestUri.AbsoluteUri + (message.RequestUri.Query == "" ? "?" : "&") + Uri.EscapeDataString(Param.Name) + "=" + Uri.EscapeDataString(Param.Value));
                    }

                }
            }
            // Without such a param, as in a GET, the body is empty.
            message.Content= new StringContent(body, Encoding.UTF8, "application/json"); 
            // Headers are applied after the content exists, so a Content-Type from the list can
            // replace the "application/json; charset=utf-8" that StringContent sets. Remove comes
            // before Add because Content-Type takes only one value.
            foreach (var Header in headers)
            {
                // A content header such as Content-Type is refused on the request and goes on its
                // content.
                if (!message.Headers.TryAddWithoutValidation(Header.Name, Header.Value))
                {
                    message.Content.Headers.Remove(Header.Name);
                    message.Content.Headers.Add(Header.Name, Header.Value);
                }
            }
            return client.Send(message);
        }
        // Fdoc - Method: ReadToken
        public static bool ReadToken(string tokenType, object userId, ref string errorMsg, ref string token, ConfToken aConfToken)
        {
            // Returns through token the access token of tokenType for userId. A blank userId means
            // the current user. Another user's token is given only to the "admins" role. A missing
            // access or refresh token gives "Token not found". An expired token is refreshed at
            // the OAuth token endpoint and saved. Every failure returns false with a translated
            // errorMsg.
            DataManager DMConf = new DataManager("ConfConnectionString");
            Translator translator = new Translator();

            try
            {
                string clientId = Config.AppSettings["GoogleClient"].Value;
                string clientS = Config.AppSettings["GoogleSecret"].Value;

                if (Util.IsBlank(userId))
                {
                    userId = aConfToken.UserSecurity.UserId;
                }
                // Convert.ToString lets an object userId compare with the caller's string id.
                if (Convert.ToString(userId) == aConfToken.UserSecurity.UserId || aConfToken.UserSecurity.RoleId == "admins")
                {
                    List<DbParameter> pms = new List<DbParameter>
                    {
                        new SqlParameter("@userId", System.Data.SqlDbType.NVarChar, 128)
                        {
                            Value = userId
                        },
                        new SqlParameter("@tokenType", System.Data.SqlDbType.NVarChar, 64)
                        {
                            Value = tokenType
                        }
                    };
                    token = DMConf.GetValue("Select top 1 AccessToken from AspNetUsers_Tokens where Id=@userId and TokenType=@tokenType", pms).ToString();

                    pms = new List<DbParameter>
                    {
                        new SqlParameter("@userId", System.Data.SqlDbType.NVarChar, 128)
                        {
                            Value = userId
                        },
                        new SqlParameter("@tokenType", System.Data.SqlDbType.NVarChar, 64)
                        {
                            Value = tokenType
                        }
                    };
                    // The cast expects ExpiryDate to come back as a DateTime. Anything else throws
                    // and ends in "Error reading token".
                    DateTime ExpiryDate = (DateTime)DMConf.GetValue("Select top 1 ExpiryDate from AspNetUsers_Tokens where Id=@userId and TokenType=@tokenType", pms);

                    pms = new List<DbParameter>
                    {
                        new SqlParameter("@userId", System.Data.SqlDbType.NVarChar, 128)
                        {
                            Value = userId
                        },
                        new SqlParameter("@tokenType", System.Data.SqlDbType.NVarChar, 64)
                        {
                            Value = tokenType
                        }
                    };
                    object RefreshToken = DMConf.GetValue("Select top 1 RefreshToken from AspNetUsers_Tokens where Id=@userId and TokenType=@tokenType", pms);
                    // A refresh token is required even while the access token is still valid. A
                    // row with no refresh token is reported as not found.
                    if(!Util.IsBlank(token) && !Util.IsBlank(RefreshToken))
                    {
                        // Expired means ExpiryDate is earlier than the server's local now. The
                        // value stored below is also local time.
                        if (DateTime.Compare(ExpiryDate, DateTime.Now) < 0)
                        {
                            HttpClient client = ((IHttpClientFactory)ServiceProvider.GetService(typeof(IHttpClientFactory))).CreateClient("GenericClient");

                            HttpRequestMessage message = new HttpRequestMessage();//avoidinstancecheck
                            message.Method = HttpMethod.Post;
                            message.RequestUri = new Uri("https://oauth2.googleapis.com/token");

                            // Refresh request: client id, secret and stored refresh token, sent as
                            // JSON with grant_type refresh_token. The answer is read into a
                            // dictionary of JSON values.
                            string body = "{\"client_id\": \"" + clientId + "\",\"refresh_token\": \"" + RefreshToken.ToString() + "\",\"grant_type\": \"refresh_token\",\"client_secret\": \"" + clientS + "\"}";
                            message.Content = new StringContent(body, Encoding.UTF8, "application/json");
                            Dictionary<string, object> resultdata =JsonSerializer.Deserialize<Dictionary<string,object>>( client.Send(message).Content.ReadAsStream());
                            if (resultdata.ContainsKey("access_token"))
                            {
                                token = resultdata["access_token"].ToString();
                                BaseCollection Params = new BaseCollection();
                                Params.Add("Id", userId);
                                Params.Add("TokenType", tokenType);
                                Params.Add("AccessToken", resultdata["access_token"].ToString());
                                Params.Add("RefreshToken", RefreshToken);
                                // The scope written back matches the one GetConsent requests for
                                // the same token type.
                                if (tokenType == "google-contacts")
                                {
                                    Params.Add("Scope", "https://www.googleapis.com/auth/contacts");
                                }
                                else if (tokenType == "google-calendar")
                                {
                                    Params.Add("Scope", "https://www.googleapis.com/auth/calendar");
                                }

                                // expires_in is in seconds and parsed with the invariant culture.
                                // For example, 3599 stores now plus 3599 seconds.
                                Params.Add("ExpiryDate", DateTime.Now.AddSeconds(Convert.ToDouble(resultdata["expires_in"].ToString(), System.Globalization.CultureInfo.InvariantCulture)));
                                Params.Add("AppName", DBNull.Value);
                                // The new access token is saved with the same refresh token. If
                                // saving fails, false is returned even though token already holds
                                // the new value.
                                if (!DMConf.ExecuteStored("pNet_InsertAspNetUserToken", Params))
                                {
                                    errorMsg = translator.Translate("Error saving token", eTranslation_Areas.Settings);
                                    return false;
                                }
                            }
                            else
                            {
                                errorMsg = translator.Translate("Error getting new token", eTranslation_Areas.Settings);
                                token = "";
                                return false;
                            }

                        }
                    }
                    else
                    {
                        errorMsg = translator.Translate("Token not found", eTranslation_Areas.Settings);
                        token = "";
                        return false;
                    }
                    
                }
                else
                {
                    errorMsg = translator.Translate("You do Not have enough credentials to get this token", eTranslation_Areas.Settings);
                    token = "";
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                // Any exception, such as a failed query, cast or network call, ends here. token
                // keeps whatever value it had when the exception was thrown.
                errorMsg = translator.Translate("Error reading token", eTranslation_Areas.Settings);
                return false;
            }
            finally
            {
                // The configuration connection is closed on every path, including the early
                // returns.
                if (DMConf != null)
                {
                    DMConf.Close();
                }
            }
        }

    }
}
