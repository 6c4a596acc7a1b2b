/*
 * Defines the library's exception type and a fixed-size dialog with a progress bar and an optional
 * Cancel button, shown while a long operation runs. Callers set Min, Max and Step, then call Inc
 * to advance the bar and Reset to return it to the minimum. Auto swaps in a marquee animation and
 * later restores the style it saved. IsSteppingUp only changes the sign of Step. The Cancel button
 * is reachable through WaitCancelButton, so callers can handle its clicks.
 */
using System;
using System.Windows.Forms;

namespace CyvaRia
{
    /// <summary>
    /// Basic exception class for the CyvaRia library.
    /// </summary>
    public class CyvaRiaException : Exception
    {
        public CyvaRiaException(string msg)
            : base (msg) { }
    }

    /// <summary>
    /// Form displaying a progress bar while a lengthy operation runs
    /// </summary>
    internal class WaitForm : Form
    {

        private ProgressBar progressBar;
        /// <summary>
        /// Holds the style that Auto(false) puts back. It is saved here by the constructor and
        /// again on each Auto(true), so calls to Auto should come in start/stop pairs.
        /// </summary>
        private ProgressBarStyle nonAutoStyle;

        private Button cancelButton;
        internal Button WaitCancelButton
        {
            get { return cancelButton; }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public WaitForm()
        {
            InitializeComponent();
            this.progressBar.Minimum = 0;
            this.progressBar.Maximum = 100;
            this.progressBar.Step = 1;
            // Captures the designer default so that Auto(false) has a style to restore even if
            // Auto(true) was never called.
            nonAutoStyle = progressBar.Style;
        }

        /// <summary>
        /// Whether Cancel button is enabled or not
        /// </summary>
        public bool CancelEnabled
        {
            get
            {
                return this.cancelButton.Enabled;
            }
            set
            {
                this.cancelButton.Enabled = value;
                // Disabling also hides the button, so the dialog then shows no Cancel at all.
                if (cancelButton.Enabled) cancelButton.Show();
                else cancelButton.Hide();
            }
        }



        /// <summary>
        ///  Form layout
        /// </summary>
        private void  InitializeComponent()
        {
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // progressBar
            // 
            this.progressBar.Cursor = System.Windows.Forms.Cursors.WaitCursor;
            this.progressBar.Location = new System.Drawing.Point(24, 24);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(240, 23);
            this.progressBar.Step = 1;
            this.progressBar.TabIndex = 0;
            // 
            // cancelButton
            // 
            this.cancelButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cancelButton.Location = new System.Drawing.Point(107, 64);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 1;
            this.cancelButton.Text = "Cancel";
            // 
            // WaitForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(288, 96);
            this.ControlBox = false;
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.progressBar);
            this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "WaitForm";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Please wait...";
            this.ResumeLayout(false);

        }


        /// <summary>
        /// Whether to increment or decrement the progress bar
        /// </summary>
        public bool IsSteppingUp
        {
            get
            {
                return (progressBar.Step > 0);
            }
            set
            {
                // Keeps the magnitude and sets only the sign: Step 5 with false gives -5, and with
                // true gives 5. A Step of 0 stays 0, so IsSteppingUp then reads false.
                progressBar.Step = ((value) ? 1 : -1) * Math.Abs(progressBar.Step);
            }
        }
        /// <summary>
        /// The progress bar minimum 
        /// </summary>
        public int Min
        {
            get
            {
                return this.progressBar.Minimum;
            }
            set
            {
                this.progressBar.Minimum = value;
            }
        }
        /// <summary>
        /// The progress bar Maximum 
        /// </summary>
        public int Max
        {
            get
            {
                return this.progressBar.Maximum;
            }
            set
            {
                this.progressBar.Maximum = value;
            }
        }

        /// <summary>
        /// The progress bar step
        /// </summary>
        public int Step
        {
            get
            {
                return this.progressBar.Step;
            }
            set
            {
                this.progressBar.Step = value;
            }
        }

        /// <summary>
        /// Assigns a new value to the progress bar
        /// </summary>
        /// <returns>new value</returns>
        public int Inc()
        {
            // PerformStep adds Step to Value, clamped to Min..Max. With Min 0, Max 100 and Step 1,
            // the 101st call leaves Value at 100.
            this.progressBar.PerformStep();
            return this.progressBar.Value;
        }

        /// <summary>
        /// Starts/stops the auto-progress bar
        /// </summary>
        public void Auto(bool start)
        {
            if (start)
            {
                nonAutoStyle = progressBar.Style;
                // Marquee animates continuously without showing Value, so Inc has no visible
                // effect until Auto(false).
                progressBar.Style = ProgressBarStyle.Marquee;
            }
            else
            {
                progressBar.Style = nonAutoStyle;
            }
               

        }

        /// <summary>
        /// Resets the progress bar
        /// </summary>
        public void Reset()
        {
            // Resets to Minimum rather than zero, so a range set through Min is respected.
            this.progressBar.Value = this.progressBar.Minimum;
        }
    }
}
