/*
 * Returns data protection and JWT setting strings with the install view model.
 */
namespace OBRIVIA.Models.Setup
{
	public class ResponseAccesibility
	{
		public required string DataProtection { get; set; }
		public required string JwtSetting { get; set; }
		public required InstallViewModel Model { get; set; }
	}
}
