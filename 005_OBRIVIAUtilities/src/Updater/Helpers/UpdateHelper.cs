using OBRIVIA.Models.Setup;
using OBRIVIA.Utilities.General;
using OBRIVIA.Utilities.Updater.Models;
using OBRIVIA.Utilities.Updater.Utils;
using Microsoft.Extensions.Caching.Memory;
using NuGet.Versioning;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace OBRIVIA.Utilities.Updater.Helpers;

/// <summary>
/// Provides operations related to updating and managing
/// versions of application components using NuGet packages.
/// </summary>
public static class UpdateHelper
{
    /// <summary>
    /// Executes the updater process with the specified update or rollback request.
    /// </summary>
    /// <param name="request">
    /// The <see cref="UpdaterUpdateRequest"/> containing the update configuration and assembly metadata.
    /// </param>
    /// <param name="operation">
    /// The <see cref="UpdaterOperation"/> representing whether the operation is an update or a rollback.
    /// </param>
    /// <param name="physicalPath">
    /// The root physical path where the updater should operate.
    /// </param>
    /// <param name="memoryCache">
    /// The in-memory cache instance to track updater process state.
    /// </param>
    /// <param name="failedOperation">
    /// The <see cref="UpdaterOperation"/> that failed, used to guide rollback behavior if applicable.
    /// Defaults to <see cref="UpdaterOperation.None"/>.
    /// </param>
    /// <param name="errorCode">
    /// The <see cref="UpdaterErrorCode"/> indicating the type of error that triggered the rollback.
    /// Defaults to <see cref="UpdaterErrorCode.NONE"/>.
    /// </param>
    /// <exception cref="ArgumentNullException">
    /// Thrown if <paramref name="request"/> or its required components are null.
    /// </exception>
    /// <remarks>
    /// This method initiates the external updater executable as part of the update or rollback process.
    /// </remarks>
    public static void Run(UpdaterUpdateRequest request, UpdaterOperation operation, string physicalPath, IMemoryCache memoryCache, UpdaterOperation failedOperation = UpdaterOperation.None, UpdaterErrorCode errorCode = UpdaterErrorCode.NONE)
    {
        // Metadata is required by every operation because the project name comes from it.
        ArgumentNullException.ThrowIfNull(request.Metadata, nameof(request.Metadata));
        if (operation == UpdaterOperation.Start || operation == UpdaterOperation.Rollback)
            ArgumentNullException.ThrowIfNull(request.CompanionApp, nameof(request.CompanionApp));
        // Update requests always run the updater with the Update action. The operation tells the
        // updater whether it is applying or rolling back.
        Run(request, UpdaterAction.UpdateVersion, operation, request.Metadata.ProjectName, physicalPath, memoryCache, failedOperation, errorCode);
    }

    /// <summary>
    /// Executes the updater process with the specified switch request.
    /// </summary>
    /// <param name="request">
    /// The <see cref="UpdaterSwitchRequest"/> containing version information and context for the switch operation.
    /// </param>
    /// <param name="operation">
    /// The <see cref="UpdaterOperation"/> indicating the switch action being performed (typically update or rollback).
    /// </param>
    /// <param name="physicalPath">
    /// The root physical path where the updater should operate.
    /// </param>
    /// <param name="memoryCache">
    /// The in-memory cache instance to track updater process state.
    /// </param>
    /// <param name="failedOperation">
    /// The <see cref="UpdaterOperation"/> that failed, if any, to assist in rollback logic.
    /// Defaults to <see cref="UpdaterOperation.None"/>.
    /// </param>
    /// <param name="errorCode">
    /// The <see cref="UpdaterErrorCode"/> indicating the specific error that occurred.
    /// Defaults to <see cref="UpdaterErrorCode.NONE"/>.
    /// </param>
    /// <exception cref="ArgumentNullException">
    /// Thrown if <paramref name="request"/> or required fields (like <c>ProjectName</c>) are null.
    /// </exception>
    /// <remarks>
    /// This method triggers the external updater executable with the provided switch metadata and context.
    /// </remarks>
    public static void Run(UpdaterSwitchRequest request, UpdaterOperation operation, string physicalPath, IMemoryCache memoryCache, UpdaterOperation failedOperation = UpdaterOperation.None, UpdaterErrorCode errorCode = UpdaterErrorCode.NONE)
    {
        ArgumentNullException.ThrowIfNull(request.ProjectName, nameof(request.ProjectName));
        // Version fields and the companion app are required only for update and rollback. Other
        // operations pass without them.
        if (operation == UpdaterOperation.Start || operation == UpdaterOperation.Rollback)
        {
            ArgumentNullException.ThrowIfNull(request.CurrentVersion, nameof(request.CurrentVersion));
            ArgumentNullException.ThrowIfNull(request.Version, nameof(request.Version));
            ArgumentNullException.ThrowIfNull(request.CompanionApp, nameof(request.CompanionApp));
        }
        Run(request, UpdaterAction.SwitchVersion, operation, request.ProjectName, physicalPath, memoryCache, failedOperation, errorCode);
    }

    /// <summary>
    /// Initiates an updater process to delete a specific version of a project.
    /// </summary>
    /// <param name="request">
    /// An <see cref="UpdaterDeleteRequest"/> containing information about the version to delete and related metadata.
    /// </param>
    /// <param name="operation">
    /// The <see cref="UpdaterOperation"/> indicating the action to perform, typically <c>Delete</c>.
    /// </param>
    /// <param name="physicalPath">
    /// The root physical path where the updater will operate.
    /// </param>
    /// <param name="memoryCache">
    /// The in-memory cache instance used to track updater process status.
    /// </param>
    /// <exception cref="ArgumentNullException">
    /// Thrown if the <c>Version</c> property in <paramref name="request"/> is null.
    /// </exception>
    /// <remarks>
    /// This method triggers the external updater with a delete directive, performing deletion of the specified version's resources.
    /// </remarks>
    public static void Run(UpdaterDeleteRequest request, UpdaterOperation operation, string physicalPath, IMemoryCache memoryCache)
    {
        ArgumentNullException.ThrowIfNull(request.Version, nameof(request.Version));
        // Deletion never carries a failed operation or error code.
        Run(request, UpdaterAction.DeleteVersion, operation, request.ProjectName, physicalPath, memoryCache, UpdaterOperation.None, UpdaterErrorCode.NONE);
    }

    /// <summary>
    /// Requests the termination of the updater process associated with a specific project.
    /// </summary>
    /// <param name="projectName">The name of the project whose updater process should be stopped.</param>
    /// <param name="context">The update context in which the updater was started (Web, Win).</param>
    /// <param name="memoryCache">The in-memory cache holding the process ID reference.</param>
    /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
    /// <remarks>
    /// This method attempts to gracefully terminate the updater process by signaling the application to cancel the ongoing operation.
    /// </remarks>
    public static async Task Stop(string projectName, UpdaterRequestContext context, IMemoryCache memoryCache)
    {
        string keyReference = PathUtils.BuildCacheUpdaterKeyReference(projectName, context);
        // With no cached PID there is nothing to stop, and no signal file is written.
        if (!memoryCache.TryGetValue(keyReference, out int pid))
            return;

        try
        {
            // If no process has this PID, an exception is thrown and swallowed below, and the
            // cache entry is kept until it expires.
            Process process = Process.GetProcessById(pid);
            if (!process.HasExited)
            {
                string signalPath = PathUtils.BuildCancellationSignalPath(projectName, context);
                Directory.CreateDirectory(Path.GetDirectoryName(signalPath)!);
                // The signal is only that the file exists; it is left empty. The handle is
                // disposed at once so the file is not held open while the updater reads or deletes
                // it.
                File.Create(signalPath).Dispose();
                // The process can exit between the two checks, so it is checked again. The wait
                // has no timeout and lasts until the updater exits.
                if (!process.HasExited)
                    await process.WaitForExitAsync();
            }
            // The PID is removed only after the process has exited, whether it was already gone or
            // was signalled and waited for.
            memoryCache.Remove(keyReference);
        }
        catch
        {
            // Ignore if process not found or already killed
        }
    }

    /// <summary>
    /// Retrieves the deployment information and ensures that the required DACPAC resources are available.
    /// </summary>
    /// <param name="physicalPath">The physical file system path of the main (backend) project.</param>
    /// <param name="metadata">The update metadata used to fetch and validate the package.</param>
    /// <returns>
    /// A <see cref="DeployInfo"/> object containing paths for the DACPAC directory and deployment log directory.
    /// </returns>
    /// <remarks>
    /// If not running in Visual Studio, this method ensures the DACPAC is retrieved from the NuGet source and stored in a predefined directory.
    /// </remarks>
    /// <exception cref="DirectoryNotFoundException">
    /// Thrown if the expected DACPAC directory in Visual Studio mode does not exist.
    /// </exception>
    /// <exception cref="Exception">
    /// Thrown when the latest or specified version of the DACPAC package cannot be located.
    /// </exception>
    public static async Task<DeployInfo> DeployInfo(string physicalPath, UpdateMetadata metadata)
    {
        DeployInfo info = new();
        // Under Visual Studio the DACPAC is taken from the build output; otherwise it comes from
        // downloaded package content.
        if (Util.IsRunningInVisualStudio())
        {
            // This expects a "db" folder under the build output's "bin" folder.
            string dacpacDir = Path.Combine(physicalPath, "bin", "db");
            if (!Directory.Exists(dacpacDir))
                throw new DirectoryNotFoundException($"Dacpac Directory '{dacpacDir}' does not exist or is inaccessible.");
            info.DacpacDirectory = dacpacDir;
            info.DeployLogDirectory = Path.Combine(dacpacDir, "deploylogs");
        }
        else
        {
            info.DacpacDirectory = PathUtils.BuildContentPath(metadata.PackageId, AvailableNuGetPackages.DATABASE);
            info.DeployLogDirectory = PathUtils.BuildDeployLogPath(metadata.PackageId);
            // Content is downloaded only when the directory is missing. An existing directory is
            // reused as it is, whatever version it holds.
            if (!Directory.Exists(info.DacpacDirectory))
                await ObtainNugetResource(metadata, AvailableNuGetPackages.DATABASE, metadata.CurrentVersion);
        }
        return info;
    }

    /// <summary>
    /// Performs a self-update operation for the updater and its companion application.
    /// </summary>
    /// <param name="physicalPath">
    /// The root physical path where the main updater and companion executables reside.
    /// </param>
    /// <param name="metadata">
    /// The <see cref="UpdateMetadata"/> that provides information about the updater package, including
    /// its ID, NuGet URL, and version preferences.
    /// </param>
    /// <param name="companionPhysicalPath">
    /// Optional. The physical path to the companion application to be updated alongside the main updater.
    /// Must be provided if updating the companion application.
    /// </param>
    /// <returns>
    /// A task that returns <c>true</c> if the update operation was successful, or <c>false</c> if it failed.
    /// </returns>
    /// <remarks>
    /// This method first attempts to retrieve the latest version of the updater package, either from the NuGet source
    /// or its local cache. If a new version is found, it compares it with the existing updater and replaces it if necessary.
    /// If a companion application path is specified, it performs the same process for the companion executable.
    /// </remarks>
    /// <exception cref="System.Exception">
    /// Thrown when self-update operation fails for any reason.
    /// </exception>
    public static async Task<bool> SelfUpdate(string physicalPath, UpdateMetadata metadata, string? companionPhysicalPath = null)
    {
        string updaterContentPath = PathUtils.BuildContentPath(metadata.PackageId, AvailableNuGetPackages.UPDATER);
        try
        {
            // No version is passed, so the newest version allowed by the pre-release setting is
            // fetched.
            NuGetVersion latestVersion = await ObtainNugetResource(metadata, AvailableNuGetPackages.UPDATER);
            ReplaceUpdaterIfNeeded(physicalPath, updaterContentPath, latestVersion);
            // ReplaceUpdaterIfNeeded either returns true or throws, so this result is false only
            // through an exception. The companion is checked only when a path is given.
            return string.IsNullOrEmpty(companionPhysicalPath) || ReplaceUpdaterIfNeeded(companionPhysicalPath, updaterContentPath, latestVersion);
        }
        catch (Exception exc)
        {
            throw new InvalidOperationException("An error occurred while performing self-update.", exc);
        }
        finally
        {
            // Downloaded updater content is removed on success and on failure, so every
            // self-update downloads it again.
            if (Directory.Exists(updaterContentPath))
                Directory.Delete(updaterContentPath, true);
        }
    }

    /// <summary>
    /// Retrieves the assembly version of the Updater's DLL located in the specified folder.
    /// </summary>
    /// <param name="folder">
    /// The folder path where the Updater's DLL resides.
    /// </param>
    /// <param name="error">
    /// When this method returns, contains the error message if the version could not be retrieved; otherwise, an empty string.
    /// </param>
    /// <returns>
    /// A string containing the version of the Updater assembly, or an empty string if an error occurred.
    /// </returns>
    public static string GetUpdaterVersion(string folder, out string error)
    {
        // An empty error means success. Callers test the error text, not the returned version.
        error = "";

        string path = PathUtils.BuildUpdaterFilePath(folder, ".dll");

        try
        {
            if (!File.Exists(path))
            {
                error = $"Updater launcher not found at: {path}";
                return "";
            }

            AssemblyName? assemblyName = AssemblyName.GetAssemblyName(path);
            string? version = assemblyName?.Version?.ToString();

            if (string.IsNullOrWhiteSpace(version))
                error = "Could not retrieve updater version.";

            return version ?? "";
        }
        catch (Exception ex)
        {
            error = $"Error obtaining Updater version: {ex.Message}";
            return "";
        }
    }

    public static async Task<string> ObtainLatestAvailableVersion(UpdateMetadata metadata)
    {
        string packageNamespace = metadata.PackageId;
        string packageId = PathUtils.BuildPackageId(packageNamespace, AvailableNuGetPackages.BACKEND);
        string cachePath = PathUtils.BuildCachePath(packageNamespace, AvailableNuGetPackages.BACKEND);
        try
        {
            // If the version fails to parse, requestedVersion stays null and the latest version is
            // looked up.
            NuGetVersion.TryParse(metadata.NewVersion, out NuGetVersion? requestedVersion);

            var remoteRepository = NugetHelper.GetRepository(metadata.NugetUrl, "Remote repository", false);
            var versionFound = await NugetHelper.GetLatestOrRequestedVersion(packageId, requestedVersion, metadata.PreReleaseVersions, remoteRepository);

            // A null result means the feed has no version matching the request and pre-release
            // setting.
            if (versionFound == null)
                throw new Exception($"No versions found in '{metadata.NugetUrl}' repository");

            return versionFound.ToString();
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Executes the updater process with the specified update, switch, or delete request.
    /// </summary>
    /// <param name="request">
    /// The request object containing update, switch, or delete information.
    /// </param>
    /// <param name="action">
    /// The <see cref="UpdaterAction"/> defining the type of operation to be performed (e.g., Update, Switch, Delete).
    /// </param>
    /// <param name="operation">
    /// The <see cref="UpdaterOperation"/> indicating if the operation is an update or a rollback.
    /// </param>
    /// <param name="projectName">
    /// The name of the project related to the operation.
    /// </param>
    /// <param name="physicalPath">
    /// The root physical path for backend operations.
    /// </param>
    /// <param name="memoryCache">
    /// The in-memory cache instance to store updater process identifiers or track updater state.
    /// </param>
    /// <exception cref="InvalidOperationException">
    /// Thrown when the updater execution fails due to I/O or serialization errors.
    /// </exception>
    private static void Run(object request, UpdaterAction action, UpdaterOperation operation, string projectName, string physicalPath, IMemoryCache memoryCache, UpdaterOperation failedOperation = UpdaterOperation.None, UpdaterErrorCode errorCode = UpdaterErrorCode.NONE)
    {
        try
        {
            // The request is read as dynamic so the update, switch and delete requests can share
            // this path through their Callback and CallingApp members. A request type without them
            // fails at runtime and is rethrown below as an unexpected error.
            dynamic dRequest = request;
            ArgumentNullException.ThrowIfNull(dRequest.Callback, nameof(dRequest.Callback));
            ArgumentNullException.ThrowIfNull(dRequest.CallingApp, nameof(dRequest.CallingApp));

            string updaterPath = GenerateTempUpdater(physicalPath, projectName, dRequest.CallingApp.Context);
            // The request JSON is Base64-encoded so its quotes and spaces cannot split or end the
            // quoted command-line argument; Base64 uses only letters, digits, '+', '/' and '=',
            // and every 3 bytes become 4 characters, so a 300-byte payload becomes 400 characters.
            string encodedUpdateMetadata = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(request)));
            // The updater reads its arguments by position: action, operation, encoded request,
            // failed operation, error code. Changing the order or adding spaces inside a value
            // shifts every later argument.
            Process currentProcess = Process.Start(new ProcessStartInfo
            {
                FileName = updaterPath,
                WorkingDirectory = Path.GetTempPath(),
                CreateNoWindow = true,
                UseShellExecute = false,
                Arguments = $"{action} {operation} \"{encodedUpdateMetadata}\" {failedOperation} {errorCode}"
            })!;
            // The PID is stored under a key built from project name and context, the same key Stop
            // builds, so Stop can find this process.
            SaveProcessId(projectName, dRequest.CallingApp.Context, currentProcess.Id, memoryCache);
        }
        catch (IOException ioExc)
        {
            throw new InvalidOperationException("I/O error during updater execution.", ioExc);
        }
        catch (JsonException jsonExc)
        {
            throw new InvalidOperationException("Serialization error during updater execution.", jsonExc);
        }
        catch (Exception exc)
        {
            throw new InvalidOperationException("Unexpected error during updater execution.", exc);
        }
    }

    /// <summary>
    /// Persists the updater process ID in the memory cache using a standardized cache key reference.
    /// </summary>
    /// <param name="projectName">The name of the project related to the updater process.</param>
    /// <param name="context">The update context in which the action is performed (Web, Win).</param>
    /// <param name="pid">The operating system process ID of the updater executable.</param>
    /// <param name="memoryCache">The in-memory cache to store the PID.</param>
    private static void SaveProcessId(string projectName, UpdaterRequestContext context, int pid, IMemoryCache memoryCache)
    {
        string keyReference = PathUtils.BuildCacheUpdaterKeyReference(projectName, context);
        // Any earlier PID for the same project and context is dropped, so only the most recently
        // started updater can be stopped.
        if (memoryCache.TryGetValue(keyReference, out int _))
            memoryCache.Remove(keyReference);
        // The entry expires after 10 minutes; after that Stop finds no PID and returns without
        // signalling, even if the updater is still running.
        memoryCache.Set(keyReference, pid, TimeSpan.FromMinutes(10));
    }

    /// <summary>
    /// Generates a temporary updater executable for the specified project.
    /// Copies the updater base if necessary and prepares a dedicated updater instance.
    /// </summary>
    /// <param name="physicalPath">The physical base path where the main project is located.</param>
    /// <param name="projectName">The name of the main project (e.g., "OBRIVIA.Platform.Backend").</param>
    /// <param name="context">Indicates the updater context (Web for IIS, Win for Console)</param>
    /// <returns>The full path to the generated updater executable.</returns>
    /// <exception cref="Exception">Thrown when versioning or file copy logic fails.</exception>
    /// <exception cref="FileNotFoundException">Thrown when the updater executable is missing after preparation.</exception>
    private static string GenerateTempUpdater(string physicalPath, string projectName, UpdaterRequestContext context)
    {
        string tempUpdaterPath = PathUtils.BuildUpdaterFolderPath(UpdaterDirectoryType.Normal, physicalPath);
        string projectUpdaterPath = PathUtils.BuildUpdaterFolderPath(UpdaterDirectoryType.Temporary, null, projectName, context);

        bool requiresCopy = false;

        // When the project updater folder is missing, a fresh copy of the base updater is made.
        if (!Directory.Exists(projectUpdaterPath))
        {
            requiresCopy = true;
        }
        else
        {
            string tempVersion = GetUpdaterVersion(tempUpdaterPath, out var error);
            if (!string.IsNullOrEmpty(error))
                throw new Exception(error);

            string projVersion = GetUpdaterVersion(projectUpdaterPath, out var error2);
            if (!string.IsNullOrEmpty(error))
                throw new Exception(error);

            // The project copy is replaced when it has no readable version, or when the base
            // updater is newer (CompareVersions returns 1). An equal or older base version leaves
            // the copy in place.
            if (string.IsNullOrEmpty(projVersion) || NugetHelper.CompareVersions(tempVersion, projVersion) == 1)
            {
                // The old folder is deleted before copying so files dropped from the newer version
                // do not remain.
                Directory.Delete(projectUpdaterPath, true);
                requiresCopy = true;
            }
        }

        if (requiresCopy)
            FileSystemUtils.CopyDirectory(tempUpdaterPath, projectUpdaterPath);

        string updaterExecutable = PathUtils.BuildUpdaterFilePath(projectUpdaterPath, ".exe");
        // The executable must exist after preparation, because a missing file would only fail
        // later inside Process.Start.
        if (!File.Exists(updaterExecutable))
            throw new FileNotFoundException("Updater executable not found.", updaterExecutable);
        return updaterExecutable;
    }

    /// <summary>
    /// Replaces the updater in the backup folder if the latest version is newer than the one currently backed up.
    /// </summary>
    /// <param name="physicalPath">The root physical path of the target application (backend or companion).</param>
    /// <param name="contentPath">The path where the latest updater content has been downloaded and extracted.</param>
    /// <param name="latestVersion">The latest available version of the updater.</param>
    /// <returns>
    /// <c>true</c> if the update process completed successfully; otherwise, <c>false</c>.
    /// </returns>
    /// <remarks>
    /// This method handles backup and restore in case of exceptions, ensuring the updater remains functional.
    /// </remarks>
    /// <exception cref="Exception">
    /// Thrown when version checks or updating operations fail.
    /// </exception>
    private static bool ReplaceUpdaterIfNeeded(string physicalPath, string contentPath, NuGetVersion latestVersion)
    {
        string updaterPath = PathUtils.BuildUpdaterFolderPath(UpdaterDirectoryType.Normal, physicalPath);
        string backupPath = PathUtils.BuildUpdaterFolderPath(UpdaterDirectoryType.Backup, physicalPath);
        try
        {
            // A target path that does not exist counts as success with nothing to replace.
            if (!Directory.Exists(physicalPath))
                return true;
            bool needsUpdate = true;
            if (Directory.Exists(updaterPath))
            {
                var currentVersion = GetUpdaterVersion(updaterPath, out var warning);
                if (!string.IsNullOrEmpty(warning))
                    throw new Exception(warning);
                // The updater is replaced only when the downloaded version is strictly newer than
                // the installed one.
                needsUpdate = NugetHelper.CompareVersions(latestVersion, currentVersion) == 1;
            }
            if (needsUpdate)
            {
                // The current updater is moved aside first so it can be restored if the copy
                // fails.
                if (Directory.Exists(updaterPath))
                    Directory.Move(updaterPath, backupPath);
                FileSystemUtils.CopyDirectory(contentPath, updaterPath);
                // The backup is deleted only after the copy has completed.
                if (Directory.Exists(backupPath))
                    Directory.Delete(backupPath, true);
            }
            return true;
        }
        catch (Exception)
        {
            // A partially copied updater is deleted only when a backup exists to put back in its
            // place.
            if (Directory.Exists(updaterPath) && Directory.Exists(backupPath))
                Directory.Delete(updaterPath, true);
            if (Directory.Exists(backupPath))
                Directory.Move(backupPath, updaterPath);
            // The exception is rethrown after restoring, so the caller still sees the failure.
            throw;
        }
    }

    /// <summary>
    /// Retrieves and extracts the specified package and its dependencies from a NuGet repository,
    /// preparing the main package content for deployment.
    /// </summary>
    /// <param name="metadata">
    /// The <see cref="UpdateMetadata"/> instance containing package identification and NuGet repository information.
    /// </param>
    /// <param name="packageType">
    /// The <see cref="AvailableNuGetPackages"/> enumeration specifying the type of package to retrieve (e.g., DATABASE or UPDATER).
    /// </param>
    /// <param name="version">
    /// (Optional) A specific NuGet package version to retrieve. If <c>null</c>, the latest available version is fetched.
    /// </param>
    /// <returns>
    /// A <see cref="Task"/> representing the asynchronous operation, returning the resolved package version.
    /// </returns>
    /// <exception cref="Exception">
    /// Thrown when the requested version cannot be resolved, or when any step of package resolution, download,
    /// extraction, or content preparation fails.
    /// </exception>
    /// <remarks>
    /// This method performs the following steps:
    /// <list type="number">
    /// <item>
    /// <description>Determines the target package ID and source repository according to the specified package type.</description>
    /// </item>
    /// <item>
    /// <description>Resolves the correct version to fetch, either by requested version or latest available pre-release or stable version.</description>
    /// </item>
    /// <item>
    /// <description>Downloads any missing dependency packages to the local cache repository.</description>
    /// </item>
    /// <item>
    /// <description>Extracts the main package and all its dependencies to the package base path.</description>
    /// </item>
    /// <item>
    /// <description>Prepares the final content directory for deployment, based on the package type.</description>
    /// </item>
    /// </list>
    /// </remarks>
    private static async Task<NuGetVersion> ObtainNugetResource(UpdateMetadata metadata, AvailableNuGetPackages packageType, string? version = null)
    {
        string packageNamespace = metadata.PackageId;
        string packageId = PathUtils.BuildPackageId(packageNamespace, packageType);
        string packageBasePath = PathUtils.BuildPackageBasePath(packageNamespace, packageType);
        string cachePath = PathUtils.BuildCachePath(packageNamespace, packageType);

        try
        {
            // Parse and validate requested version.
            NuGetVersion.TryParse(version, out NuGetVersion? requestedVersion);
            // Get remote repository details and find target version.
            var remoteRepository = NugetHelper.GetRepository(metadata.NugetUrl, "Remote repository", false);
            // A null requestedVersion resolves to the newest version, with pre-releases included
            // only when PreReleaseVersions allows them.
            var versionFound = await NugetHelper.GetLatestOrRequestedVersion(packageId, requestedVersion, metadata.PreReleaseVersions, remoteRepository);
            // Ensure the requested version is available
            if (versionFound == null)
                throw new Exception($"Version '{requestedVersion}' could not be obtained for package '{packageId}' at '{remoteRepository.PackageSource.Source}'.");
            // Get cache repository details.
            var cacheRepository = NugetHelper.GetRepository(cachePath, "Cache repository", true);
            // Get package dependencies and validate missing ones in the cache.
            var packageDependencies = await NugetHelper.GetDependencies(packageId, versionFound, remoteRepository);
            var missingPackages = await NugetHelper.CheckMissingPackages(
                packageId,
                versionFound,
                packageDependencies,
                metadata.PreReleaseVersions,
                cacheRepository,
                remoteRepository);
            // Download missing packages to cache.
            foreach (var missingPackage in missingPackages)
            {
                // Each missing package is downloaded from its own feed URL, which can differ from
                // the main feed.
                var missingPackageRepository = NugetHelper.GetRepository(missingPackage.NugetUrl!, missingPackage.Id, false);
                await NugetHelper.DownloadPackage(missingPackage.Id, missingPackage.Version, missingPackageRepository, cachePath);
            }
            // Get destination repository details.
            var destinationRepository = NugetHelper.GetRepository(packageBasePath, "Source repository", true);
            // Extract the main package and its dependencies.
            string mainPackagePath = await NugetHelper.ExtractPackage(packageId, versionFound, cacheRepository, destinationRepository);
            Dictionary<string, string> extractedPackagePaths = new();
            foreach (var dependency in packageDependencies)
            {
                string dependencyPath = await NugetHelper.ExtractPackage(
                    dependency.Id,
                    dependency.VersionRange.MinVersion ?? versionFound,
                    cacheRepository,
                    destinationRepository);
                // Add throws on a duplicate dependency id, so each id may appear only once among
                // the dependencies.
                extractedPackagePaths.Add(dependency.Id, dependencyPath);
            }
            // Prepare the content folder for deployment.
            string deployDestination = PathUtils.BuildContentPath(packageNamespace, packageType);
            // Content is prepared only after the main package and every dependency are extracted,
            // because it is assembled from their paths.
            PackageHelper.PrepareContent(mainPackagePath, extractedPackagePaths, deployDestination);
            return versionFound;
        }
        catch (Exception)
        {
            throw;
        }
    }
}
