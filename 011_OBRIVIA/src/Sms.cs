/*
 * Sends one SMS through an HTTP gateway, with gateway settings read from one of two sources.
 * JalsaliaSendSms reads the URL and credentials from the "JALSALIA"/"10A" entity using the
 * session's configuration token, and reports through a ProcessHelper. JalsaliaSendSmsMFA reads
 * them from the table row that IsConfigured finds, and reports through a ref exception. Both build
 * a JSON body, get a token from Token.getAdminToken, POST it with a "Token" authorization header,
 * and treat anything other than HTTP 200 as failure. Errors are caught and returned as false.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using RestSharp;
using Newtonsoft.Json;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using OBRIVIA.Exceptions;
using OBRIVIA.Processing;
using OBRIVIA.Objects;
using OBRIVIA.Data;



namespace OBRIVIA
{
    public class Sms
    {
        /// <summary>
        /// Sends one SMS using the gateway record "JALSALIA" / "10A" read with the session's
        /// configuration token. It never throws: the outcome is returned and also stored in Ret,
        /// along with the exception on failure.
        /// </summary>
        public static bool JalsaliaSendSms(EntityObject Entity, string Phone, string Text,
            ref ProcessManager.ProcessHelper Ret)
        {
            try
            {
                EntityObject ent = new EntityObject("JALSALIA", "10A", Ret.ConfToken);
                string URI = ent["URL"].ToString();
                string CIUnit = Config.AppSettings["Jalsalia.sms.cifrado"].Value;
                string UserApp = ent["Usuario"].ToString();
                // JsonConvert.ToString quotes and escapes each value, so quotes or newlines in
                // Text cannot break the body; Phone "555" and Text "Hi" give
                // {"telefono":"555","mensaje":"Hi"}.
                string PostBody = "{\"telefono\":" + JsonConvert.ToString(Phone) +
                                ",\"mensaje\":" + JsonConvert.ToString(Text) +
                                "}";

                var _client = new RestClient(URI + "/sms/" + UserApp + "/mensaje ");
                // A fresh token is requested on every call before the SMS request is built, so a
                // failure here also ends in the catch block.
                string token = Token.getAdminToken(CIUnit, UserApp, ent["Password"].ToString(),
                                                  ent["AppId"].ToString(), ent["AppSecret"].ToString());

                var request = new RestRequest(Method.POST);
                // The gateway expects the scheme word "Token" followed by a space and the token
                // value.
                request.AddHeader("Authorization", "Token " + token); 
                request.RequestFormat = DataFormat.Json;
                request.AddParameter("application/json", PostBody , ParameterType.RequestBody);
                IRestResponse response = _client.Execute(request);
               
                // ErrorException is set when the request failed at transport level, for example
                // when the host is unreachable. Rethrowing it lets the catch block record it like
                // any other failure.
                if (response.ErrorException != null)
                {
                    throw response.ErrorException;
                }

                // Only 200 counts as success, so other 2xx codes such as 201 or 204 are also
                // reported as failures.
                if (response.StatusCode != HttpStatusCode.OK)
                {

                    // A 401 gets a fixed localized message, while every other status uses the raw
                    // response body as the exception message.
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        throw new LocalizedException("Ha ocurrido un error, autorización incorrecta",
                            LocalizedException.SeverityTypes.Error,null);
                    }
                    else
                        throw new Exception(response.Content);
                }

                Ret.Success = true;


                return Ret.Success;
            }
            catch (Exception ex)
            {
                // LastException is set only on failure, so after a success it still holds whatever
                // value Ret already had.
                Ret.Success = false;
                Ret.LastException = ex;
                return Ret.Success;
            }
        }

        /// <summary>
        /// Counts as configured only when exactly one row has status '10A'; zero or several such
        /// rows return false. dt is replaced by the query result, so the caller gets those rows
        /// either way.
        /// </summary>
        public static bool IsConfigured(ref DataTable dt)
        {
            DataManager dm = new DataManager("JALSALIA", false, null, null, null);
            dt = dm.DataTable("select * from abhsmsconf where status = '10A'", null);
            return dt.Rows.Count == 1;
        }

        public static bool JalsaliaSendSmsMFA( string Phone, string Text,ref Exception exception)
        {
            try
            {
                // Cleared first so that a value passed in by the caller does not remain after a
                // successful send.
                exception = null;
                DataTable dt = new DataTable();
                if (IsConfigured(ref dt))
                {
                    // Row 0 is the only active row, which IsConfigured has just checked.
                    string URI = dt.Rows[0]["URL"].ToString();
                    string CIUnit = Config.AppSettings["Jalsalia.sms.cifrado"].Value;
                    string UserApp = dt.Rows[0]["Usuario"].ToString();
                    string PostBody = "{\"telefono\":" + JsonConvert.ToString(Phone) +
                                    ",\"mensaje\":" + JsonConvert.ToString(Text) +
                                    "}";

                    var _client = new RestClient(URI + "/sms/" + UserApp + "/mensaje ");
                    string token = Token.getAdminToken(CIUnit, UserApp, dt.Rows[0]["Password"].ToString(),
                                                      dt.Rows[0]["AppId"].ToString(), 
                                                      dt.Rows[0]["AppSecret"].ToString());

                    var request = new RestRequest(Method.POST);
                    request.AddHeader("Authorization", "Token " + token);
                    request.RequestFormat = DataFormat.Json;
                    request.AddParameter("application/json", PostBody, ParameterType.RequestBody);
                    IRestResponse response = _client.Execute(request);

                    if (response.ErrorException != null)
                    {
                        throw response.ErrorException;
                    }

                    if (response.StatusCode != HttpStatusCode.OK)
                    {

                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            throw new LocalizedException("Ha ocurrido un error, autorización incorrecta",
                                LocalizedException.SeverityTypes.Error, null);
                        }
                        else
                            throw new Exception(response.Content);
                    }

                }
                else
                    throw new LocalizedException("SMS, no se encuentra configurado", 
                                                    LocalizedException.SeverityTypes.Error, null);

                // Reached only after the gateway answered with 200.
                return true;
            }
            catch (Exception ex)
            {
                // Every failure ends here, including a missing configuration and a failure while
                // getting the token.
                exception = ex;
                return false;
            }
        }
    }
}
