/*
 * Holds a message, an optional validation error and an HTTP status code, each set once at
 * initialization.
 */
using System.Net;


namespace OBRIVIA.Models;

public class UpdaterContextValidationError
{
	public string Message { get; init; } = string.Empty;

	public UpdaterValidationError? Error { get; init; }

	public HttpStatusCode StatusCode { get; init; }
}
