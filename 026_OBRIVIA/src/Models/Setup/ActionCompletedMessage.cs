
/*
 * Reports a finished updater action: project, context, version, action and operation, with start
 * and completion times. StatusEndpoint is optional and empty by default.
 */
namespace OBRIVIA.Models.Setup;

public class ActionCompletedMessage
{
	public required string ProjectName { get; set; }
	public required UpdaterRequestContext Context { get; set; }
	public required string Version { get; set; }
	public string StatusEndpoint { get; set; } = string.Empty;
	public required UpdaterAction Action { get; set; }
	public required UpdaterOperation Operation { get; set; }
	public required DateTime CompletedAt { get; set; }
	public required DateTime StartedAt { get; set; }
}
