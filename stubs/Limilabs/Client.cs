// Stands in for Limilabs Mail.dll (namespace Limilabs.Client), which no registry serves here:
// the certificate-check event arguments that 018_OBRIVIAMails/src/Sending.cs takes, and the
// connect/login steps that Imap and Smtp share. The work is handed on to MailKit.
using System.Net.Security;
using MailKit;
using MailKit.Security;

namespace Limilabs.Client
{
    /// <summary>
    /// Raised while the server's certificate is checked; a handler sets IsValid to accept or
    /// refuse it. IsValid starts as true only when the certificate has no policy errors.
    /// </summary>
    public class ServerCertificateValidateEventArgs : EventArgs
    {
        public SslPolicyErrors SslPolicyErrors { get; }
        public bool IsValid { get; set; }

        internal ServerCertificateValidateEventArgs(SslPolicyErrors sslPolicyErrors)
        {
            SslPolicyErrors = sslPolicyErrors;
            IsValid = sslPolicyErrors == SslPolicyErrors.None;
        }
    }

    internal static class MailServiceSteps
    {
        internal static void Connect(MailService service, string host, int port, bool useSsl)
        {
            service.Connect(host, port, useSsl ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.None);
        }

        // Password login with the strongest mechanism the server offers.
        internal static void UseBestLogin(MailService service, string user, string password)
        {
            service.Authenticate(user, password);
        }

        internal static void LoginOAUTH2(MailService service, string user, string accessToken)
        {
            service.Authenticate(new SaslMechanismOAuth2(user, accessToken));
        }

        internal static void Close(MailService service)
        {
            if (service.IsConnected)
                service.Disconnect(true);
        }
    }
}
