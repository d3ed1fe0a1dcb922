/*
 * Carries mail server host, port, SSL flag, sender, user name and password; each must be set in an
 * initializer.
 */
namespace OBRIVIA.Models.Setup;

public class RequestMailSettings
{
	public required string Host { get; set; }
	public required int Port { get; set; } = 25;
	public required bool Ssl { get; set; }
	public required string From { get; set; }
	public required string UserName { get; set; }
	public required string Password { get; set; }
}
