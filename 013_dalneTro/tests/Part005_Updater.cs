using System.Data.Common;
using System.IO.Compression;
using OBRIVIA;
using OBRIVIA.Data;
using OBRIVIA.Models.Setup;
using OBRIVIA.UI;
using OBRIVIA.Utilities.Updater.Helpers;
using OBRIVIA.Utilities.Updater.Models;
using OBRIVIA.Utilities.Updater.Utils;
using Xunit;

namespace dalneTro.Tests
{
    // A folder feed that the test makes stands in for the NuGet source of the updates.
    [Collection("TestConfToken Collection")]
    public class Part005_Updater
    {
        // The update check reads the feed the settings name (AutoUpdateURL), records its latest
        // released version as available, and lists it.
        [Fact]
        public async Task TheUpdateCheckListsTheFeedsLatestReleasedVersion()
        {
            // A new package id per run keeps the feed and the package folders of different runs
            // apart.
            string packageId = "Part005.T" + Guid.NewGuid().ToString("N");
            // 43.0.0-beta is a prerelease, so 42.0.0 is the latest released version and the one
            // expected.
            string feed = Feed(packageId + ".Backend", "41.0.0", "42.0.0", "43.0.0-beta");
            var settings = new Dictionary<string, string> { ["AutoUpdateEnable"] = "true", ["AutoUpdateCheckInterval"] = "3600", ["AutoUpdateURL"] = feed, ["AutoUpdatePackageId"] = packageId };
            // AutoUpdateLastCheckTimeStamp is saved too, so it is put back as it was found along
            // with the four settings.
            var saved = settings.Keys.Append("AutoUpdateLastCheckTimeStamp").ToDictionary(name => name, name => Config.AppSettings[name].Value);
            try
            {
                foreach (var setting in settings)
                    Config.AppSettings[setting.Key].Value = setting.Value;

                var versions = await Sys.GetApplicationVersions();

                var available = Assert.Single(versions, version => version.Status == VersionStates.Available);
                Assert.Equal("42.0.0", available.Id);
            }
            finally
            {
                foreach (var setting in saved)
                    Config.AppSettings[setting.Key].Value = setting.Value;
                // The Versions row for 42.0.0 is removed, so a later run starts with no such row.
                var dm = new DataManager("ConfConnectionString");
                DbParameter version = dm._connector.GetDbParameter();
                version.ParameterName = "@VersionNumber";
                version.Value = "42.0.0";
                dm.ExecuteSql("DELETE FROM Versions WHERE VersionNumber = @VersionNumber", new List<DbParameter> { version });
                Directory.Delete(feed, true);
            }
        }

        // The updater's latest released version in the feed is installed into the application's folder.
        [Fact]
        public async Task TheLatestUpdaterIsAppliedToTheApplicationFolder()
        {
            string packageId = "Part005.T" + Guid.NewGuid().ToString("N");
            // The ".Updater" suffix names the updater package; 2.0.0 is its latest released
            // version here.
            string feed = Feed(packageId + ".Updater", "1.0.0", "2.0.0", "3.0.0-beta");
            string application = Directory.CreateTempSubdirectory().FullName;
            try
            {
                Assert.True(await UpdateHelper.SelfUpdate(application, new UpdateMetadata { PackageId = packageId, NugetUrl = feed }));

                Assert.Equal("2.0.0", System.IO.File.ReadAllText(Path.Combine(application, "updater", "version.txt")));
                // After the install, the package's content folder is gone. Its base folder is
                // left, and the finally deletes it.
                Assert.False(Directory.Exists(PathUtils.BuildContentPath(packageId, AvailableNuGetPackages.UPDATER)));
            }
            finally
            {
                Directory.Delete(feed, true);
                Directory.Delete(application, true);
                Directory.Delete(PathUtils.BuildPackageBasePath(packageId, AvailableNuGetPackages.UPDATER), true);
            }
        }

        // One package per version: content/version.txt names the version, and tools/install.map.json
        // installs content/ as the whole package.
        private static string Feed(string id, params string[] versions)
        {
            string feed = Directory.CreateTempSubdirectory().FullName;
            foreach (string version in versions)
            {
                // Each package is named id.version.nupkg, for example "X.Updater.2.0.0.nupkg".
                using var package = ZipFile.Open(Path.Combine(feed, $"{id}.{version}.nupkg"), ZipArchiveMode.Create);
                Write(package, id + ".nuspec", $"<?xml version=\"1.0\"?><package xmlns=\"http://schemas.microsoft.com/packaging/2013/05/nuspec.xsd\"><metadata><id>{id}</id><version>{version}</version><authors>dalneTro</authors><description>{id}</description></metadata></package>");
                Write(package, "tools/install.map.json", "{\"install\":[{\"source\":\"content\",\"target\":\"\"}]}");
                Write(package, "content/version.txt", version);
            }
            return feed;
        }

        private static void Write(ZipArchive package, string name, string text)
        {
            // Disposing the writer closes the entry, and a ZipArchive in Create mode takes the
            // next entry only after that.
            using var writer = new StreamWriter(package.CreateEntry(name).Open());
            writer.Write(text);
        }
    }
}
