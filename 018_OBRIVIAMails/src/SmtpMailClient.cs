using System.Net;
using System.Net.Mail;
using Microsoft.Extensions.Configuration;

namespace OBRIVIA.Mails
{
    /// <summary>
    /// The installation's mail client (Config.MailClient): the SMTP server and sender of the
    /// MailSettings that setup writes (Host, Port, Ssl, From, UserName, Password). Each ask for
    /// the client gets one of its own, made from the settings as they are then.
    /// </summary>
    public class SmtpMailClient : IMailClient
    {
        private readonly IConfiguration _configuration;

        public SmtpMailClient(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public SmtpClient Client
        {
            get
            {
                var client = new SmtpClient(_configuration["MailSettings:Host"], int.TryParse(_configuration["MailSettings:Port"], out int port) ? port : 25);
                client.EnableSsl = bool.TryParse(_configuration["MailSettings:Ssl"], out bool ssl) && ssl;
                if (!string.IsNullOrEmpty(_configuration["MailSettings:UserName"]))
                    client.Credentials = new NetworkCredential(_configuration["MailSettings:UserName"], _configuration["MailSettings:Password"]);
                return client;
            }
        }

        public string FromAddress => _configuration["MailSettings:From"];

        /// <summary>
        /// Usable when the settings name a server and a sender.
        /// </summary>
        public bool Validate()
        {
            return !string.IsNullOrEmpty(_configuration["MailSettings:Host"]) && !string.IsNullOrEmpty(FromAddress);
        }
    }
}
