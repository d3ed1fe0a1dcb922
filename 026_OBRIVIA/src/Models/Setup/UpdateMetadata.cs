/*
 * Describes a project update: package id and feed URL, current and target versions, and whether
 * prerelease versions are allowed. Every string starts empty.
 */
namespace OBRIVIA.Models.Setup;

public class UpdateMetadata
{
	//Project to update
	public string ProjectName { get; set; } = string.Empty;
	public string PackageId { get; set; } = string.Empty;

	public string NugetUrl { get; set; } = string.Empty;

	public string CurrentVersion { get; set; } = string.Empty;

	public string NewVersion { get; set; } = string.Empty;

	public bool PreReleaseVersions { get; set; } = false;
}
