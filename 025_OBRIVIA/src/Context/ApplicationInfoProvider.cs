using OBRIVIA.Data;
using OBRIVIA.Models.Setup;
using OBRIVIA.Utilities.General;
using OBRIVIA.Utilities.Updater.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using System;
using System.IO;

namespace OBRIVIA.Context
{
    /// <summary>
    /// The running backend as the installer and the updater see it: its process, hosting, folders
    /// and versions, and the NuGet packages they deploy from.
    /// </summary>
    public class ApplicationInfoProvider : IApplicationInfoProvider
    {
        private readonly IConfiguration _configuration;
        private readonly ICurrent _current;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private string _currentVersion;

        public ApplicationInfoProvider(IConfiguration configuration, ICurrent current, IHttpContextAccessor httpContextAccessor)
        {
            _configuration = configuration;
            _current = current;
            _httpContextAccessor = httpContextAccessor;
        }

        public int ProcessId => System.Environment.ProcessId;

        /// <summary>
        /// The .NET container images set DOTNET_RUNNING_IN_CONTAINER, and IIS gives its worker
        /// process the APP_POOL_ID of its pool; anything else runs on Kestrel.
        /// </summary>
        public HostingEnvironment Hosting
        {
            get
            {
                if (System.Environment.GetEnvironmentVariable("DOTNET_RUNNING_IN_CONTAINER") == "true")
                    return HostingEnvironment.Docker;
                if (!string.IsNullOrEmpty(System.Environment.GetEnvironmentVariable("APP_POOL_ID")))
                    return HostingEnvironment.IIS;
                return HostingEnvironment.Kestrel;
            }
        }

        public string PhysicalPath => _current.MapBackPath("~");

        public string WebRootPath => Path.Combine(PhysicalPath, "wwwroot");

        /// <summary>
        /// The version installed in the configuration database (Versions, status Installed). It is
        /// read once, and read again after RefreshVersion is set.
        /// </summary>
        public string CurrentVersion
        {
            get
            {
                if (_currentVersion == null || RefreshVersion)
                {
                    DataManager dm = new DataManager("ConfConnectionString");
                    try
                    {
                        _currentVersion = dm.GetValue($"SELECT VersionNumber FROM Versions WHERE VersionStatus = {(int)VersionStates.Installed} ORDER BY RecordDate DESC")?.ToString();
                    }
                    finally
                    {
                        dm.Close();
                    }
                    RefreshVersion = false;
                }
                return _currentVersion;
            }
        }

        public string CurrentObriviaVersion => _current.getCurrentObriviaVersion();

        public string CurrentProductVersion => _current.getCurrentProductVersion();

        public bool RefreshVersion { get; set; }

        public AppInstanceData GetInstanceData()
        {
            HttpContext context = _httpContextAccessor.HttpContext;
            return new AppInstanceData()
            {
                Protocol = context?.Request.Scheme,
                PhysicalPath = PhysicalPath,
                Context = UpdaterRequestContext.BACK,
                Hosting = Hosting,
                Kestrel = Hosting == HostingEnvironment.Kestrel ? new KestrelConfig() { ProcessId = ProcessId, PortNumber = context?.Connection.LocalPort.ToString() } : null
            };
        }

        /// <summary>
        /// The configuration database's package is named in the settings file (section
        /// DatabaseNuget), since the database may not exist yet, and is taken at the running
        /// product version. The application's own package is named in the configuration
        /// database's settings (VersionSettingKeys); its new version is the one
        /// OverrideUpdateVersion names, or else the latest in the feed.
        /// </summary>
        public UpdateMetadata GetMetadata(MetadataRetrievalScenario context)
        {
            switch (context)
            {
                case MetadataRetrievalScenario.InstallDatabase:
                case MetadataRetrievalScenario.UpdateDatabase:
                    DatabaseNuget databaseNuget = _configuration.GetSection("DatabaseNuget").Get<DatabaseNuget>() ?? new DatabaseNuget();
                    databaseNuget.CheckStatus();
                    return new UpdateMetadata()
                    {
                        ProjectName = Util.ProjectName ?? string.Empty,
                        PackageId = databaseNuget.PackageId,
                        NugetUrl = databaseNuget.NugetUrl,
                        PreReleaseVersions = databaseNuget.PreReleaseVersions,
                        CurrentVersion = CurrentProductVersion
                    };
                case MetadataRetrievalScenario.UpdateApplication:
                    return new UpdateMetadata()
                    {
                        ProjectName = Config.AppSettings[VersionSettingKeys.ProjectName].Value,
                        PackageId = Config.AppSettings[VersionSettingKeys.AutoUpdatePackageId].Value,
                        NugetUrl = Config.AppSettings[VersionSettingKeys.AutoUpdateURL].Value,
                        PreReleaseVersions = Util.ConvertToBoolean(Config.AppSettings[VersionSettingKeys.AutoUpdateBeta].Value),
                        CurrentVersion = CurrentProductVersion,
                        NewVersion = Config.AppSettings[VersionSettingKeys.OverrideUpdateVersion].Value
                    };
                default:
                    return null;
            }
        }
    }
}
