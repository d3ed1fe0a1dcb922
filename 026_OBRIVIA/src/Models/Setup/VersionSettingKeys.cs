/*
 * String keys for version and auto-update settings, each spelled the same as its constant, plus
 * the name of the group they belong to.
 */
namespace OBRIVIA.Models.Setup;

public static class VersionSettingKeys
{
	public const string ProjectName = "ProjectName";
	public const string AutoUpdatePackageId = "AutoUpdatePackageId";
	public const string AutoUpdateURL = "AutoUpdateURL";
	public const string OverrideUpdateVersion = "OverrideUpdateVersion";
	public const string AutoUpdateBeta = "AutoUpdateBeta";
	public const string AutoUpdateEnable = "AutoUpdateEnable";
	public const string AutoUpdateCheckInterval = "AutoUpdateCheckInterval";
	public const string AutoUpdateLastCheckTimeStamp = "AutoUpdateLastCheckTimeStamp";
	public const string MaintenanceMode = "MaintenanceMode";

	/// <summary>
	/// A method rather than a constant, but it returns the same group name on every call.
	/// </summary>
	public static string GroupName() => "elvavel-version";
}
