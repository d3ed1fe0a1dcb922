/*
 * Carries an ajax error's required title and message, an optional stack trace and inner message,
 * and a type.
 */
namespace OBRIVIA.Models
{
	public class AjaxErrorData
	{
		public required string Title { get; set; }
		public required string Message { get; set; }
		public string? StackTrace { get; set; }
		public string? InnerMessage { get; set; }
		public EajaxExceptionType Msgtype { get; set; }
	}
}
