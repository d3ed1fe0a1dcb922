// Stands in for Limilabs Mail.dll's SMTP client (namespace Limilabs.Client.SMTP), which no
// registry serves here; only what 018_OBRIVIAMails/src/Sending.cs calls. Sending is handed on to
// MailKit's SmtpClient.
using MailKit.Security;
using Limilabs.Mail;

namespace Limilabs.Client.SMTP
{
    public enum SendMessageStatus
    {
        Success
    }

    public class SendMessageResult
    {
        public SendMessageStatus Status { get; internal set; }
    }

    public class Smtp : IDisposable
    {
        private readonly MailKit.Net.Smtp.SmtpClient _client = new MailKit.Net.Smtp.SmtpClient();

        // Connect(host, port) only notes the host and port: MailKit opens the connection and
        // upgrades it in one step, so the connection is made by StartTLS, or in plain text by the
        // next call.
        private string _pendingHost;
        private int _pendingPort;

        public event EventHandler<ServerCertificateValidateEventArgs> ServerCertificateValidate;

        public void Connect(string host, int port)
        {
            _pendingHost = host;
            _pendingPort = port;
        }

        public void Connect(string host, int port, bool useSsl)
        {
            _pendingHost = null;
            HookCertificateCheck();
            MailServiceSteps.Connect(_client, host, port, useSsl);
        }

        public void StartTLS()
        {
            if (_pendingHost == null)
                throw new InvalidOperationException("StartTLS needs Connect(host, port) first.");
            string host = _pendingHost;
            _pendingHost = null;
            HookCertificateCheck();
            _client.Connect(host, _pendingPort, SecureSocketOptions.StartTls);
        }

        public void UseBestLogin(string user, string password)
        {
            ConnectPending();
            MailServiceSteps.UseBestLogin(_client, user, password);
        }

        public void LoginOAUTH2(string user, string accessToken)
        {
            ConnectPending();
            MailServiceSteps.LoginOAUTH2(_client, user, accessToken);
        }

        // MailKit throws when the server refuses the message or a recipient, so a result
        // reaching the caller is always a success.
        public SendMessageResult SendMessage(IMail mail)
        {
            ConnectPending();
            _client.Send(((MimeMail)mail).Message);
            return new SendMessageResult { Status = SendMessageStatus.Success };
        }

        public void Close()
        {
            _pendingHost = null;
            MailServiceSteps.Close(_client);
        }

        public void Dispose()
        {
            Close();
            _client.Dispose();
        }

        private void ConnectPending()
        {
            if (_pendingHost == null)
                return;
            string host = _pendingHost;
            _pendingHost = null;
            HookCertificateCheck();
            _client.Connect(host, _pendingPort, SecureSocketOptions.None);
        }

        // With handlers on ServerCertificateValidate they decide; without, MailKit's own check does.
        private void HookCertificateCheck()
        {
            if (ServerCertificateValidate == null)
                return;
            _client.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
            {
                ServerCertificateValidateEventArgs e = new ServerCertificateValidateEventArgs(errors);
                ServerCertificateValidate?.Invoke(this, e);
                return e.IsValid;
            };
        }
    }
}
