/*
 * Error kinds; System.Text.Json writes them as member names, not numbers.
 */
using System.Text.Json.Serialization;

namespace OBRIVIA.Models
{
	[JsonConverter(typeof(JsonStringEnumConverter))]
	public enum ErrorType
	{
		Unknown = 0,
		Ajax = 1,
		Message = 2,
		Unhandled = 3,
	}
}
