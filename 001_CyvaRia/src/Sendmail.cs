/*
 * Sends mail through one SmtpClient that is set up at construction with server, port, SSL and
 * optional credentials, with default credentials turned off. Every Send overload ends in the array
 * version, which builds a MailMessage from the fixed sender, attaches each listed file and sends
 * it synchronously. Failures do not throw: Send returns false and LastSendError keeps the
 * exception message plus its inner message.
 */
using System.Net.Mail;

namespace CyvaRia {
	public class Sendmail {
		public const int DefaultPort = 25;

		private readonly string from;
		private readonly SmtpClient smtpClient;

		/// <summary>
		/// Set only on failure; a later successful send does not clear it.
		/// </summary>
		public string LastSendError {
			get;
			private set;
		}


		public Sendmail (string from, string server, int port = DefaultPort, bool ssl = false) {
			smtpClient = new SmtpClient ();
			smtpClient.Host = server;
			smtpClient.Port = port;
			smtpClient.EnableSsl = ssl;
			smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
			smtpClient.UseDefaultCredentials = false;
			// The timeout is in milliseconds, so 120000 is two minutes.
			smtpClient.Timeout = 120000;
			this.from = from;
		}


		public Sendmail (string from, string server, int port, string user, string pass, bool ssl = false) : 
			this (from, server, port, ssl)
		{
			smtpClient.Credentials = new System.Net.NetworkCredential (user, pass);
		}



		/// <summary>
		/// Replaces any credentials given to the constructor; it takes effect on the next Send.
		/// </summary>
		public void SetCredentials (string user, string pass) {
			smtpClient.Credentials = new System.Net.NetworkCredential (user, pass);
		}


		public bool Send (string to, string subject, string body)
		{
			return Send (to, subject, body, new string[0]);
		}


		public bool Send (string to, string subject, string body, string attachPath)
		{
			// A null path becomes a null list, so the message is sent without attachments.
			string[] pathList = null;

			if (attachPath != null) {
				pathList = new string[] { attachPath };
			}
			return Send (to, subject, body, pathList);
		}



		public bool Send (string to, string subject, string body, string[] attachPathList)
		{
			try {
				// Disposing the attachments closes their files; Mono's MailMessage.Dispose leaves
				// them open.
				using (MailMessage sndMsg = new MailMessage (from, to, subject, body))
				using (sndMsg.Attachments) {
					if (attachPathList != null) {
						foreach (string path in attachPathList) {
							// A path that cannot be opened throws here; the error is caught and
							// nothing is sent.
							sndMsg.Attachments.Add (new Attachment (path));
						}
					}
					smtpClient.Send (sndMsg);
				}
			} catch (System.Exception e) {
				LastSendError = e.Message;
				if (e.InnerException != null) {
					// Only the first inner exception's message is added.
					LastSendError += System.Environment.NewLine + e.InnerException.Message;
				}
				return false;
			}
			return true;
		}
	}
}
