using OBRIVIA.Utilities.Updater.Models;
using NuGet.Common;
using NuGet.Configuration;
using NuGet.Frameworks;
using NuGet.Packaging;
using NuGet.Packaging.Core;
using NuGet.Packaging.Signing;
using NuGet.Protocol.Core.Types;
using NuGet.Versioning;
using System.IO.Compression;
using System.Xml.Linq;

namespace OBRIVIA.Utilities.Updater.Helpers
{
    /// <summary>
    /// Provides helper methods for interacting with NuGet repositories, resolving package versions,
    /// downloading and extracting .nupkg files, and parsing release notes.
    /// </summary>
    public static class NugetHelper
    {
        /// <summary>
        /// Recorded as the feed for a missing dependency when the remote repository could not
        /// resolve it either.
        /// </summary>
        private const string _fallbackSourceUrl = "https://api.nuget.org/v3/index.json";

        #region Private Methods

        /// <summary>
        /// Creates a <see cref="SourceRepository"/> instance for interacting with a NuGet feed.
        /// </summary>
        /// <param name="path">The path or URL to the NuGet feed.</param>
        /// <param name="name">A friendly name for the repository.</param>
        /// <param name="isLocal">Indicates whether the repository is a local folder feed.</param>
        /// <returns>A <see cref="SourceRepository"/> instance.</returns>
        /// <exception cref="Exception">Thrown if the repository fails to initialize.</exception>
        public static SourceRepository GetRepository(string path, string name, bool isLocal)
        {
            try
            {
                // The same PackageSource type serves both local folder feeds and remote feed URLs.
                var packageSource = new PackageSource(path, name);

                // Create destination folder if it's a local repository
                if (isLocal)
                {
                    // A local folder feed must exist before it is queried or written to.
                    // CreateDirectory does nothing when the folder is already there.
                    Directory.CreateDirectory(path);
                }

                // The core v3 providers handle both HTTP v3 feeds and local folder paths, so one
                // code path covers the cache and the remote feed.
                var providers = Repository.Provider.GetCoreV3();
                return new SourceRepository(packageSource, providers);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Retrieves the latest or a specific version of a package from a NuGet repository.
        /// </summary>
        /// <param name="packageId">The ID of the NuGet package.</param>
        /// <param name="specificVersion">Optional specific version to resolve.</param>
        /// <param name="preReleaseVersions">Whether to include pre-release versions.</param>
        /// <param name="repository">The NuGet source repository.</param>
        /// <returns>The resolved <see cref="NuGetVersion"/> instance, or <c>null</c> if it could not be resolved.</returns>
        public static async Task<NuGetVersion?> GetLatestOrRequestedVersion(string packageId, NuGetVersion? specificVersion, bool preReleaseVersions, SourceRepository repository)
        {
            try
            {
                // NoCache forces a fresh listing on every call, so a version published after an
                // earlier lookup is still seen.
                var repositoryPackages = await repository.GetResource<FindPackageByIdResource>().GetAllVersionsAsync(packageId, new SourceCacheContext { NoCache = true }, NullLogger.Instance, CancellationToken.None);

                // An empty listing throws here and is turned into null by the catch below. To
                // callers, "package unknown" and "version not found" therefore look the same.
                if (!repositoryPackages.Any())
                {
                    throw new Exception($"No versions found for package {packageId} at {repository.PackageSource.Source}.");
                }

                // A null specificVersion means the highest available version.
                if (specificVersion == null)
                {
                    // Max uses NuGet semantic ordering, so 1.10.0 beats 1.9.0, and 2.0.0-beta
                    // ranks below 2.0.0. Pre-release entries are dropped unless preReleaseVersions
                    // is set. Max over an empty filtered set yields null rather than throwing.
                    var latestPackageVersion = repositoryPackages
                        .Where(v => preReleaseVersions || !v.IsPrerelease)
                        .Max();

                    if (latestPackageVersion == null)
                    {
                        throw new Exception($"The latest version for package {packageId} at {repository.PackageSource.Source} could not be obtained.");
                    }

                    return latestPackageVersion;
                }
                else
                {
                    // The match is on the original version text, not semantic equality: a request
                    // for "1.0" does not match an entry listed as "1.0.0". preReleaseVersions
                    // plays no part in this branch.
                    var targetVersion = repositoryPackages
                        .Where(v => v.OriginalVersion == specificVersion.OriginalVersion)
                        .FirstOrDefault();

                    if (targetVersion == null)
                    {
                        throw new Exception($"The requested version '{specificVersion.OriginalVersion}' for package {packageId} at {repository.PackageSource.Source} could not be obtained.");
                    }

                    return targetVersion;
                }
            }
            catch (Exception)
            {
                // Every failure, including the three thrown above, ends as null. Callers read null
                // as "not available in this repository".
                return null;
            }
        }

        /// <summary>
        /// Gets the dependencies of a specific package version from a given repository.
        /// </summary>
        /// <param name="packageId">The ID of the NuGet package.</param>
        /// <param name="version">The exact version to query.</param>
        /// <param name="repository">The NuGet source repository.</param>
        /// <returns>An enumerable list of <see cref="PackageDependency"/> objects.</returns>
        /// <exception cref="Exception">Thrown when resolution fails.</exception>
        public static async Task<IEnumerable<PackageDependency>> GetDependencies(string packageId, NuGetVersion version, SourceRepository repository)
        {
            var packageIdentity = new PackageIdentity(packageId, version);
            var dependencyInfoResource = await repository.GetResourceAsync<DependencyInfoResource>();
            // Dependencies are resolved for net9.0 only. Groups declared for other frameworks are
            // not returned.
            var dependencyInfo = await dependencyInfoResource.ResolvePackage(packageIdentity, NuGetFramework.ParseFolder("net9.0"), new SourceCacheContext { NoCache = true }, NullLogger.Instance, CancellationToken.None);
            return dependencyInfo.Dependencies;
        }

        /// <summary>
        /// Compares a semantic version string against a given <see cref="NuGetVersion"/>.
        /// </summary>
        /// <param name="versionA">The version string to compare.</param>
        /// <param name="versionB">The version string to compare against.</param>
        /// <returns>
        /// A signed number indicating the relative order of the versions:
        /// - Less than zero: <paramref name="versionA"/> precedes <paramref name="versionB"/>
        /// - Zero: The versions are equal
        /// - Greater than zero: <paramref name="versionA"/> follows <paramref name="versionB"/>
        /// </returns>
        /// <exception cref="InvalidOperationException">
        /// Thrown if <paramref name="versionA"/> is not a valid semantic version string.
        /// </exception>
        public static int CompareVersions(string versionA, NuGetVersion versionB)
        {
            // An unparseable string throws InvalidOperationException instead of returning a
            // comparison result.
            if (!NuGetVersion.TryParse(versionA, out var parsedVersionA))
            {
                throw new InvalidOperationException($"Version '{versionA}' is not a valid NuGetVersion.");
            }

            // Ordering is semantic, e.g. 1.0.0-rc sorts before 1.0.0.
            return parsedVersionA.CompareTo(versionB);
        }

        /// <summary>
        /// Compares this <see cref="NuGetVersion"/> instance against a semantic version string.
        /// </summary>
        /// <param name="versionA">The current <see cref="NuGetVersion"/>.</param>
        /// <param name="versionB">The version string to compare against.</param>
        /// <returns>
        /// A signed number indicating the relative order of the versions:
        /// - Less than zero: <paramref name="versionA"/> precedes <paramref name="versionB"/>
        /// - Zero: The versions are equal
        /// - Greater than zero: <paramref name="versionA"/> follows <paramref name="versionB"/>
        /// </returns>
        /// <exception cref="ArgumentException">
        /// Thrown if <paramref name="versionB"/> is null or empty.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// Thrown if <paramref name="versionB"/> is not a valid semantic version string.
        /// </exception>
        public static int CompareVersions(this NuGetVersion versionA, string versionB)
        {
            // A blank string gets ArgumentException. Non-blank text that fails to parse gets
            // InvalidOperationException below.
            if (string.IsNullOrWhiteSpace(versionB))
            {
                throw new ArgumentException("Version string cannot be null or empty.", nameof(versionB));
            }

            if (!NuGetVersion.TryParse(versionB, out var parsedVersionB))
            {
                throw new InvalidOperationException($"Version '{versionB}' is not a valid NuGetVersion.");
            }

            return versionA.CompareTo(parsedVersionB);
        }

        /// <summary>
        /// Compares two semantic version strings to determine their relative order.
        /// </summary>
        /// <param name="versionA">The first version string.</param>
        /// <param name="versionB">The second version string.</param>
        /// <returns>
        /// A signed integer indicating the relative order of the versions:
        /// - Less than zero: <paramref name="versionA"/> precedes <paramref name="versionB"/>.
        /// - Zero: The versions are equal.
        /// - Greater than zero: <paramref name="versionA"/> follows <paramref name="versionB"/>.
        /// </returns>
        /// <exception cref="InvalidOperationException">
        /// Thrown if either <paramref name="versionA"/> or <paramref name="versionB"/> is not a valid semantic version string.
        /// </exception>
        public static int CompareVersions(string versionA, string versionB)
        {
            if (!NuGetVersion.TryParse(versionA, out var parsedVersionA))
            {
                throw new InvalidOperationException($"Version '{versionA}' is not a valid NuGetVersion.");
            }

            if (!NuGetVersion.TryParse(versionB, out var parsedVersionB))
            {
                throw new InvalidOperationException($"Version '{versionB}' is not a valid NuGetVersion.");
            }

            // Semantic, not ordinal: ("1.2.10", "1.2.9") gives a positive result, although the
            // strings sort the other way.
            return parsedVersionA.CompareTo(parsedVersionB);
        }

        #endregion Private Methods

        /// <summary>
        /// Identifies packages, including the root package and its dependencies, that are missing from the cache.
        /// </summary>
        /// <param name="packageId">The ID of the main NuGet package.</param>
        /// <param name="version">The version of the main package to check.</param>
        /// <param name="packageDependencies">The list of dependencies required by the main package.</param>
        /// <param name="preReleaseVersions">Whether to include pre-release versions.</param>
        /// <param name="cacheRepository">The cache repository to check for local packages.</param>
        /// <param name="remoteRepository">The remote repository to resolve missing versions from.</param>
        /// <returns>A list of <see cref="CustomPackageIdentity"/> instances that are missing in the cache.</returns>
        public static async Task<List<CustomPackageIdentity>> CheckMissingPackages(
            string packageId,
            NuGetVersion version,
            IEnumerable<PackageDependency> packageDependencies,
            bool preReleaseVersions,
            SourceRepository cacheRepository,
            SourceRepository remoteRepository)
        {
            var missingPackages = new List<CustomPackageIdentity>();

            try
            {
                // Check missing dependencies
                foreach (var dependency in packageDependencies)
                {
                    // Only the lower bound of the range is looked up, as an exact version. For
                    // "[1.2.0, )" a cache holding only 1.3.0 still counts as missing. A range with
                    // no lower bound gives null, which means "latest".
                    var cacheVersion = await GetLatestOrRequestedVersion(dependency.Id, dependency.VersionRange.MinVersion, preReleaseVersions, cacheRepository);

                    if (cacheVersion == null)
                    {
                        var remoteVersion = await GetLatestOrRequestedVersion(dependency.Id, dependency.VersionRange.MinVersion, preReleaseVersions, remoteRepository);
                        // The URL is chosen before the version is defaulted below. This way it
                        // still shows whether the remote feed actually resolved the dependency.
                        var sourceUrl = remoteVersion != null ? remoteRepository.PackageSource.Source : _fallbackSourceUrl;

                        // ReSharper disable once ConditionalAccessQualifierIsNonNullableAccordingToAPIContract
                        remoteVersion ??= dependency.VersionRange.MinVersion;

                        // When neither repository resolved it, the entry carries the range's lower
                        // bound together with the fallback feed URL.
                        var missingIdentity = new PackageIdentity(dependency.Id, remoteVersion);
                        missingPackages.Add(new CustomPackageIdentity(missingIdentity, sourceUrl));
                    }
                }

                // Check main package availability
                var rootPackageVersion = await GetLatestOrRequestedVersion(packageId, version, preReleaseVersions, cacheRepository);

                // The root is checked after its dependencies, so when missing it is the last entry
                // in the list.
                if (rootPackageVersion == null)
                {
                    var remoteRootIdentity = new PackageIdentity(packageId, version);

                    // The root is always recorded with the requested version and the remote feed,
                    // never with a resolved one.
                    missingPackages.Add(new CustomPackageIdentity(remoteRootIdentity, remoteRepository.PackageSource.Source));
                }
            }
            catch
            {
                // Any exception discards the entries gathered so far, leaving only the root
                // package.
                missingPackages.Clear();
                var rootIdentity = new PackageIdentity(packageId, version);

                // In local mode (where there is no cacheRepository) the remoteRepository is used, so the version is specified as missing
                missingPackages.Add(new CustomPackageIdentity(rootIdentity, remoteRepository.PackageSource.Source));
            }

            return missingPackages;
        }

        /// <summary>
        /// Verifies whether an exact version of the specified package is already downloaded in the cache.
        /// </summary>
        /// <param name="packageId">The NuGet package ID.</param>
        /// <param name="version">The exact version to check.</param>
        /// <param name="preReleaseVersions">Whether to include pre-release versions.</param>
        /// <param name="cacheRepository">The NuGet source repository used for the check.</param>
        /// <returns>
        /// <c>true</c> if the exact version exists; otherwise <c>false</c>.
        /// </returns>
        public static async Task<bool> VersionIsDownloaded(string packageId, NuGetVersion version, bool preReleaseVersions, SourceRepository cacheRepository)
        {
            try
            {
                // With a non-null version this is an exact lookup by original text, so the result
                // is null or that same version.
                var repositoryVersion = await GetLatestOrRequestedVersion(packageId, version, preReleaseVersions, cacheRepository);

                if (repositoryVersion == null)
                {
                    return false;
                }

                // Compared as original text, the same rule as the lookup, so "1.0" and "1.0.0" do
                // not count as the same version.
                return repositoryVersion.OriginalVersion == version.OriginalVersion;
            }
            catch
            {
                // Any failure reports "not downloaded", which leads the caller to fetch the
                // package again.
                return false;
            }
        }

        /// <summary>
        /// Downloads a specified version of a NuGet package from a remote feed to the specified local path.
        /// </summary>
        /// <param name="packageId">The ID of the NuGet package.</param>
        /// <param name="version">The exact version of the package to download.</param>
        /// <param name="remoteRepository">The remote NuGet repository source.</param>
        /// <param name="outputPath">The local directory where the package will be saved.</param>
        /// <returns>A task that completes once the package has been downloaded and saved.</returns>
        public static async Task DownloadPackage(string packageId, NuGetVersion version, SourceRepository remoteRepository, string outputPath)
        {
            try
            {
                var remotePackageFinder = remoteRepository.GetResource<FindPackageByIdResource>();

                // A new directory is created where to download it
                Directory.CreateDirectory(outputPath);

                // The correct version of the Packet is determined
                _ = await GetLatestOrRequestedVersion(packageId, version, true, remoteRepository);

                // The new package is copied to the folder
                using (var packageStream = new MemoryStream())
                {
                    // The whole package is buffered in memory. The call returns false when the
                    // feed has no such id and version.
                    var isCopy = await remotePackageFinder.CopyNupkgToStreamAsync(packageId, version, packageStream, new SourceCacheContext { NoCache = true }, NullLogger.Instance, CancellationToken.None);

                    if (!isCopy)
                    {
                        throw new Exception($"Error copying nupkg file of version {version.OriginalVersion} to folder");
                    }

                    // Second step: Save the nupkg file to the destination
                    var nugetFilePath = Path.Combine(outputPath, $"{packageId}.{version.OriginalVersion}.nupkg");
                    // The file is written only after a successful copy, so a failed download
                    // leaves no partial .nupkg. An existing file with the same name is
                    // overwritten. The "{id}.{OriginalVersion}.nupkg" name follows the same
                    // pattern as PathUtils.BuildPackageZipPath.
                    await File.WriteAllBytesAsync(nugetFilePath, packageStream.ToArray());
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Extracts the contents of a previously downloaded NuGet package from the source repository to a destination repository.
        /// </summary>
        /// <param name="packageId">The ID of the NuGet package.</param>
        /// <param name="version">The version of the package to extract.</param>
        /// <param name="sourceRepository">The source repository containing the package.</param>
        /// <param name="destinationRepository">The destination repository where the package will be extracted.</param>
        /// <returns>A task that completes once the package extraction is finished.</returns>
        /// <exception cref="InvalidOperationException">Thrown if the source repository is not a local file-based source.</exception>
        public static async Task<string> ExtractPackage(string packageId, NuGetVersion version, SourceRepository sourceRepository, SourceRepository destinationRepository)
        {
            try
            {
                // Validate that the source repository path is a local file-based repository
                if (!sourceRepository.PackageSource.SourceUri.IsFile)
                {
                    // Extraction reads the .nupkg from a folder feed, so a remote URL is rejected
                    // before any work is done.
                    throw new InvalidOperationException($"The package source '{sourceRepository.PackageSource.Source}' is not a local file-based source. Only local sources are supported for NuGet package extraction.");
                }

                var originPath = sourceRepository.PackageSource.Source;
                var destinationPath = destinationRepository.PackageSource.Source;

                var identity = new PackageIdentity(packageId, version);
                var downloadResource = sourceRepository.GetResource<DownloadResource>();
                var downloadContext = new PackageDownloadContext(new SourceCacheContext());

                // The result stays open until the method returns, because the extractor below
                // reads its PackageStream.
                using var downloadResult = await downloadResource.GetDownloadResourceResultAsync(identity, downloadContext, destinationPath, NullLogger.Instance, CancellationToken.None);

                // Any other status, such as not found, aborts before the destination folder is
                // touched.
                if (downloadResult.Status != DownloadResourceResultStatus.Available)
                {
                    throw new Exception($"Error Downloading the resource from repository '{originPath}'");
                }

                // Extract package
                var settings = Settings.LoadDefaultSettings(originPath);
                // Side-by-side paths put the version in the folder name, e.g. "Pkg.1.2.0" rather
                // than "Pkg".
                var pathResolver = new PackagePathResolver(destinationPath, useSideBySidePaths: true);
                var extractContext = new PackageExtractionContext(PackageSaveMode.Defaultv3, XmlDocFileSaveMode.Skip, ClientPolicyContext.GetClientPolicy(settings, NullLogger.Instance), NullLogger.Instance);

                // Clean repository folders
                var packageDirectory = Directory.EnumerateDirectories(destinationPath, packageId + ".*")
                    .FirstOrDefault(d => NuGetVersion.TryParse(Path.GetFileName(d).Substring(packageId.Length + 1), out _));

                // The search keeps the first "{id}.*" folder whose remainder parses as a version.
                // For id "Pkg", "Pkg.1.2.0" qualifies, while "Pkg.Extra.1.0" is skipped because
                // "Extra.1.0" does not parse. That earlier extraction is removed whatever its
                // version, and only one such folder is removed per call. With no match the value
                // is null, Directory.Exists returns false, and nothing is deleted.
                if (Directory.Exists(packageDirectory))
                {
                    Directory.Delete(packageDirectory, true);
                }

                await PackageExtractor.ExtractPackageAsync(downloadResult.PackageSource, downloadResult.PackageStream, pathResolver, extractContext, CancellationToken.None);

                // Mirrors the side-by-side "{id}.{version}" folder name produced by the resolver
                // above.
                var extractedPackagePath = Path.Combine(destinationPath, $"{packageId}.{version}");

                return extractedPackagePath;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Extracts the release notes from a given .nupkg file.
        /// </summary>
        /// <param name="nupkgPath">The full path to the .nupkg file.</param>
        /// <returns>The raw release notes string as defined in the .nuspec metadata.</returns>
        /// <exception cref="FileNotFoundException">Thrown if the .nuspec file is not found in the package.</exception>
        public static string GetReleaseNotesFromNupkg(string nupkgPath)
        {
            // A .nupkg is a zip archive, so it is read directly without the NuGet packaging APIs.
            using var archive = System.IO.Compression.ZipFile.OpenRead(nupkgPath);

            // Find the .nuspec file
            var nuspecEntry = archive.Entries.FirstOrDefault(e => e.FullName.EndsWith(".nuspec", StringComparison.OrdinalIgnoreCase))
                ?? throw new FileNotFoundException(".nuspec not found in package.");

            // The first entry ending in ".nuspec" is used, in any folder and in any letter case.
            using var stream = nuspecEntry.Open();
            var doc = System.Xml.Linq.XDocument.Load(stream);

            // Matching on the local name ignores the nuspec XML namespace, whichever schema
            // version the package uses.
            var releaseNote = doc.Descendants().FirstOrDefault(x => x.Name.LocalName == "releaseNotes");

            // A package without release notes gives an empty string, never null.
            return releaseNote?.Value ?? string.Empty;
        }
    }
}
