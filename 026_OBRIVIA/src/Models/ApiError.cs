/*
 * Wraps an error payload with a tag for its kind: a plain message, ajax error data or unhandled
 * error data. It serializes as Content and Type. ApiErrorException carries an ApiError through a
 * throw and copies its kind, status code and JSON form into the exception's Data.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace OBRIVIA.Models;

public sealed record ApiError([property: JsonPropertyName("Content")] object Content,
																							 [property: JsonPropertyName("Type")] ErrorType Type)
{
	/// <summary>
	/// Turns a null message into an empty string before tagging it as Message.
	/// </summary>
	public ApiError(string message) : this(message ?? string.Empty, ErrorType.Message) { }
	public ApiError(AjaxErrorData data) : this(data, ErrorType.Ajax) { }
	public ApiError(UnhandledErrorData data) : this(data, ErrorType.Unhandled) { }

	/// <summary>
	/// These factories call the primary constructor directly, so FromMessage skips the step that
	/// turns a null message into an empty string.
	/// </summary>
	public static ApiError FromMessage(string message) => new(message, ErrorType.Message);
	public static ApiError FromAjax(AjaxErrorData data) => new(data, ErrorType.Ajax);
	public static ApiError FromUnhandled(UnhandledErrorData data) => new(data, ErrorType.Unhandled);

	/// <summary>
	/// Lets code pass a bare string where an ApiError is expected. For example, Fail("Not found")
	/// yields Content "Not found" with Type Message.
	/// </summary>
	public static implicit operator ApiError(string message) => new(message);
}

public sealed class ApiErrorException : Exception
{
	public ApiError Error { get; }
	public int? StatusCode { get; }
	public string? RemoteStackTrace { get; }
	public string? Title { get; }
	public ApiErrorException(ApiError error, string message, int? statusCode = null, string? remoteStackTrace = null, Exception? inner = null)
			: base(message, inner)
	{
		Error = error;
		StatusCode = statusCode;
		RemoteStackTrace = remoteStackTrace;

		// Title is filled only for ajax payloads and stays null for message and unhandled errors.
		if (error.Content is AjaxErrorData ajax)
			Title = ajax.Title;

		Data["ErrorType"] = error.Type.ToString();
		if (StatusCode.HasValue) Data["StatusCode"] = StatusCode.Value;
		// A null naming policy keeps nested payload names, such as Title and Message, in their
		// declared casing.
		Data["ApiError"] = JsonSerializer.Serialize(error, new JsonSerializerOptions { PropertyNamingPolicy = null });
	}
}
