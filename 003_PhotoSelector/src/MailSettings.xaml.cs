using System.Windows;
using CyvaRia;
using PhotoSelector.Properties;

namespace PhotoSelector
{
	/// <summary>
	/// SMTP server, account and password used to send mail
	/// </summary>
	public partial class MailSettings : Window
	{
		public MailSettings()
		{
			InitializeComponent();
			var s = Settings.Default;
			smtpAddress.Text = s.SmtpAddress;
			smtpPort.Text = s.SmtpPort.ToString();
			smtpSsl.IsChecked = s.SmtpSsl;
			smtpUser.Text = s.SmtpUser;
			smtpPassword.Password = MainWindow.SmtpPass;
			rememberPassword.IsChecked = s.SmtpRememberPassword;
		}

		private void ok_Click(object sender, RoutedEventArgs e)
		{
			if (!int.TryParse(smtpPort.Text, out int port))
			{
				Alerts.Error("Invalid port");
				return;
			}

			var s = Settings.Default;
			s.SmtpAddress = smtpAddress.Text;
			s.SmtpPort = port;
			s.SmtpSsl = smtpSsl.IsChecked == true;
			s.SmtpUser = smtpUser.Text;
			s.SmtpRememberPassword = rememberPassword.IsChecked == true;
			MainWindow.SmtpPass = smtpPassword.Password;
			// Stored encrypted the way MainWindow's constructor decrypts it; a password that is
			// not to be remembered lives only in MainWindow.SmtpPass until the program ends.
			s.SmtpPassword = s.SmtpRememberPassword ? Cryptography.Encrypt(smtpPassword.Password, Misc.ProductName, Misc.ExeName) : "";
			s.Save();
			DialogResult = true;
		}
	}
}
