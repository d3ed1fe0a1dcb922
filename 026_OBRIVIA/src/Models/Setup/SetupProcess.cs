/*
 * Tracks one setup process by type and status, with optional title and text.
 */
namespace OBRIVIA.Models.Setup
{
	public class SetupProcess
	{
		public SetupProcessType Type { get; set; }
		public TrackingStatus Status { get; set; }
		public string? StatusTitle { get; set; }
		public string? StatusText { get; set; }
	}
}
