/*
 * Exposes an SMTP client, its sender address and a validity check.
 */
using System.Net.Mail;

public interface IMailClient
{
	SmtpClient Client { get; }

	bool Validate();
	string FromAddress { get; }
}
