using OBRIVIA.Utilities.Updater.Models;
using OBRIVIA.Utilities.Updater.Utils;
using System.Text.Json;

namespace OBRIVIA.Utilities.Updater.Helpers
{
    /// <summary>
    /// Provides helper methods for preparing and copying package contents during installation,
    /// using the `install.map.json` configuration file.
    /// </summary>
    internal static class PackageHelper
    {
        /// <summary>
        /// Executes the install map logic using <paramref name="mainPackagePath"/> as the main package.
        /// </summary>
        /// <param name="mainPackagePath">The path to extracted main package's folder.</param>
        /// <param name="extractedPackagePaths">The list of extracted paths.</param>
        /// <param name="baseContentPath">The installed package base path.</param>
        internal static void PrepareContent(string mainPackagePath, Dictionary<string, string> extractedPackagePaths, string baseContentPath)
        {
            // The previous installed content is wiped first. If a later step throws, the base
            // folder is left empty or partly filled.
            if (Directory.Exists(baseContentPath))
            {
                Directory.Delete(baseContentPath, true);
            }

            // Loads the map from <mainpackagepath>
            var installMap = LoadInstallMap(mainPackagePath);

            // Copies the base
            CopyInstallEntries(installMap.Install, mainPackagePath, baseContentPath);

            // Deletes the main package
            if (Directory.Exists(mainPackagePath))
            {
                // The main package folder is deleted only after its map has been read and its
                // entries copied. Reversing those steps would lose the map.
                Directory.Delete(mainPackagePath, true);
            }

            // Dependencies
            foreach (var (id, extractedPackagePath) in extractedPackagePaths)
            {
                // Search dependency 
                var dependencyEntry = installMap.Dependencies
                    .Where(d => d.Id == id)
                    .FirstOrDefault();

                // Copies if any
                if (dependencyEntry != null)
                {
                    // A dependency with no map entry is neither copied nor deleted, so its
                    // extracted folder remains. A map entry whose id is not in
                    // extractedPackagePaths is ignored.
                    CopyInstallEntries(dependencyEntry.Include, extractedPackagePath, baseContentPath);

                    // Removes the initial folder
                    if (Directory.Exists(extractedPackagePath))
                    {
                        Directory.Delete(extractedPackagePath, true);
                    }
                }
            }
        }

        #region Private Methods

        /// <summary>
        /// Copies files or directories defined in a list of install entries from a source root to a target root.
        /// </summary>
        /// <param name="entries">The install entries to process.</param>
        /// <param name="sourceRoot">The root folder from which to copy source files.</param>
        /// <param name="targetRoot">The root folder to which files should be copied.</param>
        private static void CopyInstallEntries(IEnumerable<InstallEntry> entries, string sourceRoot, string targetRoot)
        {
            // Entries are applied in order. A later entry overwrites files an earlier one put at
            // the same target.
            foreach (var entry in entries!)
            {
                var sourcePath = Path.Combine(sourceRoot, entry.Source);
                // An empty Target copies straight into targetRoot. Path.Combine drops targetRoot
                // when Target is an absolute path.
                var targetPath = Path.Combine(targetRoot, entry.Target);

                if (!File.Exists(sourcePath) && !Directory.Exists(sourcePath))
                {
                    // A missing source stops the install midway. Entries copied before it stay in
                    // place.
                    throw new FileNotFoundException($"Source '{sourcePath}' not found.");
                }

                // Directory?
                if (Directory.Exists(sourcePath))
                {
                    // Directory contents are merged into the target, not replacing it.
                    FileSystemUtils.CopyDirectory(sourcePath, targetPath);
                }
                else // Individual file?
                {
                    var targetDirectory = Path.GetDirectoryName(targetPath);
                    if (!string.IsNullOrEmpty(targetDirectory)) Directory.CreateDirectory(targetDirectory);
                    // Overwrites an existing target file.
                    File.Copy(sourcePath, targetPath, true);
                }
            }
        }

        /// <summary>
        /// Loads the install mapping configuration from the package's `install.map.json` file.
        /// </summary>
        /// <param name="packagePath">The root path to the NuGet package folder.</param>
        /// <returns>An <see cref="InstallMap"/> instance containing the installation rules.</returns>
        private static InstallMap LoadInstallMap(string packagePath)
        {
            if (!Directory.Exists(packagePath))
            {
                throw new DirectoryNotFoundException($"Directory '{packagePath}' not found.");
            }

            // The map is expected at "tools/install.map.json" inside the extracted package.
            var path = PathUtils.BuildInstallMapPath(packagePath);

            if (!File.Exists(path))
            {
                throw new FileNotFoundException($"install.map.json not found at expected path: '{path}'");
            }

            var jsonMap = File.ReadAllText(path);
            // Case-insensitive names let lower-case "install", "dependencies", "include", "source"
            // and "target" keys bind to these properties.
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

            // A file containing the JSON literal null deserializes to null and is reported with
            // FileNotFoundException.
            return JsonSerializer.Deserialize<InstallMap>(jsonMap, options) ?? throw new FileNotFoundException($"File {path} not found.");
        }

        #endregion Private Methods
    }
}
