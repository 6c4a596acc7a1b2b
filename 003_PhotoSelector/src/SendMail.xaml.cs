/*
 * Lets the user pick a directory, tick images in it and mail them through an SMTP client built
 * from the saved settings, then appends a line for that mail to a tab-separated log. Window_Loaded
 * fills the directory list and selects the first entry. That selection fires
 * srcDir_SelectionChanged, which fills the image checkboxes and keeps each full path in the box's
 * Tag. send_Click collects the ticked paths from those Tags.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CyvaRia;
using PhotoSelector.Properties;

namespace PhotoSelector
{
	/// <summary>
	/// Sends the ticked images of one directory by mail and logs each sent mail
	/// </summary>
	public partial class SendMail : Window
	{
		/// <summary>
		/// First directory offered; set by the caller before the window is shown
		/// </summary>
		public string DefaultSrcDir { get; set; }

		public SendMail()
		{
			InitializeComponent();
		}

		/// <summary>
		/// DefaultSrcDir is added first so it becomes the selected entry, and saved directories
		/// equal to it are skipped so it never appears twice.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			if (!string.IsNullOrEmpty(DefaultSrcDir))
				srcDir.Items.Add(DefaultSrcDir);
			if (Settings.Default.TargetDirectoryList != null)
				foreach (string dir in Settings.Default.TargetDirectoryList)
					if (!srcDir.Items.Contains(dir))
						srcDir.Items.Add(dir);
			if (srcDir.Items.Count > 0)
				srcDir.SelectedIndex = 0;
			to.Focus();
		}

		private void srcDir_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			images.Items.Clear();
			try
			{
				// If the directory can't be read, an error is shown instead of letting the
				// exception leave the event handler, and the list keeps whatever was added before
				// the failure.
				foreach (string file in ExtensionMethods.EnumerateFiles((string)srcDir.SelectedItem, Settings.Default.SelectedExtensions))
					images.Items.Add(new CheckBox { Content = Path.GetFileName(file), Tag = file });
			}
			catch (Exception exc)
			{
				Alerts.Error("Can not access selected path: " + exc.Message);
			}
		}

		private void send_Click(object sender, RoutedEventArgs e)
		{
			if (to.Text.Length == 0)
			{
				Alerts.Error("Must give a recipient");
				return;
			}
			// An empty selection is not refused here; Send then gets an empty array.
			var files = images.Items.Cast<CheckBox>().Where(c => c.IsChecked == true).Select(c => (string)c.Tag).ToArray();

			var s = Settings.Default;
			var mail = new Sendmail(s.SmtpUser, s.SmtpAddress, s.SmtpPort, s.SmtpUser, MainWindow.SmtpPass, s.SmtpSsl);
			Cursor = Cursors.Wait;
			// Send reports failure through its return value and LastSendError, and the window then
			// stays open so the user can try again.
			bool sent = mail.Send(to.Text, subject.Text, body.Text, files);
			Cursor = null;
			if (!sent)
			{
				Alerts.Error("Can not send mail" + Environment.NewLine + mail.LastSendError);
				return;
			}

			try
			{
				// The mail log sits beside the program's log file, where Tools > Mail log opens it.
				string logFile = Path.Combine(Path.GetDirectoryName(Alerts.LogFile), s.MailLogFilename);
				// Each mail gets one line holding the time, recipient, subject and attached file
				// names, separated by tabs. A failed log write is only reported, and the window
				// still closes as sent.
				File.AppendAllText(logFile, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss}\t{to.Text}\t{subject.Text}\t{string.Join(", ", files.Select(Path.GetFileName))}{Environment.NewLine}");
			}
			catch (Exception exc)
			{
				Alerts.Error("Can not write mail log: " + exc.Message);
			}
			DialogResult = true;
		}
	}
}
