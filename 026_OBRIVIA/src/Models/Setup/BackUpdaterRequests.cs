
/*
 * Request bodies for the backend updater. Each one inherits a required status callback and start
 * time. Update and switch add the app instance and a target version, delete adds only a version,
 * and rollback adds the project with the failed action, operation and error code.
 */
namespace OBRIVIA.Models.Setup;

public class BaseBackUpdaterRequest
{
	public required StatusCallback Callback { get; set; }
	public required DateTime StartedAt { get; set; }
}

public class BackUpdaterUpdateRequest: BaseBackUpdaterRequest
{
	public required AppInstanceData AppData { get; set; }
	public required string Version { get; set; }
}

public class BackUpdaterSwitchRequest : BaseBackUpdaterRequest
{
	public required AppInstanceData AppData { get; set; }
  public required string Version { get; set; }
}

public class BackUpdaterDeleteRequest : BaseBackUpdaterRequest
{
	public required string Version { get; set; }
}

/// <summary>
/// Inherits every update field (AppData, Version, Callback, StartedAt) and adds the action being
/// committed.
/// </summary>
public class BackUpdaterCommitRequest : BackUpdaterUpdateRequest
{
	public required UpdaterAction Action { get; set; }
}

public class BackUpdaterRollbackRequest : BaseBackUpdaterRequest
{
	public required string ProjectName { get; set; }
	public required UpdaterAction FailedAction { get; set; }
	public required UpdaterOperation FailedOperation { get; set; }
	public required UpdaterErrorCode ErrorCode { get; set; }
}
