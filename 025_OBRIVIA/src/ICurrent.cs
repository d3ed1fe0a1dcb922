using System.Collections.Specialized;
using System.Threading.Tasks;
using OBRIVIA.Configuration.Tokens;

namespace OBRIVIA
{
    /// <summary>
    /// The current request, its user and the application around it (Context.Current).
    /// </summary>
    public interface ICurrent
    {
        Task<bool> ValidateFrontendConnection();
        string Username { get; }
        string UserId { get; }
        ConfToken ConfToken { get; }
        string UserAgent { get; }
        string UserBrowser { get; }
        string UserVersion { get; }
        string UserIp { get; }
        bool IsTest { get; }
        string Language { get; }
        string OfficePath { get; }
        /// <summary>
        /// AppPath is the application's path only, and AppFullPath adds the full address.
        /// Download.GetLink chooses between them and trims a trailing '/'.
        /// </summary>
        string AppPath { get; }
        string AppFullPath { get; }
        string FullUrl { get; }
        string BaseUrl { get; }
        string AbsoluteUri { get; }
        string UrlWithoutReferer { get; }
        string AppBackPath { get; }
        string AppFrontPath { get; }
        /// <summary>
        /// MapBackPath("~") gives the backend's root folder, which ApplicationInfoProvider reports
        /// as PhysicalPath.
        /// </summary>
        string MapBackPath(string RelativePath);
        string MapFrontPath(string RelativePath);
        OBRIVIA.Licensing.LicenseStatus L();
        void lCheckValue(string path);
        dynamic LGetValue(string key);
        object LGetValue(string key, ref string result);
        string LGetCurrentLicenseRate();
        string LGetCurrentLicense();
        Task<OBRIVIA.Models.License.LicenseInfo> LGetCurrentLicenseInfo(bool update);
        OBRIVIA.Models.License.LicenseOperationResult LSetLicense(OBRIVIA.Models.License.SetLicenseRequest request);
        Task<OBRIVIA.Models.License.LicenseOperationResult> LSetActivationCode(string code);
        string LGetCurrentProduct();
        ISettings getCurrentSettings();
        string getCurrentProjectName();
        /// <summary>
        /// These two back ApplicationInfoProvider's CurrentObriviaVersion and
        /// CurrentProductVersion. The product version is the one the updater metadata carries as
        /// CurrentVersion.
        /// </summary>
        string getCurrentObriviaVersion();
        string getCurrentProductVersion();
        bool IsLoggedIn { get; }
        bool IsMockContext { get; }
        NameValueCollection Headers { get; }
        object Request { get; }
        void ResponseWrite(string s);
        string ResponseContentType { get; set; }
        int ResponseStatusCode { get; set; }
        void ResponseEnd();
    }
}
