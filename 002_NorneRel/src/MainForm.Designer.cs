namespace NorneRel
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    /// <content>
    /// The MainForm partial class - graphical elements.
    /// </content>
    public partial class MainForm
    {
        private TabControl tabControl;
        private TabPage tabPage1;
        private Button cancel1;
        private Button next1;
        private TextBox newDate;
        private Label label3;
        private TextBox newVersion;
        private Label label4;
        private TextBox crtDate;
        private Label label2;
        private TextBox crtVersion;
        private Label label1;
        private TabPage tabPage2;
        private Button cancel2;
        private TextBox appsToClose;
        private Label label5;
        private TabPage tabPage3;
        private Button cancel3;
        private ProgressBar progressBar;
        private BackgroundWorker downloadBackgroundWorker;
        private Button retry;
        private Label downloadLabel;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MainForm));
            this.tabControl = new TabControl();
            this.tabPage1 = new TabPage();
            this.cancel1 = new Button();
            this.next1 = new Button();
            this.newDate = new TextBox();
            this.label3 = new Label();
            this.newVersion = new TextBox();
            this.label4 = new Label();
            this.crtDate = new TextBox();
            this.label2 = new Label();
            this.crtVersion = new TextBox();
            this.label1 = new Label();
            this.tabPage2 = new TabPage();
            this.retry = new Button();
            this.cancel2 = new Button();
            this.appsToClose = new TextBox();
            this.label5 = new Label();
            this.tabPage3 = new TabPage();
            this.downloadLabel = new Label();
            this.cancel3 = new Button();
            this.progressBar = new ProgressBar();
            this.downloadBackgroundWorker = new BackgroundWorker();
            this.tabControl.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.SuspendLayout();

            // tabControl
            this.tabControl.Controls.Add(this.tabPage1);
            this.tabControl.Controls.Add(this.tabPage2);
            this.tabControl.Controls.Add(this.tabPage3);
            this.tabControl.Dock = DockStyle.Fill;
            this.tabControl.ItemSize = new Size(200, 20);
            this.tabControl.Location = new Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new Size(396, 228);
            this.tabControl.TabIndex = 0;

            // tabPage1
            this.tabPage1.Controls.Add(this.cancel1);
            this.tabPage1.Controls.Add(this.next1);
            this.tabPage1.Controls.Add(this.newDate);
            this.tabPage1.Controls.Add(this.label3);
            this.tabPage1.Controls.Add(this.newVersion);
            this.tabPage1.Controls.Add(this.label4);
            this.tabPage1.Controls.Add(this.crtDate);
            this.tabPage1.Controls.Add(this.label2);
            this.tabPage1.Controls.Add(this.crtVersion);
            this.tabPage1.Controls.Add(this.label1);
            this.tabPage1.Location = new Point(4, 24);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new Padding(3);
            this.tabPage1.Size = new Size(388, 200);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Update information";
            this.tabPage1.UseVisualStyleBackColor = true;

            // cancel1
            this.cancel1.Location = new Point(275, 162);
            this.cancel1.Name = "cancel1";
            this.cancel1.Size = new Size(75, 23);
            this.cancel1.TabIndex = 1;
            this.cancel1.Text = "&Cancel";
            this.cancel1.UseVisualStyleBackColor = true;
            this.cancel1.Click += new EventHandler(this.cancel1_Click);

            // next1
            this.next1.Location = new Point(174, 162);
            this.next1.Name = "next1";
            this.next1.Size = new Size(75, 23);
            this.next1.TabIndex = 0;
            this.next1.Text = "&Update";
            this.next1.UseVisualStyleBackColor = true;
            this.next1.Click += new EventHandler(this.next1_Click);

            // newDate
            this.newDate.Location = new Point(250, 97);
            this.newDate.Name = "newDate";
            this.newDate.ReadOnly = true;
            this.newDate.Size = new Size(100, 20);
            this.newDate.TabIndex = 10;

            // label3
            this.label3.AutoSize = true;
            this.label3.Location = new Point(217, 101);
            this.label3.Name = "label3";
            this.label3.Size = new Size(27, 13);
            this.label3.TabIndex = 9;
            this.label3.Text = "from";

            // newVersion
            this.newVersion.Location = new Point(122, 97);
            this.newVersion.Name = "newVersion";
            this.newVersion.ReadOnly = true;
            this.newVersion.Size = new Size(89, 20);
            this.newVersion.TabIndex = 8;

            // label4
            this.label4.AutoSize = true;
            this.label4.Location = new Point(50, 101);
            this.label4.Name = "label4";
            this.label4.Size = new Size(66, 13);
            this.label4.TabIndex = 7;
            this.label4.Text = "New version";

            // crtDate
            this.crtDate.Location = new Point(250, 61);
            this.crtDate.Name = "crtDate";
            this.crtDate.ReadOnly = true;
            this.crtDate.Size = new Size(100, 20);
            this.crtDate.TabIndex = 6;

            // label2
            this.label2.AutoSize = true;
            this.label2.Location = new Point(217, 65);
            this.label2.Name = "label2";
            this.label2.Size = new Size(27, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "from";

            // crtVersion
            this.crtVersion.Location = new Point(122, 61);
            this.crtVersion.Name = "crtVersion";
            this.crtVersion.ReadOnly = true;
            this.crtVersion.Size = new Size(89, 20);
            this.crtVersion.TabIndex = 4;

            // label1
            this.label1.AutoSize = true;
            this.label1.Location = new Point(38, 65);
            this.label1.Name = "label1";
            this.label1.Size = new Size(78, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Current version";

            // tabPage2
            this.tabPage2.Controls.Add(this.retry);
            this.tabPage2.Controls.Add(this.cancel2);
            this.tabPage2.Controls.Add(this.appsToClose);
            this.tabPage2.Controls.Add(this.label5);
            this.tabPage2.Location = new Point(4, 24);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new Padding(3);
            this.tabPage2.Size = new Size(388, 200);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Wait for application termination";
            this.tabPage2.UseVisualStyleBackColor = true;

            // retry
            this.retry.Location = new Point(174, 162);
            this.retry.Name = "retry";
            this.retry.Size = new Size(75, 23);
            this.retry.TabIndex = 3;
            this.retry.Text = "&Retry";
            this.retry.UseVisualStyleBackColor = true;
            this.retry.Click += new EventHandler(this.retry_Click);

            // cancel2
            this.cancel2.Location = new Point(275, 162);
            this.cancel2.Name = "cancel2";
            this.cancel2.Size = new Size(75, 23);
            this.cancel2.TabIndex = 0;
            this.cancel2.Text = "&Cancel";
            this.cancel2.UseVisualStyleBackColor = true;
            this.cancel2.Click += new EventHandler(this.cancel2_Click);

            // appsToClose
            this.appsToClose.Location = new Point(41, 36);
            this.appsToClose.Multiline = true;
            this.appsToClose.Name = "appsToClose";
            this.appsToClose.ReadOnly = true;
            this.appsToClose.Size = new Size(309, 108);
            this.appsToClose.TabIndex = 2;

            // label5
            this.label5.AutoSize = true;
            this.label5.Location = new Point(41, 18);
            this.label5.Name = "label5";
            this.label5.Size = new Size(191, 13);
            this.label5.TabIndex = 1;
            this.label5.Text = "Please close the following applications:";

            // tabPage3
            this.tabPage3.Controls.Add(this.downloadLabel);
            this.tabPage3.Controls.Add(this.cancel3);
            this.tabPage3.Controls.Add(this.progressBar);
            this.tabPage3.Location = new Point(4, 24);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Padding = new Padding(3);
            this.tabPage3.Size = new Size(388, 200);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "Downloading update";
            this.tabPage3.UseVisualStyleBackColor = true;

            // downloadLabel
            this.downloadLabel.AutoSize = true;
            this.downloadLabel.Location = new Point(38, 59);
            this.downloadLabel.Name = "downloadLabel";
            this.downloadLabel.Size = new Size(69, 13);
            this.downloadLabel.TabIndex = 2;
            this.downloadLabel.Text = "Downloading";

            // cancel3
            this.cancel3.Location = new Point(275, 162);
            this.cancel3.Name = "cancel3";
            this.cancel3.Size = new Size(75, 23);
            this.cancel3.TabIndex = 0;
            this.cancel3.Text = "&Cancel";
            this.cancel3.UseVisualStyleBackColor = true;
            this.cancel3.Click += new EventHandler(this.cancel3_Click);

            // progressBar
            this.progressBar.Location = new Point(41, 84);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new Size(309, 25);
            this.progressBar.TabIndex = 1;

            // downloadBackgroundWorker
            this.downloadBackgroundWorker.WorkerReportsProgress = true;
            this.downloadBackgroundWorker.WorkerSupportsCancellation = true;
            this.downloadBackgroundWorker.DoWork += new DoWorkEventHandler(this.downloadBackgroundWorker_DoWork);
            this.downloadBackgroundWorker.ProgressChanged += new ProgressChangedEventHandler(this.downloadBackgroundWorker_ProgressChanged);
            this.downloadBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.downloadBackgroundWorker_RunWorkerCompleted);

            // MainForm
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(396, 228);
            this.ControlBox = false;
            this.Controls.Add(this.tabControl);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainForm";
            this.Text = "BrivoVo Updater";
            this.tabControl.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.tabPage3.ResumeLayout(false);
            this.tabPage3.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
