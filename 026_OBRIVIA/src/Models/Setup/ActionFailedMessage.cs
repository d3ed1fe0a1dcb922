
/*
 * Reports a failed updater action with its action, operation, error code, message and inner
 * exception text, all required. StackTrace may be null, and FailedStep takes the enum's default
 * when not set.
 */
namespace OBRIVIA.Models.Setup;

public class ActionFailedMessage
{
	public required string ProjectName { get; set; }
	public required UpdaterRequestContext Context { get; set; }
	public required UpdaterAction FailedAction { get; set; }
	public required UpdaterOperation FailedOperation { get; set; }
	public required UpdaterErrorCode ErrorCode { get; set; }
	public required string ErrorMessage { get; set; }
	public string? StackTrace { get; set; }
	public required string InnerException { get; set; }
	public UpdaterStep FailedStep { get; set; }
	public required DateTime FailedAt { get; set; }
	public required DateTime StartedAt{ get; set; }
}
