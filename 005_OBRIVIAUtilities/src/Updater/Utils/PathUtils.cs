using OBRIVIA.Models.Setup;
using OBRIVIA.Utilities.Updater.Models;
using NuGet.Packaging.Core;
using NuGet.Versioning;
using System.Globalization;
using System.Text;

// ReSharper disable InconsistentNaming
namespace OBRIVIA.Utilities.Updater.Utils
{
    /// <summary>
    /// Provides utility methods for building common paths and identifiers used in the Updater system.
    /// Centralizes path logic to avoid duplication and improve maintainability.
    /// </summary>
    public static class PathUtils
    {
        /// <summary>
        /// Builds the base path of a NuGet package based on its namespace and type.
        /// This path is typically under: C:\ObriviaPackages\{package} (on other systems, under the
        /// temporary folder).
        /// </summary>
        /// <param name="packageNamespace">The root namespace or project identifier.</param>
        /// <param name="packageType">The type of package (Backend, Frontend, Library, Database, Updater).</param>
        /// <returns>Full path for the package root directory.</returns>
        public static string BuildPackageBasePath(string packageNamespace, AvailableNuGetPackages packageType)
        {
            // On Windows the root is fixed at C:\, elsewhere it is the user's temp folder. For
            // example, MyProject with DATABASE gives C:\ObriviaPackages\MyProject.Conf.Database.
            // An enum value without a name gives a folder ending in "MyProject.".
            return Path.Combine(Path.Combine(OperatingSystem.IsWindows() ? @"C:\" : Path.GetTempPath(), "ObriviaPackages"), $"{packageNamespace}.{packageType.Name()}");
        }

        /// <summary>
        /// Builds the NuGet cache path for a specific package type and namespace.
        /// Example: C:\ObriviaPackages\{namespace}.{package}\cache
        /// </summary>
        /// <param name="packageNamespace">The root namespace or project identifier.</param>
        /// <param name="packageType">The type of package (Backend, Frontend, Library, Database, Updater).</param>
        /// <returns>Full path for the NuGet cache.</returns>
        public static string BuildCachePath(string packageNamespace, AvailableNuGetPackages packageType)
        {
            // The local folder feed for this package sits inside its base path: "{base}\cache".
            return Path.Combine(BuildPackageBasePath(packageNamespace, packageType), "cache");
        }

        /// <summary>
        /// Builds the appropriate updater folder path used for update operations.
        /// </summary>
        /// <param name="type">Specifies the folder type: Temporary, Updater, or .Updater.</param>
        /// <param name="physicalPath">Web application physical path.</param>
        /// <param name="projectName">Project name (used only for Temporary type).</param>
        /// <param name="context">Application context (Client or Admin, used only for Temporary type).</param>
        /// <returns>Full path to the selected updater folder.</returns>
        public static string BuildUpdaterFolderPath(UpdaterDirectoryType type, string? physicalPath, string? projectName = null, UpdaterRequestContext context = (UpdaterRequestContext)(-1))
        {
            // Only the Temporary type ignores physicalPath, so only there may it be null or blank.
            if (string.IsNullOrWhiteSpace(physicalPath) && type != UpdaterDirectoryType.Temporary)
            {
                throw new ArgumentException("Physical path cannot be null or empty.", nameof(physicalPath));
            }

            // Normal and Backup differ only by the leading dot: "updater" versus ".updater" under
            // the same physical path.
            return type switch
            {
                UpdaterDirectoryType.Normal => Path.Combine(physicalPath!, "updater"),
                UpdaterDirectoryType.Backup => Path.Combine(physicalPath!, ".updater"),
                UpdaterDirectoryType.Temporary => Path.Combine(Path.GetTempPath(), BuildTempUpdaterFolderName(projectName, context)),
                _ => throw new ArgumentOutOfRangeException(nameof(type), $"Unsupported folder type: {type}")
            };
        }

        /// <summary>
        /// Builds the full path to the cancellation signal file used to cancel an update in progress.
        /// </summary>
        public static string BuildCancellationSignalPath(string? projectName, UpdaterRequestContext context)
        {
            // The signal lives under the temp updater folder: "{temp}\{projectName}.{context path
            // name}.Updater\cache\cancel.signal". The same project and context therefore always
            // map to the same file. It throws when projectName is empty or context is unset.
            return Path.Combine(BuildUpdaterFolderPath(UpdaterDirectoryType.Temporary, null, projectName, context), "cache", "cancel.signal");
        }

        /// <summary>
        /// Builds the file path to Obrivia.Updater.dll or Obrivia.Updater.exe from the specified folder and extension.
        /// </summary>
        /// <param name="folder">The folder where the updater is expected to be located.</param>
        /// <param name="ext">The file extension (.dll or .exe) depending on execution context.</param>
        /// <returns>A combined path to the Obrivia.Updater file.</returns>
        public static string BuildUpdaterFilePath(string folder, string ext)
        {
            // ext must include its dot: ".dll" gives "Obrivia.Updater.dll".
            return Path.Combine(folder, $"Obrivia.Updater{ext}");
        }

        /// <summary>
        /// Builds a unique package identifier using the project namespace and package type.
        /// </summary>
        public static string BuildPackageId(string packageNamespace, AvailableNuGetPackages packageType)
        {
            // This equals the last segment of BuildPackageBasePath, e.g. "MyProject.Conf.Database"
            // for DATABASE.
            return $"{packageNamespace}.{packageType.Name()}";
        }

        /// <summary>
        /// Builds the path to the .nupkg file using the package ID and version.
        /// </summary>
        public static string BuildPackageZipPath(string packageBasePath, string packageId, string version)
        {
            // The version text is used as given, with no normalization.
            return Path.Combine(packageBasePath, $"{packageId}.{version}.nupkg");
        }

        /// <summary>
        /// Builds the folder path where deployment logs (.sql) are stored for the given project.
        /// </summary>
        public static string BuildDeployLogPath(string packageNamespace)
        {
            // Deploy logs always go under the DATABASE package's base path, whichever package is
            // being processed.
            return Path.Combine(BuildPackageBasePath(packageNamespace, AvailableNuGetPackages.DATABASE), "deploylogs");
        }

        /// <summary>
        /// Builds the path to the folder containing installed NuGet package content.
        /// </summary>
        public static string BuildContentPath(string packageNamespace, AvailableNuGetPackages packageType)
        {
            // Installed content sits beside the cache folder under the same package base path.
            return Path.Combine(BuildPackageBasePath(packageNamespace, packageType), "InstalledVersion");
        }

        /// <summary>
        /// Builds a normalized database name using its name and version.
        /// Example: BuildDatabaseName(project.Database, version) => "MyDb_2_0_0_0"
        /// </summary>
        public static string BuildDatabaseName(string name, string version)
        {
            // Only dots are replaced. "2.0.0-rc.1" gives "MyDb_2_0_0-rc_1", keeping the hyphen.
            return $"{name}_{version.Replace(".", "_")}";
        }

        /// <summary>
        /// Builds an absolute path to an MDF file with the given prefix and default extension.
        /// </summary>
        public static string BuildDataFilePath(string defaultFile, string projectName)
        {
            // defaultFile is prefixed with no separator added, so it must already end with one to
            // act as a folder. The timestamp is local time to the second, so two calls within the
            // same second give the same name.
            var preFileName = BuildInternalProjectName(projectName);
            return $"{defaultFile}{preFileName}_{DateTime.Now:yyyyMMddHHmmss}_Data.mdf";
        }

        /// <summary>
        /// Builds an absolute path to an LDF file with the given default extension.
        /// </summary>
        public static string BuildLogFilePath(string defaultFile, string projectName)
        {
            // Same naming rule as the data file, with a "_Log.ldf" suffix.
            var preFileName = BuildInternalProjectName(projectName);
            return $"{defaultFile}{preFileName}_{DateTime.Now:yyyyMMddHHmmss}_Log.ldf";
        }

        /// <summary>
        /// Builds the full path to the install.map.json file inside a given NuGet package folder.
        /// </summary>
        /// <param name="packagePath">The root path of the extracted NuGet package.</param>
        /// <returns>The full path to the install.map.json file.</returns>
        public static string BuildInstallMapPath(string packagePath)
        {
            return Path.Combine(packagePath, "tools", "install.map.json");
        }

        #region Private Methods

        /// <summary>
        /// Normalizes a project name by removing accents and replacing non-alphanumeric characters with underscores.
        /// </summary>
        /// <param name="projectName">The original project name, which may contain accents or special characters.</param>
        /// <returns>A normalized string safe for use in file names (e.g., removes 'á', 'é', 'ñ', 'ü', etc.).</returns>
        private static string BuildInternalProjectName(string projectName)
        {
            // Normalize and remove diacritics (accents)
            var normalized = projectName.Normalize(NormalizationForm.FormD);
            var sb = new System.Text.StringBuilder();

            // FormD splits "ñ" into "n" plus a combining mark. The marks are dropped and every
            // other non-letter, non-digit becomes '_', so "Año Nuevo" becomes "Ano_Nuevo". Letters
            // of any script count as letters and are kept.
            foreach (var ch in normalized)
            {
                var unicodeCategory = CharUnicodeInfo.GetUnicodeCategory(ch);
                if (unicodeCategory != UnicodeCategory.NonSpacingMark)
                {
                    // Replace any non-alphanumeric characters with underscore
                    if (char.IsLetterOrDigit(ch))
                        sb.Append(ch);
                    else
                        sb.Append('_');
                }
            }

            // Recomposes whatever remains into the composed form.
            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        /// <summary>
        /// Builds the name for a temporary updater folder (used during update) using the application context.
        /// The folder name includes the context (Client/Admin) to isolate temporary files per application.
        /// </summary>
        /// <param name="projectName">Base project name (e.g., "MyProject")</param>
        /// <param name="context">Application context (Client or Admin)</param>
        /// <returns>Temporary folder name like "MyProject.client.Updater" or "MyProject.admin.Updater"</returns>
        /// <exception cref="ArgumentNullException">Thrown if projectName is null or empty</exception>
        /// <exception cref="ArgumentException">Thrown if context is not provided</exception>
        private static string BuildTempUpdaterFolderName(string? projectName, UpdaterRequestContext context)
        {
            // Only null or empty is rejected. A whitespace-only name passes.
            if (string.IsNullOrEmpty(projectName))
            {
                throw new ArgumentNullException(nameof(projectName), "Project name must be provided for Temporary updater folder type.");
            }

            // -1 is the default of BuildUpdaterFolderPath's context parameter and stands for "not
            // supplied".
            if (context == (UpdaterRequestContext)(-1))
            {
                throw new ArgumentException("Application context must be provided for Temporary updater folder type.", nameof(context));
            }

            return $"{projectName}.{context.PathName()}.Updater";
        }

        #endregion Private Methods

        #region Cache Shared Key references

        /// <summary>
        /// The context appears by its enum name, so the key depends on the member names staying
        /// unchanged.
        /// </summary>
        public static string BuildCacheUpdaterKeyReference(string projectName, UpdaterRequestContext context)
        {
            return $"UpdaterReferenceId:{projectName}:{context}";
        }

        public static string BuildCacheUpdateStatusKey(string projectName, UpdaterRequestContext context, UpdaterAction action, bool failed = false)
        {
            // The ":failed" suffix keeps a failure status apart from the success key for the same
            // action, project and context.
            return $"{action.ToString()}:{projectName}:{context}" + (failed ? ":failed" : "");
        }

        #endregion Cache Shared Key references
    }
}

namespace OBRIVIA.Utilities.Updater.Models
{
    #region Models

    /// <summary>
    /// Represents a custom wrapper around a <see cref="PackageIdentity"/> that includes the associated NuGet feed URL.
    /// This is used when dependency resolution occurs from the cache or fallback sources.
    /// </summary>
    public class CustomPackageIdentity
    {
        /// <summary>
        /// The original NuGet package identity.
        /// </summary>
        private PackageIdentity _identity { get; set; }

        /// <summary>
        /// The NuGet feed URL from which the package was resolved.
        /// </summary>
        public string NugetUrl { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomPackageIdentity"/> class.
        /// </summary>
        /// <param name="identity">The original <see cref="PackageIdentity"/> containing ID and Version.</param>
        /// <param name="nugetUrl">The URL of the feed where the package was resolved.</param>
        public CustomPackageIdentity(PackageIdentity identity, string nugetUrl)
        {
            // Id and Version are always read through this identity, which stays hidden from
            // callers.
            _identity = identity;
            NugetUrl = nugetUrl;
        }

        /// <summary>
        /// Gets the NuGet package ID from the underlying identity.
        /// </summary>
        public string Id => _identity.Id;

        /// <summary>
        /// Gets the NuGet version from the underlying identity.
        /// </summary>
        public NuGetVersion Version => _identity.Version;
    }

    /// <summary>
    /// Represents the install.map.json configuration structure,
    /// specifying what files and folders should be copied from a package.
    /// </summary>
    public class InstallMap
    {
        /// <summary>
        /// Gets or sets the list of install entries defined in the "install" section.
        /// Each entry maps a source file or folder to a target path.
        /// </summary>
        public List<InstallEntry> Install { get; set; } = new();

        /// <summary>
        /// Gets or sets the list of custom installation rules for dependencies.
        /// </summary>
        public List<DependencyEntry> Dependencies { get; set; } = new();
    }

    /// <summary>
    /// Represents a single install map rule that specifies
    /// a source path and a target path for file or folder copy operations.
    /// </summary>
    public class InstallEntry
    {
        /// <summary>
        /// Gets or sets the relative path to the file or folder within the main package.
        /// This path is relative to the root of the main package folder.
        /// </summary>
        public required string Source { get; set; }

        /// <summary>
        /// Gets or sets the relative target path under the installed version directory.
        /// This path is relative to the root of the newly installed version folder.
        /// </summary>
        public string Target { get; set; } = string.Empty;
    }

    /// <summary>
    /// Represents a dependency-specific install configuration.
    /// Specifies which dependency to handle and what files to include.
    /// </summary>
    public class DependencyEntry
    {
        /// <summary>
        /// Gets or sets the package ID of the dependency to apply install rules to.
        /// This must match an actual dependency resolved during install.
        /// </summary>
        public required string Id { get; set; }

        /// <summary>
        /// Gets or sets the list of install entries for this specific dependency.
        /// Defines what files or folders should be copied for this package.
        /// </summary>
        public List<InstallEntry> Include { get; set; } = new();
    }

    /// <summary>
    /// Provides helper methods for the <see cref="AvailableNuGetPackages"/> enumeration.
    /// </summary>
    public static class AvailableNuGetPackagesExtension
    {
        /// <summary>
        /// Returns the corresponding package name based on the enum value.
        /// </summary>
        /// <param name="target">The target type.</param>
        /// <returns>String representing the package name.</returns>
        public static string Name(this AvailableNuGetPackages target)
        {
            // Any value not listed maps to an empty name, which leaves ids and paths ending in a
            // bare dot. DATABASE maps to "Conf.Database", so its ids end in ".Conf.Database".
            return target switch
            {
                AvailableNuGetPackages.BACKEND => "Backend",
                AvailableNuGetPackages.DATABASE => "Conf.Database",
                AvailableNuGetPackages.FRONTEND => "Frontend",
                AvailableNuGetPackages.LIBRARY => "Library",
                AvailableNuGetPackages.UPDATER => "Updater",
                _ => ""
            };
        }
    }

    /// <summary>
    /// Represents the parsed contents of a .nuspec file, including release notes.
    /// </summary>
    public class ReleaseNotes
    {
        /// <summary>
        /// Gets or sets the list of new features introduced in the package.
        /// </summary>
        public string NewFeatures { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the list of bug fixes included in this release.
        /// </summary>
        public string Fixes { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the list of deprecations announced in this release.
        /// </summary>
        public string Deprecations { get; set; } = string.Empty;
    }

    /// <summary>
    /// Represents a single version entry in the version history (JSON).
    /// </summary>
    public class VersionRecord
    {
        /// <summary>
        /// Gets or sets the full version string (e.g. "4.2.0.5").
        /// </summary>
        public required string Id { get; set; }

        /// <summary>
        /// Gets or sets the current status of this version.
        /// </summary>
        public VersionStates Status { get; set; }

        /// <summary>
        /// Gets or sets the last check date for this version (optional).
        /// </summary>
        public DateTime? LastCheck { get; set; }
    }

    /// <summary>
    /// Represents the result of a version update check.
    /// </summary>
    public class VersionHelper
    {
        /// <summary>
        /// Gets or sets the currently installed version.
        /// </summary>
        public string CurrentVersion { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the latest available version from NuGet.
        /// </summary>
        public string LatestVersion { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the timestamp of the version check.
        /// </summary>
        public DateTime LastCheck { get; set; }

        /// <summary>
        /// Indicates whether an update is available.
        /// </summary>
        public bool UpdateAvailable { get; set; }

        /// <summary>
        /// Contains error or informational message, if any.
        /// </summary>
        public string ErrorMessage { get; set; } = string.Empty;
    }

    #endregion Models
}
