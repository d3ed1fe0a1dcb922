/*
 * Reports the outcome of one updater operation, with its step and error code. When Success is
 * false, nullable analysis treats Error as set, so code that builds a failed result must assign
 * it.
 */
using System.Diagnostics.CodeAnalysis;

namespace OBRIVIA.Models.Setup;

public class UpdaterOperationResult
{
	[MemberNotNullWhen(false, nameof(Error))]
	public required bool Success 
	{ 
		[MemberNotNullWhen(false, nameof(Error))]
		get => _success;
		[MemberNotNullWhen(false, nameof(Error))]
		set => _success = value; 
	}

	private bool _success;

	public required UpdaterOperation Operation { get; set; }
	public UpdaterStep Step { get; set; }
	public UpdaterErrorCode ErrorCode { get; set; }

	public ApiError? Error { get; set; }
}
