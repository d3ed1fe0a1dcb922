/*
 * Wraps a remote expense-management REST API as static calls, one per endpoint, each returning the
 * reply from that endpoint. Every method runs the same sequence. It loads the
 * "Configurations"/"Ticket" entity with the caller's ConfToken to get the base URL, company id and
 * login details, and reads the API key from application settings. It then builds a fresh
 * RestClient for the endpoint path, obtains a token through Token.getAdminToken and sends it in a
 * Basic Authorization header. Only an HTTP 200 reply counts as success; every other outcome ends
 * in a LocalizedException. No state is kept between calls, so the methods can be called in any
 * order, and each call repeats the configuration read and the token request.
 */
using OBRIVIA.Exceptions;
using OBRIVIA.Objects;
using OBRIVIA.Processing;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Net;
using System.Net.Security;
using static OBRIVIA.Processing.ProcessManager;

namespace OBRIVIA
{
    /// <summary>
    /// Static holder for the endpoint wrappers, with no fields. Every request path starts as
    /// TicketUrl + "/" + TicketCompanyId, so the configured company id always comes first, even in
    /// methods that also take their own CompanyId argument.
    /// </summary>
    public class Ticket
    {
        /// <summary>
        /// Lists expenses at {TicketUrl}/{TicketCompanyId}/expenses, narrowed by whichever of
        /// Status, DateMin and DateMax are non-null. With all three null, the request carries no
        /// filter at all. Ret is passed by ref but is only read here, for its ConfToken.
        /// </summary>
        public static Object JalsaliaGetExpenses(EntityObject Entity, ref ProcessHelper Ret, int? Status = null, DateTime? DateMin = null, DateTime? DateMax = null)
        {
            // Everything is inside this try, including the LOGIN_INCORRECT exception thrown below,
            // so the catch rewraps it. A 401 therefore reaches the caller as
            // CANNOT_GET_DATA_BY_REST_API followed by " - " and the inner Message, not as
            // LOGIN_INCORRECT. Both carry Critical severity.
            try
            {
                // Loads the configuration entity named "Ticket" from "Configurations", scoped by
                // Ret.ConfToken. It supplies TicketUrl, TicketCompanyId, User, Password and Url.
                // If any of those values comes back null, the ToString call on it throws and the
                // catch turns that into CANNOT_GET_DATA_BY_REST_API.
                EntityObject configEntity = new EntityObject("Configurations", "Ticket", Ret.ConfToken);
                // Used as the base with no trailing slash assumed, because "/" is added before the
                // company id. A setting that ends in "/" would produce a double slash in every
                // path.
                string url = configEntity["TicketUrl"].ToString();
                // Read from Config.AppSettings rather than from the configuration entity, so this
                // value does not depend on Ret.ConfToken.
                string key = Config.AppSettings["JALSALIA_EXPENSE_KEY"].Value;
                // The configured company id is both the first path segment after the base URL and
                // an argument to getAdminToken. Changing it moves the request and the token to a
                // different company together.
                string companyId = configEntity["TicketCompanyId"].ToString();
                // The query string is built by hand. Each later filter prepends "&" only when
                // filters is already non-empty, so whichever filter comes first never gets a
                // leading separator.
                string filters = "";
                // Status is checked first, so it never needs "&". A nullable int prints as plain
                // digits; for example, Status 3 gives executionStatus=3.
                if (Status != null) filters += "executionStatus=" + Status.ToString();
                if (DateMin != null)
                {
                    // The cast unwraps the nullable, and the null check above guarantees a value.
                    // Only the date part is sent, as four-digit year, two-digit month and
                    // two-digit day joined by dashes. Any time of day is dropped.
                    DateTime tmin = (DateTime)DateMin;
                    if (filters == "") filters += "dateMin="+ tmin.ToString("yyyy-MM-dd");
                    else filters += "&dateMin=" + tmin.ToString("yyyy-MM-dd");
                }
                // DateMax follows the same pattern as DateMin. For example, Status 3 with only
                // DateMax set gives filters = executionStatus=3&dateMax= followed by the formatted
                // day.
                if (DateMax != null)
                {
                    DateTime tmax = (DateTime)DateMax;
                    if (filters == "") filters += "dateMax=" + tmax.ToString("yyyy-MM-dd");
                    else filters += "&dateMax=" + tmax.ToString("yyyy-MM-dd");
                }
                // With no filters the URL ends in a bare "?". The filter values are only digits
                // and dashes, so they go into the URL as they are.
                RestClient client = new RestClient(url + "/" + companyId + "/expenses?" + filters);
                // Replaces the client's certificate check with one that accepts the server
                // certificate only when the TLS layer reports SslPolicyErrors.None. Any name
                // mismatch, chain problem or missing certificate rejects the connection.
                client.RemoteCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
                // A token is requested on every call from the key, the configured company id,
                // User, Password and the separate Url setting. Nothing in this method keeps it for
                // the next call.
                var tokenTicket = Token.getAdminToken(key, companyId, configEntity["User"].ToString(), configEntity["Password"].ToString(), configEntity["Url"].ToString());
                var request = new RestRequest(Method.GET);
                // The token is placed after "Basic " exactly as getAdminToken returns it. No
                // encoding happens here, so the returned string must already be the credential the
                // server accepts.
                request.AddHeader("Authorization", "Basic " + tokenTicket);
                // This GET sends no body, so the JSON request format has nothing to serialize
                // here.
                request.RequestFormat = DataFormat.Json;
                // Obtaining element
                IRestResponse response = client.Execute(request);
                // RestSharp reports transport failures, including a certificate rejected by the
                // callback above, in ErrorException instead of throwing. Rethrowing here sends
                // them through the catch. This check comes before the status checks because a
                // failed transport leaves no meaningful status code.
                if (response.ErrorException != null) throw response.ErrorException;
                // Only exactly 200 is treated as success. The body is parsed without a target
                // type, so callers get an untyped Newtonsoft value, such as a JObject, a JArray or
                // a primitive, depending on the JSON, and must navigate it themselves.
                if (response.StatusCode == HttpStatusCode.OK) return JsonConvert.DeserializeObject(response.Content);
                if (response.StatusCode == HttpStatusCode.Unauthorized) throw new LocalizedException("LOGIN_INCORRECT", LocalizedException.SeverityTypes.Critical);
                // Any other status, 201 and 204 included, throws with the raw response body as the
                // message. After the catch, that body text appears after the " - " in the
                // rewrapped message.
                throw new Exception(response.Content);
            }
            catch (Exception ex) { throw new LocalizedException("CANNOT_GET_DATA_BY_REST_API" + " - " + ex.Message.ToString(), LocalizedException.SeverityTypes.Critical); }
        }

        /// <summary>
        /// Fetches one expense at .../expenses/{ExpenseId}. ExpenseId is concatenated as a raw path
        /// segment, so a "/" or "?" inside it would change the request path.
        /// </summary>
        public static Object JalsaliaGetExpense(EntityObject Entity, string ExpenseId, ref ProcessHelper Ret)
        {
            try
            {
                EntityObject configEntity = new EntityObject("Configurations", "Ticket", Ret.ConfToken);
                string url = configEntity["TicketUrl"].ToString();
                string key = Config.AppSettings["JALSALIA_EXPENSE_KEY"].Value;
                string companyId = configEntity["TicketCompanyId"].ToString();
                // Uses the same configuration, token and response handling as JalsaliaGetExpenses.
                // Only the path differs, and there is no query string.
                RestClient client = new RestClient(url + "/" + companyId + "/expenses/" + ExpenseId);
                client.RemoteCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
                var tokenTicket = Token.getAdminToken(key, companyId, configEntity["User"].ToString(), configEntity["Password"].ToString(), configEntity["Url"].ToString());
                var request = new RestRequest(Method.GET);
                request.AddHeader("Authorization", "Basic " + tokenTicket);
                request.RequestFormat = DataFormat.Json;
                // Obtaining element
                IRestResponse response = client.Execute(request);
                // The order of the checks matters: a transport error is rethrown first, then 200
                // returns, then 401 throws. Moving the final throw above them would make every
                // call fail.
                if (response.ErrorException != null) throw response.ErrorException;
                if (response.StatusCode == HttpStatusCode.OK) return JsonConvert.DeserializeObject(response.Content);
                if (response.StatusCode == HttpStatusCode.Unauthorized) throw new LocalizedException("LOGIN_INCORRECT", LocalizedException.SeverityTypes.Critical);
                throw new Exception(response.Content);
            }
            catch (Exception ex) { throw new LocalizedException("CANNOT_GET_DATA_BY_REST_API" + " - " + ex.Message.ToString(), LocalizedException.SeverityTypes.Critical); }
        }

        /// <summary>
        /// Requests an image by its remote URI rather than by an id, passing RemoteUri as the
        /// remoteUri query parameter under the configured company.
        /// </summary>
        public static Object JalsaliaGetExpenseImage(EntityObject Entity, string RemoteUri, ref ProcessHelper Ret)
        {
            try
            {
                EntityObject configEntity = new EntityObject("Configurations", "Ticket", Ret.ConfToken);
                string url = configEntity["TicketUrl"].ToString();
                string key = Config.AppSettings["JALSALIA_EXPENSE_KEY"].Value;
                string companyId = configEntity["TicketCompanyId"].ToString();
                // RemoteUri is URL-encoded because it is itself a URI full of reserved characters.
                // For example, ":" becomes %3A and "/" becomes %2F, so the whole URI travels as
                // one query value. WebUtility.UrlEncode also turns spaces into "+".
                RestClient client = new RestClient(url + "/" + companyId + "/images?remoteUri=" + WebUtility.UrlEncode(RemoteUri));
                client.RemoteCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
                var tokenTicket = Token.getAdminToken(key, companyId, configEntity["User"].ToString(), configEntity["Password"].ToString(), configEntity["Url"].ToString());
                var request = new RestRequest(Method.GET);
                request.AddHeader("Authorization", "Basic " + tokenTicket);
                request.RequestFormat = DataFormat.Json;
                // Obtaining element
                IRestResponse response = client.Execute(request);
                if (response.ErrorException != null) throw response.ErrorException;
                // The OK body is parsed as JSON like in every other read here. A non-JSON body
                // would make DeserializeObject throw, and the caller would see
                // CANNOT_GET_DATA_BY_REST_API.
                if (response.StatusCode == HttpStatusCode.OK) return JsonConvert.DeserializeObject(response.Content);
                if (response.StatusCode == HttpStatusCode.Unauthorized) throw new LocalizedException("LOGIN_INCORRECT", LocalizedException.SeverityTypes.Critical);
                throw new Exception(response.Content);
            }
            catch (Exception ex) { throw new LocalizedException("CANNOT_GET_DATA_BY_REST_API" + " - " + ex.Message.ToString(), LocalizedException.SeverityTypes.Critical); }
        }

        /// <summary>
        /// Lists users at .../users, with no filters or paging parameters added.
        /// </summary>
        public static Object JalsaliaGetUsers(EntityObject Entity, ref ProcessHelper Ret)
        {
            try
            {
                EntityObject configEntity = new EntityObject("Configurations", "Ticket", Ret.ConfToken);
                string url = configEntity["TicketUrl"].ToString();
                string key = Config.AppSettings["JALSALIA_EXPENSE_KEY"].Value;
                string companyId = configEntity["TicketCompanyId"].ToString();
                RestClient client = new RestClient(url + "/" + companyId + "/users");
                client.RemoteCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
                var tokenTicket = Token.getAdminToken(key, companyId, configEntity["User"].ToString(), configEntity["Password"].ToString(), configEntity["Url"].ToString());
                var request = new RestRequest(Method.GET);
                request.AddHeader("Authorization", "Basic " + tokenTicket);
                request.RequestFormat = DataFormat.Json;
                // Obtaining element
                IRestResponse response = client.Execute(request);
                if (response.ErrorException != null) throw response.ErrorException;
                if (response.StatusCode == HttpStatusCode.OK) return JsonConvert.DeserializeObject(response.Content);
                if (response.StatusCode == HttpStatusCode.Unauthorized) throw new LocalizedException("LOGIN_INCORRECT", LocalizedException.SeverityTypes.Critical);
                throw new Exception(response.Content);
            }
            catch (Exception ex) { throw new LocalizedException("CANNOT_GET_DATA_BY_REST_API" + " - " + ex.Message.ToString(), LocalizedException.SeverityTypes.Critical); }
        }

        /// <summary>
        /// Calls .../getMyUser without sending any user id. The only identity the request carries
        /// is the token built from the configured User, Password and company id.
        /// </summary>
        public static Object JalsaliaGetMyUser(EntityObject Entity, ref ProcessHelper Ret)
        {
            try
            {
                EntityObject configEntity = new EntityObject("Configurations", "Ticket", Ret.ConfToken);

                string url = configEntity["TicketUrl"].ToString();
                string key = Config.AppSettings["JALSALIA_EXPENSE_KEY"].Value;
                string companyId = configEntity["TicketCompanyId"].ToString();

                RestClient client = new RestClient(url + "/" + companyId + "/getMyUser");
                client.RemoteCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
                var tokenTicket = Token.getAdminToken(key, companyId, configEntity["User"].ToString(), configEntity["Password"].ToString(), configEntity["Url"].ToString());
                var request = new RestRequest(Method.GET);
                request.AddHeader("Authorization", "Basic " + tokenTicket);
                request.RequestFormat = DataFormat.Json;
                // Obtaining element
                IRestResponse response = client.Execute(request);
                if (response.ErrorException != null) throw response.ErrorException;
                if (response.StatusCode == HttpStatusCode.OK) return JsonConvert.DeserializeObject(response.Content);
                if (response.StatusCode == HttpStatusCode.Unauthorized) throw new LocalizedException("LOGIN_INCORRECT", LocalizedException.SeverityTypes.Critical);
                throw new Exception(response.Content);
            }
            catch (Exception ex) { throw new LocalizedException("CANNOT_GET_DATA_BY_REST_API" + " - " + ex.Message.ToString(), LocalizedException.SeverityTypes.Critical); }
        }

        /// <summary>
        /// Fetches one user at .../users/{UserId}. UserId goes into the path unencoded, as
        /// ExpenseId does in JalsaliaGetExpense.
        /// </summary>
        public static Object JalsaliaGetUser(EntityObject Entity, string UserId, ref ProcessHelper Ret)
        {
            try
            {
                EntityObject configEntity = new EntityObject("Configurations", "Ticket", Ret.ConfToken);
                string url = configEntity["TicketUrl"].ToString();
                string key = Config.AppSettings["JALSALIA_EXPENSE_KEY"].Value;
                string companyId = configEntity["TicketCompanyId"].ToString();

                RestClient client = new RestClient(url + "/" + companyId + "/users/" + UserId);
                client.RemoteCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
                var tokenTicket = Token.getAdminToken(key, companyId, configEntity["User"].ToString(), configEntity["Password"].ToString(), configEntity["Url"].ToString());
                var request = new RestRequest(Method.GET);
                request.AddHeader("Authorization", "Basic " + tokenTicket);
                request.RequestFormat = DataFormat.Json;
                // Obtaining element
                IRestResponse response = client.Execute(request);
                if (response.ErrorException != null) throw response.ErrorException;
                if (response.StatusCode == HttpStatusCode.OK) return JsonConvert.DeserializeObject(response.Content);
                if (response.StatusCode == HttpStatusCode.Unauthorized) throw new LocalizedException("LOGIN_INCORRECT", LocalizedException.SeverityTypes.Critical);
                throw new Exception(response.Content);
            }
            catch (Exception ex) { throw new LocalizedException("CANNOT_GET_DATA_BY_REST_API" + " - " + ex.Message.ToString(), LocalizedException.SeverityTypes.Critical); }
        }

        /// <summary>
        /// Takes a UserId, sends a GET to .../users/{UserId} and returns the parsed reply with the
        /// same success and error handling as the other reads.
        /// </summary>
        public static Object JalsaliaGetUserCompanies(EntityObject Entity, string UserId, ref ProcessHelper Ret)
        {
            try
            {
                EntityObject configEntity = new EntityObject("Configurations", "Ticket", Ret.ConfToken);
                string url = configEntity["TicketUrl"].ToString();
                string key = Config.AppSettings["JALSALIA_EXPENSE_KEY"].Value;
                string companyId = configEntity["TicketCompanyId"].ToString();

                RestClient client = new RestClient(url + "/" + companyId + "/users/" + UserId);
                client.RemoteCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
                var tokenTicket = Token.getAdminToken(key, companyId, configEntity["User"].ToString(), configEntity["Password"].ToString(), configEntity["Url"].ToString());
                var request = new RestRequest(Method.GET);
                request.AddHeader("Authorization", "Basic " + tokenTicket);
                request.RequestFormat = DataFormat.Json;
                // Obtaining element
                IRestResponse response = client.Execute(request);
                if (response.ErrorException != null) throw response.ErrorException;
                if (response.StatusCode == HttpStatusCode.OK) return JsonConvert.DeserializeObject(response.Content);
                if (response.StatusCode == HttpStatusCode.Unauthorized) throw new LocalizedException("LOGIN_INCORRECT", LocalizedException.SeverityTypes.Critical);
                throw new Exception(response.Content);
            }
            catch (Exception ex) { throw new LocalizedException("CANNOT_GET_DATA_BY_REST_API" + " - " + ex.Message.ToString(), LocalizedException.SeverityTypes.Critical); }
        }

        /// <summary>
        /// Lists categories at .../categories. The configured company id in the path decides which
        /// company's categories are requested.
        /// </summary>
        public static Object JalsaliaGetCategories(EntityObject Entity, ref ProcessHelper Ret)
        {
            try
            {
                EntityObject configEntity = new EntityObject("Configurations", "Ticket", Ret.ConfToken);
                string url = configEntity["TicketUrl"].ToString();
                string key = Config.AppSettings["JALSALIA_EXPENSE_KEY"].Value;
                string companyId = configEntity["TicketCompanyId"].ToString();

                RestClient client = new RestClient(url + "/" + companyId + "/categories");
                client.RemoteCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
                var tokenTicket = Token.getAdminToken(key, companyId, configEntity["User"].ToString(), configEntity["Password"].ToString(), configEntity["Url"].ToString());
                var request = new RestRequest(Method.GET);
                request.AddHeader("Authorization", "Basic " + tokenTicket);
                request.RequestFormat = DataFormat.Json;
                // Obtaining element
                IRestResponse response = client.Execute(request);
                if (response.ErrorException != null) throw response.ErrorException;
                if (response.StatusCode == HttpStatusCode.OK) return JsonConvert.DeserializeObject(response.Content);
                if (response.StatusCode == HttpStatusCode.Unauthorized) throw new LocalizedException("LOGIN_INCORRECT", LocalizedException.SeverityTypes.Critical);
                throw new Exception(response.Content);
            }
            catch (Exception ex) { throw new LocalizedException("CANNOT_GET_DATA_BY_REST_API" + " - " + ex.Message.ToString(), LocalizedException.SeverityTypes.Critical); }
        }

        /// <summary>
        /// Lists payment methods at .../paymentMethods for the configured company. It takes no
        /// arguments beyond the entity and Ret.
        /// </summary>
        public static Object JalsaliaGetPaymentMethods(EntityObject Entity, ref ProcessHelper Ret)
        {
            try
            {
                EntityObject configEntity = new EntityObject("Configurations", "Ticket", Ret.ConfToken);

                string url = configEntity["TicketUrl"].ToString();
                string key = Config.AppSettings["JALSALIA_EXPENSE_KEY"].Value;
                string companyId = configEntity["TicketCompanyId"].ToString();

                RestClient client = new RestClient(url + "/" + companyId + "/paymentMethods");
                client.RemoteCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
                var tokenTicket = Token.getAdminToken(key, companyId, configEntity["User"].ToString(), configEntity["Password"].ToString(), configEntity["Url"].ToString());
                var request = new RestRequest(Method.GET);
                request.AddHeader("Authorization", "Basic " + tokenTicket);
                request.RequestFormat = DataFormat.Json;
                // Obtaining element
                IRestResponse response = client.Execute(request);
                if (response.ErrorException != null) throw response.ErrorException;
                if (response.StatusCode == HttpStatusCode.OK) return JsonConvert.DeserializeObject(response.Content);
                if (response.StatusCode == HttpStatusCode.Unauthorized) throw new LocalizedException("LOGIN_INCORRECT", LocalizedException.SeverityTypes.Critical);
                throw new Exception(response.Content);
            }
            catch (Exception ex) { throw new LocalizedException("CANNOT_GET_DATA_BY_REST_API" + " - " + ex.Message.ToString(), LocalizedException.SeverityTypes.Critical); }
        }

        /// <summary>
        /// Lists cost centers at .../costCenters for the configured company, with no filters.
        /// </summary>
        public static Object JalsaliaGetCostCenters(EntityObject Entity, ref ProcessHelper Ret)
        {
            try
            {
                EntityObject configEntity = new EntityObject("Configurations", "Ticket", Ret.ConfToken);
                string url = configEntity["TicketUrl"].ToString();
                string key = Config.AppSettings["JALSALIA_EXPENSE_KEY"].Value;
                string companyId = configEntity["TicketCompanyId"].ToString();

                RestClient client = new RestClient(url + "/" + companyId + "/costCenters");
                client.RemoteCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
                var tokenTicket = Token.getAdminToken(key, companyId, configEntity["User"].ToString(), configEntity["Password"].ToString(), configEntity["Url"].ToString());
                var request = new RestRequest(Method.GET);
                request.AddHeader("Authorization", "Basic " + tokenTicket);
                request.RequestFormat = DataFormat.Json;
                // Obtaining element
                IRestResponse response = client.Execute(request);
                if (response.ErrorException != null) throw response.ErrorException;
                if (response.StatusCode == HttpStatusCode.OK) return JsonConvert.DeserializeObject(response.Content);
                if (response.StatusCode == HttpStatusCode.Unauthorized) throw new LocalizedException("LOGIN_INCORRECT", LocalizedException.SeverityTypes.Critical);
                throw new Exception(response.Content);
            }
            catch (Exception ex) { throw new LocalizedException("CANNOT_GET_DATA_BY_REST_API" + " - " + ex.Message.ToString(), LocalizedException.SeverityTypes.Critical); }
        }

        /// <summary>
        /// Lists reports at .../reports, with optional creation-date bounds, status and last-update
        /// filters. The parameter order differs from JalsaliaGetExpenses (dates first, Status
        /// third), so positional callers must follow this signature.
        /// </summary>
        public static Object JalsaliaGetReports(EntityObject Entity, ref ProcessHelper Ret, DateTime? DateMin = null, DateTime? DateMax = null, int? Status = default, DateTime? UpdatedAfter = null)
        {
            try
            {
                EntityObject configEntity = new EntityObject("Configurations", "Ticket", Ret.ConfToken);
                string url = configEntity["TicketUrl"].ToString();
                string key = Config.AppSettings["JALSALIA_EXPENSE_KEY"].Value;
                string companyId = configEntity["TicketCompanyId"].ToString();
                // Built with the same first-filter-without-"&" rule as in JalsaliaGetExpenses.
                // Here, however, the date filters are named createdAfter and createdBefore, not
                // dateMin and dateMax.
                string filters = "";
                // DateMin is checked first, so it appends without testing whether filters is
                // empty.
                if (DateMin != null)
                {
                    DateTime tmin = (DateTime)DateMin;
                    filters += "createdAfter=" + tmin.ToString("yyyy-MM-dd");
                }
                if (DateMax != null)
                {
                    DateTime tmax = (DateTime)DateMax;
                    if (filters == "") filters += "createdBefore=" + tmax.ToString("yyyy-MM-dd");
                    else filters += "&createdBefore=" + tmax.ToString("yyyy-MM-dd");
                }
                // Status comes after the dates here, so unlike in JalsaliaGetExpenses it may need
                // a leading "&". For example, DateMin plus Status 2 gives createdAfter= followed
                // by the day, then &executionStatus=2.
                if (Status != null)
                {
                    if (filters == "") filters += "executionStatus=" + Status.ToString();
                    else filters += "&executionStatus=" + Status.ToString();
                }
                // UpdatedAfter keeps only its day part too, so its hour and minute have no effect
                // on the request.
                if (UpdatedAfter != null)
                {
                    DateTime tupdated = (DateTime)UpdatedAfter;
                    if (filters == "") filters += "updatedAfter=" + tupdated.ToString("yyyy-MM-dd");
                    else filters += "&updatedAfter=" + tupdated.ToString("yyyy-MM-dd");
                }

                // When all four filters are null, the URL ends in a bare "?", as in the expense
                // list.
                RestClient client = new RestClient(url + "/" + companyId + "/reports?" + filters);
                client.RemoteCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
                var tokenTicket = Token.getAdminToken(key, companyId, configEntity["User"].ToString(), configEntity["Password"].ToString(), configEntity["Url"].ToString());
                var request = new RestRequest(Method.GET);
                request.AddHeader("Authorization", "Basic " + tokenTicket);
                request.RequestFormat = DataFormat.Json;
                // Obtaining element
                IRestResponse response = client.Execute(request);
                if (response.ErrorException != null) throw response.ErrorException;
                if (response.StatusCode == HttpStatusCode.OK) return JsonConvert.DeserializeObject(response.Content);
                if (response.StatusCode == HttpStatusCode.Unauthorized) throw new LocalizedException("LOGIN_INCORRECT", LocalizedException.SeverityTypes.Critical);
                throw new Exception(response.Content);
            }
            catch (Exception ex) { throw new LocalizedException("CANNOT_GET_DATA_BY_REST_API" + " - " + ex.Message.ToString(), LocalizedException.SeverityTypes.Critical); }
        }

        /// <summary>
        /// Sends a GET to .../reports/{ReportId} and returns the parsed reply. ReportId is placed
        /// in the path unencoded.
        /// </summary>
        public static Object JalsaliaGetReportExpenses(EntityObject Entity, string ReportId, ref ProcessHelper Ret)
        {
            try
            {
                EntityObject configEntity = new EntityObject("Configurations", "Ticket", Ret.ConfToken);
                string url = configEntity["TicketUrl"].ToString();
                string key = Config.AppSettings["JALSALIA_EXPENSE_KEY"].Value;
                string companyId = configEntity["TicketCompanyId"].ToString();
                RestClient client = new RestClient(url + "/" + companyId + "/reports/" + ReportId);
                client.RemoteCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
                var tokenTicket = Token.getAdminToken(key, companyId, configEntity["User"].ToString(), configEntity["Password"].ToString(), configEntity["Url"].ToString());
                var request = new RestRequest(Method.GET);
                request.AddHeader("Authorization", "Basic " + tokenTicket);
                request.RequestFormat = DataFormat.Json;
                // Obtaining element
                IRestResponse response = client.Execute(request);
                if (response.ErrorException != null) throw response.ErrorException;
                if (response.StatusCode == HttpStatusCode.OK) return JsonConvert.DeserializeObject(response.Content);
                if (response.StatusCode == HttpStatusCode.Unauthorized) throw new LocalizedException("LOGIN_INCORRECT", LocalizedException.SeverityTypes.Critical);
                throw new Exception(response.Content);
            }
            catch (Exception ex) { throw new LocalizedException("CANNOT_GET_DATA_BY_REST_API" + " - " + ex.Message.ToString(), LocalizedException.SeverityTypes.Critical); }
        }

        /// <summary>
        /// Takes nothing beyond the configuration and sends a GET to .../reportStatus, returning
        /// whatever JSON the server gives.
        /// </summary>
        public static Object JalsaliaGetReportStatus(EntityObject Entity, ref ProcessHelper Ret)
        {
            try
            {
                EntityObject configEntity = new EntityObject("Configurations", "Ticket", Ret.ConfToken);
                string url = configEntity["TicketUrl"].ToString();
                string key = Config.AppSettings["JALSALIA_EXPENSE_KEY"].Value;
                string companyId = configEntity["TicketCompanyId"].ToString();
                RestClient client = new RestClient(url + "/" + companyId + "/reportStatus");
                client.RemoteCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
                var tokenTicket = Token.getAdminToken(key, companyId, configEntity["User"].ToString(), configEntity["Password"].ToString(), configEntity["Url"].ToString());
                var request = new RestRequest(Method.GET);
                request.AddHeader("Authorization", "Basic " + tokenTicket);
                request.RequestFormat = DataFormat.Json;
                // Obtaining element
                IRestResponse response = client.Execute(request);
                if (response.ErrorException != null) throw response.ErrorException;
                if (response.StatusCode == HttpStatusCode.OK) return JsonConvert.DeserializeObject(response.Content);
                if (response.StatusCode == HttpStatusCode.Unauthorized) throw new LocalizedException("LOGIN_INCORRECT", LocalizedException.SeverityTypes.Critical);
                throw new Exception(response.Content);
            }
            catch (Exception ex) { throw new LocalizedException("CANNOT_GET_DATA_BY_REST_API" + " - " + ex.Message.ToString(), LocalizedException.SeverityTypes.Critical); }
        }

        /// <summary>
        /// Lists departments at .../departments for the configured company.
        /// </summary>
        public static Object JalsaliaGetDepartments(EntityObject Entity, ref ProcessHelper Ret)
        {
            try
            {
                EntityObject configEntity = new EntityObject("Configurations", "Ticket", Ret.ConfToken);
                string url = configEntity["TicketUrl"].ToString();
                string key = Config.AppSettings["JALSALIA_EXPENSE_KEY"].Value;
                string companyId = configEntity["TicketCompanyId"].ToString();
                RestClient client = new RestClient(url + "/" + companyId + "/departments");
                client.RemoteCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
                var tokenTicket = Token.getAdminToken(key, companyId, configEntity["User"].ToString(), configEntity["Password"].ToString(), configEntity["Url"].ToString());
                var request = new RestRequest(Method.GET);
                request.AddHeader("Authorization", "Basic " + tokenTicket);
                request.RequestFormat = DataFormat.Json;
                // Obtaining element
                IRestResponse response = client.Execute(request);
                if (response.ErrorException != null) throw response.ErrorException;
                if (response.StatusCode == HttpStatusCode.OK) return JsonConvert.DeserializeObject(response.Content);
                if (response.StatusCode == HttpStatusCode.Unauthorized) throw new LocalizedException("LOGIN_INCORRECT", LocalizedException.SeverityTypes.Critical);
                throw new Exception(response.Content);
            }
            catch (Exception ex) { throw new LocalizedException("CANNOT_GET_DATA_BY_REST_API" + " - " + ex.Message.ToString(), LocalizedException.SeverityTypes.Critical); }
        }

        /// <summary>
        /// Lists all clients at .../clients for the configured company. Single-client calls below
        /// add CompanyId and ClientId segments to this path.
        /// </summary>
        public static Object JalsaliaGetClients(EntityObject Entity, ref ProcessHelper Ret)
        {
            try
            {
                EntityObject configEntity = new EntityObject("Configurations", "Ticket", Ret.ConfToken);
                string url = configEntity["TicketUrl"].ToString();
                string key = Config.AppSettings["JALSALIA_EXPENSE_KEY"].Value;
                string companyId = configEntity["TicketCompanyId"].ToString();
                RestClient client = new RestClient(url + "/" + companyId + "/clients");
                client.RemoteCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
                var tokenTicket = Token.getAdminToken(key, companyId, configEntity["User"].ToString(), configEntity["Password"].ToString(), configEntity["Url"].ToString());
                var request = new RestRequest(Method.GET);
                request.AddHeader("Authorization", "Basic " + tokenTicket);
                request.RequestFormat = DataFormat.Json;
                // Obtaining element
                IRestResponse response = client.Execute(request);
                if (response.ErrorException != null) throw response.ErrorException;
                if (response.StatusCode == HttpStatusCode.OK) return JsonConvert.DeserializeObject(response.Content);
                if (response.StatusCode == HttpStatusCode.Unauthorized) throw new LocalizedException("LOGIN_INCORRECT", LocalizedException.SeverityTypes.Critical);
                throw new Exception(response.Content);
            }
            catch (Exception ex) { throw new LocalizedException("CANNOT_GET_DATA_BY_REST_API" + " - " + ex.Message.ToString(), LocalizedException.SeverityTypes.Critical); }
        }

        /// <summary>
        /// Addresses one client by two path segments, CompanyId then ClientId, under the configured
        /// company. CompanyId is the caller's argument, separate from the configured companyId used
        /// first in the path and for the token.
        /// </summary>
        public static Object JalsaliaGetClient(EntityObject Entity, string CompanyId, string ClientId, ref ProcessHelper Ret)
        {
            try
            {
                EntityObject configEntity = new EntityObject("Configurations", "Ticket", Ret.ConfToken);
                string url = configEntity["TicketUrl"].ToString();
                string key = Config.AppSettings["JALSALIA_EXPENSE_KEY"].Value;
                string companyId = configEntity["TicketCompanyId"].ToString();
                // C# is case-sensitive, so companyId (from configuration) and CompanyId (the
                // argument) are different values. For example, TicketCompanyId X, CompanyId 7 and
                // ClientId 12 give .../X/clients/7/12.
                RestClient client = new RestClient(url + "/" + companyId + "/clients/" + CompanyId + "/" + ClientId);
                client.RemoteCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
                var tokenTicket = Token.getAdminToken(key, companyId, configEntity["User"].ToString(), configEntity["Password"].ToString(), configEntity["Url"].ToString());
                var request = new RestRequest(Method.GET);
                request.AddHeader("Authorization", "Basic " + tokenTicket);
                request.RequestFormat = DataFormat.Json;
                // Obtaining element
                IRestResponse response = client.Execute(request);
                if (response.ErrorException != null) throw response.ErrorException;
                if (response.StatusCode == HttpStatusCode.OK) return JsonConvert.DeserializeObject(response.Content);
                if (response.StatusCode == HttpStatusCode.Unauthorized) throw new LocalizedException("LOGIN_INCORRECT", LocalizedException.SeverityTypes.Critical);
                throw new Exception(response.Content);
            }
            catch (Exception ex) { throw new LocalizedException("CANNOT_GET_DATA_BY_REST_API" + " - " + ex.Message.ToString(), LocalizedException.SeverityTypes.Critical); }
        }

        /// <summary>
        /// Creates a client by POSTing to .../clients with a JSON body holding label, value and
        /// companyId, each as a JSON string.
        /// </summary>
        public static Object JalsaliaCreateClient(EntityObject Entity, string Label, string Value, string CompanyId, ref ProcessHelper Ret)
        {
            try
            {
                EntityObject configEntity = new EntityObject("Configurations", "Ticket", Ret.ConfToken);
                string url = configEntity["TicketUrl"].ToString();
                string key = Config.AppSettings["JALSALIA_EXPENSE_KEY"].Value;
                string companyId = configEntity["TicketCompanyId"].ToString();
                // The body is assembled by string concatenation, with each value placed between
                // quotes as it is. For example, Label A, Value 1 and CompanyId 7 give
                // {"label":"A","value":"1","companyId":"7"}.
                string body = "{\"label\":\"" + Label + "\",\"value\":\"" + Value + "\",\"companyId\":\"" + CompanyId + "\"}";
                RestClient client = new RestClient(url + "/" + companyId + "/clients");
                client.RemoteCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
                var tokenTicket = Token.getAdminToken(key, companyId, configEntity["User"].ToString(), configEntity["Password"].ToString(), configEntity["Url"].ToString());
                var request = new RestRequest(Method.POST);
                request.AddHeader("Authorization", "Basic " + tokenTicket);
                request.RequestFormat = DataFormat.Json;
                // A RequestBody parameter whose name is a content type makes RestSharp send the
                // string as the raw payload with Content-Type application/json.
                request.AddParameter("application/json", body, ParameterType.RequestBody);
                // Obtaining element
                IRestResponse response = client.Execute(request);
                if (response.ErrorException != null) throw response.ErrorException;
                // Only 200 counts as success here too. A reply with any other status, for example
                // 201, ends as an exception carrying the reply body.
                if (response.StatusCode == HttpStatusCode.OK) return JsonConvert.DeserializeObject(response.Content);
                if (response.StatusCode == HttpStatusCode.Unauthorized) throw new LocalizedException("LOGIN_INCORRECT", LocalizedException.SeverityTypes.Critical);
                throw new Exception(response.Content);
            }
            catch (Exception ex) { throw new LocalizedException("CANNOT_GET_DATA_BY_REST_API" + " - " + ex.Message.ToString(), LocalizedException.SeverityTypes.Critical); }
        }
        /// <summary>
        /// Replaces a client with PUT. ActualCompanyId and ClientId locate the existing client in
        /// the path, while CompanyId goes into the body. Passing a CompanyId different from
        /// ActualCompanyId therefore sends a different company value in the payload than in the
        /// path.
        /// </summary>
        public static Object JalsaliaUpdateClient(EntityObject Entity, string ActualCompanyId, string ClientId, string Label, string Value, string CompanyId, ref ProcessHelper Ret)
        {
            try
            {
                EntityObject configEntity = new EntityObject("Configurations", "Ticket", Ret.ConfToken);
                string url = configEntity["TicketUrl"].ToString();
                string key = Config.AppSettings["JALSALIA_EXPENSE_KEY"].Value;
                string companyId = configEntity["TicketCompanyId"].ToString();
                // Same hand-built body shape as JalsaliaCreateClient.
                string body = "{\"label\":\"" + Label + "\",\"value\":\"" + Value + "\",\"companyId\":\"" + CompanyId + "\"}";
                // Has the same path shape as JalsaliaGetClient, with ActualCompanyId in the
                // CompanyId slot. For example, ActualCompanyId 7 and ClientId 12 give
                // .../clients/7/12.
                RestClient client = new RestClient(url + "/" + companyId + "/clients/" + ActualCompanyId + "/" + ClientId);
                client.RemoteCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
                var tokenTicket = Token.getAdminToken(key, companyId, configEntity["User"].ToString(), configEntity["Password"].ToString(), configEntity["Url"].ToString());
                // PUT rather than POST: the verb and the two extra path segments are what set this
                // apart from JalsaliaCreateClient.
                var request = new RestRequest(Method.PUT);
                request.AddHeader("Authorization", "Basic " + tokenTicket);
                request.RequestFormat = DataFormat.Json;
                // Sent verbatim as the PUT body, as in JalsaliaCreateClient.
                request.AddParameter("application/json", body, ParameterType.RequestBody);
                // Obtaining element
                IRestResponse response = client.Execute(request);
                if (response.ErrorException != null) throw response.ErrorException;
                // A successful update is parsed as JSON. An empty or non-JSON 200 body would
                // instead end in the catch below.
                if (response.StatusCode == HttpStatusCode.OK) return JsonConvert.DeserializeObject(response.Content);
                if (response.StatusCode == HttpStatusCode.Unauthorized) throw new LocalizedException("LOGIN_INCORRECT", LocalizedException.SeverityTypes.Critical);
                throw new Exception(response.Content);
            }
            catch (Exception ex) { throw new LocalizedException("CANNOT_GET_DATA_BY_REST_API" + " - " + ex.Message.ToString(), LocalizedException.SeverityTypes.Critical); }
        }

        /// <summary>
        /// Activates a client. The path differs from JalsaliaDisableClient only in the literal
        /// segment after "/clients/".
        /// </summary>
        public static Object JalsaliaActiveClient(EntityObject Entity, string CompanyId, string ClientId, ref ProcessHelper Ret)
        {
            try
            {
                EntityObject configEntity = new EntityObject("Configurations", "Ticket", Ret.ConfToken);
                string url = configEntity["TicketUrl"].ToString();
                string key = Config.AppSettings["JALSALIA_EXPENSE_KEY"].Value;
                string companyId = configEntity["TicketCompanyId"].ToString();
                // The "A" segment sits between "/clients/" and CompanyId, so CompanyId and
                // ClientId shift one level deeper than in JalsaliaGetClient.
                RestClient client = new RestClient(url + "/" + companyId + "/clients/A/" + CompanyId + "/" + ClientId);
                client.RemoteCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
                var tokenTicket = Token.getAdminToken(key, companyId, configEntity["User"].ToString(), configEntity["Password"].ToString(), configEntity["Url"].ToString());
                // There is no AddParameter call, so this PATCH is sent without a body; the path
                // segment alone selects the action.
                var request = new RestRequest(Method.PATCH);
                request.AddHeader("Authorization", "Basic " + tokenTicket);
                request.RequestFormat = DataFormat.Json;
                // Obtaining element
                IRestResponse response = client.Execute(request);
                if (response.ErrorException != null) throw response.ErrorException;
                // Success still requires exactly 200, and the reply is parsed as JSON like in the
                // read calls.
                if (response.StatusCode == HttpStatusCode.OK) return JsonConvert.DeserializeObject(response.Content);
                if (response.StatusCode == HttpStatusCode.Unauthorized) throw new LocalizedException("LOGIN_INCORRECT", LocalizedException.SeverityTypes.Critical);
                throw new Exception(response.Content);
            }
            catch (Exception ex) { throw new LocalizedException("CANNOT_GET_DATA_BY_REST_API" + " - " + ex.Message.ToString(), LocalizedException.SeverityTypes.Critical); }
        }
        /// <summary>
        /// Deactivates a client. The path matches JalsaliaActiveClient except for the literal "I"
        /// segment, and the PATCH likewise carries no body.
        /// </summary>
        public static Object JalsaliaDisableClient(EntityObject Entity, string CompanyId, string ClientId, ref ProcessHelper Ret)
        {
            try
            {
                EntityObject configEntity = new EntityObject("Configurations", "Ticket", Ret.ConfToken);
                string url = configEntity["TicketUrl"].ToString();
                string key = Config.AppSettings["JALSALIA_EXPENSE_KEY"].Value;
                string companyId = configEntity["TicketCompanyId"].ToString();
                // For example, CompanyId 7 and ClientId 12 give .../clients/I/7/12, compared with
                // .../clients/A/7/12 for JalsaliaActiveClient.
                RestClient client = new RestClient(url + "/" + companyId + "/clients/I/" + CompanyId + "/" + ClientId);
                client.RemoteCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
                var tokenTicket = Token.getAdminToken(key, companyId, configEntity["User"].ToString(), configEntity["Password"].ToString(), configEntity["Url"].ToString());
                var request = new RestRequest(Method.PATCH);
                request.AddHeader("Authorization", "Basic " + tokenTicket);
                request.RequestFormat = DataFormat.Json;
                // Obtaining element
                IRestResponse response = client.Execute(request);
                if (response.ErrorException != null) throw response.ErrorException;
                // A 200 reply is parsed as JSON, so the server's answer to the deactivation is
                // handed back as a Newtonsoft value.
                if (response.StatusCode == HttpStatusCode.OK) return JsonConvert.DeserializeObject(response.Content);
                if (response.StatusCode == HttpStatusCode.Unauthorized) throw new LocalizedException("LOGIN_INCORRECT", LocalizedException.SeverityTypes.Critical);
                throw new Exception(response.Content);
            }
            catch (Exception ex) { throw new LocalizedException("CANNOT_GET_DATA_BY_REST_API" + " - " + ex.Message.ToString(), LocalizedException.SeverityTypes.Critical); }
        }

        /// <summary>
        /// Deletes a client. The path has the same shape as JalsaliaGetClient; only the DELETE verb
        /// differs.
        /// </summary>
        public static Object JalsaliaDeleteClient(EntityObject Entity, string CompanyId, string ClientId, ref ProcessHelper Ret)
        {
            try
            {
                EntityObject configEntity = new EntityObject("Configurations", "Ticket", Ret.ConfToken);
                string url = configEntity["TicketUrl"].ToString();
                string key = Config.AppSettings["JALSALIA_EXPENSE_KEY"].Value;
                string companyId = configEntity["TicketCompanyId"].ToString();
                RestClient client = new RestClient(url + "/" + companyId + "/clients/" + CompanyId + "/" + ClientId);
                client.RemoteCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
                var tokenTicket = Token.getAdminToken(key, companyId, configEntity["User"].ToString(), configEntity["Password"].ToString(), configEntity["Url"].ToString());
                // The DELETE targets exactly the path JalsaliaGetClient reads, so the same
                // CompanyId and ClientId pair identifies the client in both calls.
                var request = new RestRequest(Method.DELETE);
                request.AddHeader("Authorization", "Basic " + tokenTicket);
                request.RequestFormat = DataFormat.Json;
                // Obtaining element
                IRestResponse response = client.Execute(request);
                if (response.ErrorException != null) throw response.ErrorException;
                // Unlike every other method here, success returns response.Content without JSON
                // parsing. Callers get the reply text as a string rather than a Newtonsoft value.
                if (response.StatusCode == HttpStatusCode.OK) return response.Content;
                if (response.StatusCode == HttpStatusCode.Unauthorized) throw new LocalizedException("LOGIN_INCORRECT", LocalizedException.SeverityTypes.Critical);
                throw new Exception(response.Content);
            }
            catch (Exception ex) { throw new LocalizedException("CANNOT_GET_DATA_BY_REST_API" + " - " + ex.Message.ToString(), LocalizedException.SeverityTypes.Critical); }
        }

        /// <summary>
        /// Lists cards for one company at .../cards/{CompanyId}, with the caller's CompanyId as the
        /// segment after "cards" and the configured company id ahead of it.
        /// </summary>
        public static Object JalsaliaGetCards(EntityObject Entity, string CompanyId, ref ProcessHelper Ret)
        {
            try
            {
                EntityObject configEntity = new EntityObject("Configurations", "Ticket", Ret.ConfToken);
                string url = configEntity["TicketUrl"].ToString();
                string key = Config.AppSettings["JALSALIA_EXPENSE_KEY"].Value;
                string companyId = configEntity["TicketCompanyId"].ToString();
                RestClient client = new RestClient(url + "/" + companyId + "/cards/" + CompanyId);
                client.RemoteCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
                var tokenTicket = Token.getAdminToken(key, companyId, configEntity["User"].ToString(), configEntity["Password"].ToString(), configEntity["Url"].ToString());
                var request = new RestRequest(Method.GET);
                request.AddHeader("Authorization", "Basic " + tokenTicket);
                request.RequestFormat = DataFormat.Json;
                // Obtaining element
                IRestResponse response = client.Execute(request);
                if (response.ErrorException != null) throw response.ErrorException;
                if (response.StatusCode == HttpStatusCode.OK) return JsonConvert.DeserializeObject(response.Content);
                if (response.StatusCode == HttpStatusCode.Unauthorized) throw new LocalizedException("LOGIN_INCORRECT", LocalizedException.SeverityTypes.Critical);
                throw new Exception(response.Content);
            }
            catch (Exception ex) { throw new LocalizedException("CANNOT_GET_DATA_BY_REST_API" + " - " + ex.Message.ToString(), LocalizedException.SeverityTypes.Critical); }
        }

        /// <summary>
        /// Fetches one card at .../cards/{CompanyId}/{CardId}. It shares the JalsaliaGetCards path
        /// with CardId added as the last segment.
        /// </summary>
        public static Object JalsaliaGetCard(EntityObject Entity, string CompanyId, string CardId, ref ProcessHelper Ret)
        {
            try
            {
                EntityObject configEntity = new EntityObject("Configurations", "Ticket", Ret.ConfToken);
                string url = configEntity["TicketUrl"].ToString();
                string key = Config.AppSettings["JALSALIA_EXPENSE_KEY"].Value;
                string companyId = configEntity["TicketCompanyId"].ToString();
                // For example, CompanyId 7 and CardId 30 give .../cards/7/30. Both values go into
                // the path unencoded.
                RestClient client = new RestClient(url + "/" + companyId + "/cards/" + CompanyId + "/" + CardId);
                client.RemoteCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
                var tokenTicket = Token.getAdminToken(key, companyId, configEntity["User"].ToString(), configEntity["Password"].ToString(), configEntity["Url"].ToString());
                var request = new RestRequest(Method.GET);
                request.AddHeader("Authorization", "Basic " + tokenTicket);
                request.RequestFormat = DataFormat.Json;
                // Obtaining element
                IRestResponse response = client.Execute(request);
                if (response.ErrorException != null) throw response.ErrorException;
                // The card reply is parsed like the other reads and returned to the caller
                // unchanged.
                if (response.StatusCode == HttpStatusCode.OK) return JsonConvert.DeserializeObject(response.Content);
                if (response.StatusCode == HttpStatusCode.Unauthorized) throw new LocalizedException("LOGIN_INCORRECT", LocalizedException.SeverityTypes.Critical);
                throw new Exception(response.Content);
            }
            catch (Exception ex) { throw new LocalizedException("CANNOT_GET_DATA_BY_REST_API" + " - " + ex.Message.ToString(), LocalizedException.SeverityTypes.Critical); }
        }
    }
}
