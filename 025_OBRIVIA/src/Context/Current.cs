/*
 * Supplies request-scoped context: user identity and culture from the current user's claims,
 * browser name and version from the User-Agent header, URLs from the request and from custom
 * Application-* headers, and backend and frontend file-system roots. The frontend root comes from
 * calling the frontend's is-alive endpoint, whose encrypted reply carries a folder path.
 * ValidateFrontendConnection stores that path in MyCache under "AppFrontPath", or "-" when the
 * folder is absent. AppFrontPath and MapFrontPath read the entry and run the probe on demand when
 * it is empty. License, product and project-name lookups are cached in MyCache, each
 * check-then-fill guarded by its own static lock.
 */
using OBRIVIA.Backend.Models.Entities;
using OBRIVIA.Caching;
using OBRIVIA.Configuration.Tokens;
using OBRIVIA.Data;
using OBRIVIA.Security;
using OBRIVIA.Utilities.Cryptography;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using System;
using System.Collections.Specialized;
using System.Net.Http;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using System.IO;

namespace OBRIVIA.Context
{
    public class Current : ICurrent
    {
        private readonly Microsoft.AspNetCore.Http.IHttpContextAccessor _httpContextAccessor;
        private readonly IConfigurationRoot _ConfigFile;

        public Current(Microsoft.AspNetCore.Http.IHttpContextAccessor httpContextAccessor, Microsoft.Extensions.Configuration.IConfiguration configuration) {
            _httpContextAccessor = httpContextAccessor;
            _ConfigFile = (IConfigurationRoot)configuration;
        }

        private const int MaxConnectionRetries = 3; // Número máximo de intentos de conexión
        private const int DelayMilliseconds = 2000; // Tiempo de espera entre reintentos (ms)
        /// <summary>
        /// Returns true when the frontend answers with IsAlive and the reported folder exists, as
        /// checked inside startImpersonation. It makes at most three requests and waits 2 s after
        /// each failed one, the last included, so a fully failing probe takes about 6 s plus
        /// request time.
        /// </summary>
        public async Task<bool> ValidateFrontendConnection()
        {
            string baseUrl = _ConfigFile.GetValue<string>("FrontendEndpoint");
            if (string.IsNullOrEmpty(baseUrl))
            {
                Console.WriteLine("Error: FrontendEndpoint is not setting yet");
                return false;
            }

            // Always use the API subpath
            const string apiPath = "api/sys/is-alive";
            var fullEndpoint = $"{baseUrl.TrimEnd('/')}/{apiPath}";

            using (var httpClient = new HttpClient())
            {
                int attempt = 0;
                while (attempt < MaxConnectionRetries)
                {
                    try
                    {
                        var request = new HttpRequestMessage(HttpMethod.Get, fullEndpoint);
                        var response = await httpClient.SendAsync(request);

                        // Intentar re-leer en caso de fallo
                        if (!response.IsSuccessStatusCode && attempt < MaxConnectionRetries)
                        {
                            attempt++;
                            await Task.Delay(DelayMilliseconds);
                            continue;
                        }

                        var crypto = new Encryption();
                        // The body is a JSON-quoted Base64 string. The quotes are stripped, the
                        // bytes are decoded as UTF-8, the text is decrypted by Encryption.DeCrypt
                        // and the result is parsed as FrontConnectionInfo. A malformed body
                        // throws, and the general handler below treats it as a failed attempt.
                        var responseBase64 = response.Content.ReadAsStringAsync().Result.Trim('\"');
                        var responseJson = Encoding.UTF8.GetString(Convert.FromBase64String(responseBase64));
                        var responseDecrypt = crypto.DeCrypt(responseJson);
                        var info = JsonSerializer.Deserialize<SysControllerModel.FrontConnectionInfo>(responseDecrypt);

                        // A null result or an IsAlive of false falls out of this block to the
                        // shared increment and delay, so the endpoint is polled again.
                        if (info?.IsAlive ?? false)
                        {
                            // A null Path throws here and is handled as a failed attempt. Trailing
                            // slashes and backslashes are trimmed, so "D:\site\front\" becomes
                            // "D:\site\front".
                            if (info.Path.EndsWith(@"\") || info.Path.EndsWith("/"))
                            {
                                info.Path = info.Path.TrimEnd('\\', '/');
                            }

                            if (info.Path == "/") {
                                info.Path = "";
                            }

                            // The existence check runs inside Impersonate().startImpersonation,
                            // and its result is cast to bool. A missing folder is cached as "-"
                            // rather than left empty, so AppFrontPath returns null without probing
                            // again. A probe that fails on every attempt caches nothing, so the
                            // next AppFrontPath read probes again.
                            return (bool)new Impersonate().startImpersonation(() => {
                                if (Directory.Exists(info.Path)) {
                                    MyCache.AddItem(key: "AppFrontPath", value: info.Path);
                                    return true;
                                } else
                                {
                                    MyCache.AddItem(key: "AppFrontPath", value: "-");
                                    return false;
                                }
                                });

                          
                        }
                    }
                    catch (HttpRequestException ex)
                    {
                        Console.WriteLine($"Connection error (Attempt {attempt + 1}/{MaxConnectionRetries}): {ex.Message}");
                    }
                    catch (System.Exception ex)
                    {
                        Console.WriteLine($"Unexpected error: {ex.Message}");
                    }

                    // Reached after an exception or after a reply without IsAlive; non-success
                    // statuses skip this through continue.
                    attempt++;
                    await Task.Delay(DelayMilliseconds);
                }

                Console.WriteLine("Failed to establish connection after multiple attempts.");
                return false;
            }
        }
        /// <summary>
        /// Null when there is no current HttpContext or the user has no Name claim.
        /// </summary>
        public string Username
        {
            get
            {
                var httpContext = _httpContextAccessor.HttpContext;

                if (httpContext == null)
                {
                    return null;
                }
                return httpContext.User.FindFirstValue(ClaimTypes.Name);
            }
        }

        /// <summary>
        /// Null when there is no current HttpContext or the user has no NameIdentifier claim.
        /// </summary>
        public string UserId
        {
            get
            {
                var httpContext = _httpContextAccessor.HttpContext;
                if (httpContext == null)
                {
                    return null;
                }
                return httpContext.User.FindFirstValue(ClaimTypes.NameIdentifier);
            }
        }

        /// <summary>
        /// Built anew from Username on every read, not stored.
        /// </summary>
        public ConfToken ConfToken { get => ConfToken.GenerateConfToken(this.Username); }
        public string UserAgent
        {
            get
            {
                var userAgent = _httpContextAccessor.HttpContext?.Request.Headers["User-Agent"].ToString();
                // A missing or blank User-Agent header, or no request at all, is reported as
                // "chrome".
                userAgent = string.IsNullOrWhiteSpace(userAgent) ? "chrome" : userAgent;
                return userAgent;
            }
        }
        /// <summary>
        /// Keeps what precedes the last '/' in GetBrowser's result, so "Chrome/9.1" gives "Chrome".
        /// With no header GetBrowser returns "/-", which gives an empty name. Any exception yields
        /// "Unknown".
        /// </summary>
        public string UserBrowser
        {
            get
            {
                try
                {
                    var userAgent = _httpContextAccessor.HttpContext?.Request.Headers["User-Agent"].ToString();
                    userAgent = GetBrowser(userAgent ?? "");
                    return userAgent.Substring(0, userAgent.LastIndexOf('/'));
                }
                catch
                {

                    return "Unknown";
                }


            }
        }
        /// <summary>
        /// Keeps what follows the last '/' in GetBrowser's result: "9.1" for "Chrome/9.1", or "-"
        /// when the agent held no '/'.
        /// </summary>
        public string UserVersion
        {
            get
            {
                try
                {
                    var userAgent = _httpContextAccessor.HttpContext?.Request.Headers["User-Agent"].ToString() ?? "";
                    userAgent = GetBrowser(userAgent);
                    return userAgent.Substring(userAgent.LastIndexOf('/') + 1);
                }
                catch
                {

                    return "Unknown";
                }

            }

        }
        /// <summary>
        /// Any null along the context, connection or address chain ends in the catch and yields
        /// "Unknown".
        /// </summary>
        public string UserIp
        {
            get {
                try
                {
                    return _httpContextAccessor.HttpContext.Connection.RemoteIpAddress.ToString();
                }
                catch
                {

                    return "Unknown";
                }

            }
        }
        public bool IsTest => false;

        /// <summary>
        /// Returns the user's "CultureId" claim. It falls back to "en-gb" when there is no context,
        /// no user, no such claim, or the lookup throws.
        /// </summary>
        public string Language
        {
            get
            {
                const string defaultCulture = "en-gb";

                if (_httpContextAccessor?.HttpContext == null || _httpContextAccessor.HttpContext.User == null)
                {
                    return defaultCulture;
                }

                try
                {
                    var claimValue = _httpContextAccessor.HttpContext.User.FindFirstValue("CultureId");
                    return claimValue ?? defaultCulture;
                }
                catch (Exception)
                {
                    return defaultCulture;
                }
            }
        }

        public string OfficePath => throw new NotImplementedException();

        /// <summary>
        /// The raw value of the custom Application-Path-Base header; empty when the header or the
        /// request is absent.
        /// </summary>
        public string AppPath => _httpContextAccessor.HttpContext?.Request.Headers["Application-Path-Base"].ToString() ?? "";

        public string AppFullPath
        {
            get
            {
                var headers = _httpContextAccessor.HttpContext?.Request.Headers;
                var scheme = headers?["Application-Scheme"].ToString();
                var host = headers?["Application-Host"].ToString();
                var path = headers?["Application-Path-Base"].ToString().TrimStart('/') ?? "";
                scheme = string.IsNullOrWhiteSpace(scheme) ? "http" : scheme;
                host = string.IsNullOrWhiteSpace(host) ? "localhost" : host;
              
                return $"{scheme}://{host}/{path}";
            }
        }

        /// <summary>
        /// FullUrl, BaseUrl and AbsoluteUri all return the same display URL of the current request,
        /// path and query string included. Each of them throws when there is no HttpContext.
        /// </summary>
        public string FullUrl { get => UriHelper.GetDisplayUrl(_httpContextAccessor.HttpContext.Request); }
        public string BaseUrl { get => UriHelper.GetDisplayUrl(_httpContextAccessor.HttpContext.Request); }


        public string AbsoluteUri => UriHelper.GetDisplayUrl(_httpContextAccessor.HttpContext.Request);

        /// <summary>
        /// Scheme, host and PathBase only, without the request path or query string.
        /// </summary>
        public string UrlWithoutReferer => _httpContextAccessor.HttpContext.Request.Scheme + "://" + _httpContextAccessor.HttpContext.Request.Host.ToString() + _httpContextAccessor.HttpContext.Request.PathBase;

        /// <summary>
        /// Derives the backend root from the process base directory. Separators become '/',
        /// everything from the first "/bin" on is cut, and trailing slashes are trimmed. Example:
        /// "C:\app\bin\Release\" gives "C:/app". A base directory without "/bin" is only trimmed.
        /// </summary>
        public string AppBackPath
        {
            get
            {
                string rootPath = AppDomain.CurrentDomain.BaseDirectory.Replace(Path.DirectorySeparatorChar, '/');
                string backPath = rootPath.IndexOf("/bin") == -1 ? rootPath : rootPath.Substring(0, rootPath.IndexOf("/bin"));
                if (backPath.EndsWith(@"\") || backPath.EndsWith("/"))
                {
                    backPath = backPath.TrimEnd('\\', '/');
                }
                if (backPath == "/")
                {
                    backPath = "";
                }
                return backPath;
            }
        }

        /// <summary>
        /// Reads the "AppFrontPath" cache entry. When the entry is empty, it runs
        /// ValidateFrontendConnection synchronously by blocking on .Result and reads the entry
        /// again. The "-" marker and a still-empty entry both give null, so callers must handle a
        /// missing frontend root.
        /// </summary>
        public string AppFrontPath {
            get {
                string path = MyCache.GetItem("AppFrontPath")?.ToString();

                if (string.IsNullOrEmpty(path))
                {
                    var isIntegration = ValidateFrontendConnection().Result;
                    path = MyCache.GetItem("AppFrontPath")?.ToString();
                }

                if (string.IsNullOrEmpty(path) || path == "-")
                {
                    return null;
                }

                return path;
            }
        }

        /// <summary>
        /// Replaces every "~" with AppBackPath, then turns every backslash into '/', so
        /// "~\files\a.txt" becomes "C:/app/files/a.txt". Paths without "~" come back unchanged,
        /// backslashes included. RelativePath must not be null.
        /// </summary>
        public string MapBackPath(string RelativePath)
        {
            if (RelativePath.Contains("~"))
            {
                return RelativePath.Replace("~", AppBackPath).Replace(@"\", "/");
            }
            else
            {
                return RelativePath;
            }
        }
        /// <summary>
        /// Works like MapBackPath but is rooted at AppFrontPath. Null or empty input, input without
        /// "~", or an unknown frontend root all return the input unchanged. AppFrontPath is read
        /// twice here, and the first read can start the frontend probe.
        /// </summary>
        public string MapFrontPath(string RelativePath)
        {
            if (!string.IsNullOrEmpty(RelativePath) &&  RelativePath.Contains("~") && !string.IsNullOrEmpty(AppFrontPath))
            {
                return RelativePath.Replace("~", AppFrontPath).Replace(@"\", "/");
            }
            else
            {
                return RelativePath;
            }
        }
        /// <summary>
        /// Static, so the check-then-create of the cached license status is serialized across all
        /// Current instances.
        /// </summary>
        private static object LicenseLock = new object();
        /// <summary>
        /// Returns the cached LicenseStatus or builds a new one. A new status is cached (with 480
        /// passed to MyCache.AddItem) only when it has a pLicenseId, so one without an id is
        /// rebuilt on every call.
        /// </summary>
        public Licensing.LicenseStatus L()
        {
            lock (LicenseLock)
            {
                var licenseStatus = (Licensing.LicenseStatus)MyCache.GetItem("License");
                if (licenseStatus == null)
                {
                    licenseStatus = new OBRIVIA.Licensing.LicenseStatus();
                    if (licenseStatus.pLicenseId != null)
                    {
                        OBRIVIA.Caching.MyCache.AddItem("License", licenseStatus, 480);
                    }
                }
                return licenseStatus;
            }
        }

        /// <summary>
        /// Reads LicenseId through a DataManager on "ConfConnectionString". When the result is
        /// null, DBNull or an empty string, it generates an evaluation license with that
        /// DataManager and the given path.
        /// </summary>
        public void lCheckValue(string path)
        {
            var dm = new DataManager("ConfConnectionString");

            var resultLicense = dm.GetValue("SELECT LicenseId FROM License");

            if (resultLicense == null
                || resultLicense.Equals(DBNull.Value)
                || resultLicense != null && resultLicense.ToString().Length == 0)
            {
                //Generate Evaluation License
                OBRIVIA.Licensing.LicenseStatus.GenerateEvaluationLicense(dm, path);

            }
        }

        /// <summary>
        /// Both overloads delegate to the status from L(), which may build and cache it first.
        /// </summary>
        public dynamic LGetValue(string key)
        {
            return this.L().GetValue(key);
        }
        public object LGetValue(string key, ref string result)
        {
            return this.L().GetValue(key, ref result);
        }
        public string LGetCurrentLicenseRate()
        {
            // The lock expression refers to the static field declared below, and the local of the
            // same name inside the block shadows it. A failed lookup returns "" without caching,
            // so the next call tries again; a successful one is cached under "LicenseRate".
            lock (currentLicenseRate)
            {
                var currentLicenseRate = (string)OBRIVIA.Caching.MyCache.GetItem("LicenseRate");
                if (currentLicenseRate == null)
                {
                    try
                    {
                        currentLicenseRate = this.LGetValue("rate");
                    }
                    catch (System.Exception)
                    {
                        return "";
                    }

                    OBRIVIA.Caching.MyCache.AddItem("LicenseRate", currentLicenseRate);
                }
                return currentLicenseRate;
            }
        }
        public string LGetCurrentLicense()
        {
            // Follows the same cache-then-lookup pattern under "LicenseId". Unlike the rate, a
            // failing lookup propagates to the caller.
            lock (currentLicense)
            {
                var license = (string)OBRIVIA.Caching.MyCache.GetItem("LicenseId");
                if (license == null)
                {
                    license = this.LGetValue("licenseid");
                    OBRIVIA.Caching.MyCache.AddItem("LicenseId", license);
                }
                return license;
            }
        }
        public async Task<OBRIVIA.Models.License.LicenseInfo> LGetCurrentLicenseInfo(bool update)
        {
            return await this.L().GetLicenseInfo(update);
        }

        public OBRIVIA.Models.License.LicenseOperationResult LSetLicense(OBRIVIA.Models.License.SetLicenseRequest request)
        {
            return this.L().SetLicense(request);
        }

        public async Task<OBRIVIA.Models.License.LicenseOperationResult> LSetActivationCode(string code)
        {
            return await this.L().SetActivationCode(code);
        }
        /// <summary>
        /// One static lock object per cached key, so lookups for different keys do not block each
        /// other.
        /// </summary>
        private static object currentLicenseRate = new object();
        private static object currentLicense = new object();
        private static object currentProduct = new object();
        public string LGetCurrentProduct()
        {
            // Follows the same pattern for the "product" value, cached under "Product".
            lock (currentProduct)
            {
                var product = (string)OBRIVIA.Caching.MyCache.GetItem("Product");
                if (product == null)
                {
                    product = this.LGetValue("product");
                    OBRIVIA.Caching.MyCache.AddItem("Product", product);
                }
                return product;
            }
        }
        /// <summary>
        /// Extracts a "Name/version" token from a User-Agent. Order matters because Edge, Opera and
        /// Vivaldi agents also contain "Chrome" and "Safari": "... Chrome/9.1 Safari/5.3 Edg/9.1"
        /// matches "edg" first and returns "Edg/9.1". Matching ignores case, but the returned text
        /// keeps the original casing.
        /// </summary>
        private static string GetBrowser(string userAgent)
        {
            if (userAgent != null)
            {
                var lowerCaseUserAgent = userAgent.ToLower();

                if (lowerCaseUserAgent.Contains("edg"))
                {
                    return userAgent.Substring(lowerCaseUserAgent.IndexOf("edg"));
                }

                if (lowerCaseUserAgent.Contains("opr"))
                {
                    return userAgent.Substring(lowerCaseUserAgent.IndexOf("opr"));
                }

                if (lowerCaseUserAgent.Contains("firefox"))
                {
                    return userAgent.Substring(lowerCaseUserAgent.IndexOf("firefox"));
                }

                if (lowerCaseUserAgent.Contains("safari") && !lowerCaseUserAgent.Contains("chrome"))
                {
                    return userAgent.Substring(lowerCaseUserAgent.IndexOf("safari"));
                }

                if (lowerCaseUserAgent.Contains("vivaldi"))
                {
                    return userAgent.Substring(lowerCaseUserAgent.IndexOf("vivaldi"));
                }
                // For plain Chrome the token ends one character before "safari", which drops the
                // separating space: "... Chrome/9.1 Safari/5.3" gives "Chrome/9.1".
                if (lowerCaseUserAgent.Contains("chrome") && lowerCaseUserAgent.Contains("safari"))
                {
                    return userAgent.Substring(lowerCaseUserAgent.IndexOf("chrome"),
                        lowerCaseUserAgent.IndexOf("safari") - 1 - lowerCaseUserAgent.IndexOf("chrome"));
                }
            }

            // Reached when nothing matched. "/-" is appended when there is no '/', so the callers'
            // split on the last '/' yields version "-". A null userAgent throws here, which is why
            // callers pass "" instead.
            return userAgent.Contains("/") ?
                userAgent : userAgent + "/-";
        }

        public global::ISettings getCurrentSettings()
        {
            return Config.AppSettings;
        }

        /// <summary>
        /// The platform's version: this assembly's.
        /// </summary>
        public string getCurrentObriviaVersion()
        {
            return typeof(Current).Assembly.GetName().Version?.ToString();
        }

        /// <summary>
        /// The running program's version.
        /// </summary>
        public string getCurrentProductVersion()
        {
            // Null when GetEntryAssembly returns null or the name has no version.
            return System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version?.ToString();
        }

        public string getCurrentProjectName()
        {
            // The lookup and cache fill run under this lock, so one thread at a time queries
            // Settings.
            lock (currentProjectNameLock)
            {
                var projectname = (string)OBRIVIA.Caching.MyCache.GetItem("ProjectName");
                if (projectname == null)
                {
                    // Falls back to "Obrivia" when the setting row is missing; the name is then
                    // cached.
                    projectname = OBRIVIA.Utilities.SQL.SQLUtilities.GetValueSQL("select SettingValue from Settings where SettingName = '$ProjectName'")?.ToString() ?? "Obrivia";
                    OBRIVIA.Caching.MyCache.AddItem("ProjectName", projectname);
                }
                return projectname;
            }
        }

        private static object currentProjectNameLock = new object();

        /// <summary>
        /// True when Username is non-null, that is, when there is an HttpContext whose user has a
        /// Name claim.
        /// </summary>
        public bool IsLoggedIn
        {
            get { try
                {
                    if (this.Username == null)
                    {
                        return false;
                    } else
                    {
                        return true;
                    }
                }
                catch
                {
                    return false;
                }
               
            }
        }


        public bool IsMockContext
        {
            get { try
                {
                    return false;
                }
                catch
                {
                    return false;
                }
            }
        }
    

        /// <summary>
        /// Copies the request headers into a new NameValueCollection on each read, and a
        /// multi-valued header becomes one comma-joined string. Throws when there is no
        /// HttpContext.
        /// </summary>
        public NameValueCollection Headers
        {
            get
            {
                var headers = new NameValueCollection();
                foreach (var header in _httpContextAccessor.HttpContext.Request.Headers)
                    headers.Add(header.Key, header.Value.ToString());
                return headers;
            }
        }

        public object Request => _httpContextAccessor.HttpContext.Request;

        public void ResponseWrite(string s)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Both properties pass through to the current response and throw when there is no
        /// HttpContext.
        /// </summary>
        public string ResponseContentType { get => _httpContextAccessor.HttpContext.Response.ContentType; set => _httpContextAccessor.HttpContext.Response.ContentType = value; }
        public int ResponseStatusCode { get => _httpContextAccessor.HttpContext.Response.StatusCode; set => _httpContextAccessor.HttpContext.Response.StatusCode = value; }


        public void ResponseEnd()
        {
            throw new NotImplementedException();
        }
    }
}
