
/*
 * Holds the package id, feed URL and prerelease flag for the database package.
 */
namespace OBRIVIA.Models.Setup;

public class DatabaseNuget
{
	public string PackageId { get; set; } = string.Empty;
	public string NugetUrl { get; set; } = string.Empty;
	public bool PreReleaseVersions { get; set; } = false;

	/// <summary>
	/// Throws InvalidOperationException when the feed URL or the package id is null or empty;
	/// PreReleaseVersions is not checked.
	/// </summary>
	public void CheckStatus()
	{
		if (string.IsNullOrEmpty(NugetUrl) || string.IsNullOrEmpty(PackageId))
			throw new InvalidOperationException("The Database Nuget section in the appsettings file is not defined correctly.");
	}
}
