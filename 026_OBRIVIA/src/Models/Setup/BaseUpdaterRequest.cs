/*
 * StatusCallback pairs the endpoint that status updates go to with the headers sent along.
 * BaseUpdaterRequest requires that callback, the calling app and the start time.
 */
namespace OBRIVIA.Models.Setup;

public class StatusCallback
{
	public StatusCallback(string endpoint, Dictionary<string, string> headers)
	{
		Endpoint = endpoint;
		Headers = headers;
	}

	public string Endpoint { get; set; }

	public Dictionary<string, string> Headers { get; set; }
}

public class BaseUpdaterRequest
{
	public required StatusCallback Callback { get; set; }
	public required AppInstanceData CallingApp { get; set; }
	public required DateTime StartedAt { get; set; }
}
