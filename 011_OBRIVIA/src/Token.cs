using System;
using System.Net;
using RestSharp;
using Newtonsoft.Json;

namespace OBRIVIA
{
    /// <summary>
    /// Admin tokens for the Jalsalia services (sign, SMS, tickets).
    /// </summary>
    public class Token
    {
        /// <summary>
        /// Asks the token server at TokenUrl for the admin token of an account. The key from the
        /// application settings, the account and the admin's user and password go as a JSON body,
        /// and the answer's body is the token. A fresh token is asked for on every call; transport
        /// failures and any status other than 200 throw.
        /// </summary>
        public static string getAdminToken(string Key, string Account, string User, string Password, string TokenUrl)
        {
            string PostBody = "{\"key\":" + JsonConvert.ToString(Key) +
                            ",\"account\":" + JsonConvert.ToString(Account) +
                            ",\"user\":" + JsonConvert.ToString(User) +
                            ",\"password\":" + JsonConvert.ToString(Password) +
                            "}";

            var _client = new RestClient(TokenUrl);
            var request = new RestRequest(Method.POST);
            request.RequestFormat = DataFormat.Json;
            request.AddParameter("application/json", PostBody, ParameterType.RequestBody);
            IRestResponse response = _client.Execute(request);

            if (response.ErrorException != null)
            {
                throw response.ErrorException;
            }

            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new Exception(response.Content);
            }

            return response.Content;
        }
    }
}
