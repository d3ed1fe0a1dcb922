using System.Data.Common;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.AspNetCore.Mvc;
using MySql.Data.MySqlClient;
using OBRIVIA.Backend.Controllers.ui;
using OBRIVIA.Backend.Models.ui;
using OBRIVIA.Configuration.Tokens;
using OBRIVIA.Data;
using OBRIVIA.Mails;
using OBRIVIA.Models;
using OBRIVIA.Processing;
using OBRIVIA.Security;
using OBRIVIA.Utilities.General;
using OBRIVIA.Web;
using Xunit;

namespace dalneTro.Tests
{
    /// <summary>
    /// The user's mail account points at a mail server that the test itself runs on 127.0.0.1,
    /// speaking just enough SMTP or IMAP for one job.
    /// </summary>
    [Collection("TestConfToken Collection")]
    public class Part018_OBRIVIAMails
    {
        // The fixture signs "admin" in; the jobs read the mail account from admin's ConfToken.
        public Part018_OBRIVIAMails(TestConfToken fixture)
        {
        }

        private static void Sql(string sentence, params (string Name, object Value)[] values)
        {
            var dm = new DataManager("ConfConnectionString");
            try
            {
                dm.ExecuteSql(sentence, values.Select(v => (DbParameter)new MySqlParameter(v.Name, v.Value ?? DBNull.Value)).ToList());
                Assert.Null(dm.LastException);
            }
            finally
            {
                dm.Close();
            }
        }

        // Runs job with the signed-in user's mail account on 127.0.0.1 at the listener's port (for
        // SMTP and IMAP alike, password login, STARTTLS when asked), and gives back what the server
        // received.
        private string WithMailServer(Func<StreamReader, StreamWriter, StringBuilder, Task> serve, Action job, bool startTls = false)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Sql("DELETE FROM Mails_Accounts WHERE MailAccountId='Part018'");
            Sql("INSERT INTO Mails_Accounts (MailAccountId, Account, UserName, VisibleName, PopImapHost, SMTPHost, MailPassword, SMTPPort, PopImapPort, AuthTypeId, UseSTARTTLS) VALUES ('Part018', 'sender@example.test', 'sender', 'Sender', '127.0.0.1', '127.0.0.1', 'secret', @port, @port, 'basic', @startTls)",
                ("@port", port), ("@startTls", startTls));
            ConfToken token = GlobalVars.ConfToken;
            EmailAccount previous = token.UserSecurity.EmailAccountSettings;
            try
            {
                token.UserSecurity.EmailAccountSettings = new EmailAccount("Part018");
                var received = new StringBuilder();
                Task server = Task.Run(async () =>
                {
                    using TcpClient client = await listener.AcceptTcpClientAsync();
                    using NetworkStream stream = client.GetStream();
                    await serve(new StreamReader(stream, Encoding.ASCII), new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true }, received);
                });
                job();
                Assert.True(server.Wait(TimeSpan.FromSeconds(10)));
                return received.ToString();
            }
            finally
            {
                token.UserSecurity.EmailAccountSettings = previous;
                listener.Stop();
                Sql("DELETE FROM Mails_Accounts WHERE MailAccountId='Part018'");
            }
        }

        private static async Task Smtp(StreamReader reader, StreamWriter writer, StringBuilder received)
        {
            writer.WriteLine("220 127.0.0.1 ESMTP");
            string line;
            while ((line = await reader.ReadLineAsync()) != null)
            {
                received.AppendLine(line);
                string command = line.ToUpperInvariant();
                if (command.StartsWith("EHLO"))
                    writer.Write("250-127.0.0.1\r\n250-STARTTLS\r\n250 AUTH PLAIN LOGIN\r\n");
                else if (command.StartsWith("AUTH"))
                    writer.WriteLine("235 Accepted");
                else if (command == "DATA")
                {
                    writer.WriteLine("354 Go ahead");
                    while ((line = await reader.ReadLineAsync()) != null && line != ".")
                        received.AppendLine(line);
                    writer.WriteLine("250 Queued");
                }
                // The test has no certificate to offer, so the upgrade ends the conversation.
                else if (command == "STARTTLS")
                {
                    writer.WriteLine("220 Ready to start TLS");
                    return;
                }
                else if (command == "QUIT")
                {
                    writer.WriteLine("221 Bye");
                    return;
                }
                else
                    writer.WriteLine("250 OK");
            }
        }

        // One folder, INBOX, holding one message with UID 7.
        private const string Message = "From: Ann <ann@example.test>\r\nTo: sender@example.test\r\nSubject: Hello\r\nDate: Mon, 02 Jun 2025 10:00:00 +0000\r\nMessage-ID: <part018@example.test>\r\nContent-Type: text/html\r\n\r\n<p>Hi</p>\r\n";

        private static async Task Imap(StreamReader reader, StreamWriter writer, StringBuilder received)
        {
            writer.WriteLine("* OK IMAP4rev1 ready");
            string line;
            while ((line = await reader.ReadLineAsync()) != null)
            {
                received.AppendLine(line);
                string[] words = line.Split(' ', 3);
                string tag = words[0], command = words[1].ToUpperInvariant(), args = words.Length > 2 ? words[2] : "";
                if (command == "UID")
                {
                    words = args.Split(' ', 2);
                    command = "UID " + words[0].ToUpperInvariant();
                    args = words.Length > 1 ? words[1] : "";
                }
                switch (command)
                {
                    case "CAPABILITY":
                        writer.WriteLine("* CAPABILITY IMAP4rev1");
                        break;
                    case "LIST":
                        writer.WriteLine(args == "\"\" \"\"" ? "* LIST (\\Noselect) \"/\" \"\"" : "* LIST (\\HasNoChildren) \"/\" INBOX");
                        break;
                    case "SELECT":
                        writer.Write("* FLAGS (\\Seen)\r\n* 1 EXISTS\r\n* 0 RECENT\r\n* OK [UIDVALIDITY 1] UIDs valid\r\n* OK [UIDNEXT 8] Predicted next UID\r\n");
                        writer.WriteLine(tag + " OK [READ-WRITE] SELECT completed");
                        continue;
                    case "UID SEARCH":
                        writer.WriteLine("* SEARCH 7");
                        break;
                    case "UID FETCH":
                        if (args.Contains("BODY"))
                            writer.Write("* 1 FETCH (UID 7 BODY[] {" + Encoding.ASCII.GetByteCount(Message) + "}\r\n" + Message + ")\r\n");
                        else
                            writer.WriteLine("* 1 FETCH (UID 7 FLAGS (\\Seen))");
                        break;
                    case "LOGOUT":
                        writer.WriteLine("* BYE");
                        writer.WriteLine(tag + " OK LOGOUT completed");
                        return;
                }
                writer.WriteLine(tag + " OK " + command + " completed");
            }
        }

        [Fact]
        public void SendEmailProcessReachesTheSmtpServer()
        {
            Sql("DELETE FROM Processes WHERE ProcessName='Part018.SendEmail'");
            Sql("INSERT INTO Processes (ProcessName, ProcessDescrip, TypeId, ClassName, MethodName, ConnStringId) VALUES ('Part018.SendEmail', 'Part018.SendEmail', 1, 'OBRIVIA.Mails.Processes', 'SendEmail', 'ConfConnectionString')");
            try
            {
                string attachments = "[{\"name\":\"note\",\"extension\":\".txt\",\"base64\":\"data:text/plain;base64," + Convert.ToBase64String(Encoding.ASCII.GetBytes("hello")) + "\"}]";
                ProcessManager.ProcessHelper ret = null;
                string mail = WithMailServer(Smtp, () =>
                    ret = new ProcessManager("Part018.SendEmail", GlobalVars.ConfToken).runProcessChain(null, new[]
                    {
                        new KeyValuePairs("ObjectName", "sysUser"), new KeyValuePairs("ObjectId", "1"),
                        new KeyValuePairs("To", "first@example.test;second@example.test"), new KeyValuePairs("Subject", "Order [7]"),
                        new KeyValuePairs("Mode", "imap"), new KeyValuePairs("Body", "<p>Shipped</p>"), new KeyValuePairs("Attachments", attachments)
                    }));

                Assert.True(ret.Success, ret.LastException?.ToString());
                Assert.Contains("MAIL FROM:<sender@example.test>", mail);
                Assert.Contains("RCPT TO:<first@example.test>", mail);
                Assert.Contains("RCPT TO:<second@example.test>", mail);
                Assert.Contains("Subject: Order [7]", mail);
                Assert.Contains("note.txt", mail);

                // With STARTTLS the account's port is used as well; the upgrade stops there.
                string tls = WithMailServer(Smtp, () =>
                    ret = new ProcessManager("Part018.SendEmail", GlobalVars.ConfToken).runProcessChain(null, new[]
                    {
                        new KeyValuePairs("ObjectName", "sysUser"), new KeyValuePairs("ObjectId", "1"), new KeyValuePairs("To", "first@example.test"),
                        new KeyValuePairs("Subject", "Order 7"), new KeyValuePairs("Mode", "imap"), new KeyValuePairs("Body", "<p>Shipped</p>"), new KeyValuePairs("Attachments", "[]")
                    }), startTls: true);
                Assert.Contains("STARTTLS", tls);
                Assert.IsType<MailKit.Security.SslHandshakeException>(ret.LastException);
            }
            finally
            {
                Sql("DELETE FROM Processes WHERE ProcessName='Part018.SendEmail'");
            }
        }

        // In bd mode the sent mail is kept in the account's sent folder, linked to the object, with
        // its attachments in the object's mail folder (Mails_Objects_Config.Path under the front
        // path); deleting the link removes them.
        [Fact]
        public void SendEmailInBdModeKeepsACopyUntilItIsDeleted()
        {
            string front = Path.Combine(Path.GetTempPath(), "part018-" + Guid.NewGuid().ToString("N"));
            OBRIVIA.Caching.MyCache.AddItem("AppFrontPath", front, -1);
            Sql("INSERT INTO Processes (ProcessName, ProcessDescrip, TypeId, ClassName, MethodName, ConnStringId) VALUES ('Part018.SendBd', 'Part018.SendBd', 1, 'OBRIVIA.Mails.Processes', 'SendEmail', 'ConfConnectionString'), ('Part018.DeleteBd', 'Part018.DeleteBd', 1, 'OBRIVIA.Mails.Processes', 'DeleteEmail', 'ConfConnectionString')");
            Sql("INSERT INTO Mails_Folders (FolderId, IsSent) VALUES ('Part018.Sent', 1)");
            Sql("INSERT INTO Mails_Folders_Accounts (MailAccountId, FolderId) VALUES ('Part018', 'Part018.Sent')");
            Sql("INSERT INTO Mails_Objects_Config (ObjectName, Path) VALUES ('sysUser', 'part018-mails')");
            string id = null;
            try
            {
                string attachments = "[{\"name\":\"note\",\"extension\":\".txt\",\"base64\":\"data:text/plain;base64," + Convert.ToBase64String(Encoding.ASCII.GetBytes("hello")) + "\"}]";
                var user = new[] { new KeyValuePairs("ObjectName", "sysUser"), new KeyValuePairs("ObjectId", "1"), new KeyValuePairs("Mode", "bd") };
                WithMailServer(Smtp, () =>
                {
                    var sent = new ProcessManager("Part018.SendBd", GlobalVars.ConfToken).runProcessChain(null, user.Concat(new[] { new KeyValuePairs("To", "ann@example.test"), new KeyValuePairs("Subject", "Order 7"), new KeyValuePairs("Body", "<p>Shipped</p>"), new KeyValuePairs("Attachments", attachments) }).ToArray());
                    Assert.True(sent.Success, sent.LastException?.ToString());
                    id = sent.Data["NewMessageId"].ToString();
                    var dm = new DataManager("ConfConnectionString");
                    Assert.Equal("Part018.Sent|Order 7|sent", dm.GetValue("SELECT CONCAT(m.FolderId, '|', m.Subject, '|', o.FolderId) FROM Mails m JOIN Mails_Objects o ON o.MessageId = m.MessageId WHERE m.MessageId = '" + id + "' AND o.ObjectName = 'sysUser' AND o.ObjectId = '1'"));
                    dm.Close();
                    Assert.Equal("hello", System.IO.File.ReadAllText(Path.Combine(front, "part018-mails", id, "note.txt")));

                    var deleted = new ProcessManager("Part018.DeleteBd", GlobalVars.ConfToken).runProcessChain(null, user.Append(new KeyValuePairs("MessageIds", id)).ToArray());
                    Assert.True(deleted.Success, deleted.LastException?.ToString());
                    Assert.False(Directory.Exists(Path.Combine(front, "part018-mails", id)));
                });
            }
            finally
            {
                Sql("DELETE FROM Mails_Attachments WHERE MessageId=@id", ("@id", id));
                Sql("DELETE FROM Mails_Objects WHERE MessageId=@id", ("@id", id));
                Sql("DELETE FROM Mails WHERE MessageId=@id", ("@id", id));
                Sql("DELETE FROM Mails_Objects_Config WHERE ObjectName='sysUser'");
                Sql("DELETE FROM Mails_Folders_Accounts WHERE MailAccountId='Part018'");
                Sql("DELETE FROM Mails_Folders WHERE FolderId='Part018.Sent'");
                Sql("DELETE FROM Processes WHERE ProcessName LIKE 'Part018.%Bd'");
                OBRIVIA.Caching.MyCache.RemoveItem("AppFrontPath");
                if (Directory.Exists(front))
                    Directory.Delete(front, true);
            }
        }

        [Fact]
        public void GetMailReadsTheMessageOverImapAndMarksItSeen()
        {
            Sql("DELETE FROM Mails WHERE MessageId='Part018'");
            Sql("INSERT INTO Mails (MessageId, MailAccountId, FolderId, Uid) VALUES ('Part018', 'Part018', 'inbox', 7)");
            try
            {
                JsonResult result = null;
                string session = WithMailServer(Imap, () =>
                    result = new MailController().GetMail(new MailControllerModel.GetMail { MessageId = "Part018", Mode = "imap" }));

                if (result.Value is AjaxErrorData error)
                    Assert.Fail(error.Message + " | " + error.InnerMessage);
                MailItem mail = Assert.IsType<MailItem>(result.Value);
                Assert.Equal("Hello", mail.Subject);
                Assert.Equal("ann@example.test", mail.FromAddress);
                Assert.Contains("<p>Hi</p>", mail.BodyHTML);
                Assert.Contains("LOGIN sender secret", session);
                Assert.Contains("UID STORE 7 +FLAGS.SILENT (\\Seen)", session);
                var dm = new DataManager("ConfConnectionString");
                Assert.Equal(1, Convert.ToInt32(dm.GetValue("SELECT Seen FROM Mails WHERE MessageId='Part018'")));
                dm.Close();
            }
            finally
            {
                Sql("DELETE FROM Mails WHERE MessageId='Part018'");
            }
        }
    }
}
