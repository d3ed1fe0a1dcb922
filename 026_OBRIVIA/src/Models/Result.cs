/*
 * Holds an outcome as either a success value or an ApiError, so callers branch on a flag.
 * Result<T> also carries cookies when it succeeds. OperationResult is the form with no value, and
 * its JSON names are fixed.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace OBRIVIA.Models;

public readonly struct Result<T>
{
	/// <summary>
	/// Tells the compiler that Value is non-null after a true check and Error after a false one. A
	/// default Result&lt;T&gt; has false and a null Error, so create one only through Ok or Fail.
	/// </summary>
	[MemberNotNullWhen(true, nameof(Value))]
	[MemberNotNullWhen(false, nameof(Error))]
	public bool IsSuccess { get; }
	public T? Value { get; }
	public List<string>? Cookies { get; }
	public ApiError? Error { get; }

	private Result(bool ok, T? value, ApiError? error, List<string>? cookies)
	{
		IsSuccess = ok;
		Value = value;
		Error = error;
		Cookies = cookies;
	}

	public static Result<T> Ok(T value, List<string>? cookies = null) => new(true, value, null, cookies);
	/// <summary>
	/// Failures never carry cookies, and Value stays at default.
	/// </summary>
	public static Result<T> Fail(ApiError error) => new(false, default, error, null);
}

public sealed record OperationResult
{
	[MemberNotNullWhen(false, nameof(Error))]
	[JsonPropertyName("Success")]
	public bool Success { get; init; }

	[JsonPropertyName("Error")]
	public ApiError? Error { get; init; }

	private OperationResult(bool success, ApiError? error)
	{
		Success = success;
		Error = error;
	}

	public static OperationResult Ok() => new(true, null);
	public static OperationResult Fail(ApiError error) => new(false, error);
}
