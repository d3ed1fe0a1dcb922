
/*
 * Carries the status code and message of an unhandled error; both are required.
 */
namespace OBRIVIA.Models
{
	public class UnhandledErrorData
	{
		public required int StatusCode { get; set; }
		public required string Message { get; set; }
	}
}
