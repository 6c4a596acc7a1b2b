/*
 * Checks the SMTP sender, once against a local debugging server and once against a port with
 * nothing listening. The first test starts the server as a child process and collects its printed
 * output on a background reader. It waits until the port accepts connections, sends a mail with an
 * attachment, then searches the printed message. The second test sends to a closed port, then
 * checks the reported error and that the attachment file was released.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CyvaRia;
using Xunit;

namespace Tests.CyvaRia
{
    public class SendmailTests
    {
        private static int FreePort()
        {
            // Port 0 lets the system choose a free port; the port number is read and the listener
            // stopped, so the port can be handed to another process.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static bool WaitFor(Func<bool> done)
        {
            // Polls up to 100 times at 100 ms, about ten seconds, and returns a final check, so a
            // condition met on the last try still counts.
            for (int i = 0; i < 100 && !done(); ++i)
                Thread.Sleep(100);
            return done();
        }

        private static bool Listens(int port)
        {
            try
            {
                // A completed connection shows the server is accepting; a refused one raises
                // SocketException.
                using (new TcpClient("127.0.0.1", port))
                    return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        // The server is python3's smtpd, which prints every message it is given
        [Fact]
        public void SendsAMessageWithAnAttachment()
        {
            int port = FreePort();
            var output = new StringBuilder();
            // -u keeps the server's output unbuffered, so each line reaches the reader as soon as
            // it is printed.
            var psi = new ProcessStartInfo("python3", $"-u -W ignore -m smtpd -n -c DebuggingServer 127.0.0.1:{port}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            string attachment = Path.Combine(Misc.CreateTempDir(), "report.txt");
            File.WriteAllText(attachment, "attached text");
            using (Process server = Process.Start(psi))
            {
                // The handler runs on another thread, so appending here and reading in the test
                // share a lock on the builder.
                server.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                server.BeginOutputReadLine();
                try
                {
                    Assert.True(WaitFor(() => Listens(port)));
                    var mail = new Sendmail("sender@localhost", "127.0.0.1", port);
                    // LastSendError is shown as the failure message if the send fails.
                    Assert.True(mail.Send("receiver@localhost", "Test subject", "Body text", attachment), mail.LastSendError);
                    // The server prints END MESSAGE after a whole message, so waiting for it means
                    // the full text has arrived.
                    Assert.True(WaitFor(() => { lock (output) return output.ToString().Contains("END MESSAGE"); }));
                    string received = output.ToString();
                    Assert.Contains("Subject: Test subject", received);
                    Assert.Contains("Body text", received);
                    Assert.Contains("report.txt", received);
                    // The attachment travels base64-encoded, so its encoded bytes are what the
                    // test searches for.
                    Assert.Contains(Convert.ToBase64String(Encoding.UTF8.GetBytes("attached text")), received);
                }
                finally
                {
                    // The server never exits by itself, so it is killed and waited for before the
                    // temporary folder is removed.
                    server.Kill();
                    server.WaitForExit();
                    Directory.Delete(Path.GetDirectoryName(attachment), true);
                }
            }
        }

        [Fact]
        public void TellsWhyAMessageWasNotSentAndClosesItsAttachment()
        {
            // A freshly freed port has no listener, so the connection is refused.
            var mail = new Sendmail("sender@localhost", "127.0.0.1", FreePort());
            string attachment = Path.GetTempFileName();
            try
            {
                Assert.False(mail.Send("receiver@localhost", "Test subject", "Body text", attachment));
                Assert.Contains("refused", mail.LastSendError, StringComparison.OrdinalIgnoreCase);
                // Opening with FileShare.None succeeds only if Send closed the attachment after
                // failing.
                using (new FileStream(attachment, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                }
            }
            finally
            {
                File.Delete(attachment);
            }
        }
    }
}
