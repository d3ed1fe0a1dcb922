/*
 * Updater requests built on BaseUpdaterRequest. Update carries package metadata, an optional
 * companion app and a flag, false by default, for updating the updater itself. Switch names
 * current and target versions. Delete names one version.
 */
namespace OBRIVIA.Models.Setup;

public class UpdaterUpdateRequest: BaseUpdaterRequest
{
	public required UpdateMetadata Metadata { get; set; }
  public AppInstanceData? CompanionApp { get; set; }
  public bool UpdateUpdaterRequired { get; set; } = false;
}

public class UpdaterSwitchRequest : BaseUpdaterRequest
{
	public string CurrentVersion { get; set; } = string.Empty;
  public string Version { get; set; } = string.Empty;
	public required string ProjectName { get; set; }
	public AppInstanceData? CompanionApp { get; set; }
}

public class UpdaterDeleteRequest : BaseUpdaterRequest
{
	public required string ProjectName { get; set; }
  public required string Version { get; set; }
}
