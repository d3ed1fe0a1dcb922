/*
 * Sends event notifications to a separate frontend service over HTTP, asks it for the current
 * online users, and loads one user's profile row from the database. The three Fire methods share
 * one pattern: read "FrontendEndpoint" from configuration, build a URL under api/frontend/Events,
 * POST the EventHelper as JSON, and write either the response body or the HttpRequestException
 * message to the console. OnlineUsers follows the same steps with a GET and deserializes the
 * reply. LoadUserInfoFromDatabase runs a stored procedure and copies the first result row into an
 * AdditionalOnlineUser. No state is kept between calls, and each HTTP call creates and disposes
 * its own HttpClient.
 */
using OBRIVIA.Data;
using OBRIVIA.Interfaces.SignalR.Events;
using OBRIVIA.Utilities.General;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Data;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace OBRIVIA.SignalR
{
    public class Events
    {
        /// <summary>
        /// Being async void, this cannot be awaited, so the caller continues once the first await
        /// is reached and never sees when the POST finishes or whether it succeeded.
        /// </summary>
        public static async void FireGenericUserEvent(EventHelper eventInfo, string userName)
        {
            // Configuration is looked up again on every call rather than cached, so a changed
            // endpoint value is picked up on the next event.
            IConfiguration _configuration = (IConfiguration)ServiceProvider.GetService(typeof(IConfiguration));

            string? _frontendEndpoint = _configuration.GetValue<string>("FrontendEndpoint");

            // A missing or empty endpoint setting only logs a message, and no request is sent.
            if (string.IsNullOrEmpty(_frontendEndpoint))
            {
                Console.WriteLine("Error: Cannot obtain FrontendEndpoint.");
                return;
            }

            string _apiURI = "api/frontend/Events/FireGenericUserEvent";

            // TrimEnd keeps exactly one slash at the join, so a base of "base/" or "base" gives
            // "base/api/...". EscapeDataString encodes the name for the query, turning "a b&c"
            // into "a%20b%26c" so a '&' cannot start a new parameter.
            string _url = _frontendEndpoint.TrimEnd('/') + "/" + _apiURI + $"?userName={Uri.EscapeDataString(userName)}";

            using (HttpClient client = new HttpClient())
            {
                // The request is built outside the try, so a UriFormatException from a relative or
                // malformed endpoint is not handled by the catch below.
                var request = new HttpRequestMessage
                {
                    Method = HttpMethod.Post,
                    RequestUri = new Uri(_url),
                    Content = new StringContent(JsonSerializer.Serialize(eventInfo), Encoding.UTF8, "application/json")
                };

                try
                {
                    HttpResponseMessage response = await client.SendAsync(request);
                    // A non-2xx status is turned into an HttpRequestException here, so the catch
                    // logs it and the body is not printed.
                    response.EnsureSuccessStatusCode();

                    string responseBody = await response.Content.ReadAsStringAsync();
                    Console.WriteLine("Respuesta: " + responseBody);
                }
                catch (HttpRequestException e)
                {
                    Console.WriteLine("Error en la solicitud: " + e.Message);
                }
            }
        }

        public static async void FireGenericUserIDEvent(EventHelper eventInfo, string userId)
        {
            IConfiguration _configuration = (IConfiguration)ServiceProvider.GetService(typeof(IConfiguration));

            string? _frontendEndpoint = _configuration.GetValue<string>("FrontendEndpoint");

            if (string.IsNullOrEmpty(_frontendEndpoint))
            {
                Console.WriteLine("Error: Cannot obtain FrontendEndpoint.");
                return;
            }

            string _apiURI = "api/frontend/Events/FireGenericUserIDEvent";

            // Same URL construction as the user-name variant, but the escaped value goes in a
            // userId parameter.
            string _url = $"{_frontendEndpoint.TrimEnd('/')}/{_apiURI}?userId={Uri.EscapeDataString(userId)}";

            using (HttpClient client = new HttpClient())
            {
                var request = new HttpRequestMessage
                {
                    Method = HttpMethod.Post,
                    RequestUri = new Uri(_url),
                    Content = new StringContent(JsonSerializer.Serialize(eventInfo), Encoding.UTF8, "application/json")
                };

                try
                {
                    HttpResponseMessage response = await client.SendAsync(request);
                    response.EnsureSuccessStatusCode();

                    string responseBody = await response.Content.ReadAsStringAsync();
                    Console.WriteLine("Respuesta: " + responseBody);
                }
                catch (HttpRequestException e)
                {
                    Console.WriteLine("Error en la solicitud: " + e.Message);
                }
            }
        }

        public static async void FireGenericAllUserEvent(EventHelper eventInfo)
        {
            IConfiguration _configuration = (IConfiguration)ServiceProvider.GetService(typeof(IConfiguration));

            string? _frontendEndpoint = _configuration.GetValue<string>("FrontendEndpoint");

            if (string.IsNullOrEmpty(_frontendEndpoint))
            {
                Console.WriteLine("Error: Cannot obtain FrontendEndpoint.");
                return;
            }

            string _apiURI = "api/frontend/Events/FireGenericAllUserEvent";

            // No query parameter is appended here, so only the serialized event reaches the
            // endpoint.
            string _url = _frontendEndpoint.TrimEnd('/') + "/" + _apiURI;

            using (HttpClient client = new HttpClient())
            {
                var request = new HttpRequestMessage
                {
                    Method = HttpMethod.Post,
                    RequestUri = new Uri(_url),
                    Content = new StringContent(JsonSerializer.Serialize(eventInfo), Encoding.UTF8, "application/json")
                };

                try
                {
                    HttpResponseMessage response = await client.SendAsync(request);
                    response.EnsureSuccessStatusCode();

                    string responseBody = await response.Content.ReadAsStringAsync();
                    Console.WriteLine("Respuesta: " + responseBody);
                }
                catch (HttpRequestException e)
                {
                    Console.WriteLine("Error en la solicitud: " + e.Message);
                }
            }
        }

        public static AdditionalOnlineUser LoadUserInfoFromDatabase(string username)
        {
            // Assigned before the try so that the finally block always has an instance to call
            // Close on, even if the second construction inside the try throws.
            DataManager dataManager = new DataManager("ConfConnectionString", false, null, null, null);
            BaseCollection bc = new BaseCollection();
            DataTable dt = new DataTable();

            AdditionalOnlineUser additionalInfo = new AdditionalOnlineUser();

            try
            {
                dataManager = new DataManager("ConfConnectionString", false, null, null, null);

                bc.Add("UserName", username);

                // When the procedure reports failure or returns zero rows, the object is returned
                // as it was constructed, with none of its properties set here.
                if (dataManager.ExecuteStoredResult("pNet_LoadUserInfo", bc, ref dt))
                {
                    if (dt.Rows.Count > 0)
                    {
                        additionalInfo.RoleName = dt.Rows[0]["RoleName"]!.ToString();
                        additionalInfo.Email = dt.Rows[0]["Email"]!.ToString();
                        additionalInfo.FullName = dt.Rows[0]["FullName"]!.ToString();
                        // Convert.ToBoolean on a string accepts only "True" or "False" in any
                        // letter case. A "1" or an empty string from a DBNull value throws a
                        // FormatException, which leaves the method after Close runs.
                        additionalInfo.IsDesigner = Convert.ToBoolean(dt.Rows[0]["IsDesigner"]!.ToString());
                        additionalInfo.Reference = dt.Rows[0]["Reference"]!.ToString();
                        additionalInfo.Subreference = dt.Rows[0]["SubReference"]!.ToString();
                        additionalInfo.ProfileName = dt.Rows[0]["ProfileName"]?.ToString() ?? "";
                    }
                }

                // Returning inside the try still runs the finally block, so the connection is
                // closed on both success and exception paths.
                return additionalInfo;
            }
            finally
            {
                dataManager.Close();
            }
        }

        public static async Task<IDictionary<string, OnlineUser>> OnlineUsers()
        {
            IConfiguration _configuration = (IConfiguration)ServiceProvider.GetService(typeof(IConfiguration));
            // Starts as an empty dictionary, so every early or failure return gives the caller an
            // empty collection rather than null.
            IDictionary<string, OnlineUser> OnlineUsers = new Dictionary<string, OnlineUser>();
            string? _frontendEndpoint = _configuration.GetValue<string>("FrontendEndpoint");

            if (string.IsNullOrEmpty(_frontendEndpoint))
            {
                Console.WriteLine("Error: Cannot obtain FrontendEndpoint.");
                return OnlineUsers;
            }

            string _apiURI = "api/frontend/Events/GetOnlineUsers";

            string _url = _frontendEndpoint.TrimEnd('/') + "/" + _apiURI;

            using (HttpClient client = new HttpClient())
            {
                var request = new HttpRequestMessage
                {
                    Method = HttpMethod.Get,
                    RequestUri = new Uri(_url)
                };

                try
                {
                    HttpResponseMessage response = await client.SendAsync(request);
                    response.EnsureSuccessStatusCode();

                    string responseBody = await response.Content.ReadAsStringAsync();

                    // If the body is the JSON literal null, Deserialize returns null and the empty
                    // dictionary is used instead. A malformed body throws JsonException, which
                    // this catch does not handle.
                    OnlineUsers = JsonSerializer.Deserialize<IDictionary<string, OnlineUser>>(responseBody) ?? new Dictionary<string, OnlineUser>();

                    return OnlineUsers;
                }
                catch (HttpRequestException e)
                {
                    // Network errors and non-success status codes both end here and return the
                    // empty dictionary, so callers cannot tell a failed request apart from having
                    // no users online.
                    Console.WriteLine("Error en la solicitud: " + e.Message);
                    return OnlineUsers;
                }
            }
        }
    }
}
