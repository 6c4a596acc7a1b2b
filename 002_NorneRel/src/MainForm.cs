namespace NorneRel
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Windows.Forms;
    using NorneRel.Properties;

    /// <summary>
    ///   The main form of the updater software.
    /// </summary>
    public sealed partial class MainForm : Form
    {
        /// <summary>
        ///   The container for all the components within this form.
        /// </summary>
        private readonly IContainer components;

        /// <summary>
        ///   The name of the file of the setup program.
        /// </summary>
        private readonly string setupName;

        /// <summary>
        ///   The full name of the file of the setup program.
        /// </summary>
        private readonly string setupSavePath;

        /// <summary>
        ///   Initializes a new instance of the MainForm class.
        /// </summary>
        public MainForm()
        {
            this.InitializeComponent();

            // Only the first page shows at start; the others are added as the steps advance.
            this.tabControl.TabPages.Remove(this.tabPage2);
            this.tabControl.TabPages.Remove(this.tabPage3);

            this.crtVersion.Text = Program.AppVersions.LocalVersion.ToString();
            this.crtDate.Text = Program.AppVersions.LocalDate.ToShortDateString();

            this.Text = string.Concat(Program.AppVersions.AppName, " installer");

            // Main builds this form only after a successful check, so OnlineVersion is set here.
            this.newVersion.Text = Program.AppVersions.OnlineVersion.ToString();
            this.newDate.Text = Program.AppVersions.OnlineDate.ToShortDateString();

            // ToString(4) throws unless the online version has all four parts; Main reports that
            // as code 4. With the default settings this gives e.g.
            // "TotalReminderFullInstall1.2.3.4.exe".
            this.setupName = string.Format("{0}{1}{2}.exe", Program.AppVersions.AppName, Settings.Default.SetupName, Program.AppVersions.OnlineVersion.ToString(4));
            // The same temp path is reused on every run; the download overwrites any earlier file.
            this.setupSavePath = Path.Combine(Path.GetTempPath(), this.setupName);
        }

        /// <summary>
        ///   Cleans up any resources being used.
        /// </summary>
        /// <param name="disposing">
        ///   true if managed resources should be disposed; otherwise, false.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        ///   Handles the Click event of the cancel1 button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">An EventArgs that contains the event data.</param>
        private void cancel1_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        ///   Handles the Click event of the cancel2 button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">An EventArgs that contains the event data.</param>
        private void cancel2_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        ///   Handles the Click event of the next1 button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">An EventArgs that contains the event data.</param>
        private void next1_Click(object sender, EventArgs e)
        {
            this.CheckRunningApps();

            // AppendLine adds a line break per process found, so empty text means none of the
            // watched processes is running.
            if (this.appsToClose.Text.Length == 0)
            {
                this.tabControl.TabPages.Add(this.tabPage3);
                this.downloadBackgroundWorker.RunWorkerAsync();
            }
            else
            {
                this.tabControl.TabPages.Add(this.tabPage2);
            }

            // The new page is at index 1 until the first page is removed. Selecting it before
            // removal keeps it selected once it becomes the only page.
            this.tabControl.SelectedIndex = 1;
            this.tabControl.TabPages.Remove(this.tabPage1);
        }

        /// <summary>
        ///   Check for running applications.
        /// </summary>
        private void CheckRunningApps()
        {
            var sb = new StringBuilder();

            // Matches on the process name without extension, which is how AppName is derived.
            foreach (var process in Process.GetProcessesByName(Program.AppVersions.AppName))
            {
                sb.AppendLine(FileName(process));
            }

            // Lets the DependentApps setting be absent.
            if (Settings.Default.DependentApps != null)
            {
                foreach (var name in Settings.Default.DependentApps)
                {
                    foreach (var process in Process.GetProcessesByName(name))
                    {
                        sb.AppendLine(FileName(process));
                    }
                }
            }

            this.appsToClose.Text = sb.ToString();
        }

        /// <summary>
        ///   Gets the file of a running process, or its name when its main module can't be read
        ///   (a process that runs elevated or with another bitness).
        /// </summary>
        /// <param name="process">The running process.</param>
        /// <returns>The full name of the file, or the name of the process.</returns>
        private static string FileName(Process process)
        {
            try
            {
                return process.MainModule.FileName;
            }
            catch (Win32Exception)
            {
                return process.ProcessName;
            }
        }

        /// <summary>
        ///   Handles the Click event of the cancel3 button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">An EventArgs that contains the event data.</param>
        private void cancel3_Click(object sender, EventArgs e)
        {
            // CancelAsync only raises a flag that DoWork polls. The button is disabled so the
            // request is not repeated while the worker stops.
            this.downloadBackgroundWorker.CancelAsync();
            this.cancel3.Enabled = false;
        }

        /// <summary>
        ///   Handles the DoWork event of the downloadBackgroundWorker control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A System.ComponentModel.DoWorkEventArgs that contains the event data.</param>
        private void downloadBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var uri = new Uri(Settings.Default.DownloadUrl + this.setupName);
            var webReq = (HttpWebRequest)WebRequest.Create(uri);
            // This first request only reads the length header. ContentLength is -1 when the server
            // sends none, and the file itself is then fetched by a second request.
            var webResp = (HttpWebResponse)webReq.GetResponse();
            webResp.Close();
            var contentLength = webResp.ContentLength;
            long totalRead = 0;

            // Only this report carries the length as state; ProgressChanged uses that pairing to
            // append the size to the label once.
            this.downloadBackgroundWorker.ReportProgress(0, contentLength);

            if (this.downloadBackgroundWorker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }

            using (var wc = new WebClient())
            using (var stream = wc.OpenRead(uri))
            {
                if (stream == null)
                {
                    throw new Exception("Failed downloading the installer");
                }

                using (
                    Stream fileStrm = new FileStream(this.setupSavePath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    int bytesRead;
                    var buffer = new byte[100 * 1024]; // 100KB buffer

                    while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // Checked after each read and before the write, so a partial file can
                        // remain; RunWorkerCompleted deletes it.
                        if (this.downloadBackgroundWorker.CancellationPending)
                        {
                            e.Cancel = true;
                            return;
                        }

                        fileStrm.Write(buffer, 0, bytesRead);
                        totalRead += bytesRead;
                        // Truncated percentage, e.g. 512000 of 2048000 bytes gives 25. Stays 0
                        // when the length is unknown.
                        this.downloadBackgroundWorker.ReportProgress(contentLength > 0 ? (int)(100.0 * totalRead / contentLength) : 0);
                    }
                }
            }
        }

        /// <summary>
        ///   Handles the ProgressChanged event of the downloadBackgroundWorker control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A System.ComponentModel.ProgressChangedEventArgs that contains the event data.</param>
        private void downloadBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage == 0 && e.UserState != null && e.UserState is long)
            {
                // 1048576 is bytes per MB, so 5242880 bytes reads "Downloading 5.00 MB".
                this.downloadLabel.Text = string.Format(@"{0} {1:F2} MB", this.downloadLabel.Text, (long)e.UserState / 1048576.0);
            }

            this.progressBar.Value = e.ProgressPercentage;
        }

        /// <summary>
        ///   Handles the RunWorkerCompleted event of the downloadBackgroundWorker control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A System.ComponentModel.RunWorkerCompletedEventArgs that contains the event data.</param>
        private void downloadBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Exceptions thrown in DoWork arrive here as e.Error; a partial download is removed
            // before closing.
            if (e.Error != null)
            {
                MessageBox.Show(
                    string.Concat(@"Error during download: ", e.Error.Message), 
                    Program.AppVersions.AppName + @" updater", 
                    MessageBoxButtons.OK, 
                    MessageBoxIcon.Error);
                if (File.Exists(this.setupSavePath))
                {
                    File.Delete(this.setupSavePath);
                }

                this.Close();
            }
            else if (e.Cancelled)
            {
                MessageBox.Show(
                    @"Download cancelled by user", 
                    Program.AppVersions.AppName + @" updater", 
                    MessageBoxButtons.OK, 
                    MessageBoxIcon.Error);
                if (File.Exists(this.setupSavePath))
                {
                    File.Delete(this.setupSavePath);
                }

                this.Close();
            }
            else
            {
                // Fills the bar because truncation, or an unknown length, can leave it short of
                // the end.
                this.progressBar.Value = this.progressBar.Maximum;

                MessageBox.Show(
                    @"File download complete. Setup will start.", 
                    Program.AppVersions.AppName + @" updater", 
                    MessageBoxButtons.OK, 
                    MessageBoxIcon.Information);
                if (File.Exists(this.setupSavePath))
                {
                    // Setup is started without waiting for it, and the updater closes right after.
                    Process.Start(this.setupSavePath);
                }
                else
                {
                    MessageBox.Show(
                        @"Downloaded installer not found", 
                        Program.AppVersions.AppName + @" updater", 
                        MessageBoxButtons.OK, 
                        MessageBoxIcon.Error);
                }

                this.Close();
            }
        }

        /// <summary>
        ///   Handles the Click event of the retry button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">An EventArgs that contains the event data.</param>
        private void retry_Click(object sender, EventArgs e)
        {
            // If anything is still running, the list is refreshed and the page stays as it is.
            this.CheckRunningApps();

            if (this.appsToClose.Text.Length == 0)
            {
                this.tabControl.TabPages.Add(this.tabPage3);
                // Same order as in next1_Click: add the page, select it, then remove the old one.
                this.tabControl.SelectedIndex = 1;
                this.tabControl.TabPages.Remove(this.tabPage2);

                this.downloadBackgroundWorker.RunWorkerAsync();
            }
        }
    }
}
